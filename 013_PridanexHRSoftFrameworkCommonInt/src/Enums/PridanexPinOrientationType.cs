/*
 * Byte-backed pin corners: the left ones are 0 and 1, and the right ones are 2 and 3.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum PridanexPinOrientationType : byte
    {

        BottomLeft = 0,

        TopLeft = 1,

        BottomRight = 2,

        TopRight = 3

    }
}
