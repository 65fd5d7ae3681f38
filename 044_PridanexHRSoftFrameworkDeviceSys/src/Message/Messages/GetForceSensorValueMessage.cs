namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Linq;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This class decapsulates a force sensor value change message
    /// </summary>
    public sealed class GetForceSensorValueMessage : BaseSystemControlDataMessage
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GetForceSensorValueMessage"/> class.
        /// </summary>
        public GetForceSensorValueMessage()
            : base(CommunicationComponent.ControlBoard, FunctionCode.Read)
        {
            this.RegisterAddress = 19325;
            // Four bytes hold one Int32 reading.
            this.ReadDataCount = 4;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetForceSensorValueMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public GetForceSensorValueMessage(byte[] data)
            : base(data)
        {
            this.Deserailize(data);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public int Value { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Deserailizes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // A wrong length or null payload leaves Value at 0, the same as a real zero reading.
            if (this.PayloadLength != 4 || this.Payload == null)
            {
                return;
            }

            // The value is decoded in host byte order.
            this.Value = BitConverter.ToInt32(this.Payload.ToArray(), 0);
        }

        #endregion
    }
}
