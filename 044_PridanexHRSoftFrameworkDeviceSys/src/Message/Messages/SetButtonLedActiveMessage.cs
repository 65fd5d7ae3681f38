namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set button LED active message
    /// </summary>
    public sealed class SetButtonLedActiveMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetButtonLedActiveMessage"/> class.
        /// </summary>
        /// <param name="led">The led.</param>
        /// <param name="active">if set to <c>true</c> [active].</param> 
        public SetButtonLedActiveMessage(PridanexButtonLedType led, bool active)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.Led = led;
            this.Active = active;
            this.RegisterAddress = 1040;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetButtonLedActiveMessage" /> class
        /// </summary>
        /// <param name="data">package data</param>
        public SetButtonLedActiveMessage(byte[] data)
            : base(data)
        {
            // Led and Active are not read back and keep their defaults on instances built from
            // bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="SetButtonLedActiveMessage" /> is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public bool Active { get; }

        /// <summary>
        /// Gets the led.
        /// </summary> 
        /// <value>
        /// The led.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public PridanexButtonLedType Led { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // Two bytes: the LED enum value cast to a byte, which keeps only the low 8 bits, then
            // 1 for on or 0 for off.
            this.Payload = new List<byte> { (byte)this.Led, Convert.ToByte(this.Active) };
        }

        #endregion
    }
}
