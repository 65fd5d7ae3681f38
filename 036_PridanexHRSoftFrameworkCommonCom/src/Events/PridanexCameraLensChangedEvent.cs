/*
 * Event that carries the active objective lens value passed to its constructor.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events
{
    public class PridanexCameraLensChangedEvent : IPridanexEvent
    {
        public PridanexCameraLensChangedEvent(ObjectLensType activeObjectiveLens)
        {
            ActiveObjectiveLens = activeObjectiveLens;
        }

        #region Public Properties

        /// <summary>
        /// Has a public setter, so the lens value can be overwritten after the event is built.
        /// </summary>
        public ObjectLensType ActiveObjectiveLens { get; set; }

        #endregion Public Properties
    }
}
