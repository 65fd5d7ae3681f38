/*
 * Builds a motion control command holding a motor number in slot 0 and a long value in slot 1.
 * Both property setters write their slot directly by index, so the parameter list always mirrors
 * the properties. Clone copies both values through those setters.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class SetReferenzMoveLoops : MotionControlCommand {
        byte _motorNumber;
        long _value = -1;
        public SetReferenzMoveLoops() {
            // These adds create indexes 0 and 1 for the setters. A fresh command holds 0 and -1.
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
            var cloneMessage = new SetReferenzMoveLoops();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Value = this.Value;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
