namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a pixel shift values message
    /// </summary>
    public sealed class PixelShiftValuesMessage : BaseSystemControlDataMessage
    {
        #region Constructors

        /// <summary>
        /// Constructor to write PixelShift values
        /// </summary>
        /// <param name="guidHeatingHead">The guid heating head.</param>
        /// <param name="teleX">The tele x.</param>
        /// <param name="teleY">The tele y.</param>
        /// <param name="wideX">The wide x.</param>
        /// <param name="wideY">The wide y.</param>
        public PixelShiftValuesMessage(IList<byte> guidHeatingHead, float teleX, float teleY, float wideX, float wideY)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            // Writes use register 1072 and reads use register 1088.
            this.RegisterAddress = 1072;
            // The id bytes are stored as given. Their count is not checked here.
            this.GuidHeatingHead = guidHeatingHead;
            this.TeleX = teleX;
            this.TeleY = teleY;
            this.WideX = wideX;
            this.WideY = wideY;
        }

        /// <summary>
        /// Constructor to read PixelShift values
        /// </summary>
        /// <param name="guidHeatingHead">The guid heating head.</param>
        public PixelShiftValuesMessage(IList<byte> guidHeatingHead)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Read)
        {
            this.RegisterAddress = 1088;
            this.GuidHeatingHead = guidHeatingHead;
            // Thirty-two bytes hold four floats followed by the 16 id bytes.
            this.ReadDataCount = 32;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PixelShiftValuesMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public PixelShiftValuesMessage(byte[] data)
            : base(data)
        {
            // The id and the four values are only filled in when the reply passes the length check
            // in Deserailize.
            this.Deserailize(data);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the guid heating head.
        /// </summary>
        /// <value>
        /// The guid heating head.
        /// </value>
        public IList<byte> GuidHeatingHead { get; private set; }

        /// <summary>
        /// Gets the tele x.
        /// </summary>
        /// <value>
        /// The tele x.
        /// </value>
        public float TeleX { get; private set; }

        /// <summary>
        /// Gets the tele y.
        /// </summary>
        /// <value>
        /// The tele y.
        /// </value>
        public float TeleY { get; private set; }

        /// <summary>
        /// Gets the wide x.
        /// </summary>
        /// <value>
        /// The wide x.
        /// </value>
        public float WideX { get; private set; }

        /// <summary>
        /// Gets the wide y.
        /// </summary>
        /// <value>
        /// The wide y.
        /// </value>
        public float WideY { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Deserailizes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // On a wrong length or null payload, the floats stay 0 and GuidHeatingHead stays null.
            if (this.PayloadLength != 32 || this.Payload == null)
            {
                return;
            }

            var message = this.Payload.ToArray();
            // The reply alternates wide and tele values (WideX, TeleX, WideY, TeleY), which is not
            // the constructor parameter order. The id comes last in the reply but first in the
            // request.
            this.WideX = BitConverter.ToSingle(message, 0);
            this.TeleX = BitConverter.ToSingle(message, 4);
            this.WideY = BitConverter.ToSingle(message, 8);
            this.TeleY = BitConverter.ToSingle(message, 12);
            this.GuidHeatingHead = message.Skip(16).Take(16).ToArray();
        }

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            var payloadList = new List<byte>();
            // The id bytes always lead. A read request carries only these bytes, and a null list
            // throws ArgumentNullException here.
            payloadList.AddRange(this.GuidHeatingHead);
            if (this.FunctionCode == FunctionCode.Write)
            {
                // This order must match the reply layout, not the teleX, teleY, wideX, wideY order
                // of the constructor.
                payloadList.AddRange(BitConverter.GetBytes(this.WideX));
                payloadList.AddRange(BitConverter.GetBytes(this.TeleX));
                payloadList.AddRange(BitConverter.GetBytes(this.WideY));
                payloadList.AddRange(BitConverter.GetBytes(this.TeleY));
            }

            this.Payload = payloadList.ToArray();
        }

        #endregion
    }
}
