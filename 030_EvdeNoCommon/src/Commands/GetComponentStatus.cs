/*
 * A command that collects component status entries: when the base command's receive loop sees a
 * done or error package, it copies the protocol's result into the Status list and also exposes
 * that list as Result.
 */
using System.Collections.Generic;
using System.Reflection;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using log4net;

namespace EvdeNo.Common.Commands
{
    public class GetComponentStatus : PridanexCommand
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly List<PridanexStatusType> _status = new List<PridanexStatusType>();

        public List<PridanexStatusType> Status
        {
            get { return _status; }
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set properies from protocol.");
            var result = Protocol.GetResult(this) as List<PridanexStatusType>;
            // Clearing first means a rerun replaces the earlier entries instead of appending to
            // them. A result that is not a List of PridanexStatusType leaves Status empty and
            // raises an error event.
            Status.Clear();
            if (result != null)
                Status.AddRange(result);
            else
                OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            Result = Status;
        }

        public override IPridanexCommand Clone()
        {
            GetComponentStatus retVal = new GetComponentStatus();
            // The clone gets its own list holding the same status items, plus this command's
            // connection and protocol.
            retVal.Status.AddRange(Status);
            SetBaseProperiesForThatClone(retVal);
            return retVal;
        }
    }
}
