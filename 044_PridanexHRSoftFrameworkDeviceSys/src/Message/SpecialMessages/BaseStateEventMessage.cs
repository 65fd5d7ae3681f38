/*
 * Base for requests that set a board's state-event mode through function code State, and writes
 * that mode as the payload during serialization. ReadDataCount, Mode and Interval come from the
 * constructor, and subclasses set RegisterAddress themselves.
 */
using System;
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages
{
	public abstract class BaseStateEventMessage : BaseSystemControlDataMessage
	{
		private const ushort OnChangeEnabled = 0xFF00;
		private const byte OptionLength = 4;

		public BaseStateEventMessage(byte[] data) : base(data)
		{
		}

		public BaseStateEventMessage(CommunicationComponent destinationBoard, byte dataToRead, StateEventMode mode, ushort interval = 1000):
		base(destinationBoard, FunctionCode.State)
		{
			ReadDataCount = dataToRead;
			Mode = mode;
			Interval = interval;
		}

		/// <summary>
		/// Only the mode is set here, so ReadDataCount and Interval stay zero.
		/// </summary>
		public BaseStateEventMessage(CommunicationComponent destinationBoard) : base(destinationBoard, FunctionCode.State)
		{
			Mode = StateEventMode.Disabled;
		}

		public ushort Interval { get; }
		public StateEventMode Mode { get; protected set; }

		protected override void SerializePayload()
		{
			// The payload is the mode byte, the fixed option length 4, then two interval bytes:
			// Interval in Interval mode, 0xFF00 for OnChange, and 0 for any other mode.
			var payload = new List<byte> { (byte)Mode, OptionLength };
			ushort interval = 0;
			switch (Mode)
			{
				case StateEventMode.Interval:
					interval = Interval;
					break;
				case StateEventMode.OnChange:
					interval = OnChangeEnabled;
					break;
			}

			payload.AddRange(BitConverter.GetBytes(interval));
			Payload = payload;
		}
	}
}
