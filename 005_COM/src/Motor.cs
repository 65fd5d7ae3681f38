namespace COM
{
    using System;
    using System.Collections.Generic;
    using System.Timers;

    using PRIDANEX.Profile;
    using PRIDANEX.Profile.Types;

    using DorviTro.Core.Diagnostics;

    /// <summary>
    /// The motor.
    /// </summary>
    public class Motor
    {
        /// <summary>
        /// To replace the "Int.max" from motorstep stops too early IRPE500V4 startet in Linearaxis all axis
        /// </summary>
        private const int Maxfrequencymax = 1000000;

        /// <summary>
        /// The actual speed.
        /// </summary>
        private int actualSpeed;

        /// <summary>
        /// The x xml settings.
        /// </summary>
        private readonly Xml iXmlSettings;

        /// <summary>
        /// The x xml positions.
        /// </summary>
        private readonly Xml iXmlPositions;

        /// <summary>
        /// The motor address.
        /// </summary>
        public int motorAddress;

        /// <summary>
        /// The motor parameter.
        /// </summary>
        private readonly MotorParameter motorParameter;

        /// <summary>
        /// The mode.
        /// </summary>
        public ModeHandling Mode;

        /// <summary>
        /// The motor properties.
        /// </summary>
        private MotorProperties motorProperties;

        /// <summary>
        /// The send data.
        /// </summary>
        public event SendData OnSendData;

        /// <summary>
        /// The poll time.
        /// </summary>
        public readonly Timer PollingTimer;

        /// <summary>
        /// The calc time.
        /// </summary>
        public readonly Timer CalcTimer;

        /// <summary>
        /// The calculated time gone.
        /// </summary>
        private bool calculatedTimeGone;

        /// <summary>
        /// The control by auto status acknowledge.
        /// </summary>
        private bool controlByAutoStatusAcknowledge;

        /// <summary>
        /// The motor java prg.
        /// </summary>
        public string[] MotorJavaPrg;

        /// <summary>
        /// The simulationMode.
        /// </summary>
        private bool simulationMode;

        /// <summary>
        /// The actual position.
        /// </summary>
        private int actualPosition;

        /// <summary>
        /// The control by motor driving time.
        /// </summary>
        private bool controlByMotorDrivingTime = true;

        /// <summary>
        /// The polling number.
        /// </summary>
        private int pollingNumber;

        /// <summary>
        /// The offset for motor driving time.
        /// </summary>
        private double motorDrivingTimeOffset = 500;

        /// <summary>
        /// Initializes a new instance of the <see cref="Motor"/> class.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="xmlSettings">
        /// The xml settings.
        /// </param>
        /// <param name="xmlPositions">
        /// The xml position settings.
        /// </param>
        public Motor(int address, Xml xmlSettings, Xml xmlPositions)
        {
            this.motorAddress = address;
            this.iXmlSettings = xmlSettings;
            this.iXmlPositions = xmlPositions;
            this.Mode = new ModeHandling();
            // The parameter section name is "Motor" plus the address, so address 2 gives "Motor2".
            this.motorParameter = new MotorParameter(address, this.iXmlSettings, "Motor" + address);
            this.Mode.CurrentMode = States.EnIdle;
            this.motorProperties = new MotorProperties();
            // Both timers keep the System.Timers.Timer defaults of 100 ms and AutoReset true until
            // a move or reference sets their intervals.
            this.CalcTimer = new Timer();
            this.PollingTimer = new Timer();
            this.PollingTimer.Elapsed += this.OnPollingTimedEvent;
            this.CalcTimer.Elapsed += this.OnCalculateTimedEvent;
        }

        /// <summary>
        /// Gets or sets the actual speed.
        /// </summary>
        public int ActualSpeed
        {
            get
            {
                return this.actualSpeed;
            }

            set
            {
                this.actualSpeed = value;
            }
        }

        /// <summary>
        /// Gets or sets the actual position.
        /// </summary>
        public int ActualPosition
        {
            get
            {
                return this.actualPosition;
            }

            set
            {
                this.actualPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating simulation mode.
        /// </summary>
        public bool SimulationMode
        {
            get
            {
                return this.simulationMode;
            }

            set
            {
                this.simulationMode = value;
            }
        }

        /// <summary>
        /// Gets the motor parameter.
        /// </summary>
        public MotorParameter MotorParameter
        {
            get
            {
                return this.motorParameter;
            }
        }

        /// <summary>
        /// Gets or sets the calculated time gone.
        /// </summary>
        public bool CalculatedTimeGone
        {
            get
            {
                return this.calculatedTimeGone;
            }

            set
            {
                this.calculatedTimeGone = value;
            }
        }

        /// <summary>
        /// Gets or sets the control by auto status acknowledge.
        /// </summary>
        public bool ControlByAutoStatusAcknowledge
        {
            get
            {
                return this.controlByAutoStatusAcknowledge;
            }

            set
            {
                this.controlByAutoStatusAcknowledge = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether control by motor driving time.
        /// </summary>
        public bool ControlByMotorDrivingTime
        {
            get
            {
                return this.controlByMotorDrivingTime;
            }

            set
            {
                this.controlByMotorDrivingTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the offset for motor driving time.
        /// </summary>
        /// <value>The motor driving time offset.</value>
        public double MotorDrivingTimeOffset
        {
            get
            {
                return this.motorDrivingTimeOffset;
            }

            set
            {
                this.motorDrivingTimeOffset = value;
            }
        }

        /// <summary>
        /// Gets or sets the motor properties.
        /// </summary>
        public MotorProperties MotorProperties
        {
            get
            {
                return this.motorProperties;
            }

            set
            {
                this.motorProperties = value;
            }
        }

        /// <summary>
        /// The set motor speed.
        /// </summary>
        /// <param name="speedMode">
        /// The speed mode.
        /// </param>
        public void SetMotorSpeed(int speedMode)
        {
            // ActualSpeed changes only here and through its setter, and it feeds the ramp part of
            // CalculateMotorDrivingTime. Values other than 0 and 1 change nothing.
            if (speedMode == 0)
            {
                this.ActualSpeed = this.MotorParameter.GetValue(EnMotorParameter.ReducedMaxFrequency);
                this.ChangeMotorSpeed(this.ActualSpeed);
            }

            if (speedMode == 1)
            {
                this.ActualSpeed = this.MotorParameter.GetValue(EnMotorParameter.DefaultMaxFrequency);
                this.ChangeMotorSpeed(this.ActualSpeed);
            }
        }

        /// <summary>
        /// The init control unit.
        /// </summary>
        public void InitControlUnit()
        {
            this.Execute(EnMotorCommand.InitBoard, this.MotorParameter.GetValue(EnMotorParameter.InitBoard));
            this.Execute(EnMotorCommand.GetStatus);
            this.Execute(EnMotorCommand.InversPolarity, this.MotorParameter.GetValue(EnMotorParameter.InversPolarity));
            this.Execute(EnMotorCommand.GetStatus);
        }

        /// <summary>
        /// The check motor state.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="EnGoToPosition"/>.
        /// </returns>
        public EnGoToPosition CheckMotorState(int value)
        {
            // >= 128  Points to an fault null - MSB = 1

            // valid = 0100 0000  = 64 --> This is a daisy chain case.
            // LSB First
            // 0000 0001   =   1 LimitStop Right
            // 0000 0010   =   2 LimitStop Left
            // 0000 0100   =   4 Position Error
            // 0000 1000   =   8  Switch right
            // 0001 0000   =  16  Switch left
            // 0010 0000   =  32 ?? Error without fault 160 = 128 + 32
            // 0100 0000   =  64 Daisy (1) / Motor (0)
            // 1000 0000   = 128 MSB Response with Fault.

            // LimitStop Right or Left
            if (((byte)value & (byte)Enmotorstate.Limitstopright) == (byte)Enmotorstate.Limitstopright || ((byte)value & (byte)Enmotorstate.LimitStopLeft) == (byte)Enmotorstate.LimitStopLeft)
            {
                // The byte casts mean only the low 8 bits of value are tested. The limit test
                // comes first, so a status with both a limit bit and the step-loss bit returns
                // EnLimitStop and leaves PositioningError unset.
                this.ResetMotorState();
                this.MotorProperties.MotorState.State = value;
                this.MotorProperties.MotorState.InProgress = false;
                this.MotorProperties.MotorState.InUse = false;
                return EnGoToPosition.EnLimitStop;
            }

            // Positioning Error
            if (((byte)value & (byte)Enmotorstate.StepLoss) == (byte)Enmotorstate.StepLoss)
            {
                this.ResetMotorState();
                this.MotorProperties.MotorState.State = value;
                this.MotorProperties.MotorState.PositioningError = true;
                return EnGoToPosition.EnGotoPositionPosError;
            }

            // (EnGoToPosition)(-1) signals that neither a limit bit nor the step-loss bit was set.
            // The motor state and timers are left unchanged.
            return (EnGoToPosition)(-1);
        }

        /// <summary>
        /// The check motor state.
        /// </summary>
        /// <param name="error">
        /// The error.
        /// </param>
        /// <returns>
        /// The <see cref="EnGoToPosition"/>.
        /// </returns>
        public EnGoToPosition CheckMotorState(string error)
        {
            // The error text is not read; any call marks a Java error and stops polling.
            this.ResetMotorState();
            this.MotorProperties.MotorState.JavaError = true;
            return EnGoToPosition.EnGotoPositionJavaError;
        }

        /// <summary>
        /// The reset motor state.
        /// </summary>
        public void ResetMotorState()
        {
            // This is the only place pollingNumber is reset, so the next move starts counting
            // polls from zero. CheckMotorState calls it for every fault it recognizes.
            this.PollingTimer.Stop();
            this.CalcTimer.Stop();
            this.pollingNumber = 0;
            this.CalculatedTimeGone = false;
        }

        /// <summary>
        /// The start polling.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool StartPolling()
        {
            // Only the drive-time timer is started here; PollingTimer starts when it elapses.
            // GoToLimitSwitch, ReferenceExternal and the manual drive methods set InProgress but
            // not InUse. After them this returns false unless an earlier move left InUse true.
            if (this.MotorProperties.MotorState.InUse)
            {
                this.CalcTimer.Start();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The stop polling.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool StopPolling()
        {
            this.CalcTimer.Stop();
            this.PollingTimer.Stop();
            return true;
        }

        /// <summary>
        /// The is valid and is started.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool IsValidAndIsStarted()
        {
            if (!this.motorProperties.MotorState.InUse)
            {
                // The assignment expression both stores and returns true.
                return this.motorProperties.MotorState.ReadyForPolling = true;
            }

            // With InUse true, this becomes true once InProgress is also true. Nothing in this
            // method sets ReadyForPolling back to false.
            if (!this.motorProperties.MotorState.ReadyForPolling && this.motorProperties.MotorState.InUse == this.motorProperties.MotorState.InProgress)
            {
                this.motorProperties.MotorState.ReadyForPolling = true;
            }

            return this.motorProperties.MotorState.ReadyForPolling;
        }

        /// <summary>
        /// The read from control.
        /// </summary>
        public void ReadFromControl()
        {
        }

        /// <summary>
        /// The reference.
        /// </summary>
        public void ReferenceExternal()
        {
            this.ReleaseLimits();
            this.MotorProperties.MotorState.InProgress = true;
            if (this.Mode.CurrentMode != States.EnReference)
            {
                // Reference polling is set up only when entering reference mode. A second call
                // while already in reference mode reissues the drive commands without restarting
                // the timers or clearing the counter.
                if (this.ControlByMotorDrivingTime)
                {
                    this.StartPollingForReference();
                }

                this.Execute(EnMotorCommand.LoadFromEEprom, 1);
                this.Execute(EnMotorCommand.SendStatus, this.ControlByAutoStatusAcknowledge ? 1 : 0);

                this.Mode.CurrentMode = States.EnReference;
            }

            this.Execute(EnMotorCommand.MotorModus, 4);
            this.Execute(EnMotorCommand.MaxFrequency, this.MotorParameter.GetValue(EnMotorParameter.FrequencyToLimitSwitch));
            this.Execute(EnMotorCommand.MinFrequency, this.MotorParameter.GetValue(EnMotorParameter.FrequencyToLimitSwitch));
            this.Execute(EnMotorCommand.Direction, this.MotorParameter.GetValue(EnMotorParameter.DirectionToLimitSwitch));
            this.Execute(EnMotorCommand.Start);
        }

        /// <summary>
        /// The go to limit switch.
        /// </summary>
        /// <param name="direction">
        /// The direction.
        /// </param>
        public void GoToLimitSwitch(int direction)
        {
            this.ReleaseLimits();
            this.MotorProperties.MotorState.InProgress = true;

            if (this.Mode.CurrentMode != States.EnPositioningMode)
            {
                this.Execute(EnMotorCommand.LoadFromEEprom, 1);
                this.Execute(EnMotorCommand.SendStatus, this.ControlByAutoStatusAcknowledge ? 1 : 0);
                this.Mode.CurrentMode = States.EnPositioningMode;
            }

            this.Execute(EnMotorCommand.MotorModus, 2);

            // Only 0 and 1 send a target; any other direction starts without sending a position.
            if (direction == 0)
            {
                this.Execute(EnMotorCommand.SetPosition, 1000);
            }

            if (direction == 1)
            {
                this.Execute(EnMotorCommand.SetPosition, -1000000);
            }

            this.Execute(EnMotorCommand.Start);
        }

        /// <summary>
        /// Sends the connection trial-command
        /// </summary>
        public void TryConnect()
        {
            this.Execute(EnMotorCommand.ReadAddress);
        }

        /// <summary>
        /// Starts a motor-driving command for a setup.
        /// </summary>
        /// <param name="setup">motor-driving command.</param>
        public void Setup(int setup)
        {
            this.Execute(EnMotorCommand.MotorModus, 1);
            this.Execute(EnMotorCommand.SetOutput, setup);
            this.Mode.CurrentMode = States.EnSetup;
        }

        /// <summary>
        /// Starts a motor-driving service command.
        /// </summary>
        /// <param name="setup">motor-driving command.</param>
        public void Service(int setup)
        {
            this.Execute(EnMotorCommand.SetOutput, setup);
        }

        /// <summary>
        /// The setup limits.
        /// </summary>
        /// <param name="setup">
        /// The setup.
        /// </param>
        private void SetupLimits(int setup)
        {
            this.Execute(EnMotorCommand.SetOutput, setup);
        }

        /// <summary>
        /// The init limits.
        /// </summary>
        /// <param name="posLeft">
        /// The pos left.
        /// </param>
        /// <param name="posRight">
        /// The pos right.
        /// </param>
        public void InitLimits(int posLeft, int posRight)
        {
            // release motor command transfer
            this.Mode.CurrentMode = States.EnSetup;
            // Sets 30, 31 and 32 are each loaded, given a new maximum frequency and written back
            // under the same number. With the mode at setup, the next move reloads its own driving
            // set.
            this.Execute(EnMotorCommand.LoadFromEEprom, 30);

            // int.Parse throws if the SlowerZSpeed entry is missing or not an integer string, and
            // the limit sets after it are then not written.
            this.Execute(EnMotorCommand.MaxFrequency, int.Parse((string)this.iXmlPositions.GetValue("SlowerZSpeed", "MotorZ")));
            this.Execute(EnMotorCommand.WriteDrivingSet, 30);

            this.Execute(EnMotorCommand.LoadFromEEprom, 31);
            if (posLeft != 0)
            {
                // The sign is dropped here, and a 0 limit is sent as Maxfrequencymax (1000000)
                // instead.
                this.Execute(EnMotorCommand.MaxFrequency, Math.Abs(posLeft));
            }
            else
            {
                this.Execute(EnMotorCommand.MaxFrequency, Maxfrequencymax);
            }

            this.Execute(EnMotorCommand.WriteDrivingSet, 31);

            this.Execute(EnMotorCommand.LoadFromEEprom, 32);

            if (posRight != 0)
            {
                this.Execute(EnMotorCommand.MaxFrequency, Math.Abs(posRight));
            }
            else
            {
                this.Execute(EnMotorCommand.MaxFrequency, Maxfrequencymax);
            }

            this.Execute(EnMotorCommand.WriteDrivingSet, 32);

            // release motor command transfer
            this.Execute(EnMotorCommand.MotorModus, 1);

            // Limit left
            this.SetupLimits(0x400E0);

            // Limit right
            this.SetupLimits(0x0);

            // release specific limit settings
            this.Execute(EnMotorCommand.MotorModus, 2);
        }

        /// <summary>
        /// The init.
        /// </summary>
        /// <param name="newFW">
        /// The new fw.
        /// </param>
        /// <param name="initJava">
        /// The init java.
        /// </param>
        public void Init(bool newFW, bool initJava)
        {
            // Writes driving set 1 for manual driving and sets 2 to 5 and 12 to 15 for fine steps,
            // then leaves set 1 loaded and the mode at positioning. A set is written with the
            // values sent before its WriteDrivingSet, so the order of these lines matters.
            this.Execute(EnMotorCommand.MotorModus, 2);
            this.Execute(EnMotorCommand.Current, this.MotorParameter.GetValue(EnMotorParameter.Current));
            this.Execute(EnMotorCommand.HoldUpCurrent, this.MotorParameter.GetValue(EnMotorParameter.HoldUpCurrent));

            if (newFW)
            {
                this.Execute(EnMotorCommand.InputB, 10);
                this.Execute(EnMotorCommand.PolePairs, this.MotorParameter.GetValue(EnMotorParameter.PolePairs));
            }
            else
            {
                this.Execute(EnMotorCommand.DriveStepAngle, this.MotorParameter.GetValue(EnMotorParameter.DriveStepAngle));
            }

            if (newFW)
            {
                this.Execute(EnMotorCommand.InversPolarity, this.MotorParameter.GetValue(EnMotorParameter.InversPolarity));
            }
            else
            {
                this.Execute(EnMotorCommand.TypeLimitSwitch, this.MotorParameter.GetValue(EnMotorParameter.TypeLimitSwitch));
            }

            this.Execute(EnMotorCommand.LimitSwitchProperty, this.MotorParameter.GetValue(EnMotorParameter.LimitSwitchProperty));
            this.Execute(EnMotorCommand.MicroSteps, this.MotorParameter.GetValue(EnMotorParameter.MicroSteps));
            this.Execute(EnMotorCommand.MinFrequency, this.MotorParameter.GetValue(EnMotorParameter.DefaultMinFrequency));
            this.Execute(EnMotorCommand.MaxFrequency, this.MotorParameter.GetValue(EnMotorParameter.DefaultMaxFrequency));
            this.Execute(EnMotorCommand.AccelerateRamp, this.MotorParameter.GetValue(EnMotorParameter.DefaultAccelerateRamp));
            this.Execute(EnMotorCommand.BreakRamp, this.MotorParameter.GetValue(EnMotorParameter.DefaultBreakRamp));
            this.Execute(EnMotorCommand.ReversalOffset, this.MotorParameter.GetValue(EnMotorParameter.ReversalOffset));
            this.Execute(EnMotorCommand.Repetition, 1);
            this.Execute(EnMotorCommand.Sequence, 0);

            // Interrupt set to 0 by operation mode (Up or Down)
            this.Execute(EnMotorCommand.Interrupt, 0);

            // manual driving
            this.Execute(EnMotorCommand.WriteDrivingSet, 1);

            // positioning mode
            this.Execute(EnMotorCommand.MotorModus, 1);
            this.Execute(EnMotorCommand.SetPosition, this.MotorParameter.GetValue(EnMotorParameter.SingleStep));
            this.Execute(EnMotorCommand.Repetition, this.MotorParameter.GetValue(EnMotorParameter.Repetition));

            // Interrupt from operation settings
            this.Execute(EnMotorCommand.Interrupt, this.MotorParameter.GetValue(EnMotorParameter.Interrupt));

            // fine step mode
            this.Execute(EnMotorCommand.Direction, 0);
            // Sets 2 to 4 pair with 12 to 14. Each pair shares the position and repetition sent
            // before it and differs only in Direction (0 or 1) and Sequence.
            this.Execute(EnMotorCommand.Sequence, 3);
            this.Execute(EnMotorCommand.WriteDrivingSet, 2);
            this.Execute(EnMotorCommand.Direction, 1);

            this.Execute(EnMotorCommand.Sequence, 13);
            this.Execute(EnMotorCommand.WriteDrivingSet, 12);

            // Example: SingleStep 10 gives positions 10, 20, 40 and 640 for sets 2, 3, 4 and 5.
            this.Execute(EnMotorCommand.SetPosition, 2 * this.MotorParameter.GetValue(EnMotorParameter.SingleStep));
            this.Execute(EnMotorCommand.Direction, 0);
            this.Execute(EnMotorCommand.Sequence, 4);
            this.Execute(EnMotorCommand.WriteDrivingSet, 3);
            this.Execute(EnMotorCommand.Direction, 1);

            this.Execute(EnMotorCommand.Sequence, 14);
            this.Execute(EnMotorCommand.WriteDrivingSet, 13);

            this.Execute(EnMotorCommand.SetPosition, 4 * this.MotorParameter.GetValue(EnMotorParameter.SingleStep));
            this.Execute(EnMotorCommand.Direction, 0);
            this.Execute(EnMotorCommand.Sequence, 5);
            this.Execute(EnMotorCommand.WriteDrivingSet, 4);
            this.Execute(EnMotorCommand.Direction, 1);

            this.Execute(EnMotorCommand.Sequence, 15);
            this.Execute(EnMotorCommand.WriteDrivingSet, 14);

            // Sets 5 and 15 end both chains with Sequence 0.
            // The products 64 × SingleStep and 40 × Repetition are unchecked int arithmetic and
            // wrap on overflow.
            this.Execute(EnMotorCommand.SetPosition, 64 * this.MotorParameter.GetValue(EnMotorParameter.SingleStep));
            this.Execute(EnMotorCommand.Repetition, 40 * this.MotorParameter.GetValue(EnMotorParameter.Repetition));
            this.Execute(EnMotorCommand.Sequence, 0);
            this.Execute(EnMotorCommand.Direction, 0);
            this.Execute(EnMotorCommand.WriteDrivingSet, 5);
            this.Execute(EnMotorCommand.Direction, 1);
            this.Execute(EnMotorCommand.WriteDrivingSet, 15);

            // Because set 1 is loaded and the mode is positioning, the next MoveAbsolute or
            // MoveRelative skips its own load and SendStatus.
            this.Execute(EnMotorCommand.LoadFromEEprom, 1);
            this.Mode.CurrentMode = States.EnPositioningMode;

            if (initJava)
            {
                this.InitJavaPrg();
            }

            // Any Java program is sent before the save, and newFW selects which save command is
            // used.
            this.Execute(newFW ? EnMotorCommand.WriteToEeprom : EnMotorCommand.SaveToEeprom);
        }

        /// <summary>
        /// Starts the motor drive command
        /// </summary>
        /// <param name="direction">
        /// "1" = forward / "0" = backwards
        /// </param>       
        /// <returns>              
        /// "false" = invalid direction <br/>
        /// "true" = valid direction
        /// </returns>
        public bool SetDirection(int direction)
        {
            // Other values send nothing and return false.
            if (direction == 0 || direction == 1)
            {
                this.Execute(EnMotorCommand.Direction, direction);
                return true;
            }

            return false;
        }      

        /// <summary>
        /// The init java prg.
        /// </summary>
        public void InitJavaPrg()
        {
            this.Execute(this.MotorJavaPrg);
        }

        /// <summary>
        /// The move absolute.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double MoveAbsolute(int value)
        {
            this.ReleaseLimits();
            this.MotorProperties.MotorState.InUse = true;
            // The driving set load, the SendStatus setting and the 500 ms polling interval are
            // sent only on entering positioning mode; repeated moves skip them. Init also leaves
            // this mode set, so a move right after Init sends no SendStatus and keeps the current
            // polling interval.
            if (this.Mode.CurrentMode != States.EnPositioningMode)
            {
                this.PollingTimer.Interval = 500;
                this.Execute(EnMotorCommand.LoadFromEEprom, 1);
                this.Execute(EnMotorCommand.SendStatus, this.controlByAutoStatusAcknowledge ? 1 : 0);

                this.Mode.CurrentMode = States.EnPositioningMode;
            }

            this.Execute(EnMotorCommand.MotorModus, 2);
            this.Execute(EnMotorCommand.SetPosition, value);
            this.Execute(EnMotorCommand.Start);
            // ActualPosition is not updated here, so the estimate uses the value last assigned. A
            // difference of 0 leaves the previous interval.
            return this.CalculateMotorDrivingTime(this.ActualPosition - value);
        }

        /// <summary>
        /// The move relative.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double MoveRelative(int value)
        {
            this.ReleaseLimits();
            this.MotorProperties.MotorState.InUse = true;
            // Positive values drive with direction 0, zero and negative values with direction 1,
            // and only the magnitude goes to SetPosition. Math.Abs throws OverflowException for
            // int.MinValue after the direction has already been sent.
            if (this.Mode.CurrentMode != States.EnPositioningMode)
            {
                this.PollingTimer.Interval = 500;
                this.Execute(EnMotorCommand.LoadFromEEprom, 1);
                this.Execute(EnMotorCommand.SendStatus, this.controlByAutoStatusAcknowledge ? 1 : 0);

                this.Mode.CurrentMode = States.EnPositioningMode;
            }

            this.Execute(EnMotorCommand.Direction, value > 0 ? 0 : 1);
            this.Execute(EnMotorCommand.MotorModus, 1);
            this.Execute(EnMotorCommand.SetPosition, Math.Abs(value));
            this.Execute(EnMotorCommand.Start);
            return this.CalculateMotorDrivingTime(value);
        }

        /// <summary>
        /// The release limits.
        /// </summary>
        public void ReleaseLimits()
        {
            // Clearing both flags re-enables ManualDriveRight and ManualDriveLeft. Every move and
            // reference start calls this, but the manual drive methods do not.
            this.MotorProperties.LimitStopAxis.Right = 0;
            this.MotorProperties.LimitStopAxis.Left = 0;
        }

        /// <summary>
        /// The get version.
        /// </summary>
        public void GetVersion()
        {
            this.Execute(EnMotorCommand.GetVersion);
        }

        /// <summary>
        /// The sequence.
        /// </summary>
        /// <param name="direction">
        /// The direction.
        /// </param>
        public void Sequence(string direction)
        {
            if (this.Mode.CurrentMode != States.EnFineStepping)
            {
                this.Execute(EnMotorCommand.LoadFromEEprom, 2);

                this.Execute(EnMotorCommand.SendStatus, this.controlByAutoStatusAcknowledge ? 1 : 0);
                this.Mode.CurrentMode = States.EnFineStepping;
            }

            // Init wrote driving set 2 with direction 0 and set 12 with direction 1. The
            // comparison is ordinal and exact, so any other string, including null, starts without
            // loading another set.
            if (string.Compare(direction, "-", StringComparison.Ordinal) == 0)
            {
                this.Execute(EnMotorCommand.LoadFromEEprom, 2);
            }

            if (string.Compare(direction, "+", StringComparison.Ordinal) == 0)
            {
                this.Execute(EnMotorCommand.LoadFromEEprom, 12);
            }

            this.Execute(EnMotorCommand.Start);
        }

        /// <summary>
        /// The set drive properties.
        /// </summary>
        /// <param name="minFrequency">
        /// The min frequency.
        /// </param>
        /// <param name="maxFrequency">
        /// The max frequency.
        /// </param>
        /// <param name="accelerateRamp">
        /// The accelerate ramp.
        /// </param>
        /// <param name="breakeRamp">
        /// The break ramp.
        /// </param>
        public void SetDriveProperties(int minFrequency, int maxFrequency, int accelerateRamp, int breakeRamp)
        {
            this.Execute(EnMotorCommand.MinFrequency, minFrequency);
            this.Execute(EnMotorCommand.MaxFrequency, maxFrequency);
            this.Execute(EnMotorCommand.AccelerateRamp, accelerateRamp);
            this.Execute(EnMotorCommand.BreakRamp, breakeRamp);
        }

        /// <summary>
        /// The change motor speed.
        /// </summary>
        /// <param name="maxFrequency">
        /// The max frequency.
        /// </param>
        public void ChangeMotorSpeed(int maxFrequency)
        {
            this.Execute(EnMotorCommand.MaxFrequency, maxFrequency);
        }

        /// <summary>
        /// The request read position.
        /// </summary>
        public void RequestReadPosition()
        {
            this.Execute(EnMotorCommand.ReadPosition);
        }

        /// <summary>
        /// The manual drive right.
        /// </summary>
        public void ManualDriveRight()
        {
            this.MotorProperties.MotorState.InProgress = true;
            // InProgress is already set even when the drive is blocked here. Right drives with
            // direction 1 and left with direction 0, and the 300 ms polling interval is set only
            // on entering manual mode.
            if (this.MotorProperties.LimitStopAxis.Right == 0)
            {
                if (this.Mode.CurrentMode != States.EnManualDriving)
                {
                    this.PollingTimer.Interval = 300; // wird im Eeprom Sector 1 hinterlegt
                    this.Execute(EnMotorCommand.LoadFromEEprom, 1);
                    this.Mode.CurrentMode = States.EnManualDriving;
                }

                this.Execute(EnMotorCommand.Direction, 1);
                this.Execute(EnMotorCommand.MotorModus, 5);
                this.Execute(EnMotorCommand.Start);
            }
            else
            {
                Trace.Write(TraceTypes.MESSAGE, $"ManualDriveRight blocked: [{this.MotorProperties.LimitStopAxis.Right}]");
            }
        }

        /// <summary>
        /// The manual drive left.
        /// </summary>
        public void ManualDriveLeft()
        {
            this.MotorProperties.MotorState.InProgress = true;
            if (this.MotorProperties.LimitStopAxis.Left == 0)
            {
                if (this.Mode.CurrentMode != States.EnManualDriving)
                {
                    this.PollingTimer.Interval = 300; // wird im Eeprom Sector 1 hinterlegt
                    this.Execute(EnMotorCommand.LoadFromEEprom, 1);
                    this.Mode.CurrentMode = States.EnManualDriving;
                }

                this.Execute(EnMotorCommand.Direction, 0);
                this.Execute(EnMotorCommand.MotorModus, 5);
                this.Execute(EnMotorCommand.Start);
            }
            else
            {
                Trace.Write(TraceTypes.MESSAGE, $"ManualDriveLeft blocked: [{this.MotorProperties.LimitStopAxis.Left}]");
            }
        }

        /// <summary>
        /// The motor stop.
        /// </summary>
        /// <param name="polling">
        /// The polling.
        /// </param>
        public void MotorStop(bool polling)
        {
            this.Execute(EnMotorCommand.Stop, 1);
            if (polling)
            {
                // Starts polling directly, without the drive-time timer. In positioning mode the
                // ticks send nothing unless CalculatedTimeGone is already true.
                this.PollingTimer.Start();
            }
        }

        /// <summary>
        /// The get status.
        /// </summary>
        public void GetStatus()
        {
            this.Execute(EnMotorCommand.GetStatus);
        }

        /// <summary>
        /// The prepare motor for first start.
        /// </summary>
        public void PrepareMotorForFirstStart()
        {
            // After Power on the main controler have not the Java-Prog start,
            // except where axis IRPE500V4 on left Linearmodul,
            // where the left limit swith will be checked
            if (this.motorAddress != 4)
            {
                this.Execute(EnMotorCommand.StartJavaScript);
            }

            // This sets ActualSpeed to the default maximum frequency. Until it or SetMotorSpeed
            // runs, ActualSpeed is 0 and the time estimate starts from a negative frequency delta.
            this.SetMotorSpeed(1);
        }

        /// <summary>
        /// The reset position.
        /// </summary>
        public void ResetPosition()
        {
            this.Execute(EnMotorCommand.ResetPosition);
            // The position is read back right after the reset.
            this.Execute(EnMotorCommand.ReadPosition);
        }

        /// <summary>
        /// The connect to motor.
        /// </summary>
        public void ConnectToMotor()
        {
            this.Execute(EnMotorCommand.ReadAddress);
            this.Execute(EnMotorCommand.SetID);
        }

        /// <summary>
        /// The execute.
        /// </summary>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        private void Execute(EnMotorCommand cmd, int value)
        {
            var command = this.CreateCommand(cmd, value);

            if (this.Write(command))
            {
                // Write always returns true, so the value is recorded in MotorParameter even when
                // no OnSendData handler is attached and nothing was sent.
                this.motorParameter.SetActualValue(cmd, value + string.Empty);
            }
        }

        /// <summary>
        /// The execute.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        private void Execute(IEnumerable<string> value)
        {
            // These lines are addressed with motorAddress, not motorParameter.Id as in
            // CreateCommand, and their values are not recorded. A null sequence or a null line is
            // skipped.
            if (value != null)
            {
                foreach (string c in value)
                {
                    if (c != null)
                    {
                        // Daisy Command has no Confirmation
                        string s = "#" + this.motorAddress + c + '\r';
                        var command = s.ToCharArray();
                        this.Write(command);
                    }
                }
            }
        }

        /// <summary>
        /// The execute.
        /// </summary>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        /// <param name="fnct">
        /// The fnct.
        /// </param>
        private void Execute(EnMotorCommand cmd, EnFunctionCommand fnct)
        {
            var command = this.CreateCommand(cmd, fnct);

            this.Write(command);
        }

        /// <summary>
        /// The execute.
        /// </summary>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        private void Execute(EnMotorCommand cmd)
        {
            var command = this.CreateCommand(cmd);

            this.Write(command);
        }

        /// <summary>
        /// The create command.
        /// </summary>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// The <see cref="char[]"/>.
        /// </returns>
        private char[] CreateCommand(EnMotorCommand cmd, int parameter)
        {
            // Frame: '#', board Id, command characters, decimal parameter, carriage return.
            // Example: Id 3, command characters "p" and parameter -1000 give "#3p-1000\r".
            return
                ("#" + this.motorParameter.Id + new string(MotorParameter.MotorCommandChar[cmd].ToCharArray()) + parameter
                 + "\r").ToCharArray();
        }

        /// <summary>
        /// The create command.
        /// </summary>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        /// <param name="fnct">
        /// The fnct.
        /// </param>
        /// <returns>
        /// The <see cref="char[]"/>.
        /// </returns>
        private char[] CreateCommand(EnMotorCommand cmd, EnFunctionCommand fnct)
        {
            // The enum is appended through its ToString, which gives its name.
            return
                ("#" + this.motorParameter.Id + new string(MotorParameter.MotorCommandChar[cmd].ToCharArray()) + fnct + "\r")
                    .ToCharArray();
        }

        /// <summary>
        /// The create command.
        /// </summary>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        /// <returns>
        /// The <see cref="char[]"/>.
        /// </returns>
        private char[] CreateCommand(EnMotorCommand cmd)
        {
            return
                ("#" + this.motorParameter.Id + new string(MotorParameter.MotorCommandChar[cmd].ToCharArray()) + "\r")
                    .ToCharArray();
        }

        /// <summary>
        /// The create command.
        /// </summary>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// The <see cref="char[]"/>.
        /// </returns>
        private char[] CreateCommand(EnMotorCommand cmd, string parameter)
        {
            return
               ("#" + this.motorParameter.Id + new string(MotorParameter.MotorCommandChar[cmd].ToCharArray()) + "\r")
                   .ToCharArray();
        }

        /// <summary>
        /// The send command to interface.
        /// </summary>
        /// <param name="buff">
        /// The buff.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool Write(char[] buff)
        {
            // With no subscriber the command is dropped silently.
            if (this.OnSendData != null)
            {
                this.OnSendData(buff);
            }

            return true;
        }

        /// <summary>
        /// The on polling timed event.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnPollingTimedEvent(object source, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread each time PollingTimer elapses, and acts on the mode
            // current at that moment.
            switch (this.Mode.CurrentMode)
            {
                case States.EnPositioningMode:
                    // Status is requested only after the estimated travel time has passed and the
                    // motor is still marked in progress. Ticks 1 to 10 each send GetStatus and the
                    // 11th stops the timer. At the 500 ms interval set by the move methods,
                    // polling therefore ends about 5.5 s after the estimate ran out.
                    if (this.CalculatedTimeGone && this.MotorProperties.MotorState.InProgress)
                    {
                        this.pollingNumber++;
                        if (this.pollingNumber > 10)
                        {
                            this.PollingTimer.Stop();
                            Trace.Write(TraceTypes.MESSAGE, $"PollingTimeout: Motoraddress: [{this.motorAddress}]: Actual Position: [{this.ActualPosition}] Actual Speed: [{this.ActualSpeed}] MotorState InProgress?: [{this.MotorProperties.MotorState.InProgress}]");
                        }
                        else
                        {
                            this.GetStatus();
                        }
                    }

                    break;

                case States.EnReference:
                    if (this.MotorProperties.MotorState.InProgress)
                    {
                        this.pollingNumber++;
                        // Reference polling allows 20 status requests, counting from a counter
                        // cleared by ResetMotorState. With the 2000 ms intervals from
                        // StartPollingForReference, the error is raised about 2 s + 21 × 2 s = 44
                        // s after the start. The timer keeps running in this branch, so the error
                        // call repeats on every later tick until ResetMotorState or StopPolling
                        // runs.
                        if (this.pollingNumber > 20)
                        {
                            ExceptionHandling.OnCallError(10021, 1, false);
                        }
                        else
                        {
                            this.GetStatus();
                        }
                    }

                    break;
                // Manual and idle modes poll on every tick with no counter or limit.
                case States.EnManualDriving:
                    this.GetStatus();
                    break;

                case States.EnIdle:
                    this.GetStatus();
                    break;
            }
        }

        /// <summary>
        /// The calculate motor driving time.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double CalculateMotorDrivingTime(double value)
        {
            // Estimates the travel time in timer milliseconds as cruise time plus accelerate and
            // brake ramp times plus 0.5. It then adds MotorDrivingTimeOffset and stores the result
            // in CalcTimer.Interval. value is signed: MoveRelative passes the step count and
            // MoveAbsolute passes ActualPosition minus the target.
            try
            {
                value = Math.Abs(value);

                // Rampe beschleunigen                                 
                int tDeltaFrequency = this.ActualSpeed - this.motorParameter.GetValue(EnMotorParameter.DefaultMinFrequency);
                // Example: DefaultAccelerateRamp 100 gives 3000 / 10 - 11.7 = 288.3.
                double tAccelerateRamp = 3000 / Math.Sqrt(this.motorParameter.GetValue(EnMotorParameter.DefaultAccelerateRamp)) - 11.7;
                double tAccelerateRpm = tDeltaFrequency / tAccelerateRamp;

                // Weg in [mm], 1,8 mm / Grad
                double tDistance1 = ((tDeltaFrequency / 2) + this.motorParameter.GetValue(EnMotorParameter.DefaultMinFrequency)) * tAccelerateRpm / 1000;

                // Rampe bremsen
                double tBreakRamp = 3000 / Math.Sqrt(this.motorParameter.GetValue(EnMotorParameter.DefaultBreakRamp)) - 11.7;
                // The ramp distances use tDeltaFrequency / 2 in int arithmetic, so an odd delta
                // loses its half: 801 / 2 = 400. With ActualSpeed 1000, DefaultMinFrequency 200
                // and ramp values of 100, each ramp is 800 / 288.3 ≈ 2.775. Each ramp distance is
                // then (400 + 200) * 2.775 / 1000 ≈ 1.665, about 3.33 for both.
                double tBreakRpm = tDeltaFrequency / tBreakRamp;

                // Weg in [mm], 1,8 mm / Grad
                double tDistance2 = ((tDeltaFrequency / 2) + this.motorParameter.GetValue(EnMotorParameter.DefaultMinFrequency)) * tBreakRpm / 1000;

                // Gesamter Weg mit Rampen in [mm]
                double tDistanceWithRamps = tDistance1 + tDistance2;

                double tAccelerateRampDistance;
                double tBreakRampDistance;
                // doDistance
                double doDistance = value - tDistanceWithRamps;

                // When value is below the combined ramp distance, which includes 0, no cruise
                // time is counted. tBreakRpm / (tDistance2 / tDistance1)
                // equals tAccelerateRpm because both distances share the same factor, so each ramp
                // time is scaled by value / tDistanceWithRamps. Example: value 1 with 3.33 gives
                // about 2.775 / 3.33 ≈ 0.833 per ramp.
                if (doDistance < 0)
                {
                    doDistance = 0;

                    // here we have the time for the distance
                    tAccelerateRampDistance = tBreakRpm
                        * value
                        /
                        tDistanceWithRamps
                        /
                        (tDistance2 / tDistance1);

                    tBreakRampDistance = tAccelerateRpm
                                                * value
                                                / tDistanceWithRamps
                                                / (tDistance1 / tDistance2);
                }
                else
                {
                    // Long moves keep the full ramp times. The distances are recomputed with the
                    // same formula as above, so doDistance equals the first result.
                    tAccelerateRampDistance = tAccelerateRpm;
                    tBreakRampDistance = tBreakRpm;

                    // Weg in [mm], 1,8 mm / Grad
                    double dDistance1 = ((tDeltaFrequency / 2) + this.motorParameter.GetValue(EnMotorParameter.DefaultMinFrequency)) * tAccelerateRpm / 1000;

                    // Weg in [mm], 1,8 mm / Grad
                    double dDistance2 = ((tDeltaFrequency / 2) + this.motorParameter.GetValue(EnMotorParameter.DefaultMinFrequency)) * tBreakRpm / 1000;

                    // Gesamter Weg mit Rampen in [mm]
                    tDistanceWithRamps = dDistance1 + dDistance2;

                    doDistance = value - tDistanceWithRamps;
                }

                // Cruise time is the distance beyond the ramps times 1000, divided by
                // DefaultMaxFrequency. Example: value 1000 leaves 996.67, which stays 996.67 with
                // DefaultMaxFrequency 1000. The estimate always uses the default frequencies and
                // ramps, not values sent by ChangeMotorSpeed or SetDriveProperties.
                double tDistance = (doDistance * 1000) / this.motorParameter.GetValue(EnMotorParameter.DefaultMaxFrequency);

                Trace.Write(TraceTypes.MESSAGE, $"CalculateMotorDrivingTime Motor [{this.motorAddress}]: tDistance, [{doDistance.ToString()}] tAccelerateRamp, [{tAccelerateRampDistance.ToString()}] tBreakRamp, [{tBreakRampDistance.ToString()}]");

                // Math.Abs lets backward moves count like forward ones. Example: 996.67 + 2.775 +
                // 2.775 + 0.5 ≈ 1002.7. With the default offset of 500 the interval becomes about
                // 1502.7, returned as 1502.
                double tDrivingTime = tDistance + Math.Abs(tAccelerateRampDistance) + Math.Abs(tBreakRampDistance) + 0.5;

                // A result below 1 truncates to 0 and leaves the previous interval in place.
                if ((int)tDrivingTime != 0)
                {
                    this.CalcTimer.Interval = tDrivingTime + this.MotorDrivingTimeOffset;
                }
            }
            catch (Exception ex)
            {
                Trace.Write(TraceTypes.EXCEPTION, string.Format(ex.ToString()));
            }

            // The return value is the timer interval, not the fresh estimate. When the estimate
            // truncates to 0 or an exception is caught, the interval from the previous call is
            // returned instead. Before the first successful estimate that is 100 ms, the
            // System.Timers.Timer default.
            return (int)this.CalcTimer.Interval;
        }

        /// <summary>
        /// The start polling for reference.
        /// </summary>
        private void StartPollingForReference()
        {
            try
            {
                // PollingTimer begins only when CalcTimer elapses, so the first reference status
                // poll comes about 4 s after the start.
                this.CalcTimer.Interval = 2000;
                this.PollingTimer.Interval = 2000;
                this.CalcTimer.Start();
            }
            catch (Exception)
            {
                Trace.Write(TraceTypes.EXCEPTION, $"StartPollingForReference: [{this.motorAddress.ToString()}]");
            }
        }

        /// <summary>
        /// The on calculate timed event.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnCalculateTimedEvent(object source, ElapsedEventArgs e)
        {
            // if driving time is gone, polling starts to get status about the motor
            this.CalculatedTimeGone = true;
            // Stopping CalcTimer here makes the drive-time timer one-shot. Its AutoReset is true
            // by default, so it would otherwise fire again after each interval.
            this.PollingTimer.Start();
            this.CalcTimer.Stop();
        }
    }
}
