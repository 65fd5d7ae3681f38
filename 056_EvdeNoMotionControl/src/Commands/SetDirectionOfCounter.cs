/*
 * Sets whether one motor's counter runs clockwise, keeping MotorNumber in Parameters slot 0 and
 * the Clockwise flag in slot 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetDirectionOfCounter : MotionControlCommand {
        private bool _clockwise;
        private byte _motorNumber;

        public SetDirectionOfCounter() {
            Parameters.Add(_motorNumber);
            // Both slots start from the field defaults: motor 0 and false.
            Parameters.Add(_clockwise);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public bool Clockwise {
            get { return _clockwise; }
            set {
                _clockwise = value;
                Parameters[1] = _clockwise;
            }
        }

        public override IPridanexCommand Clone() {
            // The clone is built through the setters so its list is populated, and then the base
            // properties are copied.
            var newOne = new SetDirectionOfCounter {
                MotorNumber = MotorNumber,
                Clockwise = Clockwise
            };
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
