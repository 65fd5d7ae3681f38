/*
 * Builds a motion control command whose parameters are a motor number at index 0 and a long value
 * at index 1. Setting either property updates both its field and its slot. Clone builds a new
 * instance and fills it through those setters before passing it to the base helper.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class SetReferenzMoveOriginOffset : MotionControlCommand {
        byte _motorNumber;
        long _value = -1;
        public SetReferenzMoveOriginOffset() {
            // Slots are created here in the order the setters expect. Value stays -1 until
            // assigned.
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
            var cloneMessage = new SetReferenzMoveOriginOffset();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Value = this.Value;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
