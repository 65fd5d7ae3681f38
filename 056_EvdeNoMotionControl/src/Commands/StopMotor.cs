/*
 * Builds a motion control command that carries a motor number in slot 0 and a stop mode in slot 1.
 * Each setter writes its field and its slot together, so the list always reflects the properties.
 * Clone copies both values through those setters.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    using EvdeNo.MotionControl.Enums;
    public class StopMotor : MotionControlCommand {
        StopModeType _mode;
        byte _motorNumber;
        public StopMotor() {
            this.Parameters.Add(_motorNumber);
            // Mode starts at the enum default, whose numeric value is zero, until it is set. The
            // add order fixes the motor number at index 0 and the mode at index 1.
            this.Parameters.Add(this._mode);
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
        public StopModeType Mode {
            get {
                return this._mode;
            }
            set {
                this._mode = value;
                this.Parameters[1] = this._mode;
            }
        }
        public override IPridanexCommand Clone() {
            var cloneMessage = new StopMotor();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Mode = this.Mode;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
