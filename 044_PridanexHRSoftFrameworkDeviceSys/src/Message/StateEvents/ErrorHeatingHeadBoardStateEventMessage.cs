/*
 * Error-event subscription for the satellite heating head board; the byte[] constructor parses a
 * received event through the base class.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
	public sealed class ErrorHeatingHeadBoardStateEventMessage : ErrorBaseStateEventMessage
	{
		public ErrorHeatingHeadBoardStateEventMessage(bool enable):
		base(enable, CommunicationComponent.SatelliteHeatingHeadBoard)
		{
		}

		public ErrorHeatingHeadBoardStateEventMessage(byte[] data) : base(data)
		{
		}
	}
}
