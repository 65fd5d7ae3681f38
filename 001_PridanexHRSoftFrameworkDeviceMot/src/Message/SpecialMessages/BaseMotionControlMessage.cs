using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Utils.Extensions;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Message;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages
{
    /// <summary>
    /// base message class for all incoming and outgoing messages over Pironex messaging
    /// </summary>
    public abstract class BaseMotionControlMessage : BaseMessage, IMotionControlMessage
    {
        #region Logger

        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion Logger

        /// <summary>
        /// These fields stay null until Serialize or Deserialize fills them. The Data, Header and
        /// Footer getters build the telegram on first read.
        /// </summary>
        private IList<byte> _data;

        private string _footer;
        private string _header;

        #region IIOutMessage

        /// <summary>
        /// Network address for communication
        /// </summary>
        public int Address { get; protected internal set; }

        /// <summary>
        /// Checksum parsed from footer or calculated in serialization
        /// </summary>
        public short CheckSum { get; protected set; }

        /// <summary>
        /// Command, message name
        /// </summary>
        public string CommandType { get; protected internal set; }

        /// <summary>
        /// Data content in message, content are all data between header and footer
        /// </summary>
        public string Content { get; protected set; }

        /// <summary>
        /// Message data bytes
        /// </summary>
        public IList<byte> Data { get { if (_data == null) Serialize(); return _data; } protected set { _data = value; } }

        /// <summary>
        /// Pironex footer (contains checksum)
        /// </summary>
        public string Footer { get { if (_footer == null) Serialize(); return _footer; } protected set { _footer = value; } }

        /// <summary>
        /// PironexHeader (contains ticketnumber and address)
        /// </summary>
        public string Header { get { if (_header == null) Serialize(); return _header; } protected set { _header = value; } }

        /// <summary>
        /// Length of the message data (header, content and footer)
        /// </summary>
        public int Length { get { if (_data == null || _data.Count == 0) Serialize(); return _data.Count; } }

        /// <summary>
        /// MessageId from IMessage is obsolete (uses in pironex TicketNumber)
        /// </summary>
        public int MessageId { get; }

        /// <summary>
        /// Name of the message, which is also the clasname of the message
        /// </summary>
        public string Name { get { return GetType().Name; } }

        /// <summary>
        /// TicketNo parsed from header
        /// </summary>
        uint IMessage.TicketNumber { get { return TicketNumber; } }

        /// <summary>
        /// Timeout defines the timout for the message
        /// </summary>
        public int Timeout { get; protected set; } = 2000;

        /// <summary>
        /// Message type = telegram type
        /// </summary>
        public MessageType Type { get; protected set; }

        /// <summary>
        /// Version of the message
        /// </summary>
        public int Version { get; protected set; } = 1;

        #endregion IIOutMessage

        /// <summary>
        /// Constructor for outgoing telegrams. Derived classes set CommandType and Content
        /// afterwards. Both must be in place before Data, Header, Footer or Length is first read,
        /// because that first read serializes.
        /// </summary>
        protected BaseMotionControlMessage(MotorType motor)
            : base()
        {
            Type = MessageType.Command;
            SetTicketNumber();
            // The numeric MotorType value becomes the address written after the type character. A
            // negative value leaves the address out of the header.
            Address = (int)motor;
        }

        /// <summary>
        /// Constructor for received telegrams. It sets nothing, so each derived byte[] constructor
        /// must call Deserialize itself.
        /// </summary>
        protected BaseMotionControlMessage(byte[] data)
        {
        }

        #region Static

        /// <summary>
        /// Extract ticket number from data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <exception cref="InvalidDataException"></exception>
        public static uint GetTicketNumber(string data)
        {
            // The first '%' digits '%' run holds the ticket, so "%17%..." gives 17. "%%" matches
            // but yields no digits and is rejected. More digits than a uint holds make Convert
            // throw OverflowException.
            var reg = new Regex("%[0-9]*%");
            var result = reg.Match(data);
            if (!result.Success)
                throw new InvalidDataException(string.Format("Could not parse ticket number from data '{0}'", data));
            var number = result.Value.Replace("%", string.Empty);
            if (string.IsNullOrWhiteSpace(number))
                throw new InvalidDataException(string.Format("Could not parse ticket number from data '{0}'", data));
            return Convert.ToUInt32(number);
        }

        #endregion Static

        #region Protected methods

        /// <summary>
        /// Builds pironex footer from checksum
        /// </summary>
        /// <returns></returns>
        protected string BuildsFooter()
        {
            // Writes four upper-case hex digits of the 16-bit checksum, then ']' and a carriage
            // return. For example, 0x1A2B gives "[0x1A2B]\r" and -1 gives "[0xFFFF]\r".
            return string.Format("[0x{0:X4}]\r", CheckSum);
        }

        /// <summary>
        /// Builds pironex ticket number part of the header
        /// </summary>
        /// <returns></returns>
        protected string BuildTickeNumber()
        {
            return string.Format("%{0}%", TicketNumber);
        }

        /// <summary>
        /// Compare the desired and actual checksum
        /// </summary>
        /// <param name="data">The data for checksum calculation</param>
        /// <returns>true - checksum ok, false- checksum wrong</returns>
        protected bool CompareChecksum(byte[] data)
        {
            // Null or empty input throws rather than returning false.
            if (data == null || data.Length == 0)
                throw new ArgumentNullException("data", "Data for checksum calculation can't be null or empty!");
            return CheckSum == Crc16.CreateCrc16(data);
        }

        /// <summary>
        /// Order matters: ParseHeader sets Header and ParseContent sets Content, and the checksum
        /// check inside ParseFooter hashes both. The received bytes are stored last so that the
        /// Data getter never re-serializes a parsed message.
        /// </summary>
        protected virtual void Deserialize(byte[] data)
        {
            var deviceResponse = ConvertExtensions.ToAscii(data);
            ParseHeader(deviceResponse);
            ParseContent(deviceResponse);
            ParseFooter(deviceResponse);
            Data = data.ToList();
        }

        protected virtual void ParseContent(string data)
        {
            // Content is the first run of letters, digits, '_', '=', '.', ',', '+', ':', '|' and
            // '-' that ends at a '['. '%', '$', '!' and '#' are outside this set, so the run
            // cannot reach back into the ticket part.
            var contentMatch = Regex.Match(data, string.Format(@"([\w=.,+_:\|-]*){0}", Regex.Escape("[")));
            if (!contentMatch.Success)
            {
                // If there is no such run, content is empty rather than an error. A missing '[' is
                // reported by ParseFooter.
                Content = string.Empty;
                return;
            }

            // Drops the trailing '[' that ended the match.
            Content = contentMatch.Value.Remove(contentMatch.Value.Length - 1);
        }

        protected virtual void ParseFooter(string data)
        {
            //parse footer from data
            var footerIndex = data.IndexOf("[", StringComparison.Ordinal);

            //test if footer exists
            if (footerIndex < 0)
                throw new InvalidDataException(string.Format("Unable to find footer in data:'{0}'", data));

            //store footer
            Footer = data.Substring(footerIndex);

            //test if footer is valid
            if (!Regex.Match(Footer, "0x[0-9a-fA-F]{4}").Success || !Footer.Contains("]") || !Footer.Contains("\r"))
            {
                throw new InvalidDataException(string.Format("Invalid footer:'{0}'", Footer));
            }

            // A checksum mismatch is only logged; the message is still accepted with the values
            // already parsed.
            try
            {
                ParseCheckSum();
            }
            catch (InvalidDataException)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error(string.Format("Compared Checksums aren't equal! Data:{0}", data));
            }
        }

        /// <summary>
        /// Parses the header
        /// </summary>
        /// <param name="data">The data.</param>
        protected virtual void ParseHeader(string data)
        {
            //parse header from data
            var headerMatch = Regex.Match(data, "[%0-9]*[$|!|#]{1}");
            // The header ends at the first type character. Anything after it, up to '[', is left
            // to ParseContent.
            if (!headerMatch.Success)
                throw new InvalidDataException(string.Format("Unable to find header in data:'{0}'", data));
            Header = headerMatch.Value;

            //parse TicketNumber from header            
            ParseTicketNumber(Header);

            //parse MessageType from header            
            ParseType(data);
        }

        /// <summary>
        /// Extract ticketnumber from header
        /// </summary>
        /// <param name="data"></param>
        protected virtual void ParseTicketNumber(string data)
        {
            TicketNumber = GetTicketNumber(data);
        }

        /// <summary>
        /// The header is ticket, type character and address. For example, ticket 17 and address 3
        /// give "%17%" + type character + "3". The CRC covers the header and content bytes only,
        /// and the footer is appended after it.
        /// </summary>
        protected virtual void Serialize()
        {
            var data = new List<byte>();
            var stringAddress = Convert.ToString(Address);
            if (Address < 0)
                stringAddress = string.Empty;
            //build and deserialize header            
            Header = string.Format("{0}{1}{2}", BuildTickeNumber(), Convert.ToString((char)Type), stringAddress);
            data.AddRange(ConvertExtensions.ToBytes(Header));

            //add content
            if (!string.IsNullOrWhiteSpace(Content))
                data.AddRange(ConvertExtensions.ToBytes(Content));

            //calculate CRC and build footer
            CheckSum = Crc16.CreateCrc16(data);
            Footer = BuildsFooter();
            data.AddRange(ConvertExtensions.ToBytes(Footer));

            // Once Data is set, later changes to Content do not reach it, because the getters only
            // serialize while their field is null.
            Data = data;
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Called only from ParseFooter, after four hex digits were confirmed, so the match always
        /// succeeds. Hex parsing into short keeps the bit pattern: "0xFFFF" gives -1, the same
        /// value BuildsFooter writes as FFFF.
        /// </summary>
        private void ParseCheckSum()
        {
            //extract checksum from footer
            var match = Regex.Match(Footer, "0[x][0-9a-fA-F]{2,4}");

            //test if footer is valid
            if (!match.Success)
                throw new InvalidDataException(string.Format("Unable to find checksum in footer:'{0}'",
                    Footer));

            //store checksum
            CheckSum = short.Parse(match.Value.Substring(2), NumberStyles.HexNumber);

            //calculate CRC from header and content
            var data = new List<byte>();
            // The CRC is recomputed over Header and Content, the same parts that Serialize hashed.
            data.AddRange(ConvertExtensions.ToBytes(Header));
            data.AddRange(ConvertExtensions.ToBytes(Content));

            //test if checksum is ok
            if (!CompareChecksum(data.ToArray()))
            {
                throw new InvalidDataException("Compared Checksums aren't equal!");
            }
        }

        private void ParseType(string data)
        {
            //parse type from data
            var typeMatch = Regex.Match(data, "[$|!|#]");
            if (!typeMatch.Success)
                throw new InvalidDataException(string.Format("Unable to find message type in data:'{0}'", data));

            // The first type character found anywhere in the data is cast to MessageType. The cast
            // does not check that the value is defined.
            Type = (MessageType)Convert.ToChar(typeMatch.Value);
        }

        #endregion Private methods
    }
}
