/*
 * Solder states are numbered 0 to 7 implicitly, and Stopped, at 0, is the default value.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexSolderStateType
    {
        Stopped,

        InitialState,

        HeatingPhase1,

        HeatingPhase2,

        HeatingPhase3,

        HoldTemperature,

        Cooling,

        Desolder,
    }
}
