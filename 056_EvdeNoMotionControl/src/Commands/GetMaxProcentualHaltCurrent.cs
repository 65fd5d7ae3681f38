/*
 * Reads the maximum halt current of one motor as an Int64 percentage value. The motor number is
 * kept in Parameters[0]. SetResultValues copies an Int64 reply from Protocol into Value and
 * Result. Any other reply, null included, is logged with its type and reported as
 * CouldNotGetRightResultFromProtocol.
 */
using System;
using System.Linq;
using System.Reflection;
using EvdeNo.Common.Enums;
using log4net;

namespace EvdeNo.MotionControl.Commands
{
    public class GetMaxProcentualHaltCurrent : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetMaxProcentualHaltCurrent()
        {
            //Default values
            Value = -1;

            // Slot 0 must exist before MotorNumber is assigned, because its setter replaces
            // Parameters[0].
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

            // The is check does not widen numbers: a boxed Int32 of 50 fails, and Value keeps -1.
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
        /// The clone gets the motor number but not Value, which is -1 again after construction.
        /// </summary>
        public override Common.Interfaces.IPridanexCommand Clone()
        {
            GetMaxProcentualHaltCurrent clone = new GetMaxProcentualHaltCurrent();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
