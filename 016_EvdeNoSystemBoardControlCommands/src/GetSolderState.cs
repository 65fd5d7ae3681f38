/*
 * Holds solder process flags in a list and maps positions 0 to 6 to named states: stopped, init,
 * three heating stages, hold temperature and cooling. Clone copies the flags into the new
 * command's list.
 */
using System.Collections.Generic;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetSolderState : PridanexCommand
    {
        private readonly List<bool> _states = new List<bool>();
        public List<bool> States { get { return _states; } }

        /// <summary>
        /// Each property is false when the list is too short; with three flags, only Stopped,
        /// InitState and HeatingState1 can be true.
        /// </summary>
        public bool Stopped { get { return _states.Count > 0 && _states[0]; } }
        public bool InitState { get { return _states.Count > 1 && _states[1]; } }
        public bool HeatingState1 { get { return _states.Count > 2 && _states[2]; } }
        public bool HeatingState2 { get { return _states.Count > 3 && _states[3]; } }
        public bool HeatingState3 { get { return _states.Count > 4 && _states[4]; } }
        public bool HoldTemperatureState { get { return _states.Count > 5 && _states[5]; } }
        public bool CoolingState { get { return _states.Count > 6 && _states[6]; } }

        public override IPridanexCommand Clone()
        {
            var cmd = new GetSolderState();
            cmd.States.AddRange(States);
            return cmd;
        }
    }
}
