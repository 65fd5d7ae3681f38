/*
 * Error-event subscription for the power board, with a byte[] constructor that parses received
 * events; unlike its siblings, it isn't sealed.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
	public class ErrorPowerBoardStateEventMessage : ErrorBaseStateEventMessage
	{
		public ErrorPowerBoardStateEventMessage(bool enable):
		base(enable, CommunicationComponent.PowerBoard)
		{
		}

		public ErrorPowerBoardStateEventMessage(byte[] data) : base(data)
		{
		}
	}
}
