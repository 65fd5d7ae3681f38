/*
 * Drives two stepper motors, a heating head and a pipette, through the component manager's motion
 * controller, and passes on errors raised by that controller and by the system board controller.
 * One shared instance is reached through Instance, and the component manager and system board
 * controller it uses are static, so every instance shares them. ComponentManager must be set and
 * Init must succeed before the motion methods can work, because each command goes through
 * ExecuteMotionCommand to the manager's motion controller. A reference run sends a fixed chain of
 * motor settings and then a move. Each move sends positioning mode, target and start in that order
 * and stops at the first command that fails.
 */
using System;
using System.Reflection;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Interfaces;
using EvdeNo.MotionControl.Commands;
using EvdeNo.MotionControl.Enums;
using log4net;

namespace EvdeNo.HRSoftControl
{
    public class MotionControlManager :IMotionControlManager
    {
        #region Constants

        /// <summary>
        /// Motor address put on every command: the heating head methods use 1 and the pipette
        /// methods use 2.
        /// </summary>
        private const int HEATING_HEAD_MOTOR_NUMBER = 1;
        private const int PIPETTE_MOTOR_NUMBER = 2;

        /// <summary>
        /// Pipette targets for MovePipetteToPosition, turned into steps at 51200 per unit. So 50
        /// gives 2,560,000, 20 gives 1,024,000 and the park value 10 gives 512,000.
        /// </summary>
        internal const int PIPETTE_POSITION_PICK_OLD_ELEMENT = 50;
        internal const int PIPETTE_POSITION_UP_WITH_OLD_ELEMENT = 20;
        internal const int PIPETTE_PARK_POSITION = 10;

        #endregion

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created lazily by Instance. The two static fields below are set through the
        /// ComponentManager property of any instance, and every instance shares them.
        /// </summary>
        private static MotionControlManager _instance;
        private static IComponentManager _componentManager;
        private static IPridanexController _systemBoardController; 

        #region Fields

        /// <summary>
        /// Held per instance. It is cleared whenever a different component manager is assigned and
        /// is set only by Init.
        /// </summary>
        private bool _initialized;

        #endregion

        #region Constructors

        /// <summary>
        /// Protected so that outside code goes through Instance, while a subclass can still
        /// construct one.
        /// </summary>
        protected MotionControlManager()
        {
        }

        #endregion

        #region Properties

        protected internal static MotionControlManager Instance
        {
            // Creates the instance on the first read and returns that same object on every later
            // read.
            get { return _instance ?? (_instance = new MotionControlManager()); }
        }

        public IComponentManager ComponentManager
        {
            get { return _componentManager; }
            set
            {
                // Interface values are compared by reference here. Assigning the same manager
                // again keeps the current initialized state, while assigning a different one
                // forces Init to run again.
                if (_componentManager != value)
                {
                    _initialized = false;
                    _componentManager = value;
                    // The system board controller is read once, at assignment, and cached.
                    // Assigning a null manager clears it too.
                    _systemBoardController = _componentManager != null ? _componentManager.SystemBoardController : null;
                }
            }
        }

        public bool Initialized
        {
            get { return _initialized; }
        }

        #endregion

        #region Methods

        #region Public
        /// <summary>
        /// Returns the cached result at once when already initialized. Otherwise it checks that the
        /// manager and both controllers exist, then initializes the manager and each controller
        /// that is not yet initialized, in that order, stopping at the first failure.
        /// </summary>
        public bool Init()
        {
            if (!_initialized)
            {
                if (_componentManager == null)
                {
                    _logger.Error("Could not initialize because ComponentManager is null!");
                    return false;
                }

                if (_componentManager.MotionController == null)
                {
                    _logger.Error("Could not initialize because MotionController is null!");
                    return false;
                }

                if (_systemBoardController == null)
                {
                    _logger.Error("Could not initialize because SystemBoardController is null!");
                    return false;
                }

                // Each && stops the chain at the first false, so a failed manager Init means
                // neither controller's Init is called.
                _initialized = _componentManager.Init();
                _initialized = _initialized && (_componentManager.MotionController.Initialized ||
                                                _componentManager.MotionController.Init());
                _initialized = _initialized && (_systemBoardController.Initialized || _systemBoardController.Init());

                // Error handlers are attached only after full success. Later calls return early
                // once initialized, so the handlers are attached once for each successful Init.
                if (_initialized)
                {
                    _componentManager.MotionController.ErrorOccurred += Controller_ErrorOccurred;
                    _systemBoardController.ErrorOccurred += Controller_ErrorOccurred;
                }
            }

            return _initialized;
        }

        /// <summary>
        /// Configures motor 1 and sends it to its park position. The settings go out in a fixed
        /// order, and each &amp;&amp; skips the rest after the first failed command. A false result
        /// therefore means the motor may be only partly configured and may not have moved.
        /// </summary>
        public bool ReferenzRunHeatingHead()
        {
            var result = ExecuteMotionCommand(new SetMinSpeed()
                                              {
                                                  MotorNumber = HEATING_HEAD_MOTOR_NUMBER,
                                                  Value = 10000
                                              });
            result = result && ExecuteMotionCommand(new SetMaxProcentualPhaseCurrent()
                                                    {
                                                        MotorNumber = HEATING_HEAD_MOTOR_NUMBER,
                                                        Value = 50
                                                    });
            result = result && ExecuteMotionCommand(new SetMaxProcentualHaltCurrent()
                                                    {
                                                        MotorNumber = HEATING_HEAD_MOTOR_NUMBER,
                                                        Value = 15
                                                    });
            result = result && ExecuteMotionCommand(new SetStepResolution()
                                                    {
                                                        MotorNumber = HEATING_HEAD_MOTOR_NUMBER,
                                                        Value = 32
                                                    });
            result = result && ExecuteMotionCommand(new SetMaxSpeed()
                                                    {
                                                        MotorNumber = HEATING_HEAD_MOTOR_NUMBER,
                                                        Value = 1600000
                                                    });
            result = result && ExecuteMotionCommand(new SetAcceleration()
                                                    {
                                                        MotorNumber = HEATING_HEAD_MOTOR_NUMBER,
                                                        Value = 1000000
                                                    });
            result = result && ExecuteMotionCommand(new SetDeceleration()
                                                    {
                                                        MotorNumber = HEATING_HEAD_MOTOR_NUMBER,
                                                        Value = 1000000
                                                    });

            // ParkPosition maps to 100, so the target is (100 - 100) * 51200 = 0.
            result = result && MoveHeatingHeadToPosition(PridanexHeaterHeadPositionType.ParkPosition);
            return result;
        }

        /// <summary>
        /// Follows the same sequence as the heating head run, but for motor 2, with phase current
        /// 25 instead of 50 and lower speed and ramp values. It ends with a move to
        /// PIPETTE_PARK_POSITION, which is 512,000 steps.
        /// </summary>
        public bool ReferenzRunPipette()
        {
            var result = ExecuteMotionCommand(new SetMinSpeed()
                                              {
                                                  MotorNumber = PIPETTE_MOTOR_NUMBER,
                                                  Value = 10000
                                              });
            result = result && ExecuteMotionCommand(new SetMaxProcentualPhaseCurrent()
                                                    {
                                                        MotorNumber = PIPETTE_MOTOR_NUMBER,
                                                        Value = 25
                                                    });
            result = result && ExecuteMotionCommand(new SetMaxProcentualHaltCurrent()
                                                    {
                                                        MotorNumber = PIPETTE_MOTOR_NUMBER,
                                                        Value = 15
                                                    });
            result = result && ExecuteMotionCommand(new SetStepResolution()
                                                    {
                                                        MotorNumber = PIPETTE_MOTOR_NUMBER,
                                                        Value = 32
                                                    });
            result = result && ExecuteMotionCommand(new SetMaxSpeed()
                                                    {
                                                        MotorNumber = PIPETTE_MOTOR_NUMBER,
                                                        Value = 800000
                                                    });
            result = result && ExecuteMotionCommand(new SetAcceleration()
                                                    {
                                                        MotorNumber = PIPETTE_MOTOR_NUMBER,
                                                        Value = 500000
                                                    });
            result = result && ExecuteMotionCommand(new SetDeceleration()
                                                    {
                                                        MotorNumber = PIPETTE_MOTOR_NUMBER,
                                                        Value = 500000
                                                    });

            result = result && MovePipetteToPosition(PIPETTE_PARK_POSITION);
            return result;
        }

        /// <summary>
        /// Switches motor 1 to absolute positioning before setting the target, so the target is
        /// measured from zero rather than taken as an offset. StartMotor then runs the move, and
        /// any failed step leaves the later ones unsent.
        /// </summary>
        public bool MoveHeatingHeadToPosition(PridanexHeaterHeadPositionType position)
        {
            var result = ExecuteMotionCommand(new SetPositioningMode()
                                              {
                                                  MotorNumber = HEATING_HEAD_MOTOR_NUMBER,
                                                  PositioningMode = PositioningModeType.Absolute
                                              });
            result = result && ExecuteMotionCommand(new SetTargetPosition()
                                                    {
                                                        MotorNumber = HEATING_HEAD_MOTOR_NUMBER,
                                                        Value = GetPositionByType(position)
                                                    });
            result = result && ExecuteMotionCommand(new StartMotor()
                                                    {
                                                        MotorNumber = HEATING_HEAD_MOTOR_NUMBER
                                                    });
            return result;
        }

        /// <summary>
        /// Uses the same three-step absolute move for motor 2, with the target taken as position
        /// times 51200, so 50 gives 2,560,000 steps. A negative input gives a negative target,
        /// which is passed on unchanged.
        /// </summary>
        public bool MovePipetteToPosition(int position)
        {
            var result = ExecuteMotionCommand(new SetPositioningMode()
                                              {
                                                  MotorNumber = PIPETTE_MOTOR_NUMBER,
                                                  PositioningMode = PositioningModeType.Absolute
                                              });
            result = result && ExecuteMotionCommand(new SetTargetPosition()
                                                    {
                                                        MotorNumber = PIPETTE_MOTOR_NUMBER,
                                                        Value = GetPositionByDistance(position)
                                                    });
            result = result && ExecuteMotionCommand(new StartMotor()
                                                    {
                                                        MotorNumber = PIPETTE_MOTOR_NUMBER
                                                    });
            return result;
        }

        #endregion

        #region EventHandler

        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        #endregion

        #region Tasks

        /// <summary>
        /// Sends one command to the motion controller and reduces the outcome to a bool. It returns
        /// false when Execute reports failure, when the command's WasSuccesful flag is false after
        /// execution, or when anything throws. Failures are logged and not rethrown, so callers see
        /// only the bool.
        /// </summary>
        private bool ExecuteMotionCommand(IPridanexCommand command)
        {
            var returnValue = true;
            try
            {
                // If no component manager or motion controller is set, this line throws a
                // NullReferenceException, which the catch below turns into false.
                if (!_componentManager.MotionController.Execute(command))
                {
                    returnValue = false;
                    _logger.Warn("Could not execute command '" + command.GetType() + "'.");
                }
                else if (!command.WasSuccesful)
                {
                    returnValue = false;
                    _logger.Warn("Command wasn't succesful! '" + command.GetType() + "'.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                returnValue = false;
            }

            return returnValue;
        }

        #endregion

        #region Eventlisteners

        /// <summary>
        /// Raises ErrorOccurred with the original sender, so subscribers see the controller that
        /// reported the error rather than this manager. Nothing happens when there are no
        /// subscribers.
        /// </summary>
        private void OnErrorOccurred(object source, PridanexErrorEventArgs e)
        {
            if (ErrorOccurred != null)
            {
                ErrorOccurred(source, e);
            }
        }

        /// <summary>
        /// Init attaches this handler to both the motion controller and the system board
        /// controller.
        /// </summary>
        private void Controller_ErrorOccurred(object source, PridanexErrorEventArgs e)
        {
            OnErrorOccurred(source, e);
        }

        #endregion

        #region Helper

        /// <summary>
        /// Maps a head position type to a percentage of the opening, and then to steps. Values not
        /// listed keep the default of 100, which gives target 0. For example, Distance50mm
        /// is 50, giving (100 - 50) * 51200 = 2,560,000, and Distance30mm is 30, giving
        /// 3,584,000.
        /// </summary>
        private static long GetPositionByType(PridanexHeaterHeadPositionType position)
        {
            long requestedPos = 100;
            switch (position)
            {
                case PridanexHeaterHeadPositionType.Distance30mm:
                    requestedPos = 30;
                    break;
                case PridanexHeaterHeadPositionType.Distance35mm:
                    requestedPos = 35;
                    break;
                case PridanexHeaterHeadPositionType.Distance40mm:
                    requestedPos = 40;
                    break;
                case PridanexHeaterHeadPositionType.Distance45mm:
                    requestedPos = 45;
                    break;
                case PridanexHeaterHeadPositionType.Distance50mm:
                    requestedPos = 50;
                    break;
                case PridanexHeaterHeadPositionType.Distance55mm:
                    requestedPos = 55;
                    break;
                case PridanexHeaterHeadPositionType.Distance60mm:
                    requestedPos = 60;
                    break;
                case PridanexHeaterHeadPositionType.ParkPosition:
                    requestedPos = 100;
                    break;
            }

            // The percentage is inverted, so a larger distance gives a smaller target.
            // Distance60mm gives (100 - 60) * 51200 = 2,048,000, the smallest non-zero target, and
            // Distance35mm gives 3,328,000.
            requestedPos = (100 - requestedPos)*51200;
            return requestedPos;
        }

        private static long GetPositionByDistance(int position)
        {
            // The long literal makes the multiplication run in 64 bits. With int arithmetic, any
            // position above 41943 would overflow.
            return 51200L*position;
        }
        #endregion

        #endregion
    }
}
