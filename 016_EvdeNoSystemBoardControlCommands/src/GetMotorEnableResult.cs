/*
 * Keeps enable flags in a list that is created once and never replaced; Clone fills the new
 * command's list with the same flags instead of sharing it.
 */
using System.Collections.Generic;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Interfaces;


namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetMotorEnableResult : PridanexCommand
    {
        private readonly List<bool> _enables = new List<bool>();
        public List<bool> Enables { get { return _enables; } }

        public override IPridanexCommand Clone()
        {
            var cmd = new GetMotorEnableResult();
            cmd.Enables.AddRange(Enables);
            return cmd;
        }
    }
}
