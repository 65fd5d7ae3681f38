/*
 * Wraps an acceleration jerk value for one motor as a two-slot command: the motor number at
 * Parameters[0] and the long value at Parameters[1].
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetAccelerationJerk : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// The default of -1 is what slot 1 holds until Value is assigned.
        /// </summary>
        private long _value = -1;

        public SetAccelerationJerk() {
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
            var newOne = new SetAccelerationJerk();
            newOne.MotorNumber = MotorNumber;
            newOne.Value = Value;
            // Called after the setters so the copy also takes the base command's own properties.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
