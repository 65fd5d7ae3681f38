/*
 * Wraps a WorkflowManagerErrorType as an IErrorDefinition, so workflow errors travel through the
 * same error events as the others.
 */
using System;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common.ErrorDefinitions
{
    public class WorkflowManagerErrorDefinition : IErrorDefinition
    {
        private readonly WorkflowManagerErrorType _error;

        public WorkflowManagerErrorDefinition(WorkflowManagerErrorType error)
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
