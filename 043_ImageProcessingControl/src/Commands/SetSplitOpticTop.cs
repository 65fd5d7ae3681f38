using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

using System;
using System.Collections.Generic;

namespace ImageProcessingControl.Commands
{
    /// <summary>
    /// Command to set the value for the top side of the image in BCP for the image processing control.
    /// </summary>
    public class SetSplitOpticTop : IPridanexCommand
    {
        /// <summary>
        /// Starts at 0. The constructor boxes this 0 into the only parameter slot before any value
        /// is assigned.
        /// </summary>
        private int _top;

        /// <summary>
        /// Event for an error in the component connection.
        /// </summary>
        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Creates a new instance of the <see cref="SetSplitOpticTop"/> class.
        /// </summary>
        public SetSplitOpticTop()
        {
            IsRunning = false;
            // This is the namespace-qualified type name, so each command class gets its own name.
            Name = GetType().ToString();
            WaitForDone = true;
            // The list always starts with exactly one element because the setter overwrites index
            // 0. If a caller clears the list, the next assignment throws
            // ArgumentOutOfRangeException.
            var parameters = new List<object>();
            parameters.Add(_top);
            Parameters = parameters;
        }

        /// <summary>
        /// Value of the top side of the split optic.
        /// </summary>
        public int Top
        {
            get { return _top; }
            set {
                // Each edge is stored on its own, with no check against the bottom edge. Setting
                // 10 leaves 10 in the field, Parameters[0] and Result.
                _top = value;
                Parameters[0] = _top;
                // Result stays null until the first assignment, even though Parameters[0] already
                // holds 0.
                Result = _top;
            }
        }

        /// <summary>
        /// Name of the command.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Connection where to send the commands.
        /// </summary>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public IPridanexComponentConnection Connection { get; set; }

        /// <summary>
        /// Protocol to use to send the command.
        /// </summary>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public IProtocol Protocol { get; set; }

        /// <summary>
        /// Parameters for the command.
        /// </summary>
        public List<object> Parameters { get; private set; }

        /// <summary>
        /// Status which indicates wether or not the command is running.
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Status which indicates of the command was executed sucessfully.
        /// </summary>
        public bool WasSuccesful { get; set; }

        /// <summary>
        /// Time out value in seconds.
        /// </summary>
        public int TimeOutSeconds { get; set; }

        /// <summary>
        /// Boolean value for waiting until the command is finished.
        /// </summary>
        public bool WaitForDone { get; set; }

        /// <summary>
        /// A result value of the command.
        /// </summary>
        public object Result { get; private set; }

        /// <summary>
        /// Sending is not supported; raises the ErrorOccurred event and returns false.
        /// </summary>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommand()
        {
            // Connection and Protocol are never read. IsRunning and WasSuccesful stay unchanged.
            OnErrorOccurred(CommandErrorType.CouldNotExecuteCommand);
            return false;
        }

        /// <summary>
        /// Sending is not supported; raises the ErrorOccurred event and returns false.
        /// </summary>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommandAndWaitForResult()
        {
            // This returns at once, and nothing is waited for even though WaitForDone is true.
            OnErrorOccurred(CommandErrorType.CouldNotExecuteCommand);
            return false;
        }

        /// <summary>
        /// Cloning is not supported for this command.
        /// </summary>
        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public IPridanexCommand Clone()
        {
            throw new NotSupportedException("For this command it's not allowed to clone! Please use the Instance property instead.");
        }

        /// <summary>
        /// Raises the ErrorOccurred event.
        /// </summary>
        /// <param name="errorType">Type of the error.</param>
        public virtual void OnErrorOccurred(CommandErrorType errorType)
        {
            // With no subscribers the error is dropped, and the caller sees only the false return
            // value.
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, new PridanexErrorEventArgs(new CommandErrorDefinition(errorType)));
            }
        }
    }
}
