/*
 * Holds a motor number and a long acceleration value as a command, mirrored into Parameters slots
 * 0 and 1 so the list matches the properties after each set.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetAcceleration : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// Starts at -1, so a command whose Value is never set carries -1 in slot 1 rather than 0.
        /// </summary>
        private long _value=-1;

        public SetAcceleration() {
            Parameters.Add(_motorNumber);
            Parameters.Add(_value);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                // Slots hold boxed copies, so writing only the field would leave the list stale;
                // the setter updates both.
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
            var newOne = new SetAcceleration();
            newOne.MotorNumber = MotorNumber;
            newOne.Value = Value;
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
