/*
 * Names the curves a chart can plot, as byte values from Undefined at 0 to UpperPyrometer_pos_4 at
 * 56 with no gaps. Because every member has an explicit number, reordering the list would not
 * change the byte each member stands for.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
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
        /// TC3 is 16, not next to TC2 at 3, so the TC members are not consecutive; TC4 and TC5
        /// follow later at 32 and 33.
        /// </summary>
        TC3  =16,
        HeatingHeadTemperature = 17,
        PipetteTemperature = 18,
        WindingTemperature = 19,
        SensorAT1 = 20,
        SensorAT2 = 21,
        SensorAT3 = 22,
        SensorAT4 = 23,
        SensorAT5 = 24,
        SensorRT1 = 25,
        SensorRT2 = 26,
        SensorRT3 = 27,
        SensorRT4 = 28,
        ZSwitch = 29,
        TSwitch = 30,
        PipetteForce = 31,
        TC4 = 32,
        TC5 = 33,
        U1 = 34,
        Um1 = 35,
        IEx = 36,
        P = 37,
        AirFlow1 = 38,
        AirFlow2 = 39,
        AirFlow3 = 40,
        AirFlow4 = 41,
        VacuumLevel = 42,
        Temperature = 43,
        PowerUp = 44,
        PowerDown = 45,
        /// <summary>
        /// Temperature_Ind1 to Temperature_Ind7 take 46 to 52, and the four UpperPyrometer
        /// positions take 53 to 56.
        /// </summary>
        Temperature_Ind1 = 46,
        Temperature_Ind2 = 47,
        Temperature_Ind3 = 48,
        Temperature_Ind4 = 49,
        Temperature_Ind5 = 50,
        Temperature_Ind6 = 51,
        Temperature_Ind7 = 52,
        UpperPyrometer_pos_1 = 53,
        UpperPyrometer_pos_2 = 54,
        UpperPyrometer_pos_3 = 55,
        UpperPyrometer_pos_4 = 56
    }
}
