/*
 * Reads a list of output bits for a motor, appends them to Bits and exposes Bits as Result. The
 * motor number sits at parameter index 0 and is updated by its setter. A reply that is not a
 * List<bool> is logged with its runtime type and raised as CouldNotGetRightResultFromProtocol.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System.Collections.Generic;
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetOutput : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        /// <summary>
        /// Created once per instance and never replaced, so anyone holding a reference from Bits
        /// sees later additions.
        /// </summary>
        private readonly List<bool> _bits = new List<bool>();

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetOutput()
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

        public List<bool> Bits
        {
            get
            {
                return this._bits;
            }
        }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // Only the motor number is copied. The clone gets its own empty bit list from its
            // field initializer.
            GetOutput command = new GetOutput { MotorNumber = this.MotorNumber };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");
            var result = this.Protocol.GetResult(this);
            var output = result as List<bool>;
            if (output != null)
            {
                // AddRange appends rather than replaces. Handling a second 8-bit reply on the same
                // instance leaves 16 bits.
                this.Bits.AddRange(output);
                // Result refers to the same list object as Bits, not a copy.
                this.Result = this.Bits;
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
