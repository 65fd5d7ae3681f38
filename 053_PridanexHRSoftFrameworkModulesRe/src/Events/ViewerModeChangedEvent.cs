using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;

namespace Pridanex.HRSoft.Framework.Modules.Rework.Events
{
    /// <summary>
    /// Sendet das Event, wenn ein anderer Modus im Optikfenster gewünscht wird.
    /// </summary>
    public class ViewerModeChangedEvent : IPridanexEvent
    {
        #region Constructor

        /// <summary>
        /// Stores the requested split optic viewer mode. No check is made, so any enum value is
        /// passed on as given.
        /// </summary>
        public ViewerModeChangedEvent(SplitOpticViewerMode splitOpticMode)
        {
            SplitOpticMode = splitOpticMode;
        }

        #endregion  

        #region Properties

        public SplitOpticViewerMode SplitOpticMode { get; set; }


        #endregion

    }
}
