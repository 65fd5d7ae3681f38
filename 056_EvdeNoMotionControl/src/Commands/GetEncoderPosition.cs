/*
 * Reads the encoder position of one motor as an Int64. The motor number is kept in Parameters[0].
 * SetResultValues copies an Int64 reply from Protocol into Position and Result. Any other type is
 * logged and reported as CouldNotGetRightResultFromProtocol.
 */
using System;
using System.Linq;
using System.Reflection;
using EvdeNo.Common.Enums;
using log4net;

namespace EvdeNo.MotionControl.Commands
{
    public class GetEncoderPosition : MotionControlCommand
    {
        private byte _motorNumber = 0;

        #region ctor
        public GetEncoderPosition()
        {
            // Creates slot 0, which the MotorNumber setter overwrites.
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
        /// There is no -1 default here: Position starts at 0, so a reading of 0 looks the same as
        /// no reading. The setter is internal.
        /// </summary>
        public Int64 Position { get; internal set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);

            // Only an exact boxed Int64 passes; a boxed Int32 position would be rejected.
            if (result is Int64)
            {
                Position = (Int64)result;
                Result = Position;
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
            GetEncoderPosition clone = new GetEncoderPosition();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
