/*
 * Reads the counting direction of one motor as a bool. MotorNumber fills slot 0 of Parameters.
 * SetResultValues copies a bool reply from Protocol into Clockwise and Result. Any other reply is
 * logged with its type and reported as CouldNotGetRightResultFromProtocol.
 */
using System;
using System.Linq;
using EvdeNo.Common.Enums;
using EvdeNo.MotionControl.Enums;
using log4net;
using System.Reflection;

namespace EvdeNo.MotionControl.Commands
{
    public class GetDirectionOfCounter : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetDirectionOfCounter()
        {
            // Slot 0 must exist before MotorNumber can be assigned, because its setter replaces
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

        /// <summary>
        /// The internal setter also lets code in the same assembly set this value. It is false
        /// until a bool reply is stored.
        /// </summary>
        public Boolean Clockwise { get; internal set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);

            // A null reply fails this check. Clockwise then keeps its previous value, and the
            // error path runs instead.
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
            GetDirectionOfCounter clone = new GetDirectionOfCounter();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
