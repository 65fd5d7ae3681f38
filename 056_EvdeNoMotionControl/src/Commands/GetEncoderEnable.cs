/*
 * Reads whether the encoder of one motor is enabled. MotorNumber fills Parameters[0].
 * SetResultValues copies a bool reply from Protocol into On and Result. Any other reply type is
 * logged and reported as CouldNotGetRightResultFromProtocol.
 */
using System;
using System.Linq;
using EvdeNo.Common.Enums;
using EvdeNo.MotionControl.Enums;
using log4net;
using System.Reflection;

namespace EvdeNo.MotionControl.Commands
{
    public class GetEncoderEnable : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetEncoderEnable()
        {
            // Adds slot 0 so the MotorNumber setter can replace it by index.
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

        /// <summary>
        /// On starts false, so a false value alone does not show whether a reply was ever stored.
        /// </summary>
        public Boolean On { get; private set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);

            // Null or a non-bool reply skips the assignment and goes to the logged error.
            if (result is bool)
            {
                On = (bool)result;
                Result = On;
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
            GetEncoderEnable clone = new GetEncoderEnable();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
