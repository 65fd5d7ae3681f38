using System;
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    ///     This class provides a message object to send control board commands to set the pump active state
    /// </summary>
    public sealed class SetPumpActiveStateMessage : BaseSystemControlDataMessage
    {
        private readonly bool _activeState;

        public SetPumpActiveStateMessage(bool activeState)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            // Register 0x0400 is also written by the vacuum valve and laser messages; they differ
            // only in the first payload byte.
            RegisterAddress = 0x0400;
            _activeState = activeState;
        }

        public SetPumpActiveStateMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            // Two bytes: selector 0x06, then 1 for active or 0 for inactive.
            Payload = new List<byte>
            {
                // Suction active data
                0x06,
                Convert.ToByte(_activeState)
            };
        }
    }
}
