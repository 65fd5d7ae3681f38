using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Message
{
    /// <summary>
    /// This component is responsible for direct component communication with the message interface
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Encoded message data
        /// </summary>
        IList<byte> Data { get; }

        /// <summary>
        /// Complete length of message (incl. header and data)
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Message type identification
        /// </summary>
        int MessageId { get; }

        /// <summary>
        /// Message type name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Ticket number to identify corresponding response message
        /// </summary>
        uint TicketNumber { get; }

        /// <summary>
        /// Message timeout (in ms)
        /// </summary>
        int Timeout { get; }

        /// <summary>
        /// Message version
        /// </summary>
        int Version { get; }
    }
}
