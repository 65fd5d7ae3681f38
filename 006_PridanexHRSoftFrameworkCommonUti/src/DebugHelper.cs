using System.Diagnostics;
using System.Threading.Tasks;

namespace Pridanex.HRSoft.Framework.Common.Utils
{
    public static class DebugHelper
    {
        /// <summary>
        /// Writes the line to the debug output on a pool thread, so the caller does not wait.
        /// </summary>
        public static Task WriteLineAsync(string message)
        {
            return Task.Run(() => Debug.WriteLine(message));
        }
    }
}
