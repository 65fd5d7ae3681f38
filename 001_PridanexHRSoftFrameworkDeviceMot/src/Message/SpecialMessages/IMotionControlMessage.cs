using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages
{
    /// <summary>
    /// Schnittstelle für die Motion Control Nachrichten.
    /// </summary>
    public interface IMotionControlMessage : Pridanex.HRSoft.Framework.Device.DeviceControl.Message.IMessage
    {
        /// <summary>
        /// Gets the address of the receiver.
        /// </summary>
        int Address { get; }

        /// <summary>
        /// Gets the check sum.
        /// </summary>
        short CheckSum { get; }

        /// <summary>
        /// Gets the type of the command.
        /// </summary>
        string CommandType { get; }

        /// <summary>
        /// Gets the content.
        /// </summary>
        string Content { get; }

        /// <summary>
        /// Gets the footer.
        /// </summary>
        string Footer { get; }

        /// <summary>
        /// Gets the header.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        MessageType Type { get; }
    }
}
