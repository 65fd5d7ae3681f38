/*
 * Builds a motion control command with a motor number at parameter index 0 and a long value at
 * index 1. The setters keep the fields and slots matched, and Clone copies both values through
 * them.
 */
namespace EvdeNo.MotionControl.Commands {
    public class SetUdpPort : MotionControlCommand {
        byte _motorNumber;
        long _value = -1;
        public SetUdpPort() {
            // Both slots are created here for the setters to index. Their initial values are 0 and
            // -1.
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
            var cloneMessage = new SetUdpPort();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Value = this.Value;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
