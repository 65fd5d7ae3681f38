/*
 * Reads a bool for a motor and stores it in Clockwise and Result. The motor number is the only
 * parameter, at index 0, and it is kept current by its setter. A reply that is not a boxed bool is
 * logged and raised as CouldNotGetRightResultFromProtocol. Clockwise is false on a fresh instance,
 * so Clockwise alone cannot tell a failed read from a false reply.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetReferenzMoveDirection : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetReferenzMoveDirection()
        {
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

        /// <summary>
        /// False until a bool reply is handled. Code in the same assembly may also set it.
        /// </summary>
        public bool Clockwise { get; internal set; }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // Only the motor number is copied, so the clone's Clockwise starts as false.
            GetReferenzMoveDirection command = new GetReferenzMoveDirection { MotorNumber = this.MotorNumber };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            var result = this.Protocol.GetResult(this);
            // Only a boxed bool passes; for example, an int 0 or 1 fails and takes the error
            // branch.
            if (result is bool)
            {
                this.Clockwise = (bool)result;
                this.Result = this.Clockwise;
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
