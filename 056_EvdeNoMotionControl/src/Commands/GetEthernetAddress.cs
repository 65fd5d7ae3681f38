/*
 * Reads a string reply from the protocol and stores it in both Address and Result. A reply that is
 * null or is not a string raises CouldNotGetRightResultFromProtocol. This class adds nothing to
 * Parameters.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetEthernetAddress : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Properties

        public string Address { get; set; }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // Copies Address, then hands the new instance to the base so it can copy its shared
            // properties onto it.
            GetEthernetAddress element = new GetEthernetAddress { Address = this.Address };
            this.SetBaseProperiesForThatClone(element);
            return element;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set properties from protocol.");
            // The as-cast gives null both when no reply came and when the reply is not a string,
            // so both cases take the error path.
            this.Address = this.Protocol.GetResult(this) as string;
            if (this.Address == null)
            {
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }

            // This also runs after the error report, so Result becomes null when the reply was
            // unusable.
            this.Result = this.Address;
        }

        #endregion
    }
}
