namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set board mode message
    /// </summary>
    public sealed class SetBoardModeMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetBoardModeMessage"/> class.
        /// </summary>
        /// <param name="boardMode">The board mode.</param>
        /// <param name="destinationBoard">The destination board.</param>
        public SetBoardModeMessage(byte boardMode, CommunicationComponent destinationBoard)
            : base(destinationBoard, FunctionCode.Write)
        {
            this.BoardMode = boardMode;
            // Every destination board uses the same register. The mode byte selects the behaviour.
            this.RegisterAddress = 49152;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetBoardModeMessage"/> class.
        /// </summary>
        /// <param name="boardMode">The board mode.</param>
        /// <param name="destinationBoard">The destination board.</param>
        public SetBoardModeMessage(byte boardMode, short destinationBoard)
            : base((CommunicationComponent)destinationBoard, FunctionCode.Write)
        {
            this.BoardMode = boardMode;
            // The short is cast to CommunicationComponent without a range check.
            this.RegisterAddress = 49152;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetBoardModeMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetBoardModeMessage(byte[] data)
            : base(data)
        {
            // BoardMode is not read back and stays 0 on instances built from bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets the board mode.
        /// </summary>
        /// <value>
        /// The board mode.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public byte BoardMode { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // One byte, passed through unchanged.
            this.Payload = new[] { this.BoardMode };
        }

        #endregion
    }
}
