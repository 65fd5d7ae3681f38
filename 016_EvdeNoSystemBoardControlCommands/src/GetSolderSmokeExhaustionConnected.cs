/*
 * Reports whether the solder smoke exhaustion is connected, as one flag settable only within this
 * assembly. Clone copies that flag.
 */
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetSolderSmokeExhaustionConnected : PridanexCommand
    {
        #region Public Members

        public bool Connected { get; internal set; }

        #endregion

        #region Public Methods

        public override IPridanexCommand Clone()
        {
            return new GetSolderSmokeExhaustionConnected { Connected = Connected };
        }

        #endregion
    }
}
