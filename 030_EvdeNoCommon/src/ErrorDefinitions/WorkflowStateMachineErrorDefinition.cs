/*
 * Wraps one WorkflowStateMachineErrorType value as an IErrorDefinition and exposes it as the raw
 * Error, as a qualified ErrorId and through ToString.
 */
using System;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common.ErrorDefinitions
{
    public class WorkflowStateMachineErrorDefinition : IErrorDefinition
    {
        private readonly WorkflowStateMachineErrorType _error;

        public WorkflowStateMachineErrorDefinition(WorkflowStateMachineErrorType error)
        {
            _error = error;
        }
        /// <summary>
        /// Error
        /// </summary>
        public Enum Error
        {
            get { return _error; }
        }

        /// <summary>
        /// Error code
        /// </summary>
        public string ErrorId
        {
            // Type.ToString gives the full enum type name, so a value X yields
            // "EvdeNo.Common.Enums.WorkflowStateMachineErrorType.X", while ToString below returns
            // only "X".
            get { return _error.GetType() + "." + _error; }
        }

        public override string ToString()
        {
            return _error.ToString();
        }
    }
}
