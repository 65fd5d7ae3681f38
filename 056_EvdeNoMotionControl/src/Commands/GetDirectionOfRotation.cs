/*
 * Reads the rotation direction of one motor as a bool. The motor number is mirrored into
 * Parameters[0]. SetResultValues stores a bool reply from Protocol in Clockwise and Result. A
 * non-bool or null reply is logged with its type and raised as CouldNotGetRightResultFromProtocol.
 */
using System;
using System.Linq;
using EvdeNo.Common.Enums;
using EvdeNo.MotionControl.Enums;
using log4net;
using System.Reflection;

namespace EvdeNo.MotionControl.Commands
{
    public class GetDirectionOfRotation : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetDirectionOfRotation()
        {
            // Creates the slot that the MotorNumber setter overwrites. The default motor is 0.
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
        /// Code in this assembly may set this through the internal setter. Its default false cannot
        /// be told apart from a false reply.
        /// </summary>
        public Boolean Clockwise { get; internal set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);

            // On a wrong reply type neither Clockwise nor Result is changed here.
            if (result is bool)
            {
                Clockwise = (bool)result;
                Result = Clockwise;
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
            GetDirectionOfRotation clone = new GetDirectionOfRotation();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
