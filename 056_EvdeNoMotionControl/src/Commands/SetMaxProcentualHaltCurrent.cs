/*
 * Command for one motor carrying a long MaxProcentualHaltCurrent value. MotorNumber fills
 * Parameters slot 0 and Value fills slot 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetMaxProcentualHaltCurrent : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// Starts at -1, and that is what slot 1 holds until Value is set.
        /// </summary>
        private long _value = -1;

        public SetMaxProcentualHaltCurrent() {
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
            var newOne = new SetMaxProcentualHaltCurrent {
                MotorNumber = MotorNumber,
                Value = Value
            };
            // Copies the base-command properties after the two specific values.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
