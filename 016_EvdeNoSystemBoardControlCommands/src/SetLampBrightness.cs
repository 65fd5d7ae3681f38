/*
 * Command with two parameters, a byte Number and an int Brightness, added in that order, so Number
 * is slot 0 and Brightness is slot 1.
 */
#region Using Directives


using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Interfaces;

#endregion Using Directives

namespace EvdeNo.SystemBoardControl.Commands {
    public class SetLampBrightness : PridanexCommand {
        public SetLampBrightness() {
            this.Parameters.Add(this.Number);
            this.Parameters.Add(this.Brightness);
        }

        #region Properties

        public byte Number { get; set; }

        public int Brightness { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Both values are copied into a new command that has its own Parameters list.
        /// </summary>
        public override IPridanexCommand Clone() {
            SetLampBrightness clone = new SetLampBrightness {
                Brightness = this.Brightness,
                Number = this.Number
            };
            return clone;
        }

        #endregion Methods
    }
}
