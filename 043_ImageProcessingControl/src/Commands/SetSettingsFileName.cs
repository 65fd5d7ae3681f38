using System;
using System.Collections.Generic;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace ImageProcessingControl.Commands
{
    /// <summary>
    /// Reset settingsFileName, the camera must restart.
    /// </summary>
    public class SetSettingsFileName : IPridanexCommand
    {
        private  string _settingsFileName;
        #region IPridanexCommand Members

        public SetSettingsFileName()
        {
            IsRunning = false;
            Name = GetType().ToString();
            WaitForDone = true;
            // Parameters always holds exactly one element, which the SettingsFileName setter
            // overwrites. Until the property is set, that element and Result are null.
            Parameters = new List<object> { _settingsFileName };
        }

        public string SettingsFileName
        {
            get { return _settingsFileName; }
            set
            {
                _settingsFileName = value;
                // Parameters[0] and Result both mirror the file name. A null value is stored as
                // given, without a check.
                Parameters[0] = _settingsFileName;
                Result = _settingsFileName;
            }
        }

        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;
        public string Name { get; private set; }
        // Keine der Eigenschaften Connection, Protocol und den 2 Methoden geht an die Ereignismeldung, sondern an den Controller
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
            // This command only carries data, so sending it here just raises
            // MethodeNotSupportedForThisCommand and returns false.
            OnErrorOccurred(CommandErrorType.MethodeNotSupportedForThisCommand);
            return false;
        }

        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommandAndWaitForResult()
        {
            OnErrorOccurred(CommandErrorType.MethodeNotSupportedForThisCommand);
            return false;
        }

        /// <summary>
        /// Klont die Instanz, diese Methode sollte nicht unterstuetzt werden.
        /// Bitte verwenden Sie zum klonen die Instance Eigenschaft.
        /// </summary>
        public IPridanexCommand Clone()
        {
            // Always throws, so generic code that clones commands cannot be used with this type.
            throw new NotSupportedException("For this command it's not allowed to clone! Please use the Instance property instead.");
        }

        public virtual void OnErrorOccurred(CommandErrorType errorType)
        {
            // With no subscriber the error is dropped, and the false return value is the only
            // signal left.
            if (ErrorOccurred != null)
                ErrorOccurred(this, new PridanexErrorEventArgs(new CommandErrorDefinition(errorType)));
        }

        #endregion
    }
}
