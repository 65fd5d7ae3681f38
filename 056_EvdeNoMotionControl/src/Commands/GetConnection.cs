/*
 * Asks for the connection type and sends no parameters. SetResultValues accepts only a
 * PridanexConnectionType reply from Protocol and copies it into ConnectionType and Result. Any
 * other reply has its actual type logged and is reported as an error.
 */
using System.Linq;
using EvdeNo.Common.Enums;
using log4net;
using System.Reflection;

namespace EvdeNo.MotionControl.Commands
{
    public class GetConnection : MotionControlCommand
    {
        #region ctor
        /// <summary>
        /// ConnectionType stays Undefined until a reply of that enum type arrives.
        /// </summary>
        public GetConnection()
        {
            //Default Values
            ConnectionType = PridanexConnectionType.Undefined;
        }
        #endregion

        #region properties
        public PridanexConnectionType ConnectionType { get; private set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);

            // A null reply fails this check too, and the log then reads <null>.
            if (result is PridanexConnectionType)
            {
                ConnectionType = (PridanexConnectionType)result;
                Result = ConnectionType;
            }
            else
            {
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion

        /// <summary>
        /// Building the clone through the constructor resets its ConnectionType to Undefined. Only
        /// the base state is handed over by SetBaseProperiesForThatClone.
        /// </summary>
        public override Common.Interfaces.IPridanexCommand Clone()
        {
            MotionControlCommand clone = new GetConnection();

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
