namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a firmware internal connection change request
    /// </summary>
    public sealed class SetDeviceInternalConnectionMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetDeviceInternalConnectionMessage"/> class.
        /// </summary>
        /// <param name="destinationBoard">The destination board.</param>
        /// <param name="connect">if set to <c>true</c> [connect].</param>
        public SetDeviceInternalConnectionMessage(CommunicationComponent destinationBoard, bool connect)
            : base(destinationBoard, FunctionCode.Write)
        {
            this.Connect = connect;
            // Every destination board uses the same register. The target is chosen only by
            // destinationBoard.
            this.RegisterAddress = 1120;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetDeviceInternalConnectionMessage"/> class.
        /// </summary>
        /// <param name="destinationBoard">The destination board.</param>
        /// <param name="connect">if set to <c>true</c> [connect].</param>
        public SetDeviceInternalConnectionMessage(short destinationBoard, bool connect)
            : base((CommunicationComponent)destinationBoard, FunctionCode.Write)
        {
            // The short is cast without a check, so values that are not named
            // CommunicationComponent members are accepted as they are.
            this.Connect = connect;
            this.RegisterAddress = 1120;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetDeviceInternalConnectionMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetDeviceInternalConnectionMessage(byte[] data)
            : base(data)
        {
            // Connect is not read from the data and stays false on instances built from bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="SetDeviceInternalConnectionMessage"/> is connect.
        /// </summary>
        /// <value>
        ///   <c>true</c> if connect; otherwise, <c>false</c>.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public bool Connect { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // One byte: 1 connects and 0 disconnects.
            this.Payload = new List<byte> { Convert.ToByte(this.Connect) };
        }

        #endregion
    }
}
