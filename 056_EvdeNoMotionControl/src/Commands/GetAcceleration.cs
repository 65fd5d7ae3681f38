/*
 * Reads the acceleration of one motor as a 64-bit value. MotorNumber fills slot 0 of Parameters.
 * SetResultValues takes this command's reply from Protocol and copies it into Value and Result. A
 * reply of any other type has its type logged and is reported as an error.
 */
using System;
using System.Linq;
using EvdeNo.Common.Enums;
using System.Reflection;
using log4net;

namespace EvdeNo.MotionControl.Commands
{
    public class GetAcceleration : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetAcceleration()
        {
            //Default values
            Value = -1;

            // The MotorNumber setter writes Parameters[0], so this slot must exist first. Value
            // was set to -1 just above and stays -1 unless an Int64 reply is accepted.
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

            // Only a boxed Int64 passes, because is does not convert numbers: a boxed Int32 of 5,
            // for example, is rejected and logged as System.Int32.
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

        public override Common.Interfaces.IPridanexCommand Clone()
        {
            GetAcceleration clone = new GetAcceleration();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
