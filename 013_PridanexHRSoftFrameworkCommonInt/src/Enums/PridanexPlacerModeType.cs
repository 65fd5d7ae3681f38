/*
 * Byte-backed placer modes where Drop is 0 and therefore the default.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum PridanexPlacerModeType : byte
    {
        Drop = 0,
        Place = 1
    }
}
