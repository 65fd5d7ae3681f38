using Pridanex.HRSoft.Framework.Device.DeviceControl.Message;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages {
    /// <summary>
    /// Source and destination are CommunicationComponent byte addresses, with HRSoft at 0x00. The
    /// header has its own checksum, carried separately from CheckSumBody.
    /// </summary>
    public interface ISystemControlMessage : IMessage {
        /// <summary>
        /// Gets the checksum of the header
        /// </summary>
        short CheckSumHeader { get; }

        /// <summary>
        /// Gets or sets the destination address
        /// </summary>
        CommunicationComponent DestinationAddress { get; set; }

        /// <summary>
        /// Gets the header
        /// </summary>
        byte[] Header { get; }

        /// <summary>
        /// Gets the length of the header
        /// </summary>
        int HeaderLength { get; }

        /// <summary>
        /// Gets the message kind
        /// </summary>
        MessageKind MessageKind { get; }

        /// <summary>
        /// Gets or set the source address
        /// </summary>
        CommunicationComponent SourceAddress { get; set; }
    }
}
