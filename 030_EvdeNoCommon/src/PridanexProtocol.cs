using EvdeNo.Common.Commands;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.Properties;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace EvdeNo.Common
{

	/// <summary>
	/// Pridanex protocol between pc and pridanex device.
	/// </summary>
	public class PridanexProtocol : IProtocol
	{
		#region Constants, Logger

		#region Constants

		private const byte DEFAULT_SOURCE_ADDRESS = 0;

		private const byte DEFAULT_DESTINATION_ADDRESS = 0;

		private const short DEFAULT_TICKET_NUMBER = -1;

		/// <summary>
		/// DeviceTicket counts the value between 000000 to FFFFFF.
		/// </summary>
		private const int MAX_TICKET_NUMBER = 16777215;

		private const byte DEFAULT_DEVICE_ADDRESS = 0;

		private const byte DEFAULT_FUNCTION_CODE = 0;

		private const ushort DEFAULT_REGISTER_ADDRESS = 0;

		#endregion Constants

		/// <summary>
		/// The logger object.
		/// </summary>
		private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion Constants, Logger

		#region Fields

		/// <summary>
		/// Dict with error codes. Will be used for parsing and getting the hex code as int.
		/// </summary>
		private static Hashtable _errorCodes;

		/// <summary>
		/// Complete array with all protocol bytes as telegram to send.
		/// </summary>
		private byte[] _commandBytes;

		private int _pridanexRegisterAddress;

		private byte _functionCode;

		private byte[] _receiveBytes;

		private int _ticketNumber;

		#endregion Fields

		#region Constructor

		public PridanexProtocol()
		{
			UseTicketNumber = true;
			TicketNumber = DEFAULT_TICKET_NUMBER;

			// The error-code table is static and filled by the first instance. Hashtable.Add
			// throws on a repeated key, so every ProtocolErrorType member needs a distinct numeric
			// value.
			if (_errorCodes == null)
			{
				_errorCodes = new Hashtable();
				foreach (ProtocolErrorType errorType in Enum.GetValues(typeof(ProtocolErrorType)))
				{
					_errorCodes.Add((int)errorType, errorType);
				}
			}
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// ProtocolType Type.
		/// </summary>
		/// <value>
		/// ProtocolType
		/// </value>
		public PridanexProtocolVersionType Version { get; set; }

		/// <summary>
		/// Must be 0
		/// For request from PC to MIU : 0
		/// For answer from MIU to PC : client ticket number * 2
		/// </summary>
		/// <value>
		/// Source address.
		/// </value>
		public byte SourceAddress { get; set; }

		/// <summary>
		/// Must be 0
		/// For request from PC to MIU: deviceId (value not tested, MIU will take only the deviceId)
		/// For answer from MIU to PC: client ticket number * 2 + 1
		/// </summary>
		/// <value>
		/// The address of the pridanex device (destination).
		/// </value>
		public byte DestinationAddress { get; set; }

		/// <summary>
		/// Each PridanexDevice / Type has its own Id.
		/// </summary>
		/// <value>
		/// The id of the device in protocol.
		/// </value>
		public byte DeviceId { get; set; }

		/// <summary>
		/// Type of function. Currently defined are reading and writing of PRIDANEX registers.
		/// + (0x80 if answer)
		/// </summary>
		/// <value>
		/// The type of function.
		/// </value>
		public byte FunctionCode
		{
			get { return this._functionCode; }
			set
			{
				this._functionCode = value;
				// Error depends on both the function code and the register address, so both
				// setters re-evaluate it. The result is consistent whichever of the two is
				// assigned last. Evaluation can raise ErrorOccurred.
				this.Error = this.CheckForErrorCode(this._functionCode);
			}
		}

		/// <summary>
		/// Address of the register to read or write.
		/// </summary>
		/// <value>
		/// The register number.
		/// </value>
		public int PridanexRegisterAddress
		{
			get { return this._pridanexRegisterAddress; }
			set
			{
				this._pridanexRegisterAddress = value;
				this.Error = this.CheckForErrorCode(this._functionCode);
			}
		}

		/// <summary>
		/// Length of the value (byte0 is HB, byte1 is LB)
		/// </summary>
		/// <value>
		/// The length of attached data.
		/// </value>
		public byte DataLength { get; set; }

		/// <summary>
		/// WriteRegister: One or more bytes.
		/// ReadRegister: empty (length = 0)
		/// </summary>
		/// <value>
		/// The payload to study.
		/// </value>
		public byte[] Data { get; set; }

		/// <summary>
		/// Calculated Crc16 checksumme
		/// </summary>
		/// <value>
		/// The checksumme.
		/// </value>
		public short CheckSum
		{
			get { return Crc16(this.CreateTelegrammDataBytes()); }
		}

		/// <summary>
		/// Gets or sets the ticket number. Values above the maximum are wrapped around.
		/// </summary>
		/// <value>
		/// The ticket number.
		/// </value>
		public int TicketNumber
		{
			get { return this._ticketNumber; }
			set
			{
				this._ticketNumber = value;
				// Wraps only once: 16777216 becomes 0 and 16777300 becomes 84. Negative values,
				// including the default -1, are stored unchanged.
				if (this._ticketNumber > MAX_TICKET_NUMBER)
				{
					this._ticketNumber -= MAX_TICKET_NUMBER + 1;
					_logger.Info("TicketNumber was to great. Reduced from " + value + " to " + this._ticketNumber);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the ticket number is used.
		/// </summary>
		/// <value>
		///   <c>true</c> if the ticket number is used; otherwise, <c>false</c>.
		/// </value>
		public bool UseTicketNumber { get; set; }

		/// <summary>
		/// Gets a value indicating whether the protocol holds an error.
		/// </summary>
		/// <value>
		///   <c>true</c> if an error is set; otherwise, <c>false</c>.
		/// </value>
		public bool HasError
		{
			// Undefined means no negative answer was decoded, so it does not count as an error.
			get { return this.Error != null && !object.Equals(this.Error, ProtocolErrorType.Undefined); }
		}

		/// <summary>
		/// Gets the error determined from function code and register address.
		/// </summary>
		/// <value>
		/// The error.
		/// </value>
		public Enum Error { get; private set; }

		#endregion Properties

		#region Events

		/// <summary>
		/// Log-Event for view.
		/// </summary>
		/// <returns>Result</returns>
		public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

		/// <summary>
		/// Raises the <see cref="E:ErrorOccurred" /> event for view updates.
		/// </summary>
		/// <param name="errorType">Type of the error.</param>
		/// <returns>Result</returns>
		public void OnErrorOccurred(Enum errorType)
		{
			if (this.ErrorOccurred != null)
			{
				this.ErrorOccurred(this,
				                   new PridanexErrorEventArgs(new ProtocolErrorDefinition(errorType)));
			}
		}

		#endregion Events

		#region Methods

		/// <summary>
		/// Gets the next complete data package from the given byte stream.
		/// </summary>
		/// <param name="byteStream">The byte stream.</param>
		/// <returns>
		/// The data package or null if the stream does not hold a complete package yet.
		/// </returns>
		public IDataPackage GetNextDataPackage(byte[] byteStream)
		{
			IDataPackage result;
			int headerLength = 0;

			if (this.Version != PridanexProtocolVersionType.BasicVersion)
			{
				headerLength = 9;
				if (byteStream == null || byteStream.Length < headerLength)
				{
					_logger.Debug("byteStream == null OR byteStream.Length < 9");
					return null;
				}

				// Header byte 2 is the length of the whole frame, header included. A shorter
				// stream means more bytes must arrive. Only completeLength bytes are handed to the
				// package, so trailing bytes of a following frame are not part of it.
				int completeLength = byteStream[2];
				if (byteStream.Length < completeLength)
				{
					_logger.Debug("byteStream.Length < completeLength");
					return null;
				}

				// Only the header CRC is checked here, not the telegram CRC. On mismatch the
				// package spans the whole stream, since the length byte of an unverified header
				// cannot be relied on.
				short headerCheckSum = BitConverter.ToInt16(byteStream, 7);
				short testCheckSum = Crc16(byteStream, 7);
				if (headerCheckSum != testCheckSum)
				{
					_logger.Debug("headerCheckSum != testCheckSum");
					return new PridanexProtocolDataPackage(byteStream, byteStream.Length) { IsValid = false };
				}

				return new PridanexProtocolDataPackage(byteStream, completeLength) { IsValid = true };
			}

			// Without a header, byte 2 is the telegram length minus three, so a frame has 3 +
			// byte[2] bytes. Example: byte[2] = 7 gives 10 bytes (device id, function code,
			// length, two register bytes, DataLength, 2 data bytes, 2 CRC bytes).
			int minimumLength = headerLength + 3;
			if (byteStream.Length < minimumLength)
			{
				return null;
			}

			int telegramLength = byteStream[minimumLength - 1];
			if (byteStream.Length < minimumLength + telegramLength)
			{
				return null;
			}

			result = new PridanexProtocolDataPackage(byteStream, minimumLength + telegramLength) { IsValid = true };

			// The CRC is read with BitConverter, matching how CommandBytes writes it. It covers
			// everything but the last two bytes.
			short checkSum = BitConverter.ToInt16(result.Bytes, result.Bytes.Length - 2);
			List<byte> checkSumBytes = new List<byte>(result.Bytes);
			checkSumBytes.RemoveRange(checkSumBytes.Count - 2, 2);
			short calculatedCheckSum = Crc16(checkSumBytes.ToArray());
			if (checkSum != calculatedCheckSum)
			{
				_logger.Debug("The checkSumme=" + checkSum + " from byte-stream are nor equal to calculated checksumme=" + this.CheckSum + ".");
				result.IsValid = false;
			}

			return result;
		}

		/// <summary>
		/// Clone all values to a new PridanexProtocol.
		/// </summary>
		/// <returns>
		/// Result value
		/// </returns>
		public virtual IProtocol Clone()
		{
			// Initializers run in the order written. Version comes first so ReceiveBytes is parsed
			// with the right header layout. ReceiveBytes comes before the other fields because
			// parsing overwrites them, and the explicit copies then win. Data and ReceiveBytes
			// arrays are shared with the original.
			return new PridanexProtocol
			{
				Version = this.Version,
				ReceiveBytes = this.ReceiveBytes,
				SourceAddress = this.SourceAddress,
				DestinationAddress = this.DestinationAddress,
				DeviceId = this.DeviceId,
				FunctionCode = this.FunctionCode,
				PridanexRegisterAddress = this.PridanexRegisterAddress,
				DataLength = this.DataLength,
				Data = this.Data,
				TicketNumber = this.TicketNumber,
				UseTicketNumber = this.UseTicketNumber
			};
		}

		/// <summary>
		/// Creates a new (child) pridanexProtocol for receiving data. Some details were filled from outside.
		/// </summary>
		/// <returns>
		/// A new protocol for receiving from device.
		/// </returns>
		public virtual IProtocol Create(IPridanexCommand command)
		{
			if ((command == null))
			{
				_logger.Error("command was null!");
				this.OnErrorOccurred(ProtocolErrorType.NullParameterNotAllowed);

				return null;
			}
			IProtocol result;

			// FillProtocol is passed this instance, so the returned protocol is this object
			// updated in place, not a new one. It reads register 16 with 4 bytes reserved for the
			// answer.
			if (command is GetFirmwareVersion)
			{
				result = FillProtocol(this,
				                      PridanexProtocolFunctionCodeType.ReadRegister,
				                      16,
				                      4,
				                      null);
			}
			else
			{
				_logger.Error("command.GetType()=" + command.GetType() + " ist unknown!");
				this.OnErrorOccurred(ProtocolErrorType.UnknownCommandType);

				return null;
			}

			return result;
		}

		/// <summary>
		/// Gets the result based on given command.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// Result value
		/// </returns>
		public virtual object GetResult(IPridanexCommand command)
		{
			string result = null;

			if (command is GetFirmwareVersion)
			{
				// A reply other than ReadRegister first yields a raw dump. At least 4 data bytes
				// replace it with the decoded version. Example: data 01 00 2A 01 gives ApiType 1
				// and ApiVersion 298, shown as "2.98". A ReadRegister reply with fewer than 4
				// bytes returns null.
				if (this.FunctionCode != (byte)PridanexProtocolFunctionCodeType.ReadRegister)
				{
					result = "FUNCTIONCODE=" + this.FunctionCode + ", DATA=" + Helper.GetByteArrayToString(Data);
				}
				if (this.Data != null && this.Data.Length >= 4)
				{
					ushort apiType = BitConverter.ToUInt16(this.Data, 0);
					ushort apiVersion = BitConverter.ToUInt16(this.Data, 2);
					result = "ApiType:" + apiType + ", ApiVersion:" + ((float)apiVersion / 100).ToString("N2", CultureInfo.InvariantCulture);
				}
			}
			else
			{
				_logger.Error("command.GetType()=" + command.GetType() + " ist unknown!");
				this.OnErrorOccurred(ProtocolErrorType.UnknownCommandType);

				return null;
			}

			return result;
		}

		/// <summary>
		/// Sets the values / parameters set in given IPridanexCommands to the protocol.
		/// </summary>
		/// <param name="command">The command with values.</param>
		/// <param name="values">The values for ByteData. Same order than represented in xml document.</param>
		/// <returns>
		/// Always true.
		/// </returns>
		public virtual bool SetParameters(IPridanexCommand command, List<object> values)
		{
			// Command and values are ignored; nothing is applied.
			return true;
		}

		#endregion Methods
	    
        #region Getter-Setter

		/// <summary>
		/// Xml representation of the protocol class.
		/// </summary>
		/// <value>
		/// the xml specification as string.
		/// </value>
		public string XmlMessage
		{
			get
			{
				StringBuilder sb = new StringBuilder();

				sb.Append("<PridanexProtocol");
				// Header attributes are written only for a defined version, and ticketNumber only
				// when UseTicketNumber is set. Every value is a number or an enum name.
				if (this.Version != PridanexProtocolVersionType.BasicVersion)
				{
					sb.Append(" version='" + this.Version + "'");
					if (this.UseTicketNumber)
					{
						sb.Append(" ticketNumber='" + this.TicketNumber + "'");
					}
					sb.AppendFormat(" sourceAddress='{0}' destinationAddress='{1}'", this.SourceAddress, this.DestinationAddress);
				}
				sb.Append(">\n");
				sb.Append("  <DeviceId value='" + this.DeviceId + "' />\n");
				sb.Append("  <FunctionCode value='" + this.FunctionCode + "' />\n");
				sb.Append("  <PridanexRegisterAddress value='" + this.PridanexRegisterAddress + "' />\n");
				sb.Append("  <DataLength value='" + this.DataLength + "' />\n");
				if (this.Data != null)
				{
					sb.Append("  <Data>\n");
					foreach (byte data in this.Data)
					{
						sb.Append("    <Byte value='" + data + "' />\n");
					}
					sb.Append("</Data>\n");
				}
				sb.Append("</PridanexProtocol>");

				return sb.ToString();
			}
			set
			{
				// otherwise exception
				try
				{
					XmlDocument doc = new XmlDocument();
					// LoadXml fails before any property is assigned, so a malformed document
					// leaves the instance unchanged. Only XmlException is caught, and it is logged
					// and rethrown.
					doc.LoadXml(value);
					XmlNodeList elements = doc.GetElementsByTagName("PridanexProtocol");
					if (elements.Count > 0)
					{
						XmlNode element = elements[0];

						// A missing version attribute means BasicVersion. The text must match an
						// enum name exactly; anything else keeps the current Version.
						var versionString = GetAttributeValue(element, "version", PridanexProtocolVersionType.BasicVersion.ToString());
						if (Enum.IsDefined(typeof(PridanexProtocolVersionType), versionString))
						{
							this.Version = (PridanexProtocolVersionType)Enum.Parse(typeof(PridanexProtocolVersionType), versionString);
						}

						if (this.Version != PridanexProtocolVersionType.BasicVersion)
						{
							// The ticket is read only while UseTicketNumber is already on. A
							// missing or negative ticket switches it off, so later loads into the
							// same instance skip the ticketNumber attribute.
							if (this.UseTicketNumber)
							{
								this.TicketNumber = GetAttributeValue(element, "ticketNumber", DEFAULT_TICKET_NUMBER);
								if (this.TicketNumber < 0)
								{
									this.UseTicketNumber = false;
								}
							}
							// The byte overload falls back to 0 for values outside 0..255.
							this.SourceAddress = GetAttributeValue(element, "sourceAddress", DEFAULT_SOURCE_ADDRESS);
							this.DestinationAddress = GetAttributeValue(element, "destinationAddress", DEFAULT_DESTINATION_ADDRESS);
						}
						else
						{
							var defaultValue = 0;
							this.TicketNumber = defaultValue;
							this.UseTicketNumber = false;
							this.SourceAddress = (byte)defaultValue;
							this.DestinationAddress = (byte)defaultValue;
						}

						// Absent child elements keep their previous values; nothing is reset
						// first.
						foreach (XmlNode node in element.ChildNodes)
						{
							switch (node.Name)
							{
								case "DeviceId":
									// The int overload is used and the cast keeps the low byte, so
									// 300 becomes 44. Out-of-range values are not rejected here,
									// unlike the address attributes.
									this.DeviceId = (byte)GetAttributeValue(node, "value", (int)DEFAULT_DEVICE_ADDRESS);
									break;
								case "FunctionCode":
									this.FunctionCode = (byte)GetAttributeValue(node, "value", (int)DEFAULT_FUNCTION_CODE);
									break;
								case "PridanexRegisterAddress":
									// The ushort cast keeps the low 16 bits: 70000 becomes 4464.
									this.PridanexRegisterAddress = (ushort)GetAttributeValue(node, "value", DEFAULT_REGISTER_ADDRESS);
									break;
								case "DataLength":
									this.DataLength = (byte)GetAttributeValue(node, "value", 0);
									break;
								case "Data":
									// Only Byte children count, and each value is cast to its low
									// byte like DeviceId.
									this.Data = node.ChildNodes
										.Cast<XmlNode>()
										.Where(byteDataNode => byteDataNode.Name == "Byte")
										.Select(byteDataNode => (byte)GetAttributeValue(byteDataNode, "value", 0))
										.ToArray();
									break;
							}
						}
					}
				}
				catch (XmlException xmlEx)
				{
					_logger.Error(xmlEx.Message, xmlEx);
					throw;
				}
			}
		}
		
		#endregion Getter-Setter
        
        #region Logic

		/// <summary>
		/// Gets the command bytes to send.
		/// </summary>
		/// <value>
		/// The byte stream.
		/// </value>
		public byte[] CommandBytes
		{
			get
			{
				byte[] headerInfo = new byte[] { };
				if (this.Version != PridanexProtocolVersionType.BasicVersion)
				{
					// Header layout: [0] source, [1] destination, [2] total frame length, [3..6]
					// ticket, [7..8] CRC over bytes 0..6. A BasicVersion protocol sends no header at
					// all.
					headerInfo = new byte[9];
					headerInfo[0] = this.SourceAddress;
					headerInfo[1] = this.DestinationAddress;
					byte[] ticketBytes = this.UseTicketNumber ? BitConverter.GetBytes(this.TicketNumber) : new byte[] { 0, 0, 0, 0 };
					// Only 24 bits of the ticket go out because byte 6 is forced to zero. A ticket
					// of -1 with UseTicketNumber on is sent as FF FF FF 00, i.e. 16777215.
					ticketBytes[3] = 0;
					ticketBytes.CopyTo(headerInfo, 3);
				}

				int headerLength = headerInfo.Length;

				byte[] telegramBytes = CreateTelegrammDataBytes();
				int headerAndTelegramLength = headerLength + telegramBytes.Length;

				// CRC over all Data, of this cs protocol type
				byte[] baseTicketCheckSum = BitConverter.GetBytes(Crc16(telegramBytes));
				// The trailing CRC covers only the bytes from DeviceId on, never the header.
				// Example: 4 data bytes give 10 telegram bytes, 2 CRC bytes and 9 header bytes, so
				// 21 in total.
				int commandbytesLength = headerAndTelegramLength + baseTicketCheckSum.Length;

				// Byte 2 can only be filled now, because the total length depends on the telegram
				// and its CRC. It must be written before the header CRC, which covers byte 2. The
				// cast keeps only the low byte.
				if (this.Version != PridanexProtocolVersionType.BasicVersion && headerInfo.Length >= 9)
				{
					// completeLength
					headerInfo[2] = (byte)commandbytesLength;

					// CRC for header
					byte[] headerCheckSum = BitConverter.GetBytes(Crc16(headerInfo, 7));
					headerCheckSum.CopyTo(headerInfo, 7);
				}

				// Rebuilt on every read from the current property values.
				_commandBytes = new byte[commandbytesLength];

				headerInfo.CopyTo(_commandBytes, 0);
				telegramBytes.CopyTo(_commandBytes, headerLength);
				baseTicketCheckSum.CopyTo(_commandBytes, headerAndTelegramLength);

				return _commandBytes;
			}
		}

		/// <summary>
		/// Gets the confirm bytes to send.
		/// The header is sent back with source and destination address swapped
		/// and a fixed total length of 9 bytes.
		/// </summary>
		/// <value>
		/// The confirm bytes, empty if the version is not defined.
		/// </value>
		public byte[] ConfirmBytes
		{
			get
			{
				// Confirm frames are header-only, so without a defined version there is nothing to
				// send.
				if (this.Version == PridanexProtocolVersionType.BasicVersion)
				{
					return new byte[] { };
				}

				byte[] result = new byte[9];

				// Addresses are swapped against the received frame, and the length byte is always
				// 9. The ticket follows the same 24-bit rule as CommandBytes.
				result[0] = this.DestinationAddress;
				result[1] = this.SourceAddress;
				result[2] = (byte)result.Length;
				byte[] ticketBytes = this.UseTicketNumber ? BitConverter.GetBytes(this.TicketNumber) : new byte[] { 0, 0, 0, 0 };
				ticketBytes[3] = 0;
				ticketBytes.CopyTo(result, 3);
				byte[] headerCheckSum = BitConverter.GetBytes(Crc16(result, 7));
				headerCheckSum.CopyTo(result, 7);

				return result;
			}
		}

		/// <summary>
		/// Gets or sets the receive bytes.
		/// Calulates all internal values.
		/// </summary>
		/// <value>
		/// The receive bytes.
		/// </value>
		public byte[] ReceiveBytes
		{
			get { return this._receiveBytes; }
			set
			{
				// Parsing runs before the field is stored. If it throws, _receiveBytes keeps the
				// old array while some properties may already hold new values. Version and
				// UseTicketNumber must be set beforehand, since they select the header layout and
				// ticket handling. Null is stored without parsing.
				if (value != null)
				{
					GetValuesFromByteStream(value);
				}

				this._receiveBytes = value;
			}
		}

		#endregion Logic
		
		#region Helper

		/// <summary>
		/// Determines the type of the error based on given parameters.
		/// </summary>
		/// <param name="functionCode">The function code.</param>
		/// <returns>
		/// The error type
		/// </returns>
		private ProtocolErrorType CheckForErrorCode(byte functionCode)
		{
			ProtocolErrorType result;

			var register = -1;
			// Only the three negative-answer codes carry an error. For them the register address
			// field holds the error code that is looked up in _errorCodes.
			switch (functionCode)
			{
				case (byte)PridanexProtocolFunctionCodeType.ErrorSetOption:
				case (byte)PridanexProtocolFunctionCodeType.ErrorWriteRegister:
				case (byte)PridanexProtocolFunctionCodeType.ErrorReadRegister:
					register = this.PridanexRegisterAddress;
					break;
			}

			if (register < 0)
			{
				result = ProtocolErrorType.Undefined;
			}
			else if (_errorCodes.ContainsKey(register))
			{
				result = (ProtocolErrorType)_errorCodes[register];
			}
			else
			{
				// This runs inside property setters, so assigning FunctionCode or
				// PridanexRegisterAddress can log and raise ErrorOccurred.
				result = ProtocolErrorType.UnknownErrorCode;
				_logger.Error("Unknown ErrorCode: " + register);
				this.OnErrorOccurred(ProtocolErrorType.UnknownErrorCode);
			}

			return result;
		}

		/// <summary>
		/// Fills the values of a protocol with given PridanexCommand parameters.
		/// DestinationAddress of the Protocol will filled with the device id of app.config.
		/// </summary>
		/// <param name="protocol">The protocol, must be a instance of this class.</param>
		/// <param name="functionCode">The function code.</param>
		/// <param name="registerAdress">The register adress.</param>
		/// <param name="dataLength">Length reserved for answer. Should be 0 for ReadCommands.</param>
		/// <param name="data">The data to send.</param>
		/// <returns>The given IProtocol or null if it cant filled.</returns>
		public static IProtocol FillProtocol(IProtocol protocol, PridanexProtocolFunctionCodeType functionCode, int registerAdress, byte dataLength, byte[] data)
		{
			// Any protocol that is not an PridanexProtocol, including null, yields null. Version,
			// ticket and ReceiveBytes are left untouched.
			var result = protocol as PridanexProtocol;
			if (result != null)
			{
				_logger.Debug("Try to set properties.");
				result.SourceAddress = DEFAULT_SOURCE_ADDRESS;
				// DeviceId mirrors the configured destination.
				result.DestinationAddress = Settings.Default.PridanexProtocolDeviceId;
				result.DeviceId = result.DestinationAddress;
				result.FunctionCode = (byte)functionCode;
				result.PridanexRegisterAddress = registerAdress;
				result.DataLength = dataLength;
				result.Data = data;

				_logger.Debug("pridanexProtocol=" + result);
			}

			return result;
		}

		/// <summary>
		/// Gets the value of the XmlAttribute 'value' in device data tags.
		/// </summary>
		/// <param name="xmlNode">The xml node.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>Integer from data tag or default</returns>
		private static int GetAttributeValue(XmlNode xmlNode, string attributeName, int defaultValue)
		{
			int result = defaultValue;

			if ((xmlNode.Attributes != null))
			{
				XmlNode namedItem = xmlNode.Attributes.GetNamedItem(attributeName);

				if ((namedItem != null))
				{
					string attribute = namedItem.InnerText;
					// TryParse writes 0 on failure, so the default is put back. Parsing uses the
					// current culture.
					if (!int.TryParse(attribute, out result))
					{
						result = defaultValue;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the value of the XmlAttribute 'value' in device data tags.
		/// Uses the other function to correct cast byte to int.
		/// </summary>
		/// <param name="xmlNode">The xml node.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="defaultValue">The default value(0..255).</param>
		/// <returns>Byte from data tag or default</returns>
		private static byte GetAttributeValue(XmlNode xmlNode, string attributeName, byte defaultValue)
		{
			var result = GetAttributeValue(xmlNode, attributeName, (int)defaultValue);

			// Out-of-range values fall back to the default instead of being truncated.
			if (result < 0 || result > 255)
			{
				result = defaultValue;
			}

			return (byte)result;
		}

		/// <summary>
		/// Gets the value of the XmlAttribute 'value' in device data tags.
		/// </summary>
		/// <param name="xmlNode">The xml node.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>String from data tag or default</returns>
		private static string GetAttributeValue(XmlNode xmlNode, string attributeName, string defaultValue)
		{
			string result = defaultValue;

			if ((xmlNode.Attributes != null))
			{
				XmlNode namedItem = xmlNode.Attributes.GetNamedItem(attributeName);

				if ((namedItem != null))
				{
					result = namedItem.InnerText;
				}
			}

			return result;
		}
        
        #endregion Helper
        
        #region Private Helper

        /// <summary>
        /// Fills the values of a protocol with given PridanexCommand parameters.
        /// </summary>
        /// <param name="protocol">The protocol, must be a instance of this class.</param>
        /// <param name="destination">The destination address.</param>
        /// <param name="functionCode">The function code.</param>
        /// <param name="registerAdress">The register adress.</param>
        /// <param name="dataLength">Length reserved for answer. Should be 0 for ReadCommands.</param>
        /// <param name="data">The data to send.</param>
        /// <returns>The given IProtocol or null if it cant filled.</returns>
        public static IProtocol FillProtocol(IProtocol protocol, byte destination, PridanexProtocolFunctionCodeType functionCode, int registerAdress, byte dataLength, byte[] data)
        {
	        var result = FillProtocol(protocol, functionCode, registerAdress, dataLength, data) as PridanexProtocol;
            if (result != null)
            {
                // Overwrites the configured device id set by the other overload.
                result.DestinationAddress = destination;
                result.DeviceId = destination;
            }

            return result;
        }

		/// <summary>
		/// Creates the telegramm bytes to study.
		/// Fills the Data.
		/// </summary>
		/// <returns>The from protocol filled studies byte array.</returns>
		private byte[] CreateTelegrammDataBytes()
		{
			// With Data set, the DataLength byte is always present. With Data null, it appears
			// only when DataLength > 0, and no data bytes follow it.
			int packageLength = 5 + (this.Data != null ? this.Data.Length + 1 : this.DataLength > 0 ? 1 : 0);

			// Telegram layout: [0] DeviceId, [1] FunctionCode, [2] length, [3..4] register
			// low/high, [5] DataLength, [6..] Data.
			byte[] protocolByteArray = new byte[packageLength];
			protocolByteArray[0] = this.DeviceId;
			// Byte 2 counts the telegram including its 2 CRC bytes when a version is set, and 3
			// less without one; GetValuesFromByteStream adds the 3 back. Example with 2 data
			// bytes: 10 versioned, 7 unversioned, for 10 telegram bytes either way.
			protocolByteArray[1] = this.FunctionCode;
			// lowbyte + highbyte + dataLength (only when sent) + data + crc + (version ? 3 : 0)
			protocolByteArray[2] = (byte)(packageLength - 3 + 2 + (this.Version != PridanexProtocolVersionType.BasicVersion ? 3 : 0));
			// Only the two low bytes of the int are sent, so addresses above 65535 lose their
			// upper bits.
			byte[] pridanexRegisterAddressBytes = BitConverter.GetBytes(this.PridanexRegisterAddress);
			protocolByteArray[3] = pridanexRegisterAddressBytes[0];
			protocolByteArray[4] = pridanexRegisterAddressBytes[1];

			if (packageLength > 5)
			{
				protocolByteArray[5] = this.DataLength;

				if (this.Data != null && this.Data.Length >= (packageLength - 6))
				{
					for (int index = 6; index < packageLength; index++)
					{
						protocolByteArray[index] = this.Data[index - 6];
					}
				}
			}

			return protocolByteArray;
		}

		/// <summary>
		/// Gets the values from byte stream.
		/// </summary>
		/// <param name="byteStream">The byte stream.</param>
		/// <exception cref="System.ArgumentException">Parameter byteStream should not be null!</exception>
		private void GetValuesFromByteStream(byte[] byteStream)
		{
			if (byteStream == null)
			{
				throw new ArgumentException("Parameter byteStream should not be null!");
			}

			byte length;
			byte headerLength = 0;
			if (this.Version != PridanexProtocolVersionType.BasicVersion)
			{
				// Telegram has header info
				headerLength = 9;

				_logger.Debug("Try to interpret header information. Bytestream=" + Helper.GetByteArrayToString(byteStream));
				if (byteStream.Length < headerLength)
				{
					_logger.Error("ByteStream to short for header.");
					throw new NotImplementedException("ByteStream to short. Must have at least " + headerLength + " bytes or more!");
				}

				this.SourceAddress = byteStream[0];
				this.DestinationAddress = byteStream[1];
				length = byteStream[2];
				// A length mismatch returns without throwing. Only the two addresses have changed
				// by then.
				if (byteStream.Length != length)
				{
					_logger.Error("HeaderInfo: ByteStream has not correct length. totalLength should be " + length);
					return;
				}

				if (this.UseTicketNumber)
				{
					// All four bytes 3..6 are read. Senders zero byte 6, and the setter wraps
					// anything above 24 bits once.
					this.TicketNumber = BitConverter.ToInt32(byteStream, 3);
				}
				else
				{
					this.TicketNumber = DEFAULT_TICKET_NUMBER;
				}
				short headerTicketCheckSum = BitConverter.ToInt16(byteStream, 7);
				short headerTestCheckSum = Crc16(byteStream, 7);
				// A bad header CRC throws, while a bad telegram CRC below is only logged. Ticket
				// and addresses are already overwritten when it throws.
				if (headerTicketCheckSum != headerTestCheckSum)
				{
					_logger.Error("The header checkSum=" + headerTicketCheckSum + " from bytestream are nor equal to calculated checksum=" + headerTestCheckSum + ".");
					throw new NotImplementedException("Header Check-Sum is not correct!");
				}
				_logger.Debug("Header information are: SourceAddress=" + this.SourceAddress + ", DestinationAddress=" + this.DestinationAddress + ", totalLength=" + length + (UseTicketNumber ? ", TicketNumber=" + this.TicketNumber : string.Empty) + ", headerCheckSum=" + headerTicketCheckSum);
			}
			else
			{
				this.SourceAddress = DEFAULT_SOURCE_ADDRESS;
				this.DestinationAddress = DEFAULT_DESTINATION_ADDRESS;
				this.TicketNumber = DEFAULT_TICKET_NUMBER;
			}

			// A stream that is exactly the header is a confirm frame and resets the telegram
			// fields. Without a version the header length is 0, so an empty array does the same.
			if (byteStream.Length == headerLength)
			{
				this.DeviceId = DEFAULT_DEVICE_ADDRESS;
				this.FunctionCode = DEFAULT_FUNCTION_CODE;
				this.PridanexRegisterAddress = DEFAULT_REGISTER_ADDRESS;
				this.DataLength = 0;
				this.Data = null;
			}
			else
			{
				// TelegramHeaderMinValues -> headerLength + 1 deviceId, 1 FunctionType, 1 telegram length, 1 register hb, 1 register lb, 2 check summe
				if (headerLength == 0)
				{
					// Must have at least 7 bytes
					length = 7;
					if (byteStream.Length < length)
					{
						_logger.Error("ByteStream to short.");
						throw new NotImplementedException("ByteStream to short. Must have at least " + length + " bytes or more!");
					}
				}
				this.DeviceId = byteStream[headerLength];
				this.FunctionCode = byteStream[headerLength + 1];
				byte telegramLength = byteStream[headerLength + 2];
				// Adds back the three bytes the unversioned length byte leaves out: 7 becomes 10.
				// The byte addition wraps above 255.
				if (this.Version == PridanexProtocolVersionType.BasicVersion)
				{
					_logger.Debug("Add 3 bytes count to telegramLength.");
					telegramLength += 3;
				}
				length = (byte)(headerLength + telegramLength);
				if (byteStream.Length != length)
				{
					_logger.Error("ByteStream has not correct length. totalLength must be " + length + " and telegramLength must " + telegramLength);
					throw new NotImplementedException("ByteStream to short. Must have " + length + " bytes total length and basic telegramLength must be " + telegramLength + " bytes!");
				}
				// Data
				this.PridanexRegisterAddress = BitConverter.ToUInt16(byteStream, headerLength + 3);
				// Seven telegram bytes hold no DataLength byte; from eight on, byte 5 is
				// DataLength.
				if (telegramLength > 7)
				{
					this.DataLength = byteStream[headerLength + 5];
				}
				else
				{
					this.DataLength = 0;
				}
				// telegramLength = deviceId (1), functioncode (1), telegramlength (1), registeraddress (2), dataLength (1), dataBytes, Checksumme (2) => DataBytes = telegramLength - 8
				var dataBytesCount = length - headerLength - 8;
				// Data bytes are the telegram minus 8, so 10 telegram bytes give 2 data bytes at
				// offsets 6 and 7. Data is null, not empty, when there are none.
				if (dataBytesCount > 0)
				{
					this.Data = new byte[dataBytesCount];
					for (int i = 0; i < dataBytesCount; i++)
					{
						this.Data[i] = byteStream[headerLength + 6 + i];
					}
				}
				else
				{
					this.Data = null;
				}
				// Checksum is checked
				short baseTicketCheckSum = BitConverter.ToInt16(byteStream, byteStream.Length - 2);
				// byteStream enthält nun auch den Dateheader.
				List<byte> checkSumByteStreamList = new List<byte>();
				checkSumByteStreamList.AddRange(byteStream);
				checkSumByteStreamList.RemoveRange(0, headerLength);
				// The telegram CRC covers the bytes after the header except the last two.
				short testCheckSum = Crc16(checkSumByteStreamList.ToArray(), checkSumByteStreamList.Count - 2);
				if (baseTicketCheckSum != testCheckSum)
				{
					_logger.Error("The baseTicketCheckSum=" + baseTicketCheckSum + " from bytestream are nor equal to calculated checksum=" + testCheckSum + ".");
				}
				_logger.Debug("Base ticket information are: DeviceId=" + this.DeviceId + ", FunctionCode=" + this.FunctionCode + ", telegramLength="
				              + telegramLength + "(byteStream[headerLength + 2]=" + byteStream[headerLength + 2] + ")" + ", PridanexRegisterAddress=" + this.PridanexRegisterAddress + ", DataLength=" + this.DataLength + ", Data=" + Helper.GetByteArrayToString(this.Data));
			}
		}

		/// <summary>
		/// Returns string representation.
		/// </summary>
		/// <returns>
		/// Human readable result
		/// </returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			if (this.UseTicketNumber)
			{
				sb.Append("TicketNumber:" + this.TicketNumber + ";");
			}
			sb.Append("DeviceId:[0x" + this.DeviceId.ToString("X2", CultureInfo.InvariantCulture) + "];");
			sb.Append("FunctionCode:[0x" + this.FunctionCode.ToString("X2", CultureInfo.InvariantCulture) + "];");
			sb.Append("PridanexRegisterAddress:[0x" + this.PridanexRegisterAddress.ToString("X2", CultureInfo.InvariantCulture) + "];");
			sb.Append("DataLength:[0x" + this.DataLength.ToString("X2", CultureInfo.InvariantCulture) + "];");
			sb.Append("Data:");
			if (this.Data != null)
			{
				foreach (byte data in this.Data)
				{
					sb.Append("[0x" + data.ToString("X2", CultureInfo.InvariantCulture) + "]");
				}
			}
			else
			{
				sb.Append("<null>");
			}
			sb.Append(";");
			// CheckSum is recomputed from the current properties, not taken from ReceiveBytes.
			sb.Append("CheckSum:[0x" + this.CheckSum.ToString("X2", CultureInfo.InvariantCulture) + "];");

			return sb.ToString();
		}

		#region CRC Calculation

		/// <summary>
		/// Cyclic redundancy checkSumme calculation cs16 type
		/// </summary>
		/// <param name="data">The data for calculation.</param>
		/// <param name="length">The telegram length complete without Crc16 Length</param>
		/// <returns>
		/// Result
		/// </returns>
		/// <exception cref="System.NotImplementedException">Data is null or shorter than length.</exception>
		private static short Crc16(byte[] data, int length)
		{
			// Throws when fewer than length bytes exist. A negative length passes this check,
			// hashes nothing and gives 0.
			if (data == null || data.Length < length)
			{
				throw new NotImplementedException("ToDo: Implementation exception for Crc16 with wrong parameter.");
			}

			List<byte> dataList = new List<byte>();
			for (var index = 0; index < length; index++)
			{
				dataList.Add(data[index]);
			}

			return Crc16(dataList);
		}

		/// <summary>
		/// Cyclic redundancy checkSumme calculation cs16 type
		/// </summary>
		/// <param name="data">The data for calculation.</param>
		/// <returns>
		/// Result
		/// </returns>
		/// <exception cref="System.ArgumentNullException">data</exception>
		private static short Crc16(IEnumerable<byte> data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// MSB-first CRC-16 with polynomial 0x1021, start value 0 and no final XOR. ASCII
			// "123456789" gives 0x31C3, and empty input gives 0.
			short testCrc = 0;
			foreach (byte dataByte in data)
			{
				testCrc = (short)(testCrc ^ (dataByte << 8));
				for (int index = 0; index < 8; index++)
				{
					// Bit 15 is tested with & 0x8000 after the short is widened to int, which
					// still works for negative values. The cast back to short drops the bits
					// shifted above bit 15.
					testCrc = (short)((testCrc & 0x8000) > 0 ? (testCrc << 1 ^ 0x1021) : testCrc << 1);
				}
			}

			return testCrc;
		}
		#endregion CRC Calculation
		
		#endregion Private Helper
	}
}
