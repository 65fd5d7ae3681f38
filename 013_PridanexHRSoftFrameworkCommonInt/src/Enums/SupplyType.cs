/*
 * Byte-backed supply sources numbered 0 to 4, so an unset value reads as FromTray.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum SupplyType : byte
    {
        FromTray = 0,
        FromBoard = 0x01,
        Tape = 0x02,
        Pallet = 0x03,
        HotAir = 0x04,
    }
}
