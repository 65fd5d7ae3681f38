/*
 * Function codes matching FunctionCode except the firmware-update code; each error code is its
 * base code with the top bit set, e.g. 0x2F to 0xAF.
 */
namespace Pridanex.HRSoft.Framework.Device.SystemControl.Enums {
    /// <summary>
    /// Function Code are the same
    /// </summary>
    public enum ProtocolFunctionCode {
        Read = 0x2F, // 0010_111(1)

        Write = 0x4F, // 0100_111(1)

        State = 0x3F, // 0011_111(1)

        ErrorRead = 0xAF, // 1010_111(1)

        ErrorWrite = 0xCF, // 1100_111(1)

        ErrorState = 0xBF // 1011_111(1)
    }
}
