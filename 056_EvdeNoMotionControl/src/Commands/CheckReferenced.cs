/*
 * Queries whether one motor has been referenced. The motor number sits in slot 0 of Parameters.
 * SetResultValues asks Protocol for this command's reply and stores a bool in Referenced and
 * Result; any other reply is reported as CouldNotGetRightResultFromProtocol.
 */
using System;
using System.Linq;
using EvdeNo.Common.Enums;
using EvdeNo.MotionControl.Enums;
using log4net;
using System.Reflection;

namespace EvdeNo.MotionControl.Commands
{
    public class CheckReferenced : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public CheckReferenced()
        {
            // Reserves slot 0 so the MotorNumber setter has an entry to overwrite; the motor
            // defaults to 0.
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

        public Boolean Referenced { get; private set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set properies from protocol.");

            object result = Protocol.GetResult(this);

            // Null or any non-bool reply fails this check, so Referenced stays at its default
            // false until a bool is accepted.
            if (result is bool)
            {
                Referenced = (bool)result;
                Result = Referenced;
            }
            else
                OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
        }

        #endregion

        public override Common.Interfaces.IPridanexCommand Clone()
        {
            CheckReferenced clone = new CheckReferenced();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
