/*
 * Switches the encoder of one motor on or off; the motor number and the On flag are stored in
 * fields and in Parameters slots 0 and 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetEncoderEnable : MotionControlCommand {
        private byte _motorNumber;
        private bool _on;

        public SetEncoderEnable() {
            Parameters.Add(_motorNumber);
            // On starts as false, so a fresh command carries false in slot 1.
            Parameters.Add(_on);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public bool On {
            get { return _on; }
            set {
                _on = value;
                Parameters[1] = _on;
            }
        }

        public override IPridanexCommand Clone() {
            var newOne = new SetEncoderEnable {
                MotorNumber = MotorNumber,
                On = On
            };
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
