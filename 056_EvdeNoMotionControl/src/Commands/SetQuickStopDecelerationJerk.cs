/*
 * Builds a motion control command with two parameters: the motor number in slot 0 and a long value
 * in slot 1. Each property setter writes its field and its slot together, so the parameter list
 * always matches the properties. Clone rebuilds a copy by going through those same setters.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class SetQuickStopDecelerationJerk : MotionControlCommand {
        byte _motorNumber;
        long _value = -1;
        public SetQuickStopDecelerationJerk() {
            // The order of these adds fixes the slot indexes used by the setters. A new command
            // holds motor 0 at index 0 and -1 at index 1 until the properties are set.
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
            var cloneMessage = new SetQuickStopDecelerationJerk();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Value = this.Value;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
