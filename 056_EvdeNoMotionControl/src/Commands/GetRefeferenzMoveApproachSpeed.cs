/*
 * Reads one long for a motor and exposes it as both Value and Result. Value stays -1 until a boxed
 * long reply arrives. The motor number is passed positionally at index 0, and its setter keeps
 * that slot in step. A reply of any other type is logged with its runtime type and reported as
 * CouldNotGetRightResultFromProtocol, and the previous Value is kept.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetRefeferenzMoveApproachSpeed : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetRefeferenzMoveApproachSpeed()
        {
            this.Value = -1;
            // Adds the default motor number 0 so that slot 0 exists for the setter to overwrite.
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
            // Copies the motor number only. The clone's Value is -1 until it handles its own
            // reply.
            GetRefeferenzMoveApproachSpeed command = new GetRefeferenzMoveApproachSpeed
                                                         {
                                                             MotorNumber = this.MotorNumber
                                                         };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            var result = this.Protocol.GetResult(this);
            // Rejects anything that is not a boxed long, including null and numeric types such as
            // int.
            if (result is long)
            {
                this.Value = (long)result;
                this.Result = this.Value;
            }
            else
            {
                // Logs "<null>" for a missing reply, and otherwise the runtime type of the reply.
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
