/*
 * Wraps a ConnectionErrorType as an IErrorDefinition, so connection errors travel through the
 * shared error events.
 */
using System;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common.ErrorDefinitions
{
    public class ConnectionErrorDefinition : IErrorDefinition
    {
        private readonly ConnectionErrorType _error;

        public ConnectionErrorDefinition(ConnectionErrorType error)
        {
            _error = error;
        }

        #region IErrorDefinition Members

        public Enum Error
        {
            get { return _error; }
        }

        public string ErrorId
        {
            // Built as the enum's full type name, a dot and the value name.
            get { return _error.GetType() + "." + _error; }
        }

        #endregion

        public override string ToString()
        {
            return _error.ToString();
        }
    }
}
