/*
 * Sets the rotation direction of one motor as a two-slot command: the motor number, then a
 * Clockwise flag that starts as false.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetDirectionOfRotation : MotionControlCommand {
        private bool _clockwise;
        private byte _motorNumber;

        public SetDirectionOfRotation() {
            Parameters.Add(_motorNumber);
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
                // The bool is boxed into the slot, so the list entry must be replaced whenever the
                // field changes.
                Parameters[1] = _clockwise;
            }
        }

        public override IPridanexCommand Clone() {
            var newOne = new SetDirectionOfRotation {
                MotorNumber = MotorNumber,
                Clockwise = Clockwise
            };
            // Base properties are copied last, after the specific values.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
