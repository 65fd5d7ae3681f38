/*
 * Reads one long for the chosen motor into Value and Result. Value stays -1 until such a reply
 * arrives. Parameters holds only the motor number, at index 0, and the MotorNumber setter rewrites
 * it. Any other reply type is logged and raised as CouldNotGetRightResultFromProtocol, and Value
 * keeps what it had.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetMinSpeed : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetMinSpeed()
        {
            this.Value = -1;
            // Reserves slot 0 with the boxed default 0, so the MotorNumber setter has a slot to
            // overwrite by index.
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
            // Copies both the motor number and the last Value read, so a clone of a finished
            // command starts with that reading.
            GetMinSpeed command = new GetMinSpeed { MotorNumber = this.MotorNumber, Value = this.Value };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            var result = this.Protocol.GetResult(this);
            // Only a boxed long passes this check. For example, a boxed int 5 fails it and takes
            // the error branch.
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
