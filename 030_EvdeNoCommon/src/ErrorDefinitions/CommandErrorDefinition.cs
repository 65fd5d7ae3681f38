/*
 * Wraps a CommandErrorType as an IErrorDefinition, so command errors travel through the same error
 * events as the other kinds.
 */
using System;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common.ErrorDefinitions
{
    public class CommandErrorDefinition : IErrorDefinition
    {
        private readonly CommandErrorType _error;

        public CommandErrorDefinition(CommandErrorType error)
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
            // Full enum type name, a dot and the value name, e.g.
            // EvdeNo.Common.Enums.CommandErrorType.MissingProtocolImplementation.
            get { return _error.GetType() + "." + _error; }
        }

        #endregion

        public override string ToString()
        {
            return _error.ToString();
        }
    }
}
