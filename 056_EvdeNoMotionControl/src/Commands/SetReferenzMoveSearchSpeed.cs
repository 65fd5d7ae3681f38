/*
 * Builds a motion control command with the motor number in parameter slot 0 and a long value in
 * slot 1. Each setter overwrites its own slot, so the field and the parameter list never differ.
 * Clone reproduces both values through those setters.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class SetReferenzMoveSearchSpeed : MotionControlCommand {
        byte _motorNumber;
        long _value = -1;
        public SetReferenzMoveSearchSpeed() {
            // The add order defines the indexes the setters use later. The initial contents are 0
            // and -1.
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
            var cloneMessage = new SetReferenzMoveSearchSpeed();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Value = this.Value;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
