/*
 * Event that carries one flag set at construction; DisableWorkflowStart has no setter, so the
 * value cannot change afterwards.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events
{
    public class DisableWorkflowStartEvent : IPridanexEvent
    {
        public DisableWorkflowStartEvent(bool disableWorkflow)
        {
            DisableWorkflowStart = disableWorkflow;
        }

        public bool DisableWorkflowStart { get; }
    }
}
