namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set cooler power message
    /// </summary>
    public sealed class SetCoolerPowerMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetCoolerPowerMessage"/> class.
        /// </summary>
        /// <param name="active">if set to <c>true</c> [active].</param>
        public SetCoolerPowerMessage(bool active)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.Active = active;
            // The register is fixed. Only the payload varies.
            this.RegisterAddress = 784;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetCoolerPowerMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetCoolerPowerMessage(byte[] data)
            : base(data)
        {
            // Active is not read back and stays false on instances built from bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="SetCoolerPowerMessage"/> is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public bool Active { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // Two bytes, with the leading byte always 0. Activating sends 00 01 and deactivating
            // sends 00 00.
            this.Payload = new List<byte> { (byte)0, Convert.ToByte(this.Active) };
        }

        #endregion
    }
}
