/*
 * Reads a string reply into SubnetMask and Result. If the reply is null or not a string,
 * CouldNotGetRightResultFromProtocol is raised. This class adds nothing to Parameters.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetSubnetMask : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Properties

        public string SubnetMask { get; set; }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // Copies SubnetMask, then lets the base copy its shared properties onto the clone.
            GetSubnetMask element = new GetSubnetMask { SubnetMask = this.SubnetMask };
            this.SetBaseProperiesForThatClone(element);
            return element;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set properties from protocol.");
            // The as-cast turns both a missing reply and a non-string reply into null.
            this.SubnetMask = this.Protocol.GetResult(this) as string;
            if (this.SubnetMask == null)
            {
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }

            // This runs even after the error report, so Result is null when the reply was
            // unusable.
            this.Result = this.SubnetMask;
        }

        #endregion
    }
}
