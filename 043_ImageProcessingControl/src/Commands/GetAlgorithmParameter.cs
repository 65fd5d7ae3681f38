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
    /// Shared command: the constructor is private and Clone throws, so every caller gets the same
    /// object through Instance and sees whatever the previous caller left in it.
    /// </summary>
    public class GetAlgorithmParameter : IPridanexCommand
    {
        static private GetAlgorithmParameter _instance;
        private IAlgorithmOutputParameter _algorithmParameter;
        private bool _infoOn;

        private GetAlgorithmParameter()
        {
            IsRunning = false;
            // Full type name including namespace, e.g.
            // "ImageProcessingControl.Commands.GetAlgorithmParameter".
            Name = GetType().ToString();
            WaitForDone = true;

            // Slot order is fixed: index 0 holds the algorithm parameter, index 1 the InfoOn flag.
            // Both slots are created here, starting as null and false, so the setters can
            // overwrite by index. Without them the indexer would throw
            // ArgumentOutOfRangeException.
            List<object> parameters = new List<object>();
            parameters.Add(_algorithmParameter);
            parameters.Add(_infoOn);

            Parameters = parameters;
        }

        static public GetAlgorithmParameter Instance
        {
            get { return _instance ?? (_instance = new GetAlgorithmParameter()); }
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
        /// Sends nothing. It raises CommandIsNotMemberOfAllCommands to ErrorOccurred subscribers and returns
        /// false.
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

        public IAlgorithmOutputParameter AlgorithmParameter
        {
            get { return _algorithmParameter; }
            set
            {
                _algorithmParameter = value;
                // Slot 0 and Result always hold the same object, so Result stays null until this
                // is first set.
                Parameters[0] = _algorithmParameter;
                Result = _algorithmParameter;
            }
        }

        public bool InfoOn
        {
            get { return _infoOn; }
            set
            {
                _infoOn = value;
                // Stored boxed in slot 1. Result is not touched.
                Parameters[1] = _infoOn;
            }
        }

        #endregion

        #region Implementation of IEasyChangeParameter

        #region Event ParameterChanged

        /// <summary>
        /// Event which is triggered by a changing of the AlgorithmParameter
        /// </summary>
        public event EventHandler<AlgorithmParameterEventArgs> AlgorithmParameterChanged;

        public void ParameterChanged(object sender, AlgorithmParameterEventArgs e)
        {
            // Re-raised with this command as sender, so handlers never see the incoming sender.
            OnAlgorithmParameterChanged(this, e);
        }

        protected internal void OnAlgorithmParameterChanged(object sender, AlgorithmParameterEventArgs e)
        {
            if (AlgorithmParameterChanged != null)
            {
                AlgorithmParameterChanged(this, e);
            }
        }

        #endregion

        public bool IsActive { get; set; }

        #endregion

        #region Implementation error handler

        /// <summary>
        /// With no subscriber the error is discarded without trace.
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
