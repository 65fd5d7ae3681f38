/*
 * Builds the header-only message HRSoft sends to a board to acknowledge its message, reusing that
 * message's ticket number and reporting Acknowledge as its kind.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages
{
	public class AcknowledgeMessage : BaseSystemControlMessage
	{
		public AcknowledgeMessage(uint ticketNumber, CommunicationComponent destinationAddress):
		base(ticketNumber, destinationAddress)
		{
			SourceAddress = CommunicationComponent.HRSoft;
		}

		public override MessageKind MessageKind => MessageKind.Acknowledge;
	}
}
