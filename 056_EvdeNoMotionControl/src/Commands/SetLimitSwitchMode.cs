/*
 * Configures the modes of two limit switches of one motor for reference runs and for normal
 * operation, as a five-slot Parameters list. Each setter writes its field and a fixed slot, and
 * Clone rebuilds all five values through those setters before copying the base properties.
 */
using EvdeNo.Common.Interfaces;
using EvdeNo.MotionControl.Enums;

namespace EvdeNo.MotionControl.Commands {
    public class SetLimitSwitchMode : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// The fields are declared in a different order from the slots; the constructor sets the
        /// slot order.
        /// </summary>
        private LimitSwitchModeType _switchOneForNormalMode;
        private LimitSwitchModeType _switchOneForReferenzMode;
        private LimitSwitchModeType _switchTwoForNormalMode;
        private LimitSwitchModeType _switchTwoForReferenzMode;

        public SetLimitSwitchMode() {
            // Slot order is 0 for the motor, 1 for switch one reference, 2 for switch two
            // reference, 3 for switch one normal and 4 for switch two normal. Setting
            // SwitchOneForNormalMode, for example, writes slot 3.
            Parameters.Add(_motorNumber);
            Parameters.Add(_switchOneForReferenzMode);
            Parameters.Add(_switchTwoForReferenzMode);
            Parameters.Add(_switchOneForNormalMode);
            // All four switch slots start at the LimitSwitchModeType default, because the fields
            // are not initialized.
            Parameters.Add(_switchTwoForNormalMode);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public LimitSwitchModeType SwitchOneForReferenzMode {
            get { return _switchOneForReferenzMode; }
            set {
                _switchOneForReferenzMode = value;
                Parameters[1] = _switchOneForReferenzMode;
            }
        }

        public LimitSwitchModeType SwitchTwoForReferenzMode {
            get { return _switchTwoForReferenzMode; }
            set {
                _switchTwoForReferenzMode = value;
                Parameters[2] = _switchTwoForReferenzMode;
            }
        }

        public LimitSwitchModeType SwitchOneForNormalMode {
            get { return _switchOneForNormalMode; }
            set {
                _switchOneForNormalMode = value;
                Parameters[3] = _switchOneForNormalMode;
            }
        }

        public LimitSwitchModeType SwitchTwoForNormalMode {
            get { return _switchTwoForNormalMode; }
            set {
                _switchTwoForNormalMode = value;
                Parameters[4] = _switchTwoForNormalMode;
            }
        }

        public override IPridanexCommand Clone() {
            // The order of assignment here does not matter, since each setter writes its own slot.
            var newOne = new SetLimitSwitchMode {
                MotorNumber = MotorNumber,
                SwitchOneForReferenzMode = SwitchOneForReferenzMode,
                SwitchTwoForReferenzMode = SwitchTwoForReferenzMode,
                SwitchOneForNormalMode = SwitchOneForNormalMode,
                SwitchTwoForNormalMode = SwitchTwoForNormalMode
            };
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
