/*
 * Reads one long for a motor into Value and Result, and Value is -1 until that happens. The motor
 * number is carried at parameter index 0 and refreshed by its setter. A reply that is not a boxed
 * long is logged with its type and raised as CouldNotGetRightResultFromProtocol, and Value keeps
 * its previous value.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetReferenzMoveSearchSpeed : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetReferenzMoveSearchSpeed()
        {
            this.Value = -1;
            // Creates slot 0 with the default motor number 0; the MotorNumber setter later
            // overwrites it by index.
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
            // Only the motor number and the base properties are carried over; the clone's Value
            // starts at -1.
            GetReferenzMoveSearchSpeed command = new GetReferenzMoveSearchSpeed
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
            // Only a boxed long is accepted here; any other runtime type, or null, takes the else
            // branch.
            if (result is long)
            {
                this.Value = (long)result;
                this.Result = this.Value;
            }
            else
            {
                // Example log lines: "Wrong result type: <null>" for no reply, or the type name,
                // such as System.String, for a string reply.
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
