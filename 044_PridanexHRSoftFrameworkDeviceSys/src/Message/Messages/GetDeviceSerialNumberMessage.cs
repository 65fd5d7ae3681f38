namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Linq;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a get device serial number message
    /// </summary>
    public sealed class GetDeviceSerialNumberMessage : BaseSystemControlDataMessage
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDeviceSerialNumberMessage"/> class.
        /// </summary>
        public GetDeviceSerialNumberMessage()
            : base(CommunicationComponent.ControlBoard, FunctionCode.Read)
        {
            this.RegisterAddress = 632;
            // Four bytes hold one Int32 serial.
            this.ReadDataCount = 4;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDeviceSerialNumberMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public GetDeviceSerialNumberMessage(byte[] data)
            : base(data)
        {
            this.Deserailize(data);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the serial.
        /// </summary>
        /// <value>
        /// The serial.
        /// </value>
        public string Serial { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Deserailizes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // A missing payload or one under four bytes leaves Serial null. The serial is the
            // decimal text of the signed value, so 39 30 00 00 gives "12345" and a negative value
            // gets a minus sign.
            if (this.Payload == null)
            {
                return;
            }

            byte[] payload = this.Payload.ToArray();
            if (payload.Length < 4)
            {
                return;
            }

            this.Serial = BitConverter.ToInt32(payload, 0).ToString();
        }

        #endregion
    }
}
