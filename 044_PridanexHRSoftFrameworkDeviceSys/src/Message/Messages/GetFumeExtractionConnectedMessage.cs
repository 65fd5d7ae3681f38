namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Linq;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a get fume extraction connected message
    /// </summary>
    public sealed class GetFumeExtractionConnectedMessage : BaseSystemControlDataMessage
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GetFumeExtractionConnectedMessage"/> class.
        /// </summary>
        public GetFumeExtractionConnectedMessage()
            : base(CommunicationComponent.ControlBoard, FunctionCode.Read)
        {
            this.RegisterAddress = 1049;
            // The reply is a single flag byte.
            this.ReadDataCount = 1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetFumeExtractionConnectedMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public GetFumeExtractionConnectedMessage(byte[] data)
            : base(data)
        {
            this.Deserailize(data);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="GetFumeExtractionConnectedMessage"/> is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if connected; otherwise, <c>false</c>.
        /// </value>
        public bool Connected { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Deserailizes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Any other length or a null payload leaves Connected false, which reads the same as
            // "not connected".
            if (this.PayloadLength != 1 || this.Payload == null)
            {
                return;
            }

            // Any nonzero byte counts as connected.
            this.Connected = Convert.ToBoolean(this.Payload.First());
        }

        #endregion
    }
}
