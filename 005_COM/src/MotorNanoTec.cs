/*
 * Drives one stepper controller over a text protocol and tracks when its moves end. Commands are
 * built as "#", a motor id, a character from MotorCommandChar and an optional number, ended by a
 * carriage return. They are handed to OnSendData subscribers, and sent values are recorded in
 * Parameter. Motion methods send their EEPROM load and status setup only when Mode.CurrentMode
 * changes, then set the drive mode and start. Completion uses two timers: CalcTimer waits for the
 * estimated driving time from CalculateMotorDrivingTime, or a fixed 2000 ms for reference runs,
 * then hands over to PollingTimer, whose ticks request status by mode until a counter limit.
 * Status values passed to CheckMotorState stop both timers and update the
 * MotorProperties.MotorState flags that polling and StartPolling read.
 */
using System;
using System.Timers;
using COM.Interfaces;
using log4net;
using System.Reflection;
using PRIDANEX.Profile;
using static PRIDANEX.Profile.Types;
using DorviTro.Core.Diagnostics;
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using Math = System.Math;

namespace COM
{

    /// <summary>
    /// Motion Control class for Nano TEC motors
    /// </summary>
    public class MotorNanoTec : Motor, IMotorNanoTec, IMotor
    {        
        /// <summary>
        /// Golbal log object
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Polling timer
        /// </summary>
        public System.Timers.Timer PollingTimer { get; private set; }

        /// <summary>
        /// Calculate timer
        /// </summary>
        public readonly System.Timers.Timer CalcTimer;

        /// <summary>
        /// Max frequency 
        /// </summary>
        private const int Maxfrequencymax = 1000000;

        /// <summary>
        /// Motor parameter
        /// </summary>
        private readonly PridanexXmlParameter _iXmlPositions;

        /// <summary>
        /// controlByMotorDrivingTime
        /// </summary>
        private bool _controlByMotorDrivingTime = true;

        /// <summary>
        /// controlByAutoStatusAcknowledge
        /// </summary>
        private bool _controlByAutoStatusAcknowledge = false;

        /// <summary>
        /// MotorDrivingTimeOffset
        /// </summary>
        private double _motorDrivingTimeOffset = 500;

        /// <summary>
        /// Motor address
        /// </summary>
        private readonly int _motorAddress;

        /// <summary>
        /// Motor properties
        /// </summary>
        private MotorProperties _motorProperties;

        /// <summary>
        /// Polling number
        /// </summary>
        private int _pollingNumber = 0;

        /// <summary>
        /// Motor constructor
        /// </summary>
        /// <param name="address">Motor address</param>
        /// <param name="xmlSettings">XML file with motor properties</param>
        /// <param name="xmlPositions">XML file with motor settings</param>
        public MotorNanoTec(int address, PridanexXmlParameter xmlSettings, PridanexXmlParameter xmlPositions)
        {                      
            // _motorAddress is kept apart from Parameter.Id. It prefixes the raw program lines in
            // Execute(string[]), appears in traces and decides whether PrepareMotorForFirstStart
            // sends StartJavaScript. The table-driven commands from CreateCommand use Parameter.Id
            // instead.
            _motorAddress = address;
            _iXmlPositions = xmlPositions;
            Mode = new ModeHandling();
            // The parameter set gets the address and the name "Motor" plus the address, e.g.
            // "Motor3" for address 3. It supplies every GetValue below, and Execute writes each
            // sent value back into it.
            Parameter = new MotorParameterNanoTec(address, xmlSettings, "Motor" + address);

            // Starting in EnIdle makes every mode-entry block in the motion methods run on first
            // use. While idle, each PollingTimer tick sends GetStatus.
            Mode.CurrentMode = States.EnIdle;

            _motorProperties = new MotorProperties();

            // Both timers keep the library default interval until a move, manual drive or
            // reference run sets one. Their Elapsed handlers run on the timers' own schedule,
            // alongside calls to the motion methods, and touch the same flags and counter.
            CalcTimer = new System.Timers.Timer();
            PollingTimer = new System.Timers.Timer();

            // Hook up the Elapsed event for the timer.
            PollingTimer.Elapsed += OnPollingTimedEvent;
            // CalcTimer fires once per start because its handler stops it, then hands over to
            // PollingTimer, which keeps ticking until something stops it.
            CalcTimer.Elapsed += OnCalculateTimedEvent;
        }

        #region IMotor implementation

        /// <summary>
        /// Current mode of the motor 
        /// </summary>
        public ModeHandling Mode { get; set; }

        /// <summary>
        /// Motor JAV programs
        /// </summary>
        public string[] MotorJavaPrg { get; set; }

        #endregion

        /// <summary>
        /// Every outgoing command passes through Write to this event. With no subscriber the
        /// characters are discarded and Write still reports success.
        /// </summary>
        public event SendData OnSendData;

        #region Properties

        /// <summary>
        /// Set by SetMotorSpeed and used as the top frequency in CalculateMotorDrivingTime.
        /// Assigning it directly sends nothing to the controller.
        /// </summary>
        public int ActualSpeed { get; set; }

        /// <summary>
        /// Read here only by MoveAbsolute to form the distance ActualPosition - value, so the
        /// caller must keep it current for the driving-time estimate to match the move.
        /// </summary>
        public int ActualPosition { get; set; }

        public bool SimulationMode { get; set; }

        /// <summary>
        /// Turns true when CalcTimer elapses and is cleared by ResetMotorState. In positioning
        /// mode, polling ticks count and request status only while it is true.
        /// </summary>
        public bool CalculatedTimeGone { get; set; }

        /// <summary>
        /// Selects which AutoStatusAcknowledge value is sent with SendStatus when a motion method
        /// enters a new mode. A change takes effect only at the next mode change.
        /// </summary>
        public bool ControlByAutoStatusAcknowledge
        {
            get
            {
                return _controlByAutoStatusAcknowledge;
            }
            set
            {
                _controlByAutoStatusAcknowledge = value;
            }
        }

        /// <summary>
        /// When true, ReferenceExternal arms the fixed 2000 ms reference wait and polling on
        /// entering reference mode. The move methods compute a driving time regardless of this
        /// flag.
        /// </summary>
        public bool ControlByMotorDrivingTime
        {
            get
            {
                return _controlByMotorDrivingTime;
            }
            set
            {
                _controlByMotorDrivingTime = value;
            }
        }

        /// <summary>
        /// Milliseconds added to the computed driving time before it becomes CalcTimer's interval,
        /// so polling starts this long after the estimated end of the move. With the default 500,
        /// an estimate of 527 ms gives 1027 ms.
        /// </summary>
        public double MotorDrivingTimeOffset
        {
            get
            {
                return _motorDrivingTimeOffset;
            }
            set
            {
                _motorDrivingTimeOffset = value;
            }
        }

        /// <summary>
        /// Gets/sets MotorProperties
        /// </summary>
        public MotorProperties MotorProperties
        {
            get
            {
                return _motorProperties;
            }
            set
            {
                _motorProperties = value;
            }
        }

        #endregion
        /// <summary>
        /// Mode 0 selects ReducedMaxFrequency and mode 1 DefaultMaxFrequency. Both store the value
        /// in ActualSpeed before sending it as MaxFrequency. Any other mode sends nothing and
        /// leaves ActualSpeed unchanged.
        /// </summary>
        public void SetMotorSpeed(int speedMode)
        {
            if (speedMode == 0)
            {
                ActualSpeed = (Parameter).GetValue(EnMotorParameter.ReducedMaxFrequency);
                ChangeMotorSpeed(ActualSpeed);
                           
            }
            if (speedMode == 1)
            {
                ActualSpeed = (Parameter).GetValue(EnMotorParameter.DefaultMaxFrequency);
                ChangeMotorSpeed(ActualSpeed);
            }
        }

        /// <summary>
        /// Inits the control unit.
        /// </summary>
        public void InitControlUnit()
        {
            // A GetStatus request follows each of the two settings, board init and polarity, in
            // that order.
            Execute(EnMotorCommand.InitBoard, Parameter.GetValue(EnMotorParameter.InitBoard));
            Execute(EnMotorCommand.GetStatus);
            Execute(EnMotorCommand.InversPolarity, Parameter.GetValue(EnMotorParameter.InversPolarity));
            Execute(EnMotorCommand.GetStatus);

        }
        #region other methods

        /// <summary>
        /// Checks the state of the motor.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public EnGoToPosition CheckMotorState(int value)
        {
            // Values 1 and 2 mean ready and are tested first. A state with both a ready bit and
            // bit 2 therefore reports EnPosReachedByAcknowledge. Any other value leaves timers and flags
            // untouched and returns Undefined.
            if ((value & 1) == 1 || (value & 2) == 2)
            {
                // position reached
                ResetMotorState();
                MotorProperties.MotorState.State = value;
                MotorProperties.MotorState.InProgress = false;
                MotorProperties.MotorState.InUse = false;
                return EnGoToPosition.EnPosReachedByAcknowledge;
            }

            // This branch is reached only when bits 0 and 1 are both clear, e.g. 4 or 12. Unlike
            // the ready branch, it leaves InProgress and InUse as they were.
            if ((value & 4) == 4)
            {
                ResetMotorState();
                MotorProperties.MotorState.State = value;
                MotorProperties.MotorState.PositioningError = true;
                return EnGoToPosition.EnPositioningError;
            }
            
            return EnGoToPosition.EnUndefined;
        }

        /// <summary>
        /// The error text is not inspected. Any call stops both timers, resets the counter and
        /// marks JavaError, leaving InUse and InProgress untouched.
        /// </summary>
        public EnGoToPosition CheckMotorState(string error)
        {
            ResetMotorState();
            MotorProperties.MotorState.JavaError = true;
            return EnGoToPosition.EnJavaError;
        }
       
        /// <summary>
        /// Resets the motor state.
        /// </summary>
        public void ResetMotorState()
        {
            // Stopping both timers ends any pending wait or polling cycle. Zeroing the counter and
            // CalculatedTimeGone makes the next move wait for CalcTimer again and count its
            // timeout from zero.
            PollingTimer.Stop();
            CalcTimer.Stop();
            _pollingNumber = 0;
            CalculatedTimeGone = false;
            _logger.Debug("ResetMotorState");
        }
 
        #endregion

        /// <summary>
        /// Starts the polling for driving or reference or jav programs (speed)
        /// </summary>
        public bool StartPolling()
        {
            // Only the calculated wait starts here; PollingTimer follows when CalcTimer elapses.
            // The interval is whatever CalculateMotorDrivingTime or StartPollingForReference last
            // set, so a move must come first. MoveAbsolute and MoveRelative set InUse;
            // ReferenceExternal and the manual drives do not.
            if (MotorProperties.MotorState.InUse)
            {
                CalcTimer.Start();
                return true;
            }
    
            return false;
        }

        /// <summary>
        /// Stops the polling for driving or reference or jav programs (speed)
        /// </summary>
        /// <returns></returns>
        public bool StopPolling()
        {
            // Unlike ResetMotorState, this keeps _pollingNumber and CalculatedTimeGone, so a later
            // PollingTimer start, e.g. from MotorStop(true), continues the old count.
            CalcTimer.Stop();
            PollingTimer.Stop();
            return true;
        }

        /// <summary>
        /// A motor not in use is always reported ready and its flag is set. For one in use, the
        /// flag is set once InProgress equals InUse, i.e. both true. It is never cleared here, so
        /// once true it stays true until other code resets ReadyForPolling.
        /// </summary>
        public bool IsValidAndIsStarted()
        {
            /* motor is not used after init
             * motor is started, polling is wished
            */
            if (!_motorProperties.MotorState.InUse)
            {
                return _motorProperties.MotorState.ReadyForPolling = true;
            }

            if (!_motorProperties.MotorState.ReadyForPolling &&
                _motorProperties.MotorState.InUse == _motorProperties.MotorState.InProgress)
            {
                _motorProperties.MotorState.ReadyForPolling = true;
            }

            return _motorProperties.MotorState.ReadyForPolling;
        }
       
        /// <summary>
        /// Overloaded. Reads the actually motor position or speed.
        /// </summary>
        public void ReadFromControl()
        {            
        }

        /// <summary>
        /// Refers the external.
        /// </summary>
        public void ReferenceExternal()
        {
            // Limits are re-enabled first so later manual drives pass their LimitStopAxis checks.
            // InProgress is set before any command so reference polling counts from its first
            // tick.
            ReleaseLimits();
            (MotorProperties.MotorState).InProgress = true;

            // The EEPROM load, status mode and reference polling happen only on entering reference
            // mode. A second call while already in EnReference skips them and resends only the
            // drive settings below, so no new CalcTimer wait is armed.
            if (Mode.CurrentMode != States.EnReference)
            {
                if (ControlByMotorDrivingTime)
                {
                    StartPollingForReference();
                }
                
                Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Reference);               
                Execute(EnMotorCommand.SendStatus, ControlByAutoStatusAcknowledge ? (int) AutoStatusAcknowledge.AutoAcknowledgeControlWords : (int) AutoStatusAcknowledge.AutoAcknowledgeControlWords_0);
                Mode.CurrentMode = States.EnReference;
            }

            // Aktuellen Referenzierungsmodus hier setzen!
            Execute(EnMotorCommand.MotorModus, MotorModus.DriveExternalReference);
            
            // Max and min frequency are both set to FrequencyToLimitSwitch, so the run uses a
            // single frequency for both bounds.
            Execute(EnMotorCommand.MaxFrequency, Parameter.GetValue(EnMotorParameter.FrequencyToLimitSwitch));
  
            Execute(EnMotorCommand.MinFrequency, Parameter.GetValue(EnMotorParameter.FrequencyToLimitSwitch));
            
            Execute(EnMotorCommand.Direction, Parameter.GetValue(EnMotorParameter.DirectionToLimitSwitch));
            Execute(EnMotorCommand.Start);
        }


        /// <summary>
        /// Moves to limitstop.
        /// </summary>
        /// <param name="direction">-1 left, 1 right</param>
        public void GoToLimitSwitch(int direction)
        {
            // Entering EnManualDriving this way also sends SendStatus, which ManualDriveLeft and
            // ManualDriveRight do not. It also leaves PollingTimer's interval unchanged.
            ReleaseLimits();
            (MotorProperties.MotorState).InProgress = true;

            if (Mode.CurrentMode != States.EnManualDriving)
            {
                Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Reference);
                Execute(EnMotorCommand.SendStatus, ControlByAutoStatusAcknowledge ? (int)AutoStatusAcknowledge.AutoAcknowledgeControlWords : (int)AutoStatusAcknowledge.AutoAcknowledgeControlWords_0);
                Mode.CurrentMode = States.EnManualDriving;
            }

            Execute(EnMotorCommand.MotorModus, MotorModus.Drive);
            Execute(EnMotorCommand.Start);
        }      

        /// <summary>
        /// Tries to connect to the motor.
        /// </summary>
        public void TryConnect()
        {
            // Only requests the address; ConnectToMotor also sends SetID.
            Execute(EnMotorCommand.ReadAddress);
        }
        
        /// <summary>
        /// Setups the motor.
        /// </summary>
        /// <param name="setup">The setup.</param>
        public void Setup(int setup)
        {
            // Records EnSetup after switching to relative mode and setting the output. The next
            // move, manual drive or reference run then sees a mode change and redoes its EEPROM
            // load and status setup.
            Execute(EnMotorCommand.MotorModus, MotorModus.DriveRelative);            

            Execute(EnMotorCommand.SetOutput, setup);

            Mode.CurrentMode = States.EnSetup;
       }

        public void Service(int setup)
        {
            // Sets the output without changing the drive mode or Mode.CurrentMode, unlike Setup.
            Execute(EnMotorCommand.SetOutput, setup);   
        }

        /// <summary>
        /// Inits the Limits
        /// </summary>
        /// <param name="posLeft">PosLeft</param>
        /// <param name="posRight">PosRight</param>
        public void InitLimits(int posLeft, int posRight)
        {
            // EnSetup forces the next MoveAbsolute or MoveRelative to run its mode-entry steps
            // again, reloading the reference set after the driving sets loaded below.
            Mode.CurrentMode = States.EnSetup;

            // Driving sets 30, 31 and 32 are each loaded, given a new MaxFrequency and written
            // back. Set 30 takes SlowerZSpeed from the MotorZ section of the positions file,
            // parsed with int.Parse. A non-numeric value throws after set 30 was loaded, leaving
            // Mode at EnSetup.
            Execute(EnMotorCommand.LoadFromEEprom, 30);
            Execute(EnMotorCommand.MaxFrequency, int.Parse((string)_iXmlPositions.GetValue("SlowerZSpeed", "MotorZ")));
            Execute(EnMotorCommand.WriteDrivingSet, 30);

            Execute(EnMotorCommand.LoadFromEEprom, 31);
            // Zero falls back to Maxfrequencymax and signs are dropped: posLeft -1500 sends 1500,
            // posLeft 0 sends 1000000. posRight below is handled the same way.
            Execute(EnMotorCommand.MaxFrequency, posLeft != 0 ? Math.Abs(posLeft) : Maxfrequencymax);
            Execute(EnMotorCommand.WriteDrivingSet, 31);

            Execute(EnMotorCommand.LoadFromEEprom, 32);
            Execute(EnMotorCommand.MaxFrequency, posRight != 0 ? Math.Abs(posRight) : Maxfrequencymax);
            Execute(EnMotorCommand.WriteDrivingSet, 32);

            Execute(EnMotorCommand.MotorModus, MotorModus.DriveRelative);

            // The output is set to 262368 and then back to 0 while in relative mode. Only after
            // that is the controller left in absolute mode.
            SetupLimits(262368);
            SetupLimits(0);

            Execute(EnMotorCommand.MotorModus, MotorModus.DriveAbsolute);
        }

        /// <summary>
        /// Inits the specified new FW.
        /// </summary>
        /// <param name="newFW">if set to <c>true</c> [new FW].</param>
        /// <param name="initJava">if set to <c>true</c> [init java].</param>
        public void Init(bool newFW, bool initJava)
        {
            // Sends one fixed sequence: motor currents, firmware-specific settings, the default
            // speed profile, then the EEPROM driving sets. Each command sent with a value is also
            // written back into Parameter.
            Execute(EnMotorCommand.MotorModus, MotorModus.DriveAbsolute);
            Execute(EnMotorCommand.Current, Parameter.GetValue(EnMotorParameter.Current));
            Execute(EnMotorCommand.HoldUpCurrent, Parameter.GetValue(EnMotorParameter.HoldUpCurrent));

           // newFW picks between command sets. InputB stop mode, PolePairs and InversPolarity are
           // sent only for new firmware; DriveStepAngle and TypeLimitSwitch only for old.
           if (newFW)
           {
               Execute(EnMotorCommand.InputB, (int)StopSwitchMode.HardwarestopNoAcceleration);
               Execute(EnMotorCommand.PolePairs, Parameter.GetValue(EnMotorParameter.PolePairs));
           }
           else
           {
               Execute(EnMotorCommand.DriveStepAngle, Parameter.GetValue(EnMotorParameter.DriveStepAngle));
           }

           if (newFW)
           {
               Execute(EnMotorCommand.InversPolarity, Parameter.GetValue(EnMotorParameter.InversPolarity));
           }
           else
           {
               Execute(EnMotorCommand.TypeLimitSwitch, Parameter.GetValue(EnMotorParameter.TypeLimitSwitch));                
           }
            Execute(EnMotorCommand.LimitSwitchProperty, Parameter.GetValue(EnMotorParameter.LimitSwitchProperty));
            Execute(EnMotorCommand.MicroSteps, Parameter.GetValue(EnMotorParameter.MicroSteps));

            Execute(EnMotorCommand.MinFrequency, Parameter.GetValue(EnMotorParameter.DefaultMinFrequency));
            Execute(EnMotorCommand.MaxFrequency, Parameter.GetValue(EnMotorParameter.DefaultMaxFrequency));

            Execute(EnMotorCommand.AccelerateRamp, Parameter.GetValue(EnMotorParameter.DefaultAccelerateRamp));
            Execute(EnMotorCommand.BreakRamp, Parameter.GetValue(EnMotorParameter.DefaultBreakRamp));

            Execute(EnMotorCommand.ReversalOffset, Parameter.GetValue(EnMotorParameter.ReversalOffset));

            // Set 1 is written while still in DriveAbsolute mode with Repetition 1, Sequence 0 and
            // Interrupt 0. The relative mode, SingleStep position and configured Repetition and
            // Interrupt set after it apply to the sets written later.
            Execute(EnMotorCommand.Repetition, 1);
            Execute(EnMotorCommand.Sequence, 0);
            Execute(EnMotorCommand.Interrupt, 0);
            Execute(EnMotorCommand.WriteDrivingSet, 1);
            Execute(EnMotorCommand.MotorModus, MotorModus.DriveRelative);
            Execute(EnMotorCommand.SetPosition, Parameter.GetValue(EnMotorParameter.SingleStep));
            Execute(EnMotorCommand.Repetition, Parameter.GetValue(EnMotorParameter.Repetition));
            Execute(EnMotorCommand.Interrupt, Parameter.GetValue(EnMotorParameter.Interrupt));

            // settings for the left limit switch
            Execute(EnMotorCommand.Direction, 0);
            Execute(EnMotorCommand.Sequence, 3);
            Execute(EnMotorCommand.WriteDrivingSet, 2);
            Execute(EnMotorCommand.Direction, 1);
            Execute(EnMotorCommand.Sequence, 13);
            Execute(EnMotorCommand.WriteDrivingSet, 12);
            // Only changed values are sent before each WriteDrivingSet, so each SetPosition
            // applies to the pair written after it. With SingleStep 10, sets 2 and 12 get 10, sets
            // 3 and 13 get 20, sets 4 and 14 get 40, and sets 5 and 15 get 640.
            Execute(EnMotorCommand.SetPosition, 2 * Parameter.GetValue(EnMotorParameter.SingleStep));

            // settings for the right limit switch
            Execute(EnMotorCommand.Direction, 0);
            Execute(EnMotorCommand.Sequence, 4);
            Execute(EnMotorCommand.WriteDrivingSet, 3);
            Execute(EnMotorCommand.Direction, 1);
            Execute(EnMotorCommand.Sequence, 14);
            Execute(EnMotorCommand.WriteDrivingSet, 13);
            Execute(EnMotorCommand.SetPosition, 4 * Parameter.GetValue(EnMotorParameter.SingleStep));

            // settings refMode "SnapshotLimitSwitch"
            Execute(EnMotorCommand.Direction, 0);
            Execute(EnMotorCommand.Sequence, 5);
            Execute(EnMotorCommand.WriteDrivingSet, 4);
            Execute(EnMotorCommand.Direction, 1);
            Execute(EnMotorCommand.Sequence, 15);
            Execute(EnMotorCommand.WriteDrivingSet, 14);
            Execute(EnMotorCommand.SetPosition, 64 * Parameter.GetValue(EnMotorParameter.SingleStep));
            // Only sets 5 and 15 get the multiplied repetition, e.g. configured 2 gives 80. Those
            // two are written with Sequence 0 and differ only in direction.
            Execute(EnMotorCommand.Repetition, 40 * Parameter.GetValue(EnMotorParameter.Repetition));

            // settings for the stop switch
            Execute(EnMotorCommand.Sequence, 0);
            Execute(EnMotorCommand.Direction, 0);
            Execute(EnMotorCommand.WriteDrivingSet, 5);
            Execute(EnMotorCommand.Direction, 1);
            Execute(EnMotorCommand.WriteDrivingSet, 15);

            // Loading the reference set and recording EnPositioningMode makes the first move after
            // Init skip its mode-entry block. That move sends no SendStatus and leaves
            // PollingTimer's interval as it is.
            Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Reference);
            Mode.CurrentMode = States.EnPositioningMode;

            // A null MotorJavaPrg sends nothing, because Execute(string[]) skips a null array and
            // null entries.
            if (initJava)
                InitJavaPrg();

            Execute((newFW) ? EnMotorCommand.SetID : EnMotorCommand.ReadAddress);
        }

        /// <summary>
        /// Sets the direction
        /// </summary>
        /// <param name="direction"></param>
        public bool SetDirection(int direction)
        {
            // Only the two EnMoveDirection values are accepted. Anything else, e.g. 5, sends
            // nothing and returns false.
            if (direction == (int)EnMoveDirection.Left || direction == (int)EnMoveDirection.Right)
            {
                Execute(EnMotorCommand.Direction, direction);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inits the java PRG.
        /// </summary>
        public void InitJavaPrg()
        {
            // The program lines are sent raw rather than through MotorCommandChar, and nothing is
            // recorded in Parameter.
            Execute(MotorJavaPrg);
        }

        /// <summary>
        /// Moves to position #path#
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Time In MilliSeconds until motion is ready</returns>
        public double MoveAbsolute(int value)
        {
            // InUse marks a computed move, which StartPolling requires. InProgress is not set
            // here, and positioning polling requests status only while InProgress is true.
            ReleaseLimits();
            MotorProperties.MotorState.InUse = true;

            // The EEPROM load, status mode and 500 ms polling interval are applied only on
            // entering EnPositioningMode; repeated moves reuse them.
            if (Mode.CurrentMode != States.EnPositioningMode)
            {
                PollingTimer.Interval = 500;
                Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Reference);
                Execute(EnMotorCommand.SendStatus, _controlByAutoStatusAcknowledge ? (int)AutoStatusAcknowledge.AutoAcknowledgeControlWords : (int)AutoStatusAcknowledge.AutoAcknowledgeControlWords_0);
                Mode.CurrentMode = States.EnPositioningMode;
            }

            Execute(EnMotorCommand.MotorModus, MotorModus.DriveAbsolute);
            Execute(EnMotorCommand.SetPosition, value);
            Execute(EnMotorCommand.Start);

            // The signed distance is passed on: for ActualPosition 200 and target 1200 it is
            // -1000, which the calculation treats as 1000 steps. The result also becomes
            // CalcTimer's interval, but CalcTimer starts only through StartPolling.
            return CalculateMotorDrivingTime(ActualPosition - value);
        }

        /// <summary>
        /// Moves to relative position #path#
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Time In MilliSeconds until motion is ready</returns>
        public double MoveRelative(int value)
        {
            ReleaseLimits();
            MotorProperties.MotorState.InUse = true;

            if (Mode.CurrentMode != States.EnPositioningMode)
            {
                PollingTimer.Interval = 500;
                Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Reference);
                Execute(EnMotorCommand.SendStatus, _controlByAutoStatusAcknowledge ? (int)AutoStatusAcknowledge.AutoAcknowledgeControlWords : (int)AutoStatusAcknowledge.AutoAcknowledgeControlWords_0);
                Mode.CurrentMode = States.EnPositioningMode;
            }

            // Direction comes from the sign and the distance is sent unsigned: -300 sends Left and
            // 300, and 0 sends Left and 0.
            Execute(EnMotorCommand.Direction, value > 0 ? (int)EnMoveDirection.Right : (int)EnMoveDirection.Left);         

            Execute(EnMotorCommand.MotorModus, MotorModus.DriveRelative);
            Execute(EnMotorCommand.SetPosition, Math.Abs(value));
            Execute(EnMotorCommand.Start);

            return CalculateMotorDrivingTime(value);
        }
        
        /// <summary>
        /// Sets the Limits off for manual motor driving
        /// </summary>
        public void ReleaseLimits()
        {
            (MotorProperties.LimitStopAxis).Right = LimitStopState.Enabled;
            (MotorProperties.LimitStopAxis).Left = LimitStopState.Enabled;
        }

        /// <summary>
        /// Gets the version of the motor controller
        /// </summary>
        public void GetVersion()
        {
            Execute(EnMotorCommand.GetVersion);
        }

        /// <summary>
        /// Drives to the stop or continues driving if #sequenzdriving# = true
        /// </summary>
        /// <param name="direction">Driving direction: left "-", right "+". </param>
        public void Sequence(string direction)
        {
            // Entering EnFineStepping loads Trigger2 and sets the status mode once; later calls go
            // straight to the direction choice.
            if (Mode.CurrentMode != States.EnFineStepping)
            {
                Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Trigger2);
                Execute(EnMotorCommand.SendStatus, _controlByAutoStatusAcknowledge ? (int)AutoStatusAcknowledge.AutoAcknowledgeControlWords : (int)AutoStatusAcknowledge.AutoAcknowledgeControlWords_0);
                Mode.CurrentMode = States.EnFineStepping;
            }

            // Only the exact strings "-" and "+" pick a set. Any other value, null included,
            // starts the set loaded last, e.g. Trigger2 right after mode entry.
            if (string.Compare(direction, "-", StringComparison.Ordinal) == 0)
            {
                Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Trigger2);
            }

            if (string.Compare(direction, "+", StringComparison.Ordinal) == 0)
            {
                Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Trigger12);
            }
            
            Execute(EnMotorCommand.Start);
        }

        /// <summary>
        /// Sets the drive properties.
        /// </summary>
        /// <param name="minFrequency">Startfrequenz</param>
        /// <param name="maxFrequency">Maxfrequenz</param>
        /// <param name="accelerateRamp">Beschleunigung</param>
        /// <param name="breakeRamp">Bremsrampe</param>
        public void SetDriveProperties(int minFrequency, int maxFrequency, int accelerateRamp, int breakeRamp)
        {
            // The four values are sent unchanged in this order, and each is recorded in Parameter.
            Execute(EnMotorCommand.MinFrequency, minFrequency);
            Execute(EnMotorCommand.MaxFrequency, maxFrequency);            
            Execute(EnMotorCommand.AccelerateRamp, accelerateRamp);
            Execute(EnMotorCommand.BreakRamp, breakeRamp);
        }

        /// <summary>
        /// Change speed
        /// </summary>
        /// <param name="maxFrequency">Maxfrequenz</param>
        public void ChangeMotorSpeed(int maxFrequency)
        {
            // ActualSpeed is not updated here. Only SetMotorSpeed keeps it in step with the
            // frequency sent.
            Execute(EnMotorCommand.MaxFrequency, maxFrequency);
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        public void RequestReadPosition()
        {
            Execute(EnMotorCommand.ReadPosition);
        }

        /// <summary>
        /// Manual driving to the right
        /// </summary>
        public void ManualDriveRight()
        {
            // InProgress is set even when the limit check below blocks the move. The check passes
            // after ReleaseLimits has set both sides to Enabled.
            MotorProperties.MotorState.InProgress = true;
            if (MotorProperties.LimitStopAxis.Right == LimitStopState.Enabled)
            {
                if (Mode.CurrentMode != States.EnManualDriving)
                {
                    // Entering manual driving sets a 300 ms polling interval and loads the
                    // reference set. Unlike the other modes it sends no SendStatus. In this mode
                    // every PollingTimer tick requests status with no count limit.
                    PollingTimer.Interval = 300;
                    Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Reference);
                    Mode.CurrentMode = States.EnManualDriving;
                }

                Execute(EnMotorCommand.Direction, Direction.Right);                
                Execute(EnMotorCommand.MotorModus, MotorModus.Drive);
                Execute(EnMotorCommand.Start);

            } else
            {
                Trace.Write(TraceTypes.Error, string.Format("ManualDriveRight blocked: [{0}]", MotorProperties.LimitStopAxis.Right));
            }
        }

        /// <summary>
        /// Manual driving to the left
        /// </summary>
        public void ManualDriveLeft()
        {
            // Mirrors ManualDriveRight, checking LimitStopAxis.Left instead, and likewise sets
            // InProgress even when blocked.
            MotorProperties.MotorState.InProgress = true;
            if (MotorProperties.LimitStopAxis.Left == LimitStopState.Enabled)
            {
                if (Mode.CurrentMode != States.EnManualDriving)
                {
                    PollingTimer.Interval = 300;                    
                    Execute(EnMotorCommand.LoadFromEEprom, (int)Trigger.Reference);
                    Mode.CurrentMode = States.EnManualDriving;
                }
                
                Execute(EnMotorCommand.Direction, Direction.Left);
                Execute(EnMotorCommand.MotorModus, MotorModus.Drive);
                Execute(EnMotorCommand.Start);
            }
            else
            {
                Trace.Write(TraceTypes.Error, string.Format("ManualDriveLeft blocked: [{0}]", MotorProperties.LimitStopAxis.Left));
            }
            
        }

        /// <summary>
        /// Hard stop
        /// </summary>
        /// <param name="polling">True if you sird in polling mode</param>
        public void MotorStop(bool polling)
        {          
            // With polling true, PollingTimer starts at once, skipping the CalcTimer wait. In
            // positioning mode its ticks request status only if CalculatedTimeGone is still true
            // from an earlier wait.
            Execute(EnMotorCommand.Stop, 1);
            if (polling)
            {
                PollingTimer.Start();
            }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public void GetStatus()
        {
            Execute(EnMotorCommand.GetStatus);
        }

        /// <summary>
        /// Prepares the motor for first start.
        /// </summary>
        public void PrepareMotorForFirstStart()
        {
            // Address 4 skips StartJavaScript. Every motor then gets DefaultMaxFrequency, which
            // also becomes ActualSpeed.
            if (_motorAddress != 4)
            {
                Execute(EnMotorCommand.StartJavaScript);
            }
            
            SetMotorSpeed(1);
        }

        /// <summary>
        /// Resets the position.
        /// </summary>
        public void ResetPosition()
        {
            Execute(EnMotorCommand.ResetPosition);
            Execute(EnMotorCommand.ReadPosition);
        }

        /// <summary>
        /// Connects to motor.
        /// </summary>
        public void ConnectToMotor()
        {
            Execute(EnMotorCommand.ReadAddress);
            Execute(EnMotorCommand.SetID);
        }

        /// <summary>
        /// Calculates the motor driving time.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Time In MilliSeconds until motion is ready</returns>
        public double CalculateMotorDrivingTime(double value)
        {
            // The estimate models a move as a rise from DefaultMinFrequency to ActualSpeed, a
            // constant-speed part and a fall. Each ramp time is the frequency rise divided by a
            // rate from a ramp parameter; each ramp path is mean frequency times time / 1000.
            // tBreakRamp uses DefaultAccelerateRamp and tAccelerateRamp uses DefaultBreakRamp.
            try
            {
                // MoveAbsolute and MoveRelative pass a signed distance; only its size counts.
                value = Math.Abs(value);
                // v_max - v_start
                var vdifferenz = ActualSpeed - Parameter.GetValue(EnMotorParameter.DefaultMinFrequency);
                // Z / Z^beta - eps_a = 3000 / (t_a^beta) - 11.7                                  
                var z = ((3000 / (Math.Sqrt(Parameter.GetValue(EnMotorParameter.DefaultAccelerateRamp))))) - 11.7;
                // v_diff / ( Z / Z^beta - eps_a)
                var tBreakRamp = vdifferenz / z;
                // Example with ActualSpeed 2000, DefaultMinFrequency 400 and a ramp parameter of
                // 2500: vdifferenz 1600, z = 3000 / 50 - 11.7 = 48.3, tBreakRamp = 1600 / 48.3 ≈
                // 33.13, path (800 + 400) * 33.13 / 1000 ≈ 39.75 steps. With the same break ramp
                // parameter, tPathSumm is 79.5.
                var tBreakRampPath = ((vdifferenz / 2 + Parameter.GetValue(EnMotorParameter.DefaultMinFrequency)) * tBreakRamp) / 1000;

                // Z / Z^beta - eps_b = 3000 / (t_b^beta) - 11.7         
                var z2 = (3000 / (Math.Sqrt(Parameter.GetValue(EnMotorParameter.DefaultBreakRamp)))) - 11.7;
                var tAccelerateRamp = vdifferenz / z2;
                var tAccelerateRampPath = ((vdifferenz / 2 + Parameter.GetValue(EnMotorParameter.DefaultMinFrequency)) * tAccelerateRamp) / 1000;

                // tBreakPath + tAccelerateRampPath = Weg der im Steprampenmodi gefahren wird

                var tPathSumm = (tBreakRampPath + tAccelerateRampPath);     
                double tFactor,tFactor2;
                double tDistance = value - tPathSumm;                
                // A move too short to reach full speed takes this branch. The constant-speed
                // distance is clamped to 0 and both ramp times are scaled by value / tPathSumm and
                // by the ratio of the ramp paths.
                if (tDistance < 0)
                {
                    tDistance = 0;
                    // For a 40-step move with the example values, equal paths make the ratio 1.
                    // Both times become 33.13 * 40 / 79.5 ≈ 16.67 ms, and no constant-speed time
                    // remains.
                    tFactor = (tAccelerateRamp * value) / tPathSumm / (tAccelerateRampPath / tBreakRampPath);
                    tFactor2 = (tBreakRamp * value) / tPathSumm / (tBreakRampPath / tAccelerateRampPath);
                }
                else
                {
                    // Long moves keep the full ramp times. t1 and t2 equal the two ramp paths, so
                    // tDistance is value - tPathSumm again, e.g. 1000 - 79.5 = 920.5 steps.
                    tFactor = tBreakRamp;
                    tFactor2 = tAccelerateRamp;
                    var t1 = ((vdifferenz / 2 + Parameter.GetValue(EnMotorParameter.DefaultMinFrequency)) * tBreakRamp) / 1000;
                    var t2 = ((vdifferenz / 2 + Parameter.GetValue(EnMotorParameter.DefaultMinFrequency)) * tAccelerateRamp) / 1000;
                    tDistance = value - (t1+t2);
                }
                // The constant-speed time uses DefaultMaxFrequency, not ActualSpeed: with 2000 it
                // is 920.5 * 1000 / 2000 = 460.25 ms.
                var tVK = (tDistance * 1000) / Parameter.GetValue(EnMotorParameter.DefaultMaxFrequency);
                Trace.Write(TraceTypes.Error,
                            string.Format("CalculateMotorDrivingTime Motor [{0}]: tDistance, [{1}] tAccelerateRamp, [{2}] tBreakRamp, [{3}]",
                                          _motorAddress,tDistance, tFactor, tFactor2));

                // Example total: 460.25 + 33.13 + 33.13 + 0.5 ≈ 527 ms, so CalcTimer gets 527 +
                // 500 = 1027 ms with the default offset.
                double tTotal = tVK + Math.Abs(tFactor) + Math.Abs(tFactor2);
                tTotal = tTotal + 0 + 0.5;
                
                // A total under 1 ms keeps CalcTimer's previous interval. A value the Interval
                // setter rejects throws into the catch below. Either way the method returns the
                // interval already in place.
                if ((int)tTotal != 0)
                {
                    CalcTimer.Interval = tTotal + MotorDrivingTimeOffset;
                }    

            }
            catch (Exception err)
            {
                Trace.Write(TraceTypes.Error,
                            string.Format(err.ToString()));
            }
            // Returns the timer interval truncated to whole milliseconds, offset included, not the
            // bare travel time.
            return (int) CalcTimer.Interval;
        }

        #region private methods

        /// <summary>
        /// Setups the limits.
        /// </summary>
        /// <param name="setup">The setup.</param>
        private void SetupLimits(int setup)
        {
            Execute(EnMotorCommand.SetOutput, setup);
        }     

        /// <summary>
        /// Builds the command array with int parameter.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <param name="value">The value.</param>
        private void Execute(EnMotorCommand cmd, int value)
        {
            // Write always returns true, so every value sent here is also stored as text as the
            // command's actual value. The parameterless overload stores nothing.
            if (Write(CreateCommand(cmd, value)))
            {
              Parameter.SetActualValue(cmd, "" + value);
            }
        }

        /// <summary>
        /// Executes the send command list of the motor id
        /// </summary>
        /// <param name="value"></param>
        private void Execute(string[] value)
        {
            if (value != null)
            {
                foreach (var mCmd in value)
                {
                    if (mCmd != null)
                    {
                        // Each line goes out as "#", the motor address, the line and a carriage
                        // return, e.g. address 2 and line "X" give "#2X\r".
                        Write(("#" + _motorAddress + mCmd + '\r').ToCharArray());
                    }
                }
            }
        }

        /// <summary>
        /// Builds the command array without parameter.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        private void Execute(EnMotorCommand cmd)
        {
            Write(CreateCommand(cmd));
        }

        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <param name="parameter">The value.</param>
        private char[] CreateCommand(EnMotorCommand cmd, int parameter)
        {
            // For Id 3 and value 500 the text is "#3", the command's character from
            // MotorCommandChar, "500" and a carriage return.
            return ("#"+Parameter.Id + (MotorParameterNanoTec.MotorCommandChar[cmd]) + parameter +
                               "\r").ToCharArray();
        }

        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        private char[] CreateCommand(EnMotorCommand cmd)
        {
            return ("#"+Parameter.Id + (MotorParameterNanoTec.MotorCommandChar[cmd]) + "\r").ToCharArray();
        }

        /// <summary>
        /// Writes the specified buff.
        /// </summary>
        /// <param name="buff">The buff.</param>
        private bool Write(char[] buff)
        {
            if (OnSendData != null) 
                OnSendData(buff);
            return true;
        }
        #endregion

        /// <summary>
        /// Handles Polling functions when Polling Timer expires
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnPollingTimedEvent(object source, ElapsedEventArgs e)
        {
            // Each case decides whether a tick sends GetStatus. The timer is stopped by
            // ResetMotorState via CheckMotorState, by StopPolling, or by the positioning timeout.
            // Modes not listed, such as EnSetup and EnFineStepping, ignore the tick.
            switch (Mode.CurrentMode)
            {
                case States.EnPositioningMode:
                    if (CalculatedTimeGone && MotorProperties.MotorState.InProgress)                   
                    {
                        // for driving
                        _pollingNumber++;
                        // Ticks count only while CalculatedTimeGone and InProgress are both true.
                        // Counted ticks 1 to 10 each send GetStatus; the 11th stops PollingTimer
                        // and traces a timeout. At the 500 ms mode-entry interval, that is about
                        // 5.5 s after CalcTimer elapsed.
                        if (_pollingNumber > 10)
                        {
                            PollingTimer.Stop();
                            Trace.Write(TraceTypes.Error,
                                        string.Format("PollingTimeout: Motoraddress: [{0}]: Actual Position: [{1}] Actual Speed: [{2}] MotorState InProgress?: [{3}]",
                                                      _motorAddress, ActualPosition, ActualSpeed, MotorProperties.MotorState.InProgress));
                            return;
                        }
                        GetStatus();
                    }
                    break;

                case States.EnReference:
                    // for reference
                    if (MotorProperties.MotorState.InProgress)
                    {
                        _pollingNumber++;
                        // At the 2000 ms reference interval, the 31st counted tick, about 62 s
                        // after CalcTimer fired, reports a polling timeout. PollingTimer is not
                        // stopped here, so each later tick while InProgress stays true reports it
                        // again.
                        if (_pollingNumber > 30)
                        {
                            ExceptionHandling.OnCallError(ControlError.PollingTimeout, ErrorState.Error, false);
                            return;
                        }
                        GetStatus();
                    }
                    break;

                // Manual driving and idle request status on every tick, with no counter and no
                // timeout.
                case States.EnManualDriving:
                    // for manual driving
                    GetStatus();
                    break;

                case States.EnIdle:
                    // for jav programs (speed)
                    GetStatus();
                    break;
            }
        }

        /// <summary>
        /// Starts the polling for reference.
        /// </summary>
        private void StartPollingForReference()
        {
            try
            {
                // Reference runs wait a fixed 2000 ms before polling and poll every 2000 ms,
                // instead of using a computed driving time.
                CalcTimer.Interval = 2000;
                PollingTimer.Interval = 2000;
                CalcTimer.Start();
            }
            catch (Exception)
            {                
                Trace.Write(TraceTypes.Error, string.Format("StartPollingForReference: [{0}]", _motorAddress));
            }
        }

        /// <summary>
        /// Handles CalcTimer tick
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnCalculateTimedEvent(object source, ElapsedEventArgs e)
        {
            // Stopping CalcTimer here makes the wait fire once. Otherwise its auto-reset would
            // keep calling this handler each interval.
            CalculatedTimeGone = true;
            PollingTimer.Start();
            CalcTimer.Stop();
        }         
    }
}
