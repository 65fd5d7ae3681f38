/*
 * Describes a command for one motor that carries a parameter-set index. The values live both in
 * private fields and in the positional Parameters list, and Clone rebuilds an equal command.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SaveParameterSet : MotionControlCommand {
        private int _index;
        private byte _motorNumber;

        public SaveParameterSet() {
            // Adding in this order fixes the slots the setters write to: 0 for the motor and 1 for
            // the index. Both start at 0.
            Parameters.Add(_motorNumber);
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
            var newOne = new SaveParameterSet();
            newOne.MotorNumber = MotorNumber;
            newOne.Index = Index;
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
