/*
 * Reads a motor's positioning mode and stores it as a PositioningModeType in PositioningMode and
 * Result. The motor number is the only parameter, at index 0, and its setter keeps that slot
 * current. A reply of the wrong type is logged and reported through
 * CouldNotGetRightResultFromProtocol. In that case PositioningMode keeps its previous value, which
 * is Undefined on a fresh instance.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;
    using EvdeNo.MotionControl.Enums;

    using log4net;

    public class GetPositioningMode : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetPositioningMode()
        {
            // Undefined stays in place until a PositioningModeType reply arrives.
            this.PositioningMode = PositioningModeType.Undefined;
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

        public PositioningModeType PositioningMode { get; private set; }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // Copies the mode read so far along with the motor number, so a clone carries the last
            // result.
            GetPositioningMode command = new GetPositioningMode
                                             {
                                                 MotorNumber = this.MotorNumber,
                                                 PositioningMode = this.PositioningMode
                                             };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set properties from protocol.");
            var result = this.Protocol.GetResult(this);
            if (result is PositioningModeType)
            {
                // This unboxing cannot fail, because the is-check above already matched the type.
                this.PositioningMode = (PositioningModeType)result;
                this.Result = this.PositioningMode;
            }
            else
            {
                // Logs "<null>" for a missing reply instead of calling GetType on null.
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
