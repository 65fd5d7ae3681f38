using System;
using System.Diagnostics.CodeAnalysis;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// Byte-backed, with Undefined as zero.
    /// </summary>
    [Serializable]
    public enum PridanexChartType : byte
    {
        Undefined = 0,
        IRS = 1,
        TC1 = 2,
        TC2 = 3,
        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        IRTop = 4,
        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        TCHotAir = 5,
        TCChannelEnd = 6,
        TCUSTR = 7,

        BottomLeft = 8,
        BottomCenter = 9,
        BottomRight = 10,
        IRErmitter = 11,

        HotAirOutput = 12,

        ExpectedChart = 13,
        TemperatureDisplay = 14,

        FanRotation = 15,
        /// <summary>
        /// TC3 is 16, not next to TC2. Every value is explicit, so a new member needs an unused
        /// number.
        /// </summary>
        TC3  =16
    }
}
