/*
 * Builds and checks the 9-byte header shared by the system-control frames: source, destination, a
 * length byte, a four-byte ticket number and a CRC16 over the first 7 bytes. Serialize writes a
 * header-only frame with length 9, which data-message subclasses extend and then patch.
 * Deserailize checks the length and header checksum and reads the addresses and ticket back. Data,
 * Header, HeaderLength and Length serialize on demand while their backing field is still empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Message;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages
{
	public abstract class BaseSystemControlMessage : BaseMessage, ISystemControlMessage
	{
		protected const int CheckSumLength = 0x02;
		private const int MessageLength = 0x09;

		private IList<byte> _data;
		private byte[] _header;

		protected BaseSystemControlMessage()
		{
			MessageKind = MessageKind.Command;
			SetTicketNumber();
			DestinationAddress = CommunicationComponent.ControlBoard;
			SourceAddress = CommunicationComponent.HRSoft;
			Version = 0x01;
		}

		/// <summary>
		/// Sets only the ticket and addresses; MessageKind and Version keep their defaults.
		/// </summary>
		protected BaseSystemControlMessage(uint ticketNumber, CommunicationComponent destinationBoard)
		{
			TicketNumber = ticketNumber;
			DestinationAddress = destinationBoard;
			SourceAddress = CommunicationComponent.HRSoft;
		}

		protected BaseSystemControlMessage(byte[] data)
		{
		}

		public short CheckSumHeader { get; protected set; }

		public IList<byte> Data
		{
			get
			{
				if (_data == null)
				{
					Serialize();
				}

				return _data;
			}
			protected set => _data = value;
		}

		public CommunicationComponent DestinationAddress { get; set; }
		public byte[] Header
		{
			get
			{
				if (_header == null)
				{
					Serialize();
				}

				return _header;
			}
			private set => _header = value;
		}

		public int HeaderLength
		{
			get
			{
				if (_header == null || _header.Length == 0)
				{
					Serialize();
				}

				return _header.Length;
			}
		}

		public int Length
		{
			get
			{
				if (_data == null || _data.Count == 0)
				{
					Serialize();
				}

				return _data.Count;
			}
		}
		public int MessageId { get; private set; }
		public virtual MessageKind MessageKind { get; protected set; }

		public string Name => GetType().Name;

		public CommunicationComponent SourceAddress { get; set; }
		public virtual int Timeout => 2500;
		public int Version { get; }
		protected byte ReadDataCount { get; set; }

		protected virtual void Deserailize(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", $"The data of the {Name} message can´t be null!");
			}

			if (data.Length < MessageLength)
			{
				throw new InvalidDataException($"The length of {Name} message has to be more than {Length}, current length is {data.Length}!");
			}

			// Byte 2 holds the whole frame length, so any bytes past it are dropped from Data.
			var dataLength = data[0x02];
			Data = data.Take(dataLength).ToArray();
			Header = Data.Take(9).ToArray();
			// The ticket occupies bytes 3-6 and the CRC bytes 7-8, both read in machine byte order
			// by BitConverter.
			CheckSumHeader = BitConverter.ToInt16(data, 7);
			SourceAddress = (CommunicationComponent)data[0x00];
			DestinationAddress = (CommunicationComponent)data[0x01];
			TicketNumber = BitConverter.ToUInt32(data, 3);

			if (Crc16.CreateCrc16(Header, 7) != CheckSumHeader)
			{
				throw new InvalidDataException("Data are corrupted, the Crc16 checksums aren't equal!");
			}
		}

		protected virtual void Serialize()
		{
			var data = new List<byte>
			{
				(byte)SourceAddress,
				(byte)DestinationAddress,
				MessageLength
			};
			// BitConverter writes in machine byte order, matching the reads in Deserailize.
			data.AddRange(BitConverter.GetBytes(TicketNumber));
			CheckSumHeader = Crc16.CreateCrc16(data);
			data.AddRange(BitConverter.GetBytes(CheckSumHeader));
			Data = data;
			// Data keeps the list, which derived Serialize overrides replace, while Header gets
			// its own array copy, which they patch in place.
			Header = data.ToArray();
		}
	}
}
