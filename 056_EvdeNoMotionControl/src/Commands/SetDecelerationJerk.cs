/*
 * Represents a deceleration jerk setting for one motor. Each setter updates its field and the
 * matching Parameters slot: 0 for the motor and 1 for the value.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetDecelerationJerk : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// The constructor adds this initial -1 to Parameters, so it stays the list's value until
        /// Value is set.
        /// </summary>
        private long _value = -1;

        public SetDecelerationJerk() {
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
            var newOne = new SetDecelerationJerk {
                MotorNumber = MotorNumber,
                Value = Value
            };
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
