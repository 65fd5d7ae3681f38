/*
 * Reads one long for a motor into Value and Result. Value starts at -1 and is only replaced by a
 * boxed long reply. The motor number is the single parameter, at index 0, and MotorNumber rewrites
 * it. Any other reply is logged with its runtime type and reported as
 * CouldNotGetRightResultFromProtocol.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetStepResolution : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetStepResolution()
        {
            this.Value = -1;
            // Reserves parameter slot 0 so that later MotorNumber assignments can replace it by
            // index.
            this.Parameters.Add(this._motorNumber);
        }

        #endregion

        #region Public Properties

        public byte MotorNumber
        {
            get
            {
                return this._motorNumber;
            }

            set
            {
                this._motorNumber = value;
                this.Parameters[0] = this._motorNumber;
            }
        }

        public long Value { get; private set; }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // Copies only the motor number, so the clone's Value is -1.
            GetStepResolution command = new GetStepResolution { MotorNumber = this.MotorNumber };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            var result = this.Protocol.GetResult(this);
            // Null and non-long replies fail this check and go to the error branch.
            if (result is long)
            {
                this.Value = (long)result;
                this.Result = this.Value;
            }
            else
            {
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
