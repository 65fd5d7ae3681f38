/*
 * Assigns a FunctionInputType to one input of one motor. The command has three Parameters slots
 * (motor number, input number and function), each kept in step with its property.
 */
using EvdeNo.Common.Interfaces;
using EvdeNo.MotionControl.Enums;

namespace EvdeNo.MotionControl.Commands {
    public class SetInputFunction : MotionControlCommand {
        private FunctionInputType _functionInput;
        private byte _input;
        private byte _motorNumber;

        public SetInputFunction() {
            Parameters.Add(_motorNumber);
            Parameters.Add(_input);
            // The function slot starts at the enum's default value, since the field is not
            // initialized.
            Parameters.Add(_functionInput);
        }

        public byte MotorNumber {
            get { return _motorNumber; }
            set {
                _motorNumber = value;
                Parameters[0] = _motorNumber;
            }
        }

        public byte Input {
            get { return _input; }
            set {
                _input = value;
                Parameters[1] = _input;
            }
        }

        public FunctionInputType FunctionInput {
            get { return _functionInput; }
            set {
                _functionInput = value;
                Parameters[2] = _functionInput;
            }
        }

        public override IPridanexCommand Clone() {
            // Setting all three properties through the initializer refills slots 0 to 2 of the
            // clone's list before the base properties are copied.
            var newOne = new SetInputFunction {
                MotorNumber = MotorNumber,
                Input = Input,
                FunctionInput = FunctionInput
            };
            SetBaseProperiesForThatClone(newOne);
            return newOne;
        }
    }
}
