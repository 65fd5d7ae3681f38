/*
 * Holds one force sensor reading as a raw integer Value and a converted float Level. Clone copies
 * both values into a new command.
 */
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetForceSensorLevel : PridanexCommand
    {
        public int Value { get; internal set; }
        public float Level { get; internal set; }

        public override IPridanexCommand Clone()
        {
            return new GetForceSensorLevel { Value = Value, Level = Level };
        }
    }
}
