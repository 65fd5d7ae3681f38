/*
 * Commands a backlash value for one motor; MotorNumber and Value are stored in fields and copied
 * into Parameters slots 0 and 1 on every set.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetBacklash : MotionControlCommand {
        private byte _motorNumber;
        private long _value = -1;

        public SetBacklash() {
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
            // The object initializer runs the setters, so the clone's Parameters list is filled
            // the same way as the original's.
            var newOne = new SetBacklash {
                MotorNumber = MotorNumber,
                Value = Value
            };
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
