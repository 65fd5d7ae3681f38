/*
 * Reads the control mode of one motor. The motor number goes into Parameters[0]. SetResultValues
 * accepts only a ControlModeType reply from Protocol, storing it in ControlMode and Result. A
 * reply of any other type is logged and reported as CouldNotGetRightResultFromProtocol.
 * ControlMode stays Undefined until a valid reply arrives.
 */
using System.Linq;
using EvdeNo.Common.Enums;
using EvdeNo.MotionControl.Enums;
using System.Reflection;
using log4net;

namespace EvdeNo.MotionControl.Commands
{
    public class GetControlMode : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetControlMode()
        {
            //Default values
            ControlMode = ControlModeType.Undefined;

            // Adds slot 0, which the MotorNumber setter overwrites later.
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

        public ControlModeType ControlMode { get; private set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);

            // A boxed integer is not a ControlModeType for this check, so only an enum value of
            // this exact type is accepted.
            if (result is ControlModeType)
            {
                ControlMode = (ControlModeType)result;
                Result = ControlMode;
            }
            else
            {
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }
        #endregion

        /// <summary>
        /// Besides the motor number, the clone also keeps the last ControlMode read. The private
        /// setter can be used here because the clone is of the same class.
        /// </summary>
        public override Common.Interfaces.IPridanexCommand Clone()
        {
            GetControlMode clone = new GetControlMode();
            clone.MotorNumber = this.MotorNumber;
            clone.ControlMode = this.ControlMode;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
