using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// Byte-backed flags: steps combine with |, so Solder | Inspection is 5.
    /// </summary>
    [Serializable]
    [Flags]
    public enum PridanexProcessSteps:byte
    {
        Undefined = 0,

        Solder = 1 << 0,

        Desolder = 1 << 1,

        Inspection = 1 << 2,

        Place = 1 << 3,

        PreSolderingInspection = 1 << 4, 

        FirstPassYield = 1 << 5,

        Contact = 1 << 6,

        UseLocalSolderInspection = 1 << 7,
    }
}
