/*
 * Error-event subscription for the control board, with a byte[] constructor that parses received
 * events.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
	public sealed class ErrorControlBoardStateEventMessage : ErrorBaseStateEventMessage
	{
		public ErrorControlBoardStateEventMessage(bool enable): base(enable, CommunicationComponent.ControlBoard)
		{
		}

		public ErrorControlBoardStateEventMessage(byte[] data) : base(data)
		{
		}
	}
}
