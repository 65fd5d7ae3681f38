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
    /// Unlike the shared commands, this one is built per use through a public constructor, and
    /// Clone returns a fresh instance.
    /// </summary>
    public class GrabImage : IPridanexCommand
    {
        private ICameraParameter _cameraParameter;
        private IImage _image; 

        public GrabImage()
        {
            IsRunning = false;
            Name = GetType().ToString();
            WaitForDone = true;

            // Only one slot: index 0 holds the camera parameter, starting as null. The
            // CameraParameter setter overwrites it by index, so the slot must exist first.
            List<object> parameters = new List<object>();
            parameters.Add(_cameraParameter);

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
            // Always raises CommandIsNotMemberOfAllCommands and returns false.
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
            // The copy carries over Image, and with it Result, and CameraParameter. IsRunning and
            // WaitForDone take the constructor defaults.
            GrabImage grabImage = new GrabImage();
            grabImage.Image = Image;
            grabImage.CameraParameter = CameraParameter;
            return grabImage;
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
                Parameters[0] = _cameraParameter;
            }
        }

        /// <summary>
        /// <para>At first: Has to be set before executing the command</para>
        /// <para>After executing: Stores the received image</para>
        /// </summary>
        public IImage Image
        { 
            get { return _image; }
            set
            {
                // Result is set only here, so it tracks Image and stays null until an image is
                // assigned. CameraParameter never feeds into Result.
                _image = value;
                Result = _image;
            } 
        }

        #endregion

        #region Implementation error handler

        /// <summary>
        /// Without subscribers the error is dropped.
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
