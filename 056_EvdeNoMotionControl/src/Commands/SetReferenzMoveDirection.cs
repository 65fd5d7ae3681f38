/*
 * Builds a motion control command that takes a motor number in slot 0 and a direction flag in slot
 * 1. The setters keep the fields and slots in step, and Clone copies both values through those
 * setters.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class SetReferenzMoveDirection : MotionControlCommand {
        bool _clockwise;
        byte _motorNumber;
        public SetReferenzMoveDirection() {
            // Slot order comes from these adds, not from the order the fields are declared. The
            // motor number comes first, then Clockwise, which starts false. Changing the add order
            // would make both setters write to the wrong index.
            this.Parameters.Add(_motorNumber);
            this.Parameters.Add(this._clockwise);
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
        public bool Clockwise {
            get {
                return this._clockwise;
            }
            set {
                this._clockwise = value;
                this.Parameters[1] = this._clockwise;
            }
        }
        public override IPridanexCommand Clone() {
            var cloneMessage = new SetReferenzMoveDirection();
            cloneMessage.MotorNumber = this.MotorNumber;
            cloneMessage.Clockwise = this.Clockwise;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
