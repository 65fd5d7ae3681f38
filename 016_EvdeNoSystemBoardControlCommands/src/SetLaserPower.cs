/*
 * Command whose only parameter is the on/off flag PowerOn; Clone produces a separate command with
 * the same flag.
 */
#region Using Directives


using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Interfaces;

#endregion Using Directives

namespace EvdeNo.SystemBoardControl.Commands {
    public class SetLaserPower : PridanexCommand {
        public SetLaserPower() {
            this.Parameters.Add(this.PowerOn);
        }

        #region Properties

        public bool PowerOn { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The clone is a new object with its own Parameters list; only PowerOn is carried over.
        /// </summary>
        public override IPridanexCommand Clone() {
            SetLaserPower clone = new SetLaserPower {
                PowerOn = this.PowerOn
            };
            return clone;
        }

        #endregion Methods
    }
}
