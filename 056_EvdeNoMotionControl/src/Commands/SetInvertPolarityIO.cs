/*
 * Sets which I/O lines of one motor have inverted polarity, as a motor number in Parameters slot 0
 * and a list of bit flags in slot 1.
 */
using System.Collections.Generic;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands {
    public class SetInvertPolarityIO : MotionControlCommand {
        private readonly List<bool> _bits = new List<bool>();
        private byte _motorNumber;

        public SetInvertPolarityIO() {
            Parameters.Add(_motorNumber);
            // The list object itself is stored, so items added through Bits appear in
            // Parameters[1] without a setter.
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
            var newOne = new SetInvertPolarityIO();
            newOne.MotorNumber = MotorNumber;
            // AddRange copies the flags into the clone's own list, so later changes to either
            // command leave the other unchanged.
            newOne.Bits.AddRange(Bits);
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
