/*
 * Base class for commands that send a request over a connection and collect the reply through a
 * protocol. SendCommand assigns a ticket number, passes the parameters to the protocol, then
 * subscribes to the connection's DataReceived, marks the command running and sends the command and
 * confirm bytes. Received bytes collect in a buffer, the protocol cuts them into packages, and a
 * done or error package with a matching ticket stores Result and stops the run.
 * SendCommandAndWaitForResult polls IsRunning until that happens or the timeout passes, then
 * unsubscribes. The Connection object serves as the lock for both subscribing and processing
 * received data.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using log4net;

#endregion

namespace EvdeNo.Common.Commands
{
    public abstract class PridanexCommand : IPridanexCommand
    {
        /// <summary>
        /// Milliseconds slept per polling step; 200 steps of 5 ms make roughly one second, which is
        /// why the timeout is TimeOutSeconds * 200.
        /// </summary>
        private const int TIME_TO_SLEEP_IN_WHILE_LOOP = 5;
        private bool _isRunning;
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds received bytes not yet consumed as a package, kept across DataReceived calls so
        /// that a package split over several events can be put together.
        /// </summary>
        private readonly List<byte> _inputBuffer = new List<byte>();
        /// <summary>
        /// Passed to Protocol.SetParameters before each send.
        /// </summary>
        private readonly List<object> _parameters = new List<object>();

        /// <summary>
        /// Name becomes the runtime type's full name, which Equals and GetHashCode rely on; waiting
        /// is on and the timeout is 50 seconds.
        /// </summary>
        protected PridanexCommand()
        {
            Name = GetType().ToString();
            WaitForDone = true;
            TimeOutSeconds = 50;
        }

        protected PridanexCommand(IPridanexComponentConnection connection, IProtocol protocol)
            : this()
        {
            Connection = connection;
            Protocol = protocol;
        }

        // ReSharper disable ExplicitCallerInfoArgument
        public static int NextTicketNumber { get; protected internal set; }

        /// <summary>
        /// Assigned by SetNextTicketNumber; when the protocol uses tickets, received packages are
        /// acted on only if the protocol's ticket equals this value.
        /// </summary>
        public int TicketNumber { get; set; }

        public string Name { get; private set; }

        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        // ReSharper restore ExplicitCallerInfoArgument
        public IPridanexComponentConnection Connection { get; set; }

        public IProtocol Protocol { get; set; }

        /// <summary>
        /// The setter acts only on a real change. With a Protocol present, switching on subscribes
        /// to its errors, and switching off unsubscribes and raises Finished; with no Protocol,
        /// Finished is not raised.
        /// </summary>
        public virtual bool IsRunning
        {
            get { return _isRunning; }
            protected set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    _logger.Debug("Property changed: " + value);
                    if (Protocol != null)
                    {
                        if (_isRunning)
                            Protocol.ErrorOccurred += Protocol_ErrorOccurred;
                        else
                        {
                            Protocol.ErrorOccurred -= Protocol_ErrorOccurred;
                            OnFinished();
                        }
                    }
                }
            }
        }

        public bool WasSuccesful
        {
            // A missing Protocol or Connection counts as having no error.
            get { return (Protocol == null || Protocol.HasError == false) && (Connection == null || Connection.HasError == false); }
        }

        /// <summary>
        ///   Gets or sets the value in seconds for which the whole command must be finished. Otherwise it runs into a timeout error.
        /// </summary>
        public int TimeOutSeconds { get; set; }

        /// <summary>
        ///   Gets or sets the value indicates whether the commands should be send asynchronously or not.
        /// </summary>
        public bool WaitForDone { get; set; }

        public List<object> Parameters
        {
            get { return _parameters; }
        }

        public Object Result { get; protected internal set; }

        /// <summary>
        /// Returns false when the protocol is missing, rejects the parameters, or an exception
        /// occurs; otherwise it returns the connection's send result. With WaitForDone set, true
        /// means the bytes went out and the command is still running until a reply arrives through
        /// DataReceived.
        /// </summary>
        public virtual bool SendCommand()
        {
            bool result = false;
            try
            {
                _logger.Debug("Try to send command:");
                SetNextTicketNumber();
                if (Protocol == null)
                {
                    OnErrorOccuredMissingProtocol();
                    return false;
                }
                if (!Protocol.SetParameters(this, Parameters))
                    OnErrorOccurred(CommandErrorType.CouldNotSetParameterToProtocol);
                else
                    result = SendAndDelegateReceivedDataEvent();
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                // Clearing the flag unhooks the protocol error handler after a failed attempt.
                IsRunning = false;
            }
            return result;
        }

        public bool SendCommandAndWaitForResult()
        {
            bool result = false;
            try
            {
                _logger.Debug("Try to send command:");
                result = SendCommand();
                if (result && WaitForDone && IsRunning)
                {
                    // With the default 50 seconds this allows 10000 steps of 5 ms.
                    int timeout = TimeOutSeconds * 200;
                    while (IsRunning && timeout-- > 0)
                        Thread.Sleep(TIME_TO_SLEEP_IN_WHILE_LOOP);
                    // The post-decrement leaves timeout at -1 when the counter runs out, so result
                    // becomes false; it is true only if steps remained when IsRunning turned
                    // false.
                    result = timeout > 0;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
            }
            // Runs on every path, so after a timeout the handler is unhooked and later replies are
            // no longer processed.
            IsRunning = false;
            if (Connection != null)
                lock (Connection)
                    Connection.DataReceived -= PridanexComponentConnectionDataReceived;
            _logger.Debug("Done! result=" + result + ", WasSuccesful=" + WasSuccesful);
            // Success needs both a completed transfer and no error flag on the protocol or
            // connection.
            return result && WasSuccesful;
        }

        /// <summary>
        /// Throws unless a subclass overrides it; overrides can use SetBaseProperiesForThatClone to
        /// copy Connection and Protocol.
        /// </summary>
        public virtual IPridanexCommand Clone()
        {
            throw new NotImplementedException();
        }

        public event EventHandler Finished;

        protected void SetBaseProperiesForThatClone(IPridanexCommand pridanexCommand)
        {
            pridanexCommand.Connection = Connection;
            pridanexCommand.Protocol = Protocol;
        }

        /// <summary>
        /// Forwards protocol errors to this command's own subscribers while it is running.
        /// </summary>
        private void Protocol_ErrorOccurred(object source, PridanexErrorEventArgs e)
        {
            OnErrorOccurred(source, e);
        }

        internal virtual void OnErrorOccurred(object source, PridanexErrorEventArgs e)
        {
            var handler = ErrorOccurred;
            if (handler != null) handler(source, e);
        }

        internal virtual void OnFinished()
        {
            var handler = Finished;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected internal void OnErrorOccurred(CommandErrorType errorType)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            OnErrorOccurred(this, new PridanexErrorEventArgs(new CommandErrorDefinition(errorType)));
            // ReSharper restore ExplicitCallerInfoArgument
        }

        /// <summary>
        /// When called from SendCommand the Protocol is null, so the message shows "&lt;null&gt;".
        /// </summary>
        public void OnErrorOccuredMissingProtocol()
        {
            _logger.Error("Missing Protocol implementation for '" + (Protocol != null ? Protocol.GetType().ToString() : "<null>") + " in " + GetType());
            OnErrorOccurred(CommandErrorType.MissingProtocolImplementation);
        }

        /// <summary>
        /// Two commands are equal when they have the same runtime type and Name; since Name is the
        /// type name, parameters and results do not matter.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((IPridanexCommand) obj);
        }

        protected bool Equals(IPridanexCommand other)
        {
            return other != null && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            return (Name == null) ? 0 : Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The counter is static and shared by all commands, and advances only when the protocol
        /// uses tickets. Example: with NextTicketNumber 7, this command and the protocol get 7 and
        /// the counter becomes 8.
        /// </summary>
        protected void SetNextTicketNumber()
        {
            if (Protocol != null && Protocol.UseTicketNumber)
            {
                var ticketNumber = NextTicketNumber;
                NextTicketNumber = ticketNumber + 1;
                TicketNumber = ticketNumber;
                Protocol.TicketNumber = TicketNumber;
            }
        }

        /// <summary>
        /// Needs non-null Connection and Protocol. Subscribing and setting IsRunning before the
        /// send, under the Connection lock, means a reply that arrives at once is neither missed
        /// nor handled before the command is marked running. If the send fails or no waiting is
        /// wanted, the subscription is undone right away.
        /// </summary>
        protected bool SendAndDelegateReceivedDataEvent()
        {
            bool result; 
            lock (Connection)
            {
                Connection.DataReceived += PridanexComponentConnectionDataReceived;
                IsRunning = true;
                result = Connection.Send(Protocol.CommandBytes, Protocol.ConfirmBytes);
                if (!(result && WaitForDone))
                {
                    IsRunning = false;
                    Connection.DataReceived -= PridanexComponentConnectionDataReceived;
                }
            }
            return result;
        }

        private void PridanexComponentConnectionDataReceived(object source, DataTransmissionEventArgs e)
        {
            // Events without data are ignored.
            if (e == null || e.Data == null)
                return;

            lock (Connection)
            {
                _logger.Debug("e.Data=" + Helper.GetByteArrayToString(e.Data));
                _inputBuffer.AddRange(e.Data);

                // The protocol is asked for the next package from a snapshot of the buffer; the
                // loop goes on while a non-empty package fits within the buffered bytes.
                for (IDataPackage dataPackage = Protocol.GetNextDataPackage(_inputBuffer.ToArray());
                     dataPackage != null && _inputBuffer.Count >= dataPackage.Bytes.Length && dataPackage.Bytes.Length > 0;
                     dataPackage = Protocol.GetNextDataPackage(_inputBuffer.ToArray()))
                {

                    // An invalid package throws away everything buffered so far.
                    if (!dataPackage.IsValid)
                    {
                        _inputBuffer.Clear();
                        return;
                    }

                    // Removes bytes from the front until all package bytes have been matched in
                    // order; bytes that do not match are dropped too. Example: buffer [9,1,2] and
                    // package [1,2] drop 9, then 1 and 2, leaving the buffer empty.
                    for (int i = 0; i < dataPackage.Bytes.Length; )
                    {
                        if (_inputBuffer[0] == dataPackage.Bytes[i])
                            i++;
                        _inputBuffer.RemoveAt(0);
                    }
                    try
                    {
                        // ReSharper disable PossibleNullReferenceException
                        Protocol.ReceiveBytes = dataPackage.Bytes;
                        // ReSharper restore PossibleNullReferenceException
                        _logger.Debug("dataPackage.Bytes=" + Helper.GetByteArrayToString(dataPackage.Bytes));

                        // Protocol.TicketNumber is compared after ReceiveBytes has been assigned,
                        // so with tickets in use a reply for another ticket is consumed from the
                        // buffer but otherwise ignored.
                        if (!Protocol.UseTicketNumber || Protocol.TicketNumber == TicketNumber)
                        {
                            if (Protocol.HasError)
                            {
                                _logger.Warn("Error found: " + Protocol.Error);
                                Protocol.OnErrorOccurred(Protocol.Error);
                            }

                            // A done or error message ends the command: the result is stored,
                            // clearing IsRunning raises Finished, the handler is unhooked, and any
                            // bytes left stay in the buffer.
                            if (dataPackage.MessageTyp == ProtocolMessageType.DoneMessage ||
                                dataPackage.MessageTyp == ProtocolMessageType.ErrorMessage)
                            {
                                SetResultValues();
                                IsRunning = false;
                                // ReSharper disable PossibleNullReferenceException
                                Connection.DataReceived -= PridanexComponentConnectionDataReceived;
                                // ReSharper restore PossibleNullReferenceException
                                break;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        _logger.Error(exc.Message, exc);
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses can override this to build Result differently; by default the protocol
        /// produces it from this command.
        /// </summary>
        protected virtual void SetResultValues()
        {
            Result = Protocol.GetResult(this);
        }
    }
}
