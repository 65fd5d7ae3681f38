/*
 * Command that switches the cooler on or off. The constructor places PowerOn in the parameter
 * list, and Clone copies the flag into a new command.
 */
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class SetCoolerPower : PridanexCommand
    {
        #region Public Members

        public bool PowerOn { get; set; }

        #endregion

        #region Public Methods
        public SetCoolerPower()
        {
            Parameters.Add(PowerOn);
        }

        public override IPridanexCommand Clone()
        {
            return new SetCoolerPower { PowerOn = PowerOn };
        }
        #endregion
    }
}
