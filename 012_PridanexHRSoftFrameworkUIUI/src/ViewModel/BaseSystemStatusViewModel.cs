using Pridanex.HRSoft.Framework.UI.UI.ViewModel.SystemStatus;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel
{
    /// <summary>
    /// Base of a device's system status page, shown as the content of the system status window.
    /// </summary>
    public abstract class BaseSystemStatusViewModel : SystemStatusViewModel
    {
        /// <summary>
        /// Localization key of the page title.
        /// </summary>
        public abstract string TitleKey { get; }
    }
}
