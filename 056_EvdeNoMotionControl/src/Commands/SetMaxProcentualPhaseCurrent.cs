/*
 * Command for one motor carrying a long MaxProcentualPhaseCurrent value, held in a field and in
 * Parameters slot 1, with the motor number in slot 0.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetMaxProcentualPhaseCurrent : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// The constructor places this default of -1 into slot 1.
        /// </summary>
        private long _value = -1;

        public SetMaxProcentualPhaseCurrent() {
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
            var newOne = new SetMaxProcentualPhaseCurrent();
            // Assigning through the setters, not the fields, is what fills the clone's Parameters
            // list.
            newOne.MotorNumber = MotorNumber;
            newOne.Value = Value;
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
