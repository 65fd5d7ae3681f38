/*
 * Byte-backed sensor kinds numbered 0 to 8, with IRS at 0 and None at 8, so the default value is
 * IRS rather than None.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    using System;

    [Serializable]
    public enum PridanexSensorType : byte
    {
        IRS = 0,
        TC1 = 1,
        TC2 = 2,
        TC3 = 3,
        TC4 = 4,
        Output = 5,
        TcBoardSensor = 6,
        Extern = 7,
        None = 8
    }
}
