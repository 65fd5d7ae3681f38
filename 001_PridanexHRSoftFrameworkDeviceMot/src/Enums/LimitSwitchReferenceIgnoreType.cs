using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Enums
{
    /// <summary>
    /// Type of ignoring of limit switch at referencing movement
    /// </summary>
    public enum LimitSwitchReferenceIgnoreType : byte
    {
        /// <summary>
        /// Stop on both limit switches active
        /// </summary>
        BothSwitchActive = 0,
        /// <summary>
        /// Ignore limit switch 1
        /// </summary>
        IgnoreSwitch1 = 1,
        /// <summary>
        /// Ignore limit switch 2
        /// </summary>
        IgnoreSwitch2 = 2
    }
}
