/*
 * Reads or switches the laser state on the control board. The parameterless constructor builds a
 * two-byte read at one register. The bool constructor builds a write to a different register. The
 * byte-array constructor rebuilds a received frame through Deserailize, which sets LaserActive
 * from the second payload byte.
 */
using System;
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    public sealed class LaserMessage : BaseSystemControlDataMessage
    {
        private const byte DataCountToRead = 2;

        public LaserMessage() : base(CommunicationComponent.ControlBoard, FunctionCode.Read)
        {
            RegisterAddress = 0x4A98;
            ReadDataCount = DataCountToRead;
        }

        public LaserMessage(bool state) : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            RegisterAddress = 0x0400;
            LaserActive = state;
        }

        public LaserMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        /// <summary>
        /// Laser state; read from the board and written by the write command.
        /// </summary>
        public bool LaserActive { get; set; }

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // A payload of any length other than two leaves LaserActive unchanged, so a message
            // built from such data reports false.
            if (PayloadLength != DataCountToRead)
            {
                return;
            }

            // Convert.ToBoolean treats any nonzero byte as true, so 0x01 and 0xFF both read as
            // active.
            LaserActive = Convert.ToBoolean(Payload[1]);
        }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            Payload = new List<byte>
            {
                0x00,
                Convert.ToByte(LaserActive)
            };
        }
    }
}
