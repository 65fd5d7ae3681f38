/*
 * Serializable motion parameters for two axes, heating head and pipette. Each axis has
 * acceleration, deceleration, jerk, quick stop, speed, park position, pole pair and axis gradient
 * values, and there are shared microstep, step resolution and phase limit values.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.MotionControl
{
    [System.Serializable]
    public class Parameters
    {
        /// <summary>
        /// Acceleration, deceleration and speed values are unsigned, so negative values cannot be
        /// stored, while park positions are signed ints.
        /// </summary>
        public uint AccelerationHeatingHead { get; set; }
        public uint AccelerationJerkHeatingHead { get; set; }
        public uint AccelerationJerkPipette { get; set; }
        public uint AccelerationPipette { get; set; }
        public uint DecelerationHeatingHead { get; set; }
        public uint DecelerationJerkHeatingHead { get; set; }
        public uint DecelerationJerkPipette { get; set; }
        public uint DecelerationPipette { get; set; }
        public double HeatingHeadMotorAxisGradient { get; set; }
        public int HeatingHeadMotorPolepairs { get; set; }
        public int HeatingHeadParkPosition { get; set; }
        public uint HeatingHeadSpeedMax { get; set; }
        public uint HeatingHeadSpeedSlow { get; set; }
        /// <summary>
        /// Held as a short, so values above 32767 cannot be stored.
        /// </summary>
        public short MaxPercentagePhase { get; set; }
        public int MotorMicrosteps { get; set; }
        public double PipetteMotorAxisGradient { get; set; }
        public int PipetteMotorPolepairs { get; set; }
        public int PipetteParkPosition { get; set; }
        public uint PipetteSpeedMax { get; set; }
        public uint PipetteSpeedSlow { get; set; }
        public uint PipetteSpeedVerySlow { get; set; }
        public uint QuickStopDecelerationHeatingHead { get; set; }
        public uint QuickStopDecelerationPipette { get; set; }
        public short StepResolution { get; set; }
    }
}
