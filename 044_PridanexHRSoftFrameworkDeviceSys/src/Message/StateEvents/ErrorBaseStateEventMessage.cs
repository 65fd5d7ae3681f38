/*
 * Base for subscriptions to a board's on-change error events at register 0x100, reading 0x10
 * items, or for disabling them; subclasses only choose the board. Parsed events with a 16-byte
 * payload yield the error number, an active flag and an error id. Any other length leaves all
 * three at their defaults.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
	public abstract class ErrorBaseStateEventMessage : BaseStateEventMessage
	{
		public ErrorBaseStateEventMessage(bool enable, CommunicationComponent board):
		base(board, 0x10, StateEventMode.OnChange)
		{
			if (!enable)
			{
				Mode = StateEventMode.Disabled;
			}

			MessageKind = MessageKind.Command;
			RegisterAddress = 0x00000100;
		}

		public ErrorBaseStateEventMessage(byte[] data) : base(data) => Deserailize(data);
		public bool CurrentErrorActive { get; private set; }
		public PridanexFwErrorNumber Error { get; private set; }
		public int ErrorId { get; private set; }

		protected override void Deserailize(byte[] data)
		{
			base.Deserailize(data);
			if (PayloadLength != 0x10 || Payload == null)
			{
				return;
			}

			// Bytes 0-1 give the error number, bit 7 of byte 2 gives the active flag (0x80 means
			// active), and bytes 7-10 give the id.
			Error = (PridanexFwErrorNumber)BitConverter.ToInt16(Payload.ToArray(), 0);
			CurrentErrorActive = Convert.ToBoolean(Payload[2] & 0x80);
			ErrorId = BitConverter.ToInt32(Payload.ToArray(), 7);
		}
	}
}
