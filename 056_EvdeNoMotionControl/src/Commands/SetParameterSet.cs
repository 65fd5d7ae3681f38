/*
 * Selects a parameter set by index for one motor; the motor number and the int index are kept in
 * fields and in Parameters slots 0 and 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetParameterSet : MotionControlCommand {
        private int _index;
        private byte _motorNumber;

        public SetParameterSet() {
            Parameters.Add(_motorNumber);
            // Both slots start at 0, the default value of the fields.
            Parameters.Add(_index);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public int Index {
            get { return _index; }
            set {
                _index = value;
                Parameters[1] = _index;
            }
        }

        public override IPridanexCommand Clone() {
            var newOne = new SetParameterSet {
                MotorNumber = MotorNumber,
                Index = Index
            };
            // Base properties are copied after the initializer sets the two values.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
