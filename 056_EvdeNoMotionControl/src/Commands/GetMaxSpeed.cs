/*
 * Asks for one motor's value and stores the long reply in Value and Result. Parameters holds two
 * positional slots. Slot 0 is the motor number, which the MotorNumber setter keeps current. Slot 1
 * is the value -1 added at construction. A reply that is not a boxed long is logged with its
 * runtime type and raised as CouldNotGetRightResultFromProtocol.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetMaxSpeed : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetMaxSpeed()
        {
            // Value is set before the Adds, so slot 1 receives -1. Later assignments to Value do
            // not write that slot.
            this.Value = -1;
            this.Parameters.Add(this._motorNumber);
            this.Parameters.Add(this.Value);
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
            // Value has a private setter, but this initializer may still set it because it runs
            // inside the class.
            GetMaxSpeed command = new GetMaxSpeed { MotorNumber = this.MotorNumber, Value = this.Value };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            var result = this.Protocol.GetResult(this);
            // The is-check only passes for a boxed long. An int or a null reply fails it and goes
            // to the else branch.
            if (result is long)
            {
                this.Value = (long)result;
                this.Result = this.Value;
            }
            else
            {
                // Logs "<null>" when no reply came; otherwise it logs the reply's runtime type.
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
