/*
 * Holds one on/off flag for the split optic as a command object. Setting SplitOptic writes the
 * flag to the field, to Parameters[0] and to Result. Clone copies only that flag. The command
 * cannot send itself: both send methods raise ErrorOccurred with MethodeNotSupportedForThisCommand
 * and return false.
 */
using System;
using System.Collections.Generic;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace ImageProcessingControl.Commands
{
    /// <summary>
    /// Schaltet die Splitoptik ein oder aus.
    /// </summary>
    public class UseSplitOptic : IPridanexCommand
    {
        private bool _splitOptic;

        public UseSplitOptic()
        {
            IsRunning = false;
            Name = GetType().ToString();
            WaitForDone = true;
            // Parameters is created here with a boxed false, because the setter writes to index 0
            // and needs the slot to exist.
            Parameters = new List<object> { _splitOptic };
        }

        public bool SplitOptic
        {
            get { return _splitOptic; }
            set
            {
                _splitOptic = value;
                Parameters[0] = _splitOptic;
                // Result is null until SplitOptic is set for the first time.
                Result = _splitOptic;
            }
        }

        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;
        public string Name { get; private set; }

        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public IPridanexComponentConnection Connection { get; set; }

        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public IProtocol Protocol { get; set; }

        public List<object> Parameters { get; private set; }

        public bool IsRunning { get; set; }
        public bool WasSuccesful { get; set; }
        public int TimeOutSeconds { get; set; }
        public bool WaitForDone { get; set; }
        public object Result { get; private set; }

        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommand()
        {
            OnErrorOccurred(CommandErrorType.MethodeNotSupportedForThisCommand);
            return false;
        }

        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommandAndWaitForResult()
        {
            OnErrorOccurred(CommandErrorType.MethodeNotSupportedForThisCommand);
            return false;
        }

        public IPridanexCommand Clone()
        {
            // Only the flag is copied into the new command. Its remaining members start from
            // constructor defaults, and it has no ErrorOccurred handlers.
            return new UseSplitOptic { SplitOptic = SplitOptic };
        }

        public virtual void OnErrorOccurred(CommandErrorType errorType)
        {
            // With no subscriber, nothing is raised and the calling send method just returns
            // false.
            if (ErrorOccurred != null)
                ErrorOccurred(this, new PridanexErrorEventArgs(new CommandErrorDefinition(errorType)));
        }
    }
}
