/*
 * Sets the minimum speed value for one motor. Each setter updates both its field and its
 * Parameters slot: 0 for the motor and 1 for the value.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetMinSpeed : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// Stays -1 until Value is assigned, both here and in slot 1.
        /// </summary>
        private long _value = -1;

        public SetMinSpeed() {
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
            var newOne = new SetMinSpeed {
                MotorNumber = MotorNumber,
                Value = Value
            };
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
