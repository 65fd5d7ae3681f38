/*
 * Byte-backed phase types numbered 0 to 7. From 2 on, soldering and desoldering variants
 * alternate, with soldering on even values and desoldering on odd ones.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum PridanexTimeZoneType : byte
    {
        InitialTemperature = 0,

        HeatingPhase = 1,

        HeatingPhasePreSoldering = 2,

        HeatingPhasePreDesoldering = 3,

        Soldering = 4,

        Desoldering = 5,

        CoolDownPhaseSoldering = 6,

        CoolDownPhaseDesoldering = 7
    }
}
