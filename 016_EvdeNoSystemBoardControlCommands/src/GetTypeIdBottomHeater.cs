/*
 * Holds the single-byte type identifier reported for the bottom heater; only this assembly sets
 * it. Clone copies that byte.
 */
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetTypeIdBottomHeater : PridanexCommand
    {
        #region Public Members

        public byte TypeId { get; internal set; }
        #endregion

        #region Public Methods

        public override IPridanexCommand Clone()
        {
            return new GetTypeIdBottomHeater { TypeId = TypeId };
        }

        #endregion
    }
}
