/*
 * Sets the position of one motor as a command whose Parameters list holds the motor number in slot
 * 0 and a long position in slot 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetMotorPosition : MotionControlCommand {
        private byte _motorNumber;
        /// <summary>
        /// Unlike the limit and speed values, the position starts at 0, not -1.
        /// </summary>
        private long _position;

        public SetMotorPosition() {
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
            var newOne = new SetMotorPosition {
                MotorNumber = MotorNumber,
                Position = Position
            };
            // Done last so the clone also carries the base properties.
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
