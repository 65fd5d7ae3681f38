/*
 * Reads the acceleration jerk of one motor. The motor number is kept in Parameters[0].
 * SetResultValues copies an Int64 reply from Protocol into Value and Result. A reply of another
 * type, or a null reply, is logged with its type and reported as
 * CouldNotGetRightResultFromProtocol.
 */
using System;
using System.Reflection;
using EvdeNo.Common.Enums;
using log4net;

namespace EvdeNo.MotionControl.Commands
{
    public class GetAccelerationJerk : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetAccelerationJerk()
        {
            //Default values
            Value = -1;

            // Creates slot 0 for the motor number; without it the MotorNumber setter would have no
            // entry to replace.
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

            // A reply boxed as another numeric type fails here. A null reply also fails and is
            // logged as <null>.
            if (result is Int64)
            {
                Value = (Int64) result;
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
        /// The clone starts from the constructor, so Value is -1 again. Only the motor number and
        /// the base state are carried over.
        /// </summary>
        public override Common.Interfaces.IPridanexCommand Clone()
        {
            GetAccelerationJerk clone = new GetAccelerationJerk();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
