/*
 * An event carrying a hint text and its WorkflowStepHintType. Both properties are settable, so
 * either constructor works.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.UI.Data.Events
{
	public class TeachInProcessInformationEvent : IPridanexEvent
	{
		#region Constructors

		/// <summary>
		/// Leaves HintText null and HintType at its enum default until the properties are set.
		/// </summary>
		public TeachInProcessInformationEvent()
		{
		}

		public TeachInProcessInformationEvent(string hintText, WorkflowStepHintType hintType)
		{
			HintText = hintText;
			HintType = hintType;
		}

		#endregion Constructors

		#region Properties

		public string HintText { get; set; }
        public WorkflowStepHintType HintType { get; set; }

		#endregion Properties
	}
}
