/*
 * Event payload wrapping an error definition; ToString shows its runtime type and text, or <null>
 * when none was given.
 */
using System;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common.Events
{
    public class PridanexErrorEventArgs : EventArgs
    {
        private readonly IErrorDefinition _errorDefinition;

        public PridanexErrorEventArgs(IErrorDefinition errorDefinition)
        {
            _errorDefinition = errorDefinition;
        }

        public IErrorDefinition ErrorDefinition
        {
            get { return _errorDefinition; }
        }

        /// <summary>
        /// The text after the type name comes from the definition's own ToString.
        /// </summary>
        public override string ToString()
        {
            return _errorDefinition == null
                       ? "<null>"
                       : _errorDefinition.GetType() + ": " + _errorDefinition;
        }
    }
}
