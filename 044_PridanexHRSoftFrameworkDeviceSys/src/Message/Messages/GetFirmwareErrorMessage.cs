namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Linq;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a get firmware error message
    /// </summary>
    public sealed class GetFirmwareErrorMessage : BaseSystemControlDataMessage
    {
        #region Constants

        /// <summary>
        /// The error size
        /// </summary>
        private const ushort ErrorSize = 16;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GetFirmwareErrorMessage"/> class.
        /// </summary>
        /// <param name="destinationBoard">The destination board.</param>
        /// <param name="errorIndex">Index of the error.</param>
        public GetFirmwareErrorMessage(CommunicationComponent destinationBoard, int errorIndex)
            : base(destinationBoard, FunctionCode.Read)
        {
            this.ErrorIndex = errorIndex;
            // Each error entry occupies 16 register units, so index 3 gives 49664 + 48 = 49712.
            // The ushort cast wraps without an error from index 992 upward, and for negative
            // indices.
            this.RegisterAddress = (ushort)(49664 + (GetFirmwareErrorMessage.ErrorSize * errorIndex));
            // This must equal ErrorSize and the 16-byte length Deserailize requires.
            this.ReadDataCount = 16;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetFirmwareErrorMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public GetFirmwareErrorMessage(byte[] data)
            : base(data)
        {
            this.Deserailize(data);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="GetFirmwareErrorMessage"/> is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        public bool Active { get; private set; }

        /// <summary>
        /// Gets the error identifier.
        /// </summary>
        /// <value>
        /// The error identifier.
        /// </value>
        public int ErrorId { get; private set; }

        /// <summary>
        /// Gets the index of the error.
        /// </summary>
        /// <value>
        /// The index of the error.
        /// </value>
        public int ErrorIndex { get; }

        /// <summary>
        /// Gets the error number.
        /// </summary>
        /// <value>
        /// The error number.
        /// </value>
        public PridanexFwErrorNumber ErrorNumber { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Deserailizes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Any other length leaves ErrorNumber, Active and ErrorId at their defaults.
            if (this.PayloadLength != 16)
            {
                return;
            }

            byte[] message = this.Payload.ToArray();
            // Bytes 0-1 hold the error number and byte 2 the active flag (any nonzero value is
            // true). Bytes 7-10 hold the id. The remaining bytes are not read.
            this.ErrorNumber = (PridanexFwErrorNumber)BitConverter.ToInt16(message, 0);
            this.Active = BitConverter.ToBoolean(message, 2);
            this.ErrorId = BitConverter.ToInt32(message, 7);
        }

        #endregion
    }
}
