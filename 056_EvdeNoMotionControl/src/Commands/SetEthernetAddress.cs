/*
 * Builds a motion control command that carries one string, the address, in parameter slot 0. The
 * Address setter keeps the field and that slot in step, and Clone copies the address into a new
 * command.
 */
namespace EvdeNo.MotionControl.Commands {
    using EvdeNo.Common.Interfaces;
    public class SetEthernetAddress : MotionControlCommand {
        string _address;
        public SetEthernetAddress() {
            // Address is still null here. Adding it creates slot 0 so that the setter can later
            // index it.
            this.Parameters.Add(Address);
        }
        public string Address {
            get {
                return this._address;
            }
            set {
                this._address = value;
                this.Parameters[0] = this._address;
            }
        }
        public override IPridanexCommand Clone() {
            var cloneMessage = new SetEthernetAddress();
            cloneMessage.Address = this.Address;
            this.SetBaseProperiesForThatClone(cloneMessage);
            return cloneMessage;
        }
    }
}
