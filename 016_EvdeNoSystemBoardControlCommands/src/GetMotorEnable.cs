/*
 * Holds a list of enable flags behind a get-only reference; Clone copies the flags into the new
 * command's own list, so the two lists change independently.
 */
using System.Collections.Generic;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetMotorEnable : PridanexCommand
    {
        private readonly List<bool> _enables = new List<bool>();
        public List<bool> Enables { get { return _enables; } }

        public override IPridanexCommand Clone()
        {
            var cmd = new GetMotorEnable();
            cmd.Enables.AddRange(Enables);
            return cmd;
        }
    }
}
