namespace Pridanex.HRSoft.Framework.Device.SystemControl.Enums {
    /// <summary>
    /// Confirm carries both read and write replies. Value 0x0002 has no member.
    /// </summary>
    public enum MessageKind : ushort {
        /// <summary>
        /// command message, depending on other field it is a command to write or to read from device.
        /// </summary>
        Command = 0x0000,

        /// <summary>
        /// response message with read or write answer from device. Contains the result specific data.
        /// </summary>
        Confirm = 0x0001,

        /// <summary>
        /// Work done Notification
        /// </summary>
        Done = 0x0003,

        /// <summary>
        /// The K3 has received the segment from the HRJet border
        /// </summary>
        Acknowledge = 0x0004,
    }
}
