/*
 * Holds one white balance as a Color in a command object. The WhiteBalance setter keeps the field,
 * Parameters[0] and Result in step. Clone copies only that color. Both send methods refuse to run:
 * each raises ErrorOccurred with MethodeNotSupportedForThisCommand and returns false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace ImageProcessingControl.Commands
{
    /// <summary>
    /// Weissabgleich der Kamera wird gesetzt.
    /// </summary>
    public class SetWhiteBalance : IPridanexCommand
    {
        private Color _whiteBalance;

        public SetWhiteBalance()
        {
            IsRunning = false;
            Name = GetType().ToString();
            WaitForDone = true;
            // Parameters starts with the unset field, which holds Color.Empty as a boxed value.
            // That gives the setter an index 0 to overwrite.
            Parameters = new List<object> { _whiteBalance };
        }

        public Color WhiteBalance
        {
            get { return _whiteBalance; }
            set
            {
                _whiteBalance = value;
                Parameters[0] = _whiteBalance;
                // Color is a struct, so Parameters[0] and Result each hold their own boxed copy.
                // Result is null until the property has been set.
                Result = _whiteBalance;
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
            // Because Color is a value type, the copy's color does not depend on this command. The
            // copy starts with constructor defaults and has no ErrorOccurred handlers.
            return new SetWhiteBalance { WhiteBalance = WhiteBalance };
        }

        public virtual void OnErrorOccurred(CommandErrorType errorType)
        {
            // The event is raised only when a handler is attached; without one, the send methods
            // simply return false.
            if (ErrorOccurred != null)
                ErrorOccurred(this, new PridanexErrorEventArgs(new CommandErrorDefinition(errorType)));
        }
    }
}
