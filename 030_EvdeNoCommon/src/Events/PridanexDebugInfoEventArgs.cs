/*
 * Event payload carrying a single informational message string, fixed at construction and exposed
 * read-only.
 */
using System;

namespace EvdeNo.Common.Events
{
    public class PridanexDebugInfoEventArgs :  EventArgs
    {
        private readonly string _infoMessage;

        public PridanexDebugInfoEventArgs(string infoMessage)
        {
            _infoMessage = infoMessage;
        }

        public string InfoMessage
        {
            get { return _infoMessage; }
        }
    }
}
