/*
 * A command that reads the firmware version as a string from the protocol's result; the base class
 * calls SetResultValues once a done or error package arrives, and
 * PridanexController.FirmwareVersionNumber runs it.
 */
using System;
using System.Reflection;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using log4net;

namespace EvdeNo.Common.Commands
{
    public class GetFirmwareVersion : PridanexCommand
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string VersionNumber { get; set; }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            // The as-cast yields null for any non-string result, which raises an error event;
            // Result is still assigned, to null in that case.
            VersionNumber = Protocol.GetResult(this) as String;
            if (VersionNumber == null)
                OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            Result = VersionNumber;
        }

        public override IPridanexCommand Clone()
        {
            // Only the version, connection and protocol are carried over; ticket number, timeout
            // and parameters start fresh.
            GetFirmwareVersion retVal = new GetFirmwareVersion
                                            {
                                                VersionNumber = VersionNumber
                                            };
            SetBaseProperiesForThatClone(retVal);
            return retVal;
        }
    }
}
