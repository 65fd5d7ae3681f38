/*
 * Sets the control mode of one motor, storing the motor number and a ControlModeType in Parameters
 * slots 0 and 1 alongside matching fields.
 */
using EvdeNo.Common.Interfaces;
using EvdeNo.MotionControl.Enums;

namespace EvdeNo.MotionControl.Commands {
    public class SetControlMode : MotionControlCommand {
        private ControlModeType _controlMode;
        private byte _motorNumber;

        public SetControlMode() {
            Parameters.Add(_motorNumber);
            // Slot 1 starts as ControlModeType.Undefined, set here directly. The field keeps the
            // enum's default until ControlMode is assigned.
            Parameters.Add(ControlModeType.Undefined);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public ControlModeType ControlMode {
            get { return _controlMode; }
            set {
                _controlMode = value;
                Parameters[1] = _controlMode;
            }
        }

        public override IPridanexCommand Clone() {
            var newOne = new SetControlMode();
            newOne.MotorNumber = MotorNumber;
            newOne.ControlMode = ControlMode;
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
