/*
 * Builds a write command that switches fume extraction on or off on the control board, with a
 * one-byte payload of 1 or 0. Active is only set by the bool constructor, so a message rebuilt
 * from data keeps it false.
 */
using System;
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    public sealed class SetFumeExtractionActiveMessage : BaseSystemControlDataMessage
    {
        public SetFumeExtractionActiveMessage(bool active) : base(CommunicationComponent.ControlBoard,
            FunctionCode.Write)
        {
            Active = active;
            RegisterAddress = 0x0418;
        }

        public SetFumeExtractionActiveMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        public bool Active { get; }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            Payload = new List<byte>
            {
                Convert.ToByte(Active)
            };
        }
    }
}
