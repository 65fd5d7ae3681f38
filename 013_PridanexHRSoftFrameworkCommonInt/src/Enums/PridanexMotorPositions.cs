/*
 * Motor positions are numbered 0 to 2, and NullPosition is the default.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum PridanexMotorPositions
    {
        NullPosition,

        TrayPosition,

        VisionBoxPosition        
    }
}
