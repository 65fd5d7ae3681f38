/*
 * Command whose only parameter is an integer Power; Clone produces a separate command with the
 * same Power.
 */
#region Using Directives


using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Interfaces;

#endregion Using Directives

namespace EvdeNo.SystemBoardControl.Commands {
    public class SetHeatingHeadFanPower : PridanexCommand {
        public SetHeatingHeadFanPower() {
            this.Parameters.Add(this.Power);
        }

        #region Properties

        /// <summary>
        /// No range check is made; any int, including a negative one, is accepted.
        /// </summary>
        public int Power { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The clone is a new object with its own Parameters list; only Power is carried over.
        /// </summary>
        public override IPridanexCommand Clone() {
            SetHeatingHeadFanPower clone = new SetHeatingHeadFanPower {
                Power = this.Power
            };
            return clone;
        }

        #endregion Methods
    }
}
