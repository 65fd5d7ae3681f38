/*
 * Event payload reporting that a numbered ticket finished, with its result as an untyped object
 * fixed at construction.
 */
using System;

namespace EvdeNo.Common.Events
{
    public class PridanexTicketDoneEventArgs : EventArgs
    {
        private readonly int _ticketNumber;
        private readonly object _ticketResult;

        public PridanexTicketDoneEventArgs(int ticketNumber, object ticketResult
            )
        {
            _ticketNumber = ticketNumber;
            _ticketResult = ticketResult;
        }

        public int TicketNumber
        {
            get { return _ticketNumber; }
        }

        /// <summary>
        /// Callers must cast the result back to its concrete type.
        /// </summary>
        public object TicketResult
        {
            get { return _ticketResult; }
        }
    }
}
