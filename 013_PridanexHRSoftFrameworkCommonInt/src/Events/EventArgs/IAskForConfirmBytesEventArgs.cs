using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs
{
    /// <summary>
    /// Both properties have setters, so a handler can replace either byte array.
    /// </summary>
    public interface IAskForConfirmBytesEventArgs
    {
        /// <summary>
        /// Get the byte content of the message for debugging
        /// </summary>
        byte[] ConfirmBytes { get; set; }

        /// <summary>
        /// Get the byte content of the message for debugging
        /// </summary>
        byte[] MessageBytes { get; set; }
    }
}
