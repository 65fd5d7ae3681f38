/*
 * Builds a motion control command with a motor number in slot 0 and an optional long value in slot
 * 1. The setters keep each field and its slot in step, and Clone copies both, including a null
 * Value.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class SynchronizeEncoder : MotionControlCommand {
        byte _motorNumber;
        long? _value;
        public SynchronizeEncoder() {
            this.Parameters.Add(_motorNumber);
            // Value is nullable and starts null, so slot 1 holds null rather than -1 until Value
            // is assigned. Setting it back to null puts null in the slot again.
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
        public long? Value {
            get {
                return this._value;
            }
            set {
                this._value = value;
                this.Parameters[1] = this._value;
            }
        }
        public override IPridanexCommand Clone() {
            var cloneMessage = new SynchronizeEncoder();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Value = this.Value;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
