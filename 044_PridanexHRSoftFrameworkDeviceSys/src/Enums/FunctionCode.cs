namespace Pridanex.HRSoft.Framework.Device.SystemControl.Enums {
    /// <summary>
    /// Every code ends in 1111. The error variants set the top bit of the matching request: 0x2F to
    /// 0xAF, 0x3F to 0xBF, 0x4F to 0xCF.
    /// </summary>
    public enum FunctionCode : uint {
        /// <summary>
        /// Read request to server
        /// </summary>
        Read = 0x2F,        // 0010_111(1)

        /// <summary>
        /// Normal state event from server; pure event with no confirmation
        /// </summary>
        State = 0x3F,       // 0011_111(1)

        /// <summary>
        /// Write request to server
        /// </summary>
        Write = 0x4F,       // 0100_111(1)

        /// <summary>
        /// Firmware Update done server ==> client
        /// </summary>
        FirmwareUpdateSegmentWritten = 0x5F, // 0101_111(1)

        /// <summary>
        /// Temporary Error occurred during Read
        /// </summary>
        ErrorRead = 0xAF,   // 1010_111(1)

        /// <summary>
        /// Temporary Error occurred during State Send
        /// </summary>
        ErrorState = 0xBF,  // 1011_111(1)

        /// <summary>
        /// Temporary Error occurred during Write
        /// </summary>
        ErrorWrite = 0xCF  // 1100_111(1)
    }
}
