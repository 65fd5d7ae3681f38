using System;
using System.Collections.Generic;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace ImageProcessingControl.Commands
{
    /// <summary>
    /// CameraPort wird gesetzt, muss sich die Kamera re-initalizen
    /// </summary>
    public class SetCameraPort : IPridanexCommand
    {
        private int _cameraPort;
        #region IPridanexCommand Members

        public SetCameraPort()
        {
            IsRunning = false;
            Name = GetType().ToString();
            WaitForDone = true;
            // Parameters always holds exactly one element, which the CameraPort setter overwrites,
            // so the list must exist before that setter runs. Until then it holds the int default
            // 0.
            Parameters = new List<object> { _cameraPort };
        }

        public int CameraPort
        {
            get { return _cameraPort; }
            set
            {
                _cameraPort = value;
                // Parameters[0] and Result both mirror the port. Result stays null until the
                // property has been set at least once.
                Parameters[0] = _cameraPort;
                Result = _cameraPort;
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
