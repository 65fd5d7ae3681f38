/*
 * Reads a motor's position as a long and stores it in Position and Result. The only parameter is
 * the motor number at index 0. It is written at construction and replaced on each MotorNumber
 * assignment. A reply that is not a boxed long is logged with its type and raised as
 * CouldNotGetRightResultFromProtocol. In that case Position keeps its previous value, which is 0
 * on a fresh instance.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetMotorPosition : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetMotorPosition()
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
        /// The internal setter lets other code in the same assembly assign Position as well.
        /// </summary>
        public long Position { get; internal set; }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // Only the motor number is copied. The clone's Position starts at 0 until it handles
            // its own reply.
            GetMotorPosition command = new GetMotorPosition { MotorNumber = this.MotorNumber };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            var result = this.Protocol.GetResult(this);
            if (result is long)
            {
                this.Position = (long)result;
                this.Result = this.Position;
            }
            else
            {
                // The conditional avoids calling GetType on null, which would throw
                // NullReferenceException.
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
