/*
 * Byte-backed distances whose value equals the millimetres in the name: 30 to 60 in 5 mm steps,
 * then 70. A default of 0 matches no member.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum PridanexHeaterHeadPositionType : byte
    {
        
        Distance30mm = 30,

        Distance35mm = 35,

        Distance40mm = 40,

        Distance45mm = 45,

        Distance50mm = 50,

        Distance55mm = 55,

        Distance60mm = 60,

        Distance70mm = 70,
    }
}
