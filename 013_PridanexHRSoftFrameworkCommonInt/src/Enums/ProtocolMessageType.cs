/*
 * Message kinds are numbered 0 to 5 implicitly, so an unset value reads as Undefined.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum ProtocolMessageType
    {
        Undefined,
        CommandMessage,
        ConfirmMessage,
        DoneMessage,
        ErrorMessage,
        FirmwareUpdateSegmentWritenMessage
    }
}
