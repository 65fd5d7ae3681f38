/*
 * An event carrying a hint text and a PridanexWorkFlowStepNotificationType. Both are settable, so
 * a publisher can use either constructor.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.UI.Data.Events
{
	public class WorkflowProcessInformationEvent : IPridanexEvent
	{
		#region Constructors

		/// <summary>
		/// Leaves HintText null and NotificationType at its enum default.
		/// </summary>
		public WorkflowProcessInformationEvent()
		{
		}

		public WorkflowProcessInformationEvent(string hintText, PridanexWorkFlowStepNotificationType notificationType)
		{
			HintText = hintText;
			NotificationType = notificationType;
		}

		#endregion Constructors

		#region Properties

		public string HintText { get; set; }
        public PridanexWorkFlowStepNotificationType NotificationType { get; set; }

		#endregion Properties
	}
}
