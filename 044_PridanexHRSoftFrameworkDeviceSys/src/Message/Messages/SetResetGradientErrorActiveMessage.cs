namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set reset gradient error active message
    /// </summary>
    public sealed class SetResetGradientErrorActiveMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetResetGradientErrorActiveMessage"/> class.
        /// </summary>
        public SetResetGradientErrorActiveMessage()
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            // This is sent as a command, and takes no argument from the caller.
            this.MessageKind = MessageKind.Command;
            this.RegisterAddress = 1125;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetResetGradientErrorActiveMessage" /> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetResetGradientErrorActiveMessage(byte[] data)
            : base(data)
        {
            this.Deserailize(data);
        }

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // The payload is always the single byte 1. There is no way to send any other value.
            this.Payload = new List<byte> { (byte)1 };
        }
    }
}
