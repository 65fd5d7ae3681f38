namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Linq;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set force sensor offset message
    /// </summary>
    public sealed class SetForceSensorOffsetMessge : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetForceSensorOffsetMessge"/> class.
        /// </summary>
        /// <param name="offset">The offset.</param>
        public SetForceSensorOffsetMessge(int offset)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.Offset = offset;
            // The register is fixed. Only the payload varies.
            this.RegisterAddress = 19313;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetForceSensorOffsetMessge"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetForceSensorOffsetMessge(byte[] data)
            : base(data)
        {
            // Offset is not read back and stays 0 on instances built from bytes.
            this.Deserailize(data);
        }

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // The value is sent as four bytes in host byte order, so -1 becomes FF FF FF FF.
            this.Payload = BitConverter.GetBytes(this.Offset).ToList();
        }

        /// <summary>
        /// The offset
        /// </summary>
        public int Offset { get; }
    }
}
