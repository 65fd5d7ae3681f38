namespace Pridanex.HRSoft.Framework.Device.MotionControl.Enums
{
    /// <summary>
    /// Message Type of the Motion control communication.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Confirm Message
        /// </summary>
        Confirm = 0,
        /// <summary>
        /// Command Message (PC->IMS)
        /// </summary>
        Command = '#',
        /// <summary>
        /// Done Message (IMS->PC)
        /// </summary>
        Done = '$',
        /// <summary>
        /// Error (IMS->PC)
        /// </summary>
        Error = '!'
    }
}
