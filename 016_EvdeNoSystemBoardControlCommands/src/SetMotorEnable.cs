/*
 * Command with two parameters, a byte Number and an Enabled flag, added in that order; Number only
 * takes values from 1 to 4.
 */
#region Using Directives


using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Interfaces;

#endregion Using Directives

namespace EvdeNo.SystemBoardControl.Commands {
    public class SetMotorEnable : PridanexCommand {
        private byte _number;

        public SetMotorEnable() {
            this.Parameters.Add(this.Number);
            this.Parameters.Add(this.Enabled);
        }

        #region Properties

        public byte Number {
            get {
                return _number;
            }
            set {
                // Out-of-range values such as 0 or 5 are dropped silently and the previous number
                // stays. A new instance starts at 0, which is outside this range.
                if (value > 0 && value < 5) {
                    _number = value;
                }
            }
        }

        public bool Enabled { get; set; }

        #endregion Properties

        #region Methods

        public override IPridanexCommand Clone() {
            // Copying Number through the setter keeps 0 as 0, because the rejected assignment
            // leaves the default.
            SetMotorEnable clone = new SetMotorEnable {
                Number = this.Number,
                Enabled = this.Enabled
            };
            return clone;
        }

        #endregion Methods
    }
}
