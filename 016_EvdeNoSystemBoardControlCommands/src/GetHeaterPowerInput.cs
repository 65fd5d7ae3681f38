/*
 * Holds heater power input as a byte list. SetResultValues passes the command to the protocol and
 * then publishes that same list as Result, and Clone copies the bytes into the new command's own
 * list.
 */
using System.Collections.Generic;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetHeaterPowerInput : PridanexCommand
    {
        public GetHeaterPowerInput()
        {
            PowerInput = new List<byte>();
        }

        public List<byte> PowerInput { get; private set; }

        protected override void SetResultValues()
        {
            Protocol.GetResult(this);
            Result = PowerInput;
        }

        public override IPridanexCommand Clone()
        {
            var cmd = new GetHeaterPowerInput();
            cmd.PowerInput.AddRange(PowerInput);
            return cmd;
        }
    }
}
