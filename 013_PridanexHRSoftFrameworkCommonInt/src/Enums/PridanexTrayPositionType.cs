/*
 * Tray positions are numbered 0 to 3 implicitly, and Undefined, at 0, is the default.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum PridanexTrayPositionType
    {

        Undefined,

        Center,

        LeftTrayInCenter,

        RightTrayInCenter
    }
}
