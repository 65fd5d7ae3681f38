/*
 * Vision box positions are numbered 0 to 2, and Undefined, at 0, is the default.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum PridanexVisionBoxPositionType
    {
        Undefined,

        ActivePosition,

        InactivePosition
    }
}
