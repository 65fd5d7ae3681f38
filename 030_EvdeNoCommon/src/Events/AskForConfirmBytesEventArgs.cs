/*
 * Lets a handler take one message off the buffered bytes by shortening MessageBytes and request an
 * answer through ConfirmBytes.
 */
using System;

namespace EvdeNo.Common.Events
{
    public class AskForConfirmBytesEventArgs : EventArgs
    {
        public AskForConfirmBytesEventArgs(byte[] receivedBytes)
        {
            MessageBytes = receivedBytes;
        }

        public byte[] MessageBytes { get; set; }

        public byte[] ConfirmBytes { get; set; }
    }
}
