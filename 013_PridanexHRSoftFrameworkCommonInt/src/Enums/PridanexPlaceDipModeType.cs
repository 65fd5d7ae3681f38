/*
 * Byte-backed modes that start at 1, so a zeroed value matches no member.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum PridanexPlaceDipModeType : byte
    {

        None = 1,

        Dip = 2,

        Print = 3
    }
}
