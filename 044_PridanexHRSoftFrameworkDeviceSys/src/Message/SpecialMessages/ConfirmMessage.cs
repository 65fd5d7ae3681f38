/*
 * Parses a 9-byte, header-only message from a board into its addresses and ticket number, checks
 * the header CRC, and reports Confirm as its kind.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages
{
	public sealed class ConfirmMessage : BaseSystemControlMessage
	{
		public const int MessageLength = 9;

		public ConfirmMessage(byte[] data) : base(data) => Deserailize(data);

		public override MessageKind MessageKind => MessageKind.Confirm;
	}
}
