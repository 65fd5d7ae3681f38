/*
 * Builds and parses control board messages for the bottom heater standby register at one address:
 * a read request with a read count of 2, a write request carrying the on flag, and a received
 * frame decoded into on and active flags. Writing sends StandbyOn as one byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    public sealed class BottomHeaterStandbyMessage
        : BaseSystemControlDataMessage
    {
        #region Public Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="BottomHeaterStandbyMessage" /> class.
        /// </summary>
        public BottomHeaterStandbyMessage()
            : base(CommunicationComponent.ControlBoard, FunctionCode.Read)
        {
            // The write constructor uses the same address, so both must change together.
            RegisterAddress = 0x4E00;
            ReadDataCount = 2;
        }

        /// <summary>
        /// Sets no ReadDataCount; the payload is built later by SerializePayload.
        /// </summary>
        public BottomHeaterStandbyMessage(bool on)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            RegisterAddress = 0x4E00;
            StandbyOn = on;
        }

        public BottomHeaterStandbyMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public bool StandbyActive { get; private set; }

        public bool StandbyOn { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // An empty payload leaves both flags false.
            if (PayloadLength == 0)
                return;
            var index = 0;
            // Any nonzero byte gives true; the second byte, when present, is the active state.
            var payload = Payload.ToArray();
            StandbyOn = BitConverter.ToBoolean(payload, index++);
            if (payload.Length > index)
                StandbyActive = BitConverter.ToBoolean(payload, index);
        }

        protected override void SerializePayload()
        {
            base.SerializePayload();
            // Replaces any payload the base call set with one byte: 1 when StandbyOn is true,
            // otherwise 0.
            Payload = new List<byte>
            {
                Convert.ToByte(StandbyOn)
            };
        }

        #endregion Protected Methods
    }
}
