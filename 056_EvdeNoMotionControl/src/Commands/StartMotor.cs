/*
 * Builds a motion control command naming one motor in parameter slot 0, with a 240-second command
 * timeout. Clone copies the motor number through its setter.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class StartMotor : MotionControlCommand {
        byte _motorNumber;
        public StartMotor() {
            // Set in the constructor, so every new instance begins with a 240-second timeout.
            TimeOutSeconds = 240;
            // Creates slot 0, holding motor 0, for the MotorNumber setter to overwrite.
            this.Parameters.Add(_motorNumber);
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
        public override IPridanexCommand Clone() {
            var cloneMessage = new StartMotor();
            cloneMessage.MotorNumber = this.MotorNumber;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
