/*
 * Turns the enforce-reference flag on or off for one motor, mirroring MotorNumber and On into
 * Parameters slots 0 and 1.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetEnforceReference : MotionControlCommand {
        private byte _motorNumber;
        private bool _on;

        public SetEnforceReference() {
            Parameters.Add(_motorNumber);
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
                // The slot must be replaced because the list holds a boxed copy, not the field
                // itself.
                Parameters[1] = _on;
            }
        }

        public override IPridanexCommand Clone() {
            var newOne = new SetEnforceReference {
                MotorNumber = MotorNumber,
                On = On
            };
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
