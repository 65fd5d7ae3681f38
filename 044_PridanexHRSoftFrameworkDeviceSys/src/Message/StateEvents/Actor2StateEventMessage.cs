/*
 * Subscribes to on-change events of register 0x4A9A on the control board, reading one item, or
 * disables them when enable is false. Parsed events decode a one-byte payload into two flags.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
	public sealed class Actor2StateEventMessage : BaseStateEventMessage
	{
		public Actor2StateEventMessage(bool enable):
		base(CommunicationComponent.ControlBoard, 0x01, StateEventMode.OnChange)
		{
			if (!enable)
			{
				Mode = StateEventMode.Disabled;
			}

			MessageKind = MessageKind.Command;
			RegisterAddress = 0x4A9A;
		}

		public Actor2StateEventMessage(byte[] data) : base(data) => Deserailize(data);
		public bool BottomHeaterMagnetActive { get; private set; }
		public bool CoolerActive { get; private set; }

		protected override void Deserailize(byte[] data)
		{
			base.Deserailize(data);
			if (PayloadLength != 1 || Payload == null)
			{
				return;
			}

			var payload = Payload.First();
			// Bit 0 set means the cooler is active, and bit 1 is read inverted. So payload 0x01
			// makes both flags true, and 0x02 makes both false. Any other payload length leaves
			// both false.
			CoolerActive = Convert.ToBoolean(payload & 0x01);
			BottomHeaterMagnetActive = !Convert.ToBoolean(payload & 0x02);
		}
	}
}
