/*
 * Each error code is its request code with bit 0x80 set; for example, ReadRegister 47 (0x2F)
 * becomes ErrorReadRegister 0xAF.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexProtocolFunctionCodeType
    {
        Undefined = 0,

        ReadRegister = 47,

        WriteRegister = 79,

        SetOption = 63,

        ErrorReadRegister = 0xAF,

        ErrorWriteRegister = 0xCF,

        ErrorSetOption = 0xBF

    }
}
