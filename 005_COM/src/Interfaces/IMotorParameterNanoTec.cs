/*
 * Extends IMotorParameter with the NanoTec-specific settings of one axis: a name, current values,
 * limit-switch behaviour, pole pairs and input setup, default and reduced frequencies, ramps, and
 * stepping, reversal, repetition, interrupt and overrun values, all of them integers except the
 * name.
 */
using EvdeNo.MotionControl.Interfaces;

namespace COM.Interfaces
{
    public interface IMotorParameterNanoTec : IMotorParameter
    {
        string Name { get; set; }

        int Current { get; set; }

        int Holdupcurrent { get; set; }

        int TypeLimitSwitch { get; set; }

        int InversPolarity { get; set; }

        int InitBoard { get; set; }

        int PolePairs { get; set; }

        int InputB { get; set; }
     
        int DirectionToLimitSwitch { get; set; }

        int DefaultMinFrequency { get; set; }

        int DefaultMaxFrequency { get; set; }

        int ReducedMaxFrequency { get; set; }

        int DefaultAccelerateRamp { get; set; }

        int DefaultBreakRamp { get; set; }

        int FrequencyToLimitSwitch { get; set; }

        int EndSwitchProperty { get; set; }

        int SingleStep { get; set; }

        int ReversalOffset { get; set; }

        int Repetition { get; set; }

        int Interrupt { get; set; }

        int StepsOverrun { get; set; }

    }
}
