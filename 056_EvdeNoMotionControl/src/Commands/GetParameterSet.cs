/*
 * Requests a motor's parameter set at a given index from the protocol and stores it. As in the
 * error query, the constructor seeds Parameters with the motor number at slot 0 and the index at
 * slot 1, and the setters keep those slots matching the fields. SetResultValues accepts only a
 * ParameterSet reply. Anything else is logged with its type and reported as a protocol error.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetParameterSet : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private int _index;

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetParameterSet()
        {
            // Slot order must match the setters: 0 for the motor number, 1 for the index.
            this.Parameters.Add(this._motorNumber);
            this.Parameters.Add(this._index);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Stays null until a ParameterSet reply arrives. Only code in the same assembly can assign
        /// it.
        /// </summary>
        public ParameterSet ParameterSet { get; internal set; }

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

        public int Index
        {
            get
            {
                return this._index;
            }

            set
            {
                this._index = value;
                this.Parameters[1] = this._index;
            }
        }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // ParameterSet is not copied.
            GetParameterSet command = new GetParameterSet { MotorNumber = this.MotorNumber, Index = this.Index };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            var result = this.Protocol.GetResult(this);
            // The as cast yields null for a null result and for any other type, so one check
            // covers both cases. Unlike the error query, the reply does not change Index.
            var parameterSet = result as ParameterSet;
            if (parameterSet != null)
            {
                this.ParameterSet = parameterSet;
                this.Result = this.ParameterSet;
            }
            else
            {
                // The conditional avoids calling GetType on null and logs "<null>" in its place.
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
