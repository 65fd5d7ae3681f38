/*
 * Sets the limit-switch maximum distance for one motor. The motor number sits in Parameters slot 0
 * and the long value, -1 until assigned, sits in slot 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetLimitSwitchMaxDistance : MotionControlCommand {
        private byte _motorNumber;
        private long _value = -1;

        public SetLimitSwitchMaxDistance() {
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
            var newOne = new SetLimitSwitchMaxDistance {
                MotorNumber = MotorNumber,
                Value = Value
            };
            // Base properties are copied only after the initializer has set MotorNumber and Value
            // on the clone.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
