/*
 * Reads the four limit-switch modes of one motor: switch one and switch two, each for reference
 * mode and for normal mode. The motor number sits in Parameters[0]. SetResultValues expects a
 * LimitSwitchModeType array from Protocol, spreads its entries over the four properties, and keeps
 * the array itself as Result. A reply of another type is logged and reported as
 * CouldNotGetRightResultFromProtocol, and the properties then keep their earlier values, Undefined
 * at first.
 */
using System.Linq;
using EvdeNo.Common.Enums;
using EvdeNo.MotionControl.Enums;
using log4net;
using System.Reflection;

namespace EvdeNo.MotionControl.Commands
{
    public class GetLimitSwitchMode : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetLimitSwitchMode()
        {
            //Default values
            SwitchOneForReferenzMode = LimitSwitchModeType.Undefined;
            SwitchTwoForReferenzMode = LimitSwitchModeType.Undefined;

            SwitchOneForNormalMode = LimitSwitchModeType.Undefined;
            SwitchTwoForNormalMode = LimitSwitchModeType.Undefined;

            // Reserves slot 0, which the MotorNumber setter overwrites.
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
        /// Unlike the other result properties in these commands, these four have public setters.
        /// </summary>
        public LimitSwitchModeType SwitchOneForReferenzMode { get; set; }
        public LimitSwitchModeType SwitchTwoForReferenzMode { get; set; }
        public LimitSwitchModeType SwitchOneForNormalMode { get; set; }
        public LimitSwitchModeType SwitchTwoForNormalMode { get; set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);
            // The as cast gives null for a null reply and for anything that is not a
            // LimitSwitchModeType array.
            LimitSwitchModeType[] value = result as LimitSwitchModeType[];

            if (value != null)
            {
                // The entries are interleaved: index 0 is switch one reference, 1 is switch one
                // normal, 2 is switch two reference, 3 is switch two normal. A shorter array fills
                // the missing ones with default(LimitSwitchModeType). For example, a 2-entry array
                // sets both switch one modes and defaults both switch two modes.
                SwitchOneForReferenzMode = value.Length > 0 ? value[0] : default(LimitSwitchModeType);
                SwitchOneForNormalMode = value.Length > 1 ? value[1] : default(LimitSwitchModeType);
                SwitchTwoForReferenzMode = value.Length > 2 ? value[2] : default(LimitSwitchModeType);
                SwitchTwoForNormalMode = value.Length > 3 ? value[3] : default(LimitSwitchModeType);

                // Result holds the raw array, not the four properties, so extra entries beyond
                // index 3 stay visible there.
                Result = result;
            }
            else
            {
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }
        #endregion

        /// <summary>
        /// All four modes are copied along with the motor number, so the clone keeps the last
        /// reading.
        /// </summary>
        public override Common.Interfaces.IPridanexCommand Clone()
        {
            GetLimitSwitchMode clone = new GetLimitSwitchMode();
            clone.MotorNumber = this.MotorNumber;
            clone.SwitchOneForReferenzMode = this.SwitchOneForReferenzMode;
            clone.SwitchTwoForReferenzMode = this.SwitchTwoForReferenzMode;
            clone.SwitchOneForNormalMode = this.SwitchOneForNormalMode;
            clone.SwitchTwoForNormalMode = this.SwitchTwoForNormalMode;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
