using System;
using System.Collections.Generic;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.Events;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using ImageProcessingControl.Interfaces;
using ImageProcessingControl.Events;

namespace ImageProcessingControl.Commands
{
    /// <summary>
    /// Shared command: the private constructor and the throwing Clone leave Instance as the only
    /// way in. Values set by one user stay visible to the next.
    /// </summary>
    public class GetCameraParameter : IPridanexCommand
    {
        static private GetCameraParameter _instance;
        private ICameraParameter _cameraParameter;
        private bool _infoOn;

        private GetCameraParameter()
        {
            IsRunning = false;
            // Yields the namespace-qualified name, e.g.
            // "ImageProcessingControl.Commands.GetCameraParameter".
            Name = GetType().ToString();
            WaitForDone = true;

            // Index 0 carries the camera parameter and index 1 InfoOn, starting as null and false.
            // The setters replace these slots by index, so removing either Add would make them
            // throw ArgumentOutOfRangeException.
            List<object> parameters = new List<object>();
            parameters.Add(_cameraParameter);
            parameters.Add(_infoOn);
            
            Parameters = parameters;
        }

        static public GetCameraParameter Instance
        {
            get { return _instance ?? (_instance = new GetCameraParameter()); }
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

        /// <summary>
        /// Always fails. It reports CommandIsNotMemberOfAllCommands and returns false.
        /// </summary>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommand()
        {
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

        public ICameraParameter CameraParameter
        {
            get { return _cameraParameter; }
            set
            {
                _cameraParameter = value;
                // Slot 0 and Result are set to the same reference, so Result is null until a
                // camera parameter is assigned.
                Parameters[0] = _cameraParameter;
                Result = _cameraParameter;
            }
        }

        public bool InfoOn
        {
            get { return _infoOn; }
            set
            {
                _infoOn = value;
                // InfoOn goes only into slot 1 and never into Result.
                Parameters[1] = _infoOn;
            }
        }

        #endregion

        #region Implementation of IEasyChangeParameter

        #region Event ParameterChanged

        /// <summary>
        /// Event which is triggered by a changing of the CameraParameter
        /// </summary>
        public event EventHandler<CameraParameterEventArgs> CameraParameterChanged;

        public void ParameterChanged(object sender, CameraParameterEventArgs e)
        {
            // Forwards the change with this command as sender, so the original sender is lost.
            OnCameraParameterChanged(this, e);
        }

        protected internal void OnCameraParameterChanged(object sender, CameraParameterEventArgs e)
        {
            if (CameraParameterChanged != null)
            {
                CameraParameterChanged(this, e);
            }
        }

        #endregion

        public bool IsActive { get; set; }

        #endregion

        #region Implementation error handler

        /// <summary>
        /// If nobody subscribes, the error is dropped.
        /// </summary>
        public virtual void OnErrorOccurred(CommandErrorType errorType)
        {
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, new PridanexErrorEventArgs(new CommandErrorDefinition(errorType)));
            }
        }

        #endregion
    }
}
