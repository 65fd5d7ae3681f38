/*
 * Holds a reported position and a handshake position and tests whether they match exactly; setting
 * a new handshake also clears the timeout counter.
 */
using System;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Interfaces;

namespace COM
{
    public class ParsedPositions
    {
        private IPosition _handshake;
        private int _timeout;
        private IPosition _value;

        public IPosition Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public IPosition Handshake
        {
            get { return _handshake; }
            set
            {
                _handshake = value;
                _timeout = 0;
            }
        }

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }


        /// <summary>
        /// Vergleiche des Positionsverhältnisses
        /// </summary>
        /// <returns></returns>
        public bool Compare()
        {

            // Checks X, Y, Z, Phi and ValidDirections in turn and stops at the first difference,
            // returning true only when all five compare as equal. Both Value and Handshake must be
            // set first.
            if (_value.X.CompareTo(_handshake.X) == 0)
            {
                if (_value.Y.CompareTo(_handshake.Y) == 0)
                {
                    if (_value.Z.CompareTo(_handshake.Z) == 0)
                    {
                        if (_value.Phi.CompareTo(_handshake.Phi) == 0)
                        {
                            return _value.ValidDirections.CompareTo(_handshake.ValidDirections) == 0;
                        }
                    }
                }
            }

            return false;
        }
    }
}
