using System;
using System.Linq;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Utils.Extensions;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Protocol;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Protocol
{
    /// <summary>
    /// The motion control protocol class.
    /// </summary>
    public class MotionControlProtocol : BaseProtocol
    {
        #region Fields

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlProtocol"/> class. 
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        public MotionControlProtocol(IConnection connection) : base(connection)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Handle the messages which received from the machine.
        /// </summary>
        protected override void HandleMessages()
        {
            // Blocks until a frame arrives; cancelling the token ends the loop with an
            // OperationCanceledException. Each frame is handled on its own long-running task.
            // Frames may therefore be processed out of arrival order, and a slow parse does not
            // hold back the next one.
            foreach (var data in this.ReceivedData.GetConsumingEnumerable(this.CancellationTokenSource.Token))
            {
                Task.Factory.StartNew(() =>
                    {
                        this.ProcessMessage(data.ToList());
                    }, TaskCreationOptions.LongRunning).ContinueWith(
                        t =>
                            {
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.Error("Error during handle motion control message", t.Exception);
                                }
                            }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Processes the confirm message, error and done message.
        /// </summary>
        /// <param name="data">
        /// The data which received from the machine.
        /// </param>
        private void ProcessMessage(System.Collections.Generic.List<byte> data)
        {
            var stringMessage = data.ToAscii();
            // The '!' test comes first, so a frame holding both '!' and '$' is treated as an
            // error. A frame with neither mark is parsed as a confirm.
            if (stringMessage.Contains('!'))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Error message motion control received:'{0}'", stringMessage));
                }

                this.ProcessErrorMessage(data.ToArray());

                return;
            }

            if (stringMessage.Contains('$'))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Done message motion control received:'{0}'", stringMessage));
                }

                this.ProcessDoneMessage(data.ToArray(), stringMessage);

                return;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Confirm message motion control received:'{0}'", stringMessage));
            }

            this.ProcessConfirmMessage(data.ToArray());
        }

        /// <summary>
        /// Calls the process confirm message method.
        /// </summary>
        /// <param name="data">
        /// The message which received from the machine.
        /// </param>
        private void ProcessConfirmMessage(byte[] data)
        {
            // A malformed frame throws here. The exception reaches the fault continuation in
            // HandleMessages and is only logged.
            var confirmMessage = new MotionControlConfirmMessage(data);

            // abort if the message does not belong to us
            if (!this.WaitForConfirmMessages.ContainsKey(confirmMessage.TicketNumber))
            {
                return;
            }

            WaitForConfirmMessage waitMessage;
            // TryRemove decides ownership, so a confirm seen twice arms the done timer only once.
            if (this.WaitForConfirmMessages.TryRemove(confirmMessage.TicketNumber, out waitMessage))
            {
                waitMessage.StopTimer();

                // Start waiting for done message
                this.StartDoneTimeoutTimer(confirmMessage.TicketNumber);
            }
        }

        /// <summary>
        /// Calls the done message process.
        /// </summary>
        /// <param name="data">
        /// The data which received from the machine.
        /// </param>
        /// <param name="stringMessage">
        /// The string message which is handled.
        /// </param>
        private void ProcessDoneMessage(byte[] data, string stringMessage)
        {
            var ticketNumber = BaseMotionControlMessage.GetTicketNumber(stringMessage);

            WaitForDoneMessage doneMessage;
            // A done reply whose ticket has no waiting entry is dropped.
            if (!this.WaitForDoneMessages.TryRemove(ticketNumber, out doneMessage))
            {
                return;
            }

            doneMessage.StopTimer();
            var doneMessageType = doneMessage.Message.GetType();

            try
            {
                // The reply is built as the same type as the sent message, so every such type
                // needs a public constructor that takes a byte array. Address and CommandType are
                // copied from the sent message, not read from the reply. Failures are stored on
                // the waiter rather than thrown; this includes a parse error, which arrives
                // wrapped in a TargetInvocationException.
                var motionControlMessage = Activator.CreateInstance(doneMessageType, new object[] { data }) as BaseMotionControlMessage;
                motionControlMessage.Address = ((BaseMotionControlMessage)doneMessage.Message).Address;
                motionControlMessage.CommandType = ((BaseMotionControlMessage)doneMessage.Message).CommandType;
                doneMessage.ResultMessage = motionControlMessage;
            }
            catch (Exception exception)
            {
                doneMessage.Exception = exception;
            }

            // Set only after the result or exception is stored, so the waiting command always
            // reads a complete outcome.
            doneMessage.DoneReceived.Set();
        }

        /// <summary>
        /// Calls the process error message function in class.
        /// </summary>
        /// <param name="data">
        /// The data which received from the machine.
        /// </param>
        private void ProcessErrorMessage(byte[] data)
        {
            var errorMessage = new MotionControlErrorMessage(data);
            // An error without a ticket releases no command and is only logged. An error whose
            // ticket has no done entry is ignored.
            if (errorMessage.IsErrorAssignedToMessage)
            {
                WaitForDoneMessage doneMessage;
                if (this.WaitForDoneMessages.TryRemove(errorMessage.TicketNumber, out doneMessage))
                {
                    doneMessage.StopTimer();

                    doneMessage.ResultMessage = errorMessage;
                    doneMessage.Exception = new Common.IxveFen.MotionControlException(string.Format("Error in Pironex motion control occurred: {0}", errorMessage.Error), errorMessage.Error);
                    doneMessage.DoneReceived.Set();
                }
            }
            else
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format("Error in Pironex motion control occurred: {0}", errorMessage.Error));
                }
            }
        }

        #endregion
    }
}
