/*
 * Builds and parses system-control data frames: the base class's 9-byte header followed by a body.
 * The body holds destination, function code, body length, a two-byte register address, an optional
 * count or payload section and a two-byte CRC16. Serialize runs the base header first, then
 * UpdateBody, UpdateHeader and UpdateData. That order matters because the header's length byte and
 * checksum depend on the finished body, and Data is header plus body. The Body, BodyLength and
 * Payload getters build the frame on first access, and Deserailize fills the same fields from
 * received bytes and checks the body checksum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages
{
	public abstract class BaseSystemControlDataMessage : BaseSystemControlMessage, ISystemControlDataMessage
	{
		private IList<byte> _body;
		private IList<byte> _payload;

		protected BaseSystemControlDataMessage(CommunicationComponent destinationBoard, FunctionCode functionCode = FunctionCode.Read)
		{
			// Messages built here are always sent from HRSoft, so HRSoft can't also be the
			// destination.
			if (destinationBoard == CommunicationComponent.HRSoft)
			{
				throw new ArgumentException("Destination of message send from HRSoft can't be HRSoft!");
			}

			DestinationAddress = destinationBoard;
			FunctionCode = functionCode;
		}

		protected BaseSystemControlDataMessage(byte[] data) : base(data)
		{
		}

		public IList<byte> Body
		{
			get
			{
				if (_body == null)
				{
					Serialize();
				}

				return _body;
			}
			private set => _body = value;
		}

		public byte BodyLength
		{
			get
			{
				if (_body == null || _body.Count == 0)
				{
					Serialize();
				}

				return (byte)_body.Count;
			}
		}

		public short CheckSumBody { get; private set; }
		public FunctionCode FunctionCode { get; private set; }

		public IList<byte> Payload
		{
			get
			{
				// Rebuilds only while the body has never been built, so a message with an empty
				// payload doesn't reserialize on every read.
				if ((_payload == null || _payload.Count == 0) && _body == null)
				{
					Serialize();
				}

				return _payload;
			}
			protected set => _payload = value;
		}

		public byte PayloadLength
		{
			get
			{
				if (_payload == null)
				{
					return 0;
				}

				return (byte)_payload.Count;
			}
		}

		public virtual ushort RegisterAddress { get; protected set; }

		protected override void Deserailize(byte[] data)
		{
			base.Deserailize(data);
			// The body's length byte sits at offset 2 of the body, right after the header.
			var bodyLength = data[HeaderLength + 2];
			Body = data.Skip(HeaderLength).Take(bodyLength).ToArray();

			DestinationAddress = (CommunicationComponent)Body[0];
			FunctionCode = (FunctionCode)Body[1];
			RegisterAddress = BitConverter.ToUInt16(Body.ToArray(), 3);

			// An 8-byte body is the 6 fixed bytes plus the CRC and has no payload; longer bodies
			// carry the payload length at index 5 and the payload from index 6.
			if (BodyLength > 8)
			{
				var payloadLength = Body[5];
				Payload = Body.Skip(6).Take(payloadLength).ToArray();
			}

			CheckSumBody = BitConverter.ToInt16(Body.ToArray(), BodyLength - CheckSumLength);
			if (Crc16.CreateCrc16(Body.ToArray(), BodyLength - CheckSumLength) != CheckSumBody)
			{
				throw new InvalidDataException("Data are corrupted, the Crc16 checksums aren't equal!");
			}
		}

		protected override void Serialize()
		{
			base.Serialize();
			UpdateBody();
			UpdateHeader();
			UpdateData();
		}

		protected virtual void SerializePayload()
		{
		}

		private void UpdateBody()
		{
			var body = new List<byte>
			{
				(byte)DestinationAddress,
				(byte)FunctionCode,
				0x00
			};

			if (RegisterAddress == 0)
			{
				throw new InvalidDataException("Register address can't be null!");
			}

			body.AddRange(BitConverter.GetBytes(RegisterAddress));

			// Called before the payload checks below so a subclass can set Payload first.
			SerializePayload();

			// Read and State put ReadDataCount where other codes put the payload length; e.g. a
			// Read with count 4 and no payload gives 6 bytes, so body[2] becomes 8.
			if (FunctionCode == FunctionCode.Read || FunctionCode == FunctionCode.State)
			{
				body.Add(ReadDataCount);

				if (PayloadLength != 0)
				{
					body.AddRange(Payload);
				}
			}
			else if (PayloadLength > 0)
			{
				body.Add(PayloadLength);
				body.AddRange(Payload);
			}

			// Replaces the placeholder at index 2 with the final length including the CRC appended
			// next; the CRC then covers this length byte.
			body[0x02] = (byte)((uint)body.Count + CheckSumLength);
			CheckSumBody = Crc16.CreateCrc16(body);
			body.AddRange(BitConverter.GetBytes(CheckSumBody));
			Body = body;
		}

		private void UpdateData()
		{
			var data = new List<byte>();
			data.AddRange(Header);
			data.AddRange(Body);
			Data = data;
		}

		private void UpdateHeader()
		{
			// The header length byte becomes the whole frame length, e.g. 9 + 8 = 17, cut to its
			// low 8 bits by the cast. The header CRC over the first 7 bytes is then recomputed
			// because that byte changed.
			Header[0x02] = (byte)(Header.Length + Body.Count);
			CheckSumHeader = Crc16.CreateCrc16(Header, HeaderLength - CheckSumLength);
			var checkSumBytes = BitConverter.GetBytes(CheckSumHeader);
			Header[7] = checkSumBytes[0];
			Header[8] = checkSumBytes[1];
		}
	}
}
