using System;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common
{
    public class PridanexProtocolDataPackage : IDataPackage
    {
        /// <summary>
        /// Copies the first length bytes; a null or shorter stream throws.
        /// </summary>
        public PridanexProtocolDataPackage(byte[] byteStream, int length)
        {
            if (byteStream == null || byteStream.Length < length)
            {
                throw new NotImplementedException("byteStream darf nicht null oder kleiner als length sein.");
            }
            Bytes = new byte[length];
            for (int i = 0; i < length; i++)
                Bytes[i] = byteStream[i];
        }

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// IsValid is true when there is a getter for the current command and the value is right.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// MessageTyp is done when the answer is a protocol-valid done message.
        /// </summary>
        // ReSharper disable once MaximumChainedReferences
        public ProtocolMessageType MessageTyp
        {
            // Checks run in order. Exactly 9 bytes with 9 at index 2 is a confirmation. Above 11
            // bytes: a first byte of 0 marks a command, a byte at index 11 above 160 an error,
            // anything else done. All other lengths, 10 and 11 included, are Undefined.
            get
            {
                //Returns a received confirmation if the third byte is a "9" indicating a confirmation
                //and the length is exactly 9.
                if (Bytes.Length == 9 && Bytes[2] == 9)
                    return ProtocolMessageType.ConfirmMessage;
                if (Bytes.Length > 11)
                {
                    //Returns a command-packet...this should never be a received packet.
                    if (Bytes[0] == 0)
                        return ProtocolMessageType.CommandMessage;
                    if (Bytes[11] > 160)
                        return ProtocolMessageType.ErrorMessage;
                    return ProtocolMessageType.DoneMessage;
                }
                return ProtocolMessageType.Undefined;
            }
        }
    }
}
