using System.Linq;
using System.Windows;

namespace Pridanex.HRSoft.Framework.Common.Utils.Extensions
{
    public static class WindowExtension
    {
        public static bool IsShown(this Window win)
        {
            // Windows match by Name, not by reference, unless the window is unnamed. Application.Current must be set, or this
            // throws.
            return Application.Current.Windows.OfType<Window>().Any(x => string.IsNullOrEmpty(win.Name) ? x == win : x.Name == win.Name);
        }
    }
}
