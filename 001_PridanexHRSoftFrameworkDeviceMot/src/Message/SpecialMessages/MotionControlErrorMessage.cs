using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Pridanex.HRSoft.Framework.Common.Utils.Extensions;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages
{
    /// <summary>
    /// The error message class.
    /// </summary>
    public sealed class MotionControlErrorMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlErrorMessage"/> class.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        public MotionControlErrorMessage(byte[] data)
            : base(data)
        {
            this.Type = MessageType.Error;
            this.Version = 1;

            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException(
                    "data", 
                    string.Format(
                        "The data of the {0} message can´t be null or empty!", 
                        typeof(BaseMotionControlMessage).Name));
            }

            this.Deserialize(data);
        }

        /// <summary>
        /// Gets the error which has occured in the machine.
        /// </summary>
        public PironexErrorType Error { get; private set; }

        /// <summary>
        /// Gets a value indicating whether is the error assigned to an message.
        /// </summary>
        public bool IsErrorAssignedToMessage { get; private set; }

        /// <summary>
        /// Deserialize the machine message, and calls the parse methods to get all informations from the machine message.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        /// <exception cref="InvalidDataException">
        /// If the checksum is invalid.
        /// </exception>
        protected override void Deserialize(byte[] data)
        {
            var dataString = data.ToAscii();

            // Order matters: the checksum value comes from ParseErrorAndCheckSum, and ParseMessage
            // fills the Header and Content that the checksum below covers.
            this.ParseHeader(dataString);
            this.ParseErrorAndCheckSum(dataString);
            this.ParseMessage(dataString);

            this.Data = data.ToList();
            var messageRange = new System.Collections.Generic.List<byte>();
            // The checksum covers Header and Content, with Header ending in the ',' that
            // ParseMessage restores.
            messageRange.AddRange(Header.ToBytes());
            messageRange.AddRange(Content.ToBytes());

            // A mismatch throws, so the frame never reaches a waiting command.
            if (!this.CompareChecksum(messageRange.ToArray()))
            {
                throw new InvalidDataException("Compared checksums aren't equal!");
            }
        }

        /// <summary>
        /// Parses the message header.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        protected override void ParseHeader(string data)
        {
            // Header is not set here; ParseMessage sets it later.
            this.ParseTicketNumber(data);
            this.ParseAddress(data);
        }

        /// <summary>
        /// Parses the ticket number.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        /// <remarks>
        /// This overrided function removes the "%" display the on end of the ticket number.
        /// </remarks>
        protected override void ParseTicketNumber(string data)
        {
            // The ticket must sit between two '%' signs, so "%15%" gives 15. Without one, the
            // ticket is 0 and the error counts as not tied to any command.
            Match match = Regex.Match(data, @"%[0-9]*%");
            if (!match.Success)
            {
                this.TicketNumber = 0;
                this.IsErrorAssignedToMessage = false;
                return;
            }

            this.TicketNumber = Convert.ToUInt32(match.Value.Replace("%", string.Empty));
            this.IsErrorAssignedToMessage = true;
        }

        /// <summary>
        /// Parses the message address.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        private void ParseAddress(string data)
        {
            // The address sits between '!' and the first ','; "!2," gives 2. A frame without it
            // throws.
            Match match = Regex.Match(data, @"![0-9]{1,3},");
            if (!match.Success)
            {
                throw new InvalidDataException(string.Format("Unable to find motor address in data:'{0}'", data));
            }

            this.Address = Convert.ToInt32(match.Value.Replace("!", string.Empty).Replace(",", string.Empty));
        }

        /// <summary>
        /// Parses the error codes from the machine message.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        /// <exception cref="InvalidDataException">
        /// Could not find error number and Crc16 checksum in data.
        /// 
        /// Could not find error number in data.
        /// </exception>
        private void ParseErrorAndCheckSum(string data)
        {
            // Exactly two "0x" values with four lowercase hex digits are required: the first is
            // the error code and the second the CRC16 checksum. Upper-case hex digits do not
            // match.
            MatchCollection matches = Regex.Matches(data, @"0x[a-f0-9]{4}");
            if (matches.Count != 2)
            {
                throw new InvalidDataException(string.Format("Could not find error number and Crc16 checksum in data: '{0}'", data));
            }

            PironexErrorType errorType;
            // The code is read as a signed 16-bit value, so "0x001a" becomes 26 and "0xffff"
            // becomes -1. That value's decimal text is then looked up in PironexErrorType.
            if (!Enum.TryParse(Int16.Parse(matches[0].Value.Substring(2), NumberStyles.HexNumber).ToString(), out errorType))
            {
                throw new InvalidDataException(string.Format("Could not find error number: '{0}'in data '{1}'", matches[0].Value, data));
            }

            Error = errorType;
            // The checksum is signed as well: "0x8001" is stored as -32767.
            CheckSum = Int16.Parse(matches[1].Value.Substring(2), NumberStyles.HexNumber);
        }

        /// <summary>
        /// Parses the machine message.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        /// <exception cref="InvalidDataException">
        /// Could not find all parts (Header,Content,Footer).
        /// </exception>
        private void ParseMessage(string data)
        {
            // The frame must split into exactly three parts, so the content may hold no ',' or
            // '['. Header and Footer get their separators back so the header bytes match what the
            // checksum covers.
            var messages = data.Split(new[] { ',', '[' });
            if (messages.Length != 3)
            {
                throw new InvalidDataException(string.Format("Could not find all parts (Header,Content,Footer), count of found parts: '{0}' in data '{1}'", messages.Length, data));
            }

            Header = string.Format("{0},", messages[0]);
            Content = messages[1];
            Footer = string.Format("[{0}", messages[2]);
        }
    }
}
