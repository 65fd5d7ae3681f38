/*
 * Reads a pair of longs for one motor and splits it into Denominator and Divisor. The protocol
 * must answer with a long array. Element 0 feeds Denominator and element 1 feeds Divisor; 0 and 1
 * fill in for missing elements. The raw array, not the pair, becomes Result. Any other reply is
 * logged with its type and raised as CouldNotGetRightResultFromProtocol.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetMotorSpiRatio : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetMotorSpiRatio()
        {
            // These starting values are the same defaults used below when the reply array is too
            // short.
            this.Denominator = 0L;
            this.Divisor = 1L;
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

        public long Denominator { get; set; }

        public long Divisor { get; set; }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            GetMotorSpiRatio command = new GetMotorSpiRatio { MotorNumber = this.MotorNumber };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            var result = this.Protocol.GetResult(this);
            // An as-cast to long[]. An int[], a list of longs or null all give null and take the
            // error branch.
            var parameterSet = result as long[];
            if (parameterSet != null)
            {
                // For example, a reply of {7} gives Denominator 7 and Divisor 1, and an empty
                // array gives 0 and 1.
                this.Denominator = parameterSet.Length >= 1 ? parameterSet[0] : 0;
                this.Divisor = parameterSet.Length >= 2 ? parameterSet[1] : 1;
                // Result holds the same array reference the protocol returned, so changes to one
                // are seen through the other.
                this.Result = parameterSet;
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
