/*
 * Reads one long for a motor and stores it in Value and Result. Before a successful read, Value is
 * -1. The motor number is the sole parameter, at index 0, and its setter keeps that slot current.
 * A reply of another type is logged along with its runtime type and reported as
 * CouldNotGetRightResultFromProtocol, and Value is left as it was.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetReferenzMoveOriginOffset : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetReferenzMoveOriginOffset()
        {
            this.Value = -1;
            // Adds the default motor number so that Parameters[0] exists for the MotorNumber
            // setter.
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
            // Only MotorNumber is copied, so the clone's Value is -1 from its own constructor.
            GetReferenzMoveOriginOffset command = new GetReferenzMoveOriginOffset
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
            // A reply must be a boxed long; a boxed int such as 10 fails this check.
            if (result is long)
            {
                this.Value = (long)result;
                this.Result = this.Value;
            }
            else
            {
                // The conditional avoids calling GetType on a null reply and logs "<null>"
                // instead.
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
