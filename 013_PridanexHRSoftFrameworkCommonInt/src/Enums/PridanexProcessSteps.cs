/*
 * Fourteen single-bit step flags in a ushort, occupying bits 0 to 13, with Undefined as the empty
 * set. A step is present when value & step equals step; for example, Place | Inspection is 12.
 * HasFlag(Undefined) is true for every value.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// Flags: steps combine with |, so Solder | Inspection is 5.
    /// </summary>
    [Serializable]
    [Flags]
    public enum PridanexProcessSteps:ushort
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

        Supply = 1 << 8,

        SupplyComponent = 1 << 9,

        Reject = 1 << 10,

        OrientCompAndBoardWithVisionBox = 1 << 11,

        BALLGRID_RECOGNITION = 1 << 12,

        /// <summary>
        /// This is the highest bit in use, 8192, which leaves bits 14 and 15 of the ushort free.
        /// </summary>
        COMPONENT_PARALLEL_PLACE = 1 << 13,
    }
}
