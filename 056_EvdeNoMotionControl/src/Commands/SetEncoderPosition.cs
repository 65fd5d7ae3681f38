/*
 * Sets the encoder position of one motor, holding the motor number in Parameters slot 0 and a long
 * position, starting at 0, in slot 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetEncoderPosition : MotionControlCommand {
        private byte _motorNumber;
        private long _position;

        public SetEncoderPosition() {
            Parameters.Add(_motorNumber);
            Parameters.Add(_position);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public long Position {
            get { return _position; }
            set {
                _position = value;
                Parameters[1] = _position;
            }
        }

        public override IPridanexCommand Clone() {
            var newOne = new SetEncoderPosition {
                MotorNumber = MotorNumber,
                Position = Position
            };
            // Runs after the initializer so the clone takes the base properties as well as
            // MotorNumber and Position.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
