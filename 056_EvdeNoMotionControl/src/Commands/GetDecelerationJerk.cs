using System;
using System.Linq;
using log4net;
using System.Reflection;
using EvdeNo.Common.Enums;

namespace EvdeNo.MotionControl.Commands
{
    public class GetDecelerationJerk : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        /// <summary>
        /// Value holds -1 until a reply of type Int64 arrives, marking that nothing was read yet.
        /// </summary>
        public GetDecelerationJerk()
        {
            //Default values
            Value = -1;

            // The motor number sits at Parameters[0], and the MotorNumber setter overwrites that
            // slot.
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

            // Exactly Int64 is required. A boxed Int32 or null reply takes the error branch and
            // logs its type.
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
            // Only the motor number goes to the clone, and its Value restarts at -1.
            GetDecelerationJerk clone = new GetDecelerationJerk();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
