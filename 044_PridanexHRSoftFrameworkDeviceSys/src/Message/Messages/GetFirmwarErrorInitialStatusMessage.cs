namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a get firmware error initial status message
    /// </summary>
    public sealed class GetFirmwarErrorInitialStatusMessage : BaseSystemControlDataMessage
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GetFirmwarErrorInitialStatusMessage"/> class.
        /// </summary>
        /// <param name="destinationBoard">The destination board.</param>
        public GetFirmwarErrorInitialStatusMessage(CommunicationComponent destinationBoard)
            : base(destinationBoard, FunctionCode.Read)
        {
            this.RegisterAddress = 272;
            // Sixteen bytes yield 128 status flags.
            this.ReadDataCount = 16;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetFirmwarErrorInitialStatusMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public GetFirmwarErrorInitialStatusMessage(byte[] data)
            : base(data)
        {
            this.Deserailize(data);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the inititial error status.
        /// </summary>
        /// <value>
        /// The inititial error status.
        /// </value>
        public List<bool> InititialErrorStatus { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Deserailizes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // On a wrong length or a null payload, InititialErrorStatus stays null, so callers
            // must check it before use.
            if (this.PayloadLength != 16 || this.Payload == null)
            {
                return;
            }

            // BitArray takes the lowest bit of each byte first. Byte 0 bit 0 becomes element 0 and
            // byte 1 bit 0 becomes element 8, so a first byte of 0x05 gives true, false, true,
            // then false.
            var bitArray = new BitArray(this.Payload.ToArray());
            this.InititialErrorStatus = bitArray.Cast<bool>().ToList();
        }

        #endregion
    }
}
