/*
 * Byte-backed pipette kinds numbered 0 to 5 in order, so the stored number is not the size in the
 * name; Pipette3Dot5 is stored as 3.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    using System;

    [Serializable]
    public enum PipetteType : byte
    {
        Pipette1 = 0,

        Pipette2 = 1,

        Pipette3 = 2,

        Pipette3Dot5 = 3,

        Pipette5 = 4,

        Pipette10 = 5
    }
}
