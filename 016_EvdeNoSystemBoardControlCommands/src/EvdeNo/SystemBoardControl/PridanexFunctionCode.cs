namespace EvdeNo.SystemBoardControl
{
    /// <summary>
    /// Function codes of packages the system board sends on its own.
    /// </summary>
    public static class PridanexFunctionCode
    {
        /// <summary>
        /// Info event of a switched-on info state; arrives with the read code 0x2F and the ticket of
        /// the Set*InfoState command.
        /// </summary>
        public const byte InfoEvent = 0x2F;
    }
}
