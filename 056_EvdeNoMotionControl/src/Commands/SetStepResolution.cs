/*
 * Builds a motion control command carrying a motor number at index 0 and a long value at index 1.
 * The setters write the field and the slot together. Clone copies both through the setters and
 * then applies the base properties.
 */
namespace EvdeNo.MotionControl.Commands {
    public class SetStepResolution : MotionControlCommand {
        byte _motorNumber;
        long _value = -1;
        public SetStepResolution() {
            // These adds must run before any setter indexes the list. Until set, the slots read 0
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
        public override EvdeNo.Common.Interfaces.IPridanexCommand Clone() {
            var cloneMessage = new SetStepResolution();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Value = this.Value;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
