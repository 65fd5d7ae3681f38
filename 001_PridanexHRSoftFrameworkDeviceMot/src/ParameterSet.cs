using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.MotionControl
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The parameter set used to move axis.
    /// </summary>
    public class ParameterSet
    {
        #region properties

        /// <summary>
        /// The acceleration.
        /// </summary>
        public uint Acceleration { get; set; }

        /// <summary>
        /// The acceleration jerk.
        /// </summary>
        public uint AccelerationJerk { get; set; }

        /// <summary>
        /// The deceleration.
        /// </summary>
        public uint Deceleration { get; set; }

        /// <summary>
        /// The deceleration jerk.
        /// </summary>
        public uint DecelerationJerk { get; set; }

        /// <summary>
        /// The direction of rotation clockwise.
        /// </summary>
        public bool DirectionOfRotationClockwise { get; set; }

        /// <summary>
        /// The max speed.
        /// </summary>
        public uint MaxSpeed { get; set; }

        /// <summary>
        /// The min speed.
        /// </summary>
        public uint MinSpeed { get; set; }

        /// <summary>
        /// The positioning mode.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "Reviewed. This is a valid identifer.")]
        public PositioningMode PositioningMode { get; set; }

        /// <summary>
        /// The quick stop deceleration.
        /// </summary>
        public uint QuickStopDeceleration { get; set; }

        /// <summary>
        /// The quick stop deceleration jerk.
        /// </summary>
        public uint QuickStopDecelerationJerk { get; set; }

        /// <summary>
        /// The target position.
        /// </summary>
        public int TargetPosition { get; set; }

        #endregion
    }
}
