/*
 * Reads the maximum limit-switch distance of one motor as an Int64. MotorNumber is mirrored into
 * Parameters[0]. SetResultValues takes this command's reply from Protocol and stores it in Value
 * and Result when it is an Int64. Any other reply is logged with its type and reported as
 * CouldNotGetRightResultFromProtocol.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;
using EvdeNo.Common.Enums;

namespace EvdeNo.MotionControl.Commands
{
    public class GetLimitSwitchMaxDistance : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetLimitSwitchMaxDistance()
        {
            //Default values
            Value = -1;

            // Creates slot 0 for the motor. Value, set to -1 just above, stays -1 if no Int64
            // reply is accepted.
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

            // Only a boxed Int64 passes; a boxed Int32 or a null reply takes the error path.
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
        /// Value is not copied, so the clone starts at -1.
        /// </summary>
        public override Common.Interfaces.IPridanexCommand Clone()
        {
            GetLimitSwitchMaxDistance clone = new GetLimitSwitchMaxDistance();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
