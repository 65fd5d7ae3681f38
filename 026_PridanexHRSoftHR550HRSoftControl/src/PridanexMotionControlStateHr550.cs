/*
 * Holds the HR550 motion control's connection, initialisation, motor activity, referencing and
 * firmware version values as bindable properties. Every setter is internal, so only this assembly
 * updates the state. Prism's SetProperty raises PropertyChanged only when the new value differs
 * from the stored one, so bindings and PridanexReworkDeviceHr550 see real changes, not repeated
 * writes.
 */
using System;
using Microsoft.Practices.Prism.Mvvm;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

namespace Pridanex.HRSoft.HR550.HRSoftControl
{
    // This file contains the internal motion control states (connection, motors, reference)
    internal sealed class PridanexMotionControlStateHr550 : BindableBase, IPridanexMotionControlState
    {
        #region PRIVATE VARIABLES

        private bool _connected;
        private bool _isHeatingHeadMotorActive;
        private bool _isMotionControlInitialized;
        private bool _isPipetteMotorActive;
        private bool _isReferenced;
        private Version _versionMainController;
        private Version _versionXmosController;

        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The name "Connected" equals the system board state's property name, which is the only
        /// name PridanexReworkDeviceHr550 reacts to.
        /// </summary>
        public bool Connected
        {
            get => _connected;
            internal set => SetProperty(ref _connected, value);
        }

        public bool IsHeatingHeadMotorActive
        {
            get => _isHeatingHeadMotorActive;
            internal set => SetProperty(ref _isHeatingHeadMotorActive, value);
        }

        public bool IsMotionControlInitialized
        {
            get => _isMotionControlInitialized;
            internal set => SetProperty(ref _isMotionControlInitialized, value);
        }

        public bool IsPipetteMotorActive
        {
            get => _isPipetteMotorActive;
            internal set => SetProperty(ref _isPipetteMotorActive, value);
        }

        public bool IsReferenced
        {
            get => _isReferenced;
            internal set => SetProperty(ref _isReferenced, value);
        }

        /// <summary>
        /// Both versions are null until they are first set; Version compares by value, so setting
        /// an equal version again raises no change.
        /// </summary>
        public Version VersionMainController
        {
            get => _versionMainController;
            internal set => SetProperty(ref _versionMainController, value);
        }

        public Version VersionXmosController
        {
            get => _versionXmosController;
            internal set => SetProperty(ref _versionXmosController, value);
        }

        #endregion
    }
}
