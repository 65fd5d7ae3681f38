namespace Pridanex.HRSoft.Framework.Device.MotionControl.Enums
{
    /// <summary>
    /// Defines the possible positioning modes.
    /// </summary>
    public enum PositioningMode
    {
        /// <summary>
        /// Positioning mode is not defined
        /// </summary>
        Undefined = -1,

        /// <summary>
        /// Position will be moved depending on the actual position. Move left or right.
        /// </summary>
        Relative = 1,

        /// <summary>
        /// Move to fix position.
        /// </summary>
        Absolute = 2,

        /// <summary>
        /// Move to zero position and and subsequent move to absolute fix position.
        /// </summary>
        Reference = 4,

        /// <summary>
        /// Continuous rotation with configurable direction.
        /// </summary>
        Revolution = 5
    }
}
