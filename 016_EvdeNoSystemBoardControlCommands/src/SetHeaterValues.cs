/*
 * Holds five heater power bytes given through the constructor. The constructor stores each byte in
 * its property and also adds all five, in the same order, as command parameters. Clone rebuilds
 * the command through that constructor, so the copy goes through the same two steps.
 */
using System.Reflection;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using log4net;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class SetHeaterValues : PridanexCommand
    {
        #region Private Members
        private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Public Members
        public byte PowerHk1 { get; set; }
        public byte PowerHk2 { get; set; }
        public byte PowerHk3 { get; set; }
        public byte PowerHk4 { get; set; }
        public byte PowerHk5 { get; set; }
        #endregion

        #region Public Methods
        public SetHeaterValues(byte powerHk1, byte powerHk2, byte powerHk3, byte powerHk4, byte powerHk5)
        {
            PowerHk1 = powerHk1;
            PowerHk2 = powerHk2;
            PowerHk3 = powerHk3;
            PowerHk4 = powerHk4;
            PowerHk5 = powerHk5;


            // The parameters take the constructor arguments in order 1 to 5; because a byte is
            // stored by value, setting a property afterwards leaves the added parameter unchanged.
            Parameters.Add(powerHk1);
            Parameters.Add(powerHk2);
            Parameters.Add(powerHk3);
            Parameters.Add(powerHk4);
            Parameters.Add(powerHk5);
        }

        public override IPridanexCommand Clone()
        {
            return new SetHeaterValues(PowerHk1, PowerHk2, PowerHk3, PowerHk4, PowerHk5);
        }

        #endregion
    }
}
