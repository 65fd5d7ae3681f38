/*
 * Carries a deceleration value for one motor as a command whose Parameters list holds the motor
 * number in slot 0 and the long value in slot 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetDeceleration : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// Starts at -1, and that is the value slot 1 holds while Value is never assigned.
        /// </summary>
        private long _value=-1;

        public SetDeceleration() {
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
            var newOne = new SetDeceleration();
            newOne.MotorNumber = MotorNumber;
            newOne.Value = Value;
            // Copies the base command's properties onto the clone after its own values are set.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
