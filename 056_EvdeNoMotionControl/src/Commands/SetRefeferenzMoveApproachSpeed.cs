/*
 * Builds a two-parameter motion control command: the motor number goes in slot 0 and a long value
 * in slot 1. Each setter updates its field and its slot together. Clone creates a new command,
 * fills both properties through those setters, and then passes it to the base helper.
 */
namespace EvdeNo.MotionControl.Commands {
    public class SetRefeferenzMoveApproachSpeed : MotionControlCommand {
        byte _motorNumber;
        long _value = -1;
        public SetRefeferenzMoveApproachSpeed() {
            // Both slots must exist before either setter runs. Until they are set, the slots hold
            // 0 and -1.
            this.Parameters.Add(_motorNumber);
            this.Parameters.Add(this._value);
        }
        public byte MotorNumber {
            get {
                return this._motorNumber;
            }
            set {
                this._motorNumber = value;
                this.Parameters[0] = this._motorNumber;
            }
        }
        public long Value {
            get {
                return this._value;
            }
            set {
                this._value = value;
                this.Parameters[1] = this._value;
            }
        }
        public override EvdeNo.Common.Interfaces.IPridanexCommand Clone() {
            var cloneMessage = new SetRefeferenzMoveApproachSpeed();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Value = this.Value;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
