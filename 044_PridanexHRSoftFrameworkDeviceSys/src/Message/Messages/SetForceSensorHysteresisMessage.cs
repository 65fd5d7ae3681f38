namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set force sensor hysteresis message
    /// </summary>
    public sealed class SetForceSensorHysteresisMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetForceSensorHysteresisMessage"/> class.
        /// </summary>
        /// <param name="hysteresis">The hysteresis.</param>
        public SetForceSensorHysteresisMessage(int hysteresis)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.Hysteresis = hysteresis;
            // The register is fixed. Only the payload varies.
            this.RegisterAddress = 19321;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetForceSensorHysteresisMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetForceSensorHysteresisMessage(byte[] data)
            : base(data)
        {
            // Hysteresis is not read back and stays 0 on instances built from bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets the hysteresis.
        /// </summary>
        /// <value>
        /// The hysteresis.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public int Hysteresis { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // Four bytes in host byte order, so 10 becomes 0A 00 00 00 on a little-endian host.
            this.Payload = BitConverter.GetBytes(this.Hysteresis);
        }

        #endregion
    }
}
