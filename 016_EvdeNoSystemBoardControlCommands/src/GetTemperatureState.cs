/*
 * Holds temperature controller flags in a list and maps positions 0 to 5 to named states; Clone
 * copies the flags into the new command's list.
 */
using System.Collections.Generic;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetTemperatureState : PridanexCommand
    {
        private readonly List<bool> _states = new List<bool>();
        public List<bool> States { get { return _states; } }

        /// <summary>
        /// Every property tests the list length before indexing, so with two flags only
        /// ControllerActive and TempInit can be true.
        /// </summary>
        public bool ControllerActive { get { return _states.Count > 0 && _states[0]; } }
        public bool TempInit { get { return _states.Count > 1 && _states[1]; } }
        public bool Temp1 { get { return _states.Count > 2 && _states[2]; } }
        public bool Temp2 { get { return _states.Count > 3 && _states[3]; } }
        public bool Temp3 { get { return _states.Count > 4 && _states[4]; } }
        public bool TempPipette { get { return _states.Count > 5 && _states[5]; } }

        public override IPridanexCommand Clone()
        {
            var cmd = new GetTemperatureState();
            cmd.States.AddRange(States);
            return cmd;
        }
    }
}
