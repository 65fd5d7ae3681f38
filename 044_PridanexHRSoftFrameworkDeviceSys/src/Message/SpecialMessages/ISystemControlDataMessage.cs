using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages {
    /// <summary>
    /// BodyLength and PayloadLength are bytes, so each can express at most 255. GetBoardIdMessage
    /// only decodes when PayloadLength is exactly 20.
    /// </summary>
    public interface ISystemControlDataMessage : ISystemControlMessage {
        /// <summary>
        /// Gets the body of the message
        /// </summary>
        IList<byte> Body { get; }

        /// <summary>
        /// Gets the length of the body
        /// </summary>
        byte BodyLength { get; }

        /// <summary>
        /// Gets the checksum of the body
        /// </summary>
        short CheckSumBody { get; }

        /// <summary>
        /// Gets the function code
        /// </summary>
        FunctionCode FunctionCode { get; }

        /// <summary>
        /// Gets the payload
        /// </summary>
        IList<byte> Payload { get; }

        /// <summary>
        /// Gets the length of the payload
        /// </summary>
        byte PayloadLength { get; }

        /// <summary>
        /// Gets the register address
        /// </summary>
        ushort RegisterAddress { get; }
    }
}
