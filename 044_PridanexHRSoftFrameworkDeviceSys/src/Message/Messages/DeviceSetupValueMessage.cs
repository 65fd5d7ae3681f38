namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This class represents a read message for device setup value infos
    /// </summary>
    public sealed class DeviceSetupValueMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSetupValueMessage"/> class.
        /// </summary>
        /// <param name="heatingHeadId">The heating head id.</param>
        /// <param name="pipette">if set to <c>true</c> [pipette].</param>
        public DeviceSetupValueMessage(Guid heatingHeadId, bool pipette)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Read)
        {
            // Reads use register 1090 for the pipette and 1089 otherwise. These differ from the
            // write registers 1073/1074 set in the other constructor.
            this.RegisterAddress = pipette ? (ushort)1090 : (ushort)1089;
            // Twelve bytes is three Int32 values. This must stay equal to the exact payload length
            // Deserailize accepts.
            this.ReadDataCount = 12;
            this.HeatingHeadId = heatingHeadId;
            this.Pipette = pipette;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSetupValueMessage"/> class.
        /// </summary>
        /// <param name="heatingHeadId">The heating head id.</param>
        /// <param name="pipette">if set to <c>true</c> [pipette].</param>
        /// <param name="nullPosition">The null position.</param>
        /// <param name="trayPosition">The tray position.</param>
        /// <param name="visionBoxPosition">The vision box position.</param>
        public DeviceSetupValueMessage(Guid heatingHeadId, bool pipette, int nullPosition, int trayPosition, int visionBoxPosition)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            // No ReadDataCount is set here. The payload is the head id followed by the three
            // positions.
            this.RegisterAddress = pipette ? (ushort)1074 : (ushort)1073;
            this.HeatingHeadId = heatingHeadId;
            this.Pipette = pipette;
            this.NullPosition = nullPosition;
            this.TrayPosition = trayPosition;
            this.VisionBoxPosition = visionBoxPosition;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSetupValueMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public DeviceSetupValueMessage(byte[] data)
            : base(data)
        {
            // Only the three positions are taken from the reply. HeatingHeadId and Pipette keep
            // their defaults on an instance built from bytes.
            this.Deserailize(data);
        }

        /// <summary>
        /// Gets the heating head id.
        /// </summary>
        /// <value>
        /// The heating head id.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public Guid HeatingHeadId { get; }

        /// <summary>
        /// Gets or sets the null position.
        /// </summary>
        /// <value>
        /// The null position.
        /// </value>
        public int NullPosition { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DeviceSetupValueMessage"/> is pipette.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pipette; otherwise, <c>false</c>.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public bool Pipette { get; }

        /// <summary>
        /// Gets or sets the tray position.
        /// </summary>
        /// <value>
        /// The tray position.
        /// </value>
        public int TrayPosition { get; set; }

        /// <summary>
        /// Gets or sets the vision box position.
        /// </summary>
        /// <value>
        /// The vision box position.
        /// </value>
        public int VisionBoxPosition { get; set; }

        /// <summary>
        /// Deserailizes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // A reply of any other length leaves all three positions at zero, which cannot be told
            // apart from real zero positions.
            if (this.PayloadLength != 12)
            {
                return;
            }

            byte[] message = this.Payload.ToArray();
            // Reply layout is null position at byte 0, tray at byte 4 and vision box at byte 8.
            // BitConverter uses the host byte order.
            this.NullPosition = BitConverter.ToInt32(message, 0);
            this.TrayPosition = BitConverter.ToInt32(message, 4);
            this.VisionBoxPosition = BitConverter.ToInt32(message, 8);
        }

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            var serializationList = new List<byte>();
            // The 16 Guid bytes always come first. A read request is 16 bytes long and a write
            // request is 28 bytes long.
            serializationList.AddRange(this.HeatingHeadId.ToByteArray());
            if (this.FunctionCode == FunctionCode.Write)
            {
                // This write order (null, tray, vision box) matches the order Deserailize reads
                // back.
                serializationList.AddRange(BitConverter.GetBytes(this.NullPosition));
                serializationList.AddRange(BitConverter.GetBytes(this.TrayPosition));
                serializationList.AddRange(BitConverter.GetBytes(this.VisionBoxPosition));
            }

            this.Payload = serializationList;
        }
    }
}
