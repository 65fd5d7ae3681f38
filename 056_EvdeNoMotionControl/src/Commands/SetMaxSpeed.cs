/*
 * Sets the maximum speed value for one motor, keeping MotorNumber in Parameters slot 0 and the
 * long Value in slot 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetMaxSpeed : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// Starts at -1, so a command built without setting Value carries -1.
        /// </summary>
        private long _value = -1;

        public SetMaxSpeed() {
            Parameters.Add(_motorNumber);
            Parameters.Add(_value);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public long Value {
            get { return _value; }
            set {
                _value = value;
                Parameters[1] = _value;
            }
        }

        public override IPridanexCommand Clone() {
            var newOne = new SetMaxSpeed {
                MotorNumber = MotorNumber,
                Value = Value
            };
            // Base properties are copied onto the clone after its own values.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
