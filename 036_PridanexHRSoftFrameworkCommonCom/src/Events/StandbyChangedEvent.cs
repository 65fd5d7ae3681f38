/*
 * Event that carries a nullable standby flag set at construction; IsActive can be true, false or
 * null, so subscribers must handle all three.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events
{
    public class StandbyChangedEvent : IPridanexEvent
    {
        #region Public Constructors

        public StandbyChangedEvent(bool? isActive)
        {
            IsActive = isActive;
        }

        #endregion Public Constructors

        #region Public Properties

        public bool? IsActive { get; }

        #endregion Public Properties
    }
}
