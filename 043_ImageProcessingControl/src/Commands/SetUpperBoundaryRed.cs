using System;
using System.Collections.Generic;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.Events;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using ImageProcessingControl.Interfaces;

namespace ImageProcessingControl.Commands
{
    /// <summary>
    /// Built per use through its public constructor. Clone throws, so a copy has to be made with
    /// new and the value set again.
    /// </summary>
    public class SetUpperBoundaryRed : IPridanexCommand
    {
        private int _upperBoundaryRed;

        public SetUpperBoundaryRed()
        {
            IsRunning = false;
            // Namespace-qualified type name, e.g.
            // "ImageProcessingControl.Commands.SetUpperBoundaryRed".
            Name = GetType().ToString();
            WaitForDone = true;

            // Slot 0 starts as a boxed 0. The setter replaces it by index, so the slot must exist
            // beforehand.
            List<object> parameters = new List<object>();
            parameters.Add(_upperBoundaryRed);

            Parameters = parameters;
        }

        #region Implementation of ICommand

        #region Event ErrorOccured

        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        #endregion

        #region Properties

        public string Name { get; private set; }

        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public IPridanexComponentConnection Connection { get; set; }

        /// <summary>
        /// It's the Protocoll which has to be used to execute this command
        /// </summary>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public IProtocol Protocol { get; set; }

        /// <summary>
        /// Parameter for executing the command
        /// </summary>
        public List<object> Parameters { get; private set; }

        /// <summary>
        /// Marks in which phase the command is in. 
        /// True: if it has been sent but not completely executed. 
        /// False: if it hasn't been sent or has been completely executed.
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Marks if a command has been executed successfully
        /// </summary>
        public bool WasSuccesful { get; set; }

        /// <summary>
        /// timelimit in Seconds for executing a command. If the command has no result (Property = null) the command has failed
        /// 0s = infinity
        /// </summary>
        public int TimeOutSeconds { get; set; }

        public bool WaitForDone { get; set; }

        #region Result

        public object Result { get; private set; }

        #endregion

        #endregion

        #region Methods

        #region Execution

        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommand()
        {
            // Always reports CommandIsNotMemberOfAllCommands and returns false.
            OnErrorOccurred(CommandErrorType.CommandIsNotMemberOfAllCommands);
            return false;
        }

        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommandAndWaitForResult()
        {
            OnErrorOccurred(CommandErrorType.CommandIsNotMemberOfAllCommands);
            return false;
        }

        #endregion

        public IPridanexCommand Clone()
        {
            throw new NotSupportedException("For this command it's not allowed to clone! Please use the Instance property instead.");
        }

        #endregion

        #endregion
        
        #region Implementation of IImageProcessingCommand

        public int UpperBoundaryRed
        {
            get { return _upperBoundaryRed; }
            // No range is enforced here. The value is boxed separately into slot 0 and Result,
            // e.g. setting 200 makes both hold 200. Until the first set, Result is null while slot
            // 0 already holds 0.
            set
            {
                _upperBoundaryRed = value;
                Parameters[0] = _upperBoundaryRed;
                Result = _upperBoundaryRed;
            }
        }

        #endregion

        #region Implementation error handler

        public virtual void OnErrorOccurred(CommandErrorType errorType)
        {
            // Dropped silently when nobody subscribes.
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, new PridanexErrorEventArgs(new CommandErrorDefinition(errorType)));
            }
        }
        #endregion
    }
}
