/*
 * Reads the backlash of one motor as an Int64. MotorNumber is mirrored into Parameters[0].
 * SetResultValues takes the reply for this command from Protocol and stores it in Value and Result
 * when it is an Int64. Otherwise it logs the reply's type, or <null>, and raises
 * CouldNotGetRightResultFromProtocol.
 */
using System;
using System.Linq;
using EvdeNo.Common.Enums;
using log4net;
using System.Reflection;

namespace EvdeNo.MotionControl.Commands
{
    public class GetBacklash : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetBacklash()
        {
            //Default values
            Value = -1;

            // Slot 0 is added here so that later MotorNumber assignments overwrite it instead of
            // needing an Add.
            Parameters.Add(_motorNumber);
        }
        #endregion

        #region properties
        public byte MotorNumber
        {
            get { return _motorNumber; }
            set
            {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public Int64 Value { get; private set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);

            // Value keeps -1 when this check fails, so -1 marks a backlash that was never read.
            if (result is Int64)
            {
                Value = (Int64)result;
                Result = Value;
            }
            else
            {
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }
        #endregion

        /// <summary>
        /// The read Value is not copied, so the clone starts at -1.
        /// </summary>
        public override Common.Interfaces.IPridanexCommand Clone()
        {
            GetBacklash clone = new GetBacklash();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
