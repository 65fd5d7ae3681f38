namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The <see cref="IPridanexMotionControlState"/> interface definition with the members and properties modelling the state of checks for machine.
    /// </summary>
    public interface IPridanexMotionControlState : INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether <see cref="IPridanexMotionControlState"/> is connected so the following members and properties contain actuel data.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Gets a value indicating whether Heating head control motor is active.
        /// </summary>
        bool IsHeatingHeadMotorActive { get; }

        /// <summary>
        /// Gets a value indicating whether vacuum control motor is active.
        /// </summary>
        bool IsPipetteMotorActive { get; }

        /// <summary>
        /// Gets a value indicating whether the machine is referenced.
        /// </summary>
        bool IsReferenced { get; }

        /// <summary>
        /// Gets the version of the main teensy controller.
        /// </summary>
        Version VersionMainController { get; }

        /// <summary>
        /// Gets the version of the xmos main controller.
        /// </summary>
        Version VersionXmosController { get; }
        #endregion
        /// <summary>
        /// Gets a value indicating whether the motion control is initialized. It is declared apart
        /// from Connected, so neither flag can be taken to imply the other; callers that need both
        /// a live connection and initialized motion control should check both values.
        /// </summary>
        bool IsMotionControlInitialized { get; }
    }
}
