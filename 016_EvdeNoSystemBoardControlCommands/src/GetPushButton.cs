/*
 * Exposes push-button states as a list of flags indexed by button position. Three properties read
 * fixed positions from that list, and Clone copies the flags into a fresh command.
 */
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using System.Collections.Generic;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetPushButton : PridanexCommand
    {
        #region Private Static

        /// <summary>
        /// Positions in States: index 0 is the next button, index 1 pause and index 2 magnet.
        /// </summary>
        private const int NEXT_BUTTON = 0;
        private const int PAUSE_BUTTON = 1;
        private const int MAGNET_BUTTON = 2;

        #endregion

        #region Private Members

        #region Public Constructors

        private readonly List<bool> _states = new List<bool>();
        public List<bool> States { get { return _states; } }

        /// <summary>
        /// Returns false instead of throwing when States is shorter than the index, so an empty
        /// list makes all three button properties false.
        /// </summary>
        public bool NextButtonPressed
        {
            get
            {
                return _states.Count > NEXT_BUTTON && _states[NEXT_BUTTON];
            }
        }

        public bool PauseButtonPressed
        {
            get
            {
                return _states.Count > PAUSE_BUTTON && _states[PAUSE_BUTTON];
            }
        }

        public bool MagnetButtonPressed
        {
            get
            {
                return _states.Count > MAGNET_BUTTON && _states[MAGNET_BUTTON];
            }
        }


        public override IPridanexCommand Clone()
        {
            var cmd = new GetPushButton();
            // The bools are copied into the new command's own list, so later changes to either
            // list leave the other untouched.
            cmd.States.AddRange(States);
            return cmd;
        }

        #endregion

        #endregion
    }
}
