/*
 * Builds a motion control command with one string parameter, the subnet mask, in slot 0. The
 * setter keeps the field and the slot in step, and Clone copies the mask into a new command.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class SetSubnetMask : MotionControlCommand {
        string _subnetMask;
        public SetSubnetMask() {
            // SubnetMask is null at this point. The add creates slot 0 so the setter can overwrite
            // it.
            this.Parameters.Add(SubnetMask);
        }
        public string SubnetMask {
            get {
                return this._subnetMask;
            }
            set {
                this._subnetMask = value;
                this.Parameters[0] = this._subnetMask;
            }
        }
        public override IPridanexCommand Clone() {
            var cloneMessage = new SetSubnetMask();
            cloneMessage.SubnetMask = this.SubnetMask;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
