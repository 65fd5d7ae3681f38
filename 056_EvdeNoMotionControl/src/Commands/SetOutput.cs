/*
 * Sets the outputs of one motor as a motor number in Parameters slot 0 and a list of bit flags in
 * slot 1.
 */
using System.Collections.Generic;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetOutput : MotionControlCommand {
        private readonly List<bool> _bits = new List<bool>();
        private byte _motorNumber;

        public SetOutput() {
            Parameters.Add(_motorNumber);
            // The list object itself goes into the slot, so bits added through Bits are seen in
            // Parameters[1].
            Parameters.Add(_bits);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public List<bool> Bits {
            get { return _bits; }
        }

        public override IPridanexCommand Clone() {
            var newOne = new SetOutput();
            newOne.MotorNumber = MotorNumber;
            // Copies the flags into the clone's own list rather than sharing the list.
            newOne.Bits.AddRange(Bits);
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
