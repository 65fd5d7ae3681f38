/*
 * Sets the positioning mode of one motor, with the motor number in Parameters slot 0 and a
 * PositioningModeType in slot 1, each kept in step with its property.
 */
using EvdeNo.Common.Interfaces;
using EvdeNo.MotionControl.Enums;

namespace EvdeNo.MotionControl.Commands {
    public class SetPositioningMode : MotionControlCommand {
        private byte _motorNumber;
        private PositioningModeType _positioningMode;

        public SetPositioningMode() {
            Parameters.Add(_motorNumber);
            // Slot 1 starts at the enum's default value because the field is not initialized.
            Parameters.Add(_positioningMode);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public PositioningModeType PositioningMode {
            get { return _positioningMode; }
            set {
                _positioningMode = value;
                Parameters[1] = _positioningMode;
            }
        }

        public override IPridanexCommand Clone() {
            var newOne = new SetPositioningMode {
                MotorNumber = MotorNumber,
                PositioningMode = PositioningMode
            };
            // Called after the initializer so the base properties are copied too.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
