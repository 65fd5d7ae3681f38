/*
 * Wraps an error of any enum type supplied by a protocol as an IErrorDefinition.
 */
using System;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common.ErrorDefinitions
{
    public class ProtocolErrorDefinition : IErrorDefinition
    {
        private readonly Enum _error;

        public ProtocolErrorDefinition(Enum error)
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
            // GetType gives the concrete enum type passed in, so the id names that enum and its
            // value.
            get { return _error.GetType() + "." + _error; }
        }

        #endregion

        public override string ToString()
        {
            return _error.ToString();
        }
    }
}
