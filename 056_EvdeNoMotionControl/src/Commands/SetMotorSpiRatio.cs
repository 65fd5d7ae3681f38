/*
 * Sets a Spi ratio for one motor as a three-slot command: the motor number in slot 0, Denominator
 * in slot 1 and Divisor in slot 2.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetMotorSpiRatio : MotionControlCommand {
        /// <summary>
        /// Denominator starts at -1 and Divisor at 1, so a fresh command holds 0, -1 and 1 in its
        /// three slots.
        /// </summary>
        private long _denominator = -1;
        private long _divisor = 1;
        private byte _motorNumber;

        public SetMotorSpiRatio() {
            Parameters.Add(_motorNumber);
            Parameters.Add(_denominator);
            Parameters.Add(_divisor);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public long Denominator {
            get { return _denominator; }
            set {
                _denominator = value;
                Parameters[1] = _denominator;
            }
        }

        public long Divisor {
            get { return _divisor; }
            set {
                _divisor = value;
                Parameters[2] = _divisor;
            }
        }

        public override IPridanexCommand Clone() {
            // All three values go through the setters so the clone's slots match the original's
            // before the base properties are copied.
            var newOne = new SetMotorSpiRatio {
                MotorNumber = MotorNumber,
                Denominator = Denominator,
                Divisor = Divisor
            };
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
