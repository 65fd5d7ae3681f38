/*
 * An event telling handlers whether the header region should be condensed.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.UI.Data.Events
{
    public class ToggleHeaderRegionEvent : IPridanexEvent
    {
        #region Constructors

        public ToggleHeaderRegionEvent(bool isCondensed)
        {
            IsCondensed = isCondensed;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Get-only, so the value chosen at construction cannot change afterwards.
        /// </summary>
        public bool IsCondensed { get; }

        #endregion Properties
    }
}
