namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set motor enabled message
    /// </summary>
    public sealed class SetMotorEnabledMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetMotorEnabledMessage"/> class.
        /// </summary>
        /// <param name="motorNumber">The motor number.</param>
        /// <param name="enable">The enable.</param>
        public SetMotorEnabledMessage(byte motorNumber, bool enable)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.MotorNumber = motorNumber;
            this.Enable = enable;
            // The register is fixed. The motor is chosen in the payload.
            this.RegisterAddress = 1024;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetMotorEnabledMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetMotorEnabledMessage(byte[] data)
            : base(data)
        {
            // MotorNumber and Enable are not read back and keep their defaults on instances built
            // from bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="SetMotorEnabledMessage"/> is enable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enable; otherwise, <c>false</c>.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public bool Enable { get; }

        /// <summary>
        /// Gets the motor number.
        /// </summary>
        /// <value>
        /// The motor number.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public byte MotorNumber { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // The motor number comes first, then 1 or 0, so enabling motor 3 sends 03 01.
            this.Payload = new List<byte> { this.MotorNumber, Convert.ToByte(this.Enable) };
        }

        #endregion
    }
}
