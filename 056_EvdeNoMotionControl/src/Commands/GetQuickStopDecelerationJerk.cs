/*
 * Reads a single long for the chosen motor, stores it in Value and returns it as Result. Value
 * begins at -1. A reply that is not a boxed long leaves Value unchanged, logs the reply's type and
 * raises CouldNotGetRightResultFromProtocol. The motor number is the only parameter, at index 0,
 * and it is rewritten whenever MotorNumber is assigned.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetQuickStopDecelerationJerk : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetQuickStopDecelerationJerk()
        {
            this.Value = -1;
            // Slot 0 must exist before the MotorNumber setter writes to it by index.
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
            // The clone gets the motor number and the base properties, but not Value, which is -1
            // from its constructor.
            GetQuickStopDecelerationJerk command = new GetQuickStopDecelerationJerk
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
            if (result is long)
            {
                this.Value = (long)result;
                this.Result = this.Value;
            }
            else
            {
                // For example, a null reply logs "Wrong result type: <null>", and a boxed int logs
                // System.Int32.
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
