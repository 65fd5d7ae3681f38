/*
 * Reads the function assigned to one input of one motor. Parameters carries two values: the motor
 * number in slot 0 and the input number in slot 1, each kept in sync by its setter.
 * SetResultValues accepts only a FunctionInputType reply from Protocol, storing it in
 * FunctionInput and Result. Any other reply is logged and reported as
 * CouldNotGetRightResultFromProtocol.
 */
using System.Linq;
using EvdeNo.Common.Enums;
using EvdeNo.MotionControl.Enums;
using log4net;
using System.Reflection;

namespace EvdeNo.MotionControl.Commands
{
    public class GetInputFunction : MotionControlCommand
    {
        private byte _input = 0;
        private byte _motorNumber = 0;

        #region ctor
        public GetInputFunction()
        {
            //Default values
            FunctionInput = FunctionInputType.Undefined;

            // The order of these two Adds fixes the layout the setters rely on: motor at index 0,
            // input at index 1. Swapping them would send the values in the wrong order.
            Parameters.Add(_motorNumber);
            Parameters.Add(_input);
        }
        #endregion

        #region properties
        public byte MotorNumber
        {
            get { return _motorNumber; }
            set
            {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public byte Input
        {
            get { return _input; }
            set
            {
                _input = value;
                Parameters[1] = _input;
            }
        }

        public FunctionInputType FunctionInput { get; private set; }
        #endregion

        #region overrides

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set proeries from protocol.");

            object result = Protocol.GetResult(this);

            // FunctionInput stays Undefined unless a reply of exactly this enum type arrives.
            if (result is FunctionInputType)
            {
                FunctionInput = (FunctionInputType)result;
                Result = FunctionInput;
            }
            else
            {
                _logger.Error("Wrong result type: " + (result != null ? result.GetType().ToString() : "<null>"));
                OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }
        #endregion

        /// <summary>
        /// The clone copies both parameters through their setters, so its Parameters list matches.
        /// It also keeps the FunctionInput already read.
        /// </summary>
        public override Common.Interfaces.IPridanexCommand Clone()
        {
            GetInputFunction clone = new GetInputFunction();
            clone.MotorNumber = this.MotorNumber;
            clone.Input = this.Input;
            clone.FunctionInput = this.FunctionInput;

            SetBaseProperiesForThatClone(clone);

            return clone;
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
