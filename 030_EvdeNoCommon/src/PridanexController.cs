/*
 * Base for device controllers holding one connection and one protocol, with methods to open and
 * close the connection and to run commands. Execute gives each command the protocol from
 * Protocol.Create and the shared connection, runs it synchronously through
 * SendCommandAndWaitForResult, and relays its error events to the controller's ErrorOccurred while
 * it runs. StartConnection refuses to run until Initialized is true; the base Init throws, so
 * subclasses supply it.
 */
using System;
using System.Reflection;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using log4net;

namespace EvdeNo.Common
{
    public abstract class PridanexController : IPridanexController
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IPridanexController Members

        public virtual IPridanexComponentConnection Connection { get; set; }

        public virtual IProtocol Protocol { get; set; }

        public bool Initialized { get; set; }

        public bool Connected { get; set; }

        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        public event EventHandler<PridanexDebugInfoEventArgs> DebugInfoReached;

        public virtual bool Init()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks run in order: not initialized fails, already connected returns true without
        /// restarting, and a missing connection fails.
        /// </summary>
        public virtual bool StartConnection()
        {
            if (!Initialized)
            {
                _logger.Error("Not initialized!");
                return false;
            }

            if (Connected)
            {
                _logger.Info("Already connected.");
                return Connected;
            }

            if (Connection == null)
            {
                _logger.Error("No Connection-Object found!");
                return false;
            }

            // Confirmation waiting is switched on before the client starts.
            Connection.WaitForConfirm = true;
            bool result = Connection.StartClient();
            // The listener starts only if the client started, and Connected records the combined
            // outcome.
            result = result && Connection.StartListener();
            Connected = result;
            return result;
        }

        /// <summary>
        /// Stops client and listener and clears Connected even when nothing was connected.
        /// </summary>
        public virtual bool StopConnection()
        {
            if (Connection == null)
            {
                _logger.Error("No Connection-Object found!");
                return false;
            }
            Connection.StopClient();
            Connection.StopListener();
            Connected = false;
            return true;
        }

        public virtual bool Execute(IPridanexCommand command)
        {
            if (command == null)
            {
                _logger.Warn("Parameter command was null!");
                return false;
            }
            // Subscribing for the run only, then unsubscribing, keeps errors from commands the
            // controller no longer runs from reaching its listeners.
            command.ErrorOccurred += CommandErrorOccurred;
            // Each command gets the protocol that Protocol.Create returns for it, not the
            // controller's Protocol object itself.
            command.Protocol = Protocol.Create(command);
            command.Connection = Connection;
            bool retVal = command.SendCommandAndWaitForResult();
            command.ErrorOccurred -= CommandErrorOccurred;
            return retVal;
        }

        /// <summary>
        /// Every read sends a new firmware-version command over the connection; the result is null
        /// when Execute fails.
        /// </summary>
        public string FirmwareVersionNumber
        {
            get
            {
                var version = new GetFirmwareVersion();
                if (Execute(version))
                    return version.VersionNumber;
                _logger.Error("Execute of GetFirmwareVersionSystemBoard failed.");
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Relays the error with the command as sender, so listeners can tell which command failed.
        /// </summary>
        private void CommandErrorOccurred(object sender, PridanexErrorEventArgs e)
        {
            OnErrorOccurred(sender, e);
        }

        protected virtual void OnDebugInfoReached(string infoMessage)
        {
            var handler = DebugInfoReached;
            if (handler != null) handler(this, new PridanexDebugInfoEventArgs(infoMessage));
        }

        protected virtual void OnErrorOccurred(object source, PridanexErrorEventArgs e)
        {
            var handler = ErrorOccurred;
            if (handler != null) handler(source, e);
        }
    }
}
