/*
 * Reads the inverted-polarity flags of one motor's I/O as a list of bools. MotorNumber fills
 * Parameters[0]. SetResultValues expects a List<bool> reply from Protocol, copies its items into
 * Bits, and sets Result to Bits. Any other reply is logged with its type and reported as an error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvdeNo.Common.Enums;
using log4net;

namespace EvdeNo.MotionControl.Commands
{
    public class GetInvertPolarityIO : MotionControlCommand
    {
        private byte _motorNumber = 0;
        /// <summary>
        /// The list object is created once and never replaced; Bits hands out this same instance.
        /// </summary>
        private readonly List<bool> _bits = new List<bool>();

        #region ctor
        public GetInvertPolarityIO()
        {
            Parameters.Add(_motorNumber);
        }
        #endregion

        #region properties
        public List<bool> Bits
        {
            get { return _bits; }
        }

        public byte MotorNumber
        {
            get { return _motorNumber; }
            set
            {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);
            // The as cast yields null both for a null reply and for any reply that is not a
            // List<bool>, so the single null check below covers both.
            var resultValue = result as List<bool>;
           
            if (resultValue != null)
            {
                // Items are appended after any already held. For example, two replies of 8 flags
                // each leave 16 entries.
                Bits.AddRange(resultValue);
                Result = Bits;
            }
            else
            {
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }
        #endregion

        /// <summary>
        /// Only the motor number is copied, so the clone's Bits list starts empty.
        /// </summary>
        public override Common.Interfaces.IPridanexCommand Clone()
        {
            GetInvertPolarityIO clone = new GetInvertPolarityIO();
            clone.MotorNumber = this.MotorNumber;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
