using System;
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    /// This class provides a message object to send control board commands to
    /// open/close the desoldering vacuum valve on the desoldering Robot DTX300.
    /// </summary>

    public sealed class SetVacuumValveMessage : BaseSystemControlDataMessage
    {
        public SetVacuumValveMessage(bool open) : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            Open = open;
            // Same register 0x0400 as the pump and laser writes; they differ only in the first
            // payload byte.
            RegisterAddress = 0x0400;
        }

        public SetVacuumValveMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        public bool Open { get; }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            // Two bytes: selector 0x05, then 1 to open or 0 to close.
            Payload = new List<byte>
            {
                // Vacuum open data
                0x05,
                Convert.ToByte(Open)
            };
        }
    }
}
