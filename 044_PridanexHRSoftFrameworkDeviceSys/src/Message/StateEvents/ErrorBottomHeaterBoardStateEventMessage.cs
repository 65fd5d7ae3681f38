/*
 * Error-event subscription for the satellite bottom heater board; the byte[] constructor parses a
 * received event through the base class.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
	public sealed class ErrorBottomHeaterBoardStateEventMessage : ErrorBaseStateEventMessage
	{
		public ErrorBottomHeaterBoardStateEventMessage(bool enable):
		base(enable, CommunicationComponent.SatelliteBottomHeaterBoard)
		{
		}

		public ErrorBottomHeaterBoardStateEventMessage(byte[] data) : base(data)
		{
		}
	}
}
