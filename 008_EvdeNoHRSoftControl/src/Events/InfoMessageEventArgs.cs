/*
 * Bundles an informational message with its type and an optional array of related objects for
 * event handlers; all three values are set at construction and only read afterwards.
 */
using System;
using EvdeNo.HRSoftControl.Enums;

namespace EvdeNo.HRSoftControl.Events
{
    public class InfoMessageEventArgs : EventArgs
    {
        private readonly string _message;
        private readonly InfoMessageType _messageType;
        private readonly object[] _objects;

        public InfoMessageEventArgs(InfoMessageType messageType, String message)
        {
            _messageType = messageType;
            _message = message;
            // Gives Objects an empty array instead of null when no objects are supplied.
            _objects = new object[0];
        }

        public InfoMessageEventArgs(InfoMessageType messageType, String message, object[] objects) : this(messageType, message)
        {
            // Runs after the chained constructor, so the passed array, even a null one, replaces
            // the empty default.
            _objects = objects;
            
        }

        public String Message
        {
            get { return _message; }
        }

        public InfoMessageType MessageType
        {
            get { return _messageType; }
        }

        public object[] Objects
        {
            get
            {
                return _objects;
            }
        }
    }
}
