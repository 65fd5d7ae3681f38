using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Utils;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Protocol
{
    /// <summary>
    /// Parser for SystemControl Messages
    /// </summary>
    public class SystemControlMessageParser
    {
        #region Fields

        /// <summary>
        /// The logger
        /// </summary>
        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Length of the protocol messages header
        /// </summary>
        private readonly int _messageHeaderLength;

        /// <summary>
        /// The position of the message length in the protocol header
        /// </summary>
        private readonly int _messageLengthPos;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new default instance of the <see cref="SystemControlMessageParser" /> class.
        /// </summary>
        public SystemControlMessageParser(int messageHeaderLength = 9, int messageLengthPos = 2)
        {
            // With the defaults, the header is 9 bytes and byte 2 holds the message length. The
            // last two header bytes hold a CRC16 over the bytes before them.
            _messageHeaderLength = messageHeaderLength;
            _messageLengthPos = messageLengthPos;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parses the message from pipe reader.
        /// </summary>
        /// <param name="data">The data to be parsed.</param>
        /// <returns>Returns one parsed message</returns>
        public List<byte> ParseMessageFromStream(List<byte> data)
        {
            // Check if enough data is available to check the message header
            if (data.Count < _messageHeaderLength)
            {
                // Request more data
                return null;
            }

            // Check if message header is valid
            if (ValidateHeader(data.GetRange(0, _messageHeaderLength).ToArray()))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Parse message from data stream: '{ByteArrayHelper.ByteToHex(data)}'");
                }

                // Get message bytes till end of message
                var messageLength = data[_messageLengthPos];
                // The length byte counts the whole message including the header, so one message is
                // at most 255 bytes. For example, length 20 with 25 bytes buffered returns 20 and
                // leaves 5 for the next call.
                if (data.Count >= messageLength)
                {
                    var message = new byte[messageLength];
                    System.Array.Copy(data.ToArray(), message, messageLength);
                    // Consumed bytes are removed from the caller's list in place.
                    data.RemoveRange(0, messageLength);

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Parsed message bytes: '{ByteArrayHelper.ByteToHex(message)}'");
                    }

                    return message.ToList();
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Not possible to parse message from: '{ByteArrayHelper.ByteToHex(data)}'");
                }

                // Request more data
                return null;
            }

            // Search for another protocol message
            if (FindValidBeginning(data))
            {
                // FindValidBeginning has dropped leading bytes, so data now starts with a header
                // whose CRC matches.
                return ParseMessageFromStream(data);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Not possible to parse message from: '{ByteArrayHelper.ByteToHex(data)}'");
            }

            // Request more data
            return null;
        }

        /// <summary>
        /// Finds the valid message beginning from invalid data.
        /// </summary>
        /// <param name="invalidData">The invalid data.</param>
        /// <returns>Returns true if a valid message beginning was found</returns>
        private bool FindValidBeginning(List<byte> invalidData)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Try to find valid message beginning from data stream: '{ByteArrayHelper.ByteToHex(invalidData)}'");
            }

            if (invalidData == null || !invalidData.Any())
            {
                return false;
            }

            // Bytes are dropped one at a time until a header's CRC matches. Fewer than a header's
            // worth of bytes are kept to wait for more data.
            while (invalidData.Count >= _messageHeaderLength)
            {
                if (ValidateHeader(invalidData.Take(_messageHeaderLength).ToArray()))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Found valid message beginning: '{ByteArrayHelper.ByteToHex(invalidData)}'");
                    }

                    return true;
                }

                invalidData.RemoveAt(0);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Don't found valid message beginning");
            }
            
            return false;
        }

        /// <summary>
        /// Validates the header.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <returns></returns>
        private bool ValidateHeader(byte[] header)
        {
            // The CRC is read in machine byte order by BitConverter.
            var messageCrc = System.BitConverter.ToInt16(header, header.Length - sizeof(short));
            var calculatedCode = Crc16.CreateCrc16(header, header.Length - sizeof(short));

            return messageCrc == calculatedCode;
        }

        #endregion
    }
}
