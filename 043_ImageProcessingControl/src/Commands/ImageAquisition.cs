using System;
using System.Collections.Generic;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.Events;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using ImageProcessingControl.Events;
using ImageProcessingControl.Interfaces;

namespace ImageProcessingControl.Commands
{
    /// <summary>
    /// Has both a shared Instance and a public constructor. Objects made with new are separate from
    /// the one Instance returns, while Clone throws.
    /// </summary>
    public class ImageAquisition : IPridanexCommand
    {
        static private ImageAquisition _instance;
        private ICameraParameter _cameraParameter;
        private IImage _image; 
        private bool _infoOn;

        public ImageAquisition()
        {
            IsRunning = false;
            Name = GetType().ToString();
            WaitForDone = true;

            // Index 0 holds the camera parameter and index 1 InfoOn, starting as null and false.
            // The setters write by index, so both slots must exist beforehand.
            List<object> parameters = new List<object>();
            parameters.Add(_cameraParameter);
            parameters.Add(_infoOn);

            Parameters = parameters;
        }

        static public ImageAquisition Instance
        {
            // Created on first access and reused afterwards, so settings made by one user remain
            // for the next.
            get { return _instance ?? (_instance = new ImageAquisition()); }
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

        /// <summary>
        /// <para>Mehthod to get Result: Image via event</para>
        /// </summary>
        public object Result { get; private set; }

        #endregion
        #endregion

        #region Methods

        #region Execution

        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommand()
        {
            // Never sends. It reports CommandIsNotMemberOfAllCommands and returns false.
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
                Parameters[0] = _cameraParameter;
            }
        }

        public IImage Image
        {
            get { return _image; }
            // Only code in this assembly can assign the image. Doing so also makes it the Result,
            // which is otherwise null.
            internal set
            {
                _image = value;
                Result = _image;
            }
        }

        public bool InfoOn
        {
            get { return _infoOn; }
            set
            {
                _infoOn = value;
                // Stored boxed in slot 1 and not reflected in Result.
                Parameters[1] = _infoOn;
            }
        }
        #endregion

        #region Implementation error handler
        
        public virtual void OnErrorOccurred(CommandErrorType errorType)
        {
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, new PridanexErrorEventArgs(new CommandErrorDefinition(errorType)));
            }
        }
        #endregion

        #region Implementation of INewMtImage

        #region event to pass the triggervalue

        public event EventHandler<ImageReceivedEventArgs> NewMtImageReached;

        /// <summary>
        /// Forwards an incoming image notification with this command as sender. It does not store
        /// the image in Image or Result.
        /// </summary>
        public void ReceivedImage(object sender, ImageReceivedEventArgs e)
        {
            OnNewImageReached(this, e);
        }

        protected internal void OnNewImageReached(object sender, ImageReceivedEventArgs e)
        {
            // With no subscribers the image notification is lost.
            if (NewMtImageReached != null)
            {
                NewMtImageReached(this, e);
            }
        }

        #endregion

        public bool IsActive { get; set; }

        #endregion

    }
}
