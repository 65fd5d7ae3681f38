/*
 * Builds a motion control command holding a motor number in slot 0 and a long value in slot 1.
 * Each property setter updates its field and its slot at once. Clone rebuilds the copy through
 * those setters and then sets the base properties.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class SetTargetPosition : MotionControlCommand {
        byte _motorNumber;
        long _value = -1;
        public SetTargetPosition() {
            // Slot indexes follow this add order. A new command carries motor 0 and value -1 until
            // they are assigned.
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
        public override IPridanexCommand Clone() {
            var cloneMessage = new SetTargetPosition();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Value = this.Value;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
