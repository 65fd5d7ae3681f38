/*
 * Simulates the system board controller without hardware by answering commands from in-memory
 * state. A timer drives a solder temperature curve through the states of the activated profile.
 * Execute stores the profile and the info-state commands it receives. StartSolder seeds the
 * readings and starts one-second ticks. Each tick advances one reading along a slope chosen by the
 * current state, flips threshold flags and may change state. It then writes readings, flags and
 * state into the stored info commands and calls OnNewValueReached on each. Call order: Init, then
 * StartConnection, SetProfileData, the info-state commands, then StartSolder.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.SystemBoardControl.Commands;
using log4net;

namespace EvdeNo.SystemBoardControl
{
    public class SimulationOfSystemBoardController : SystemBoardController, IDisposable
    {
        #region Private Vars

        private const string SIMULATION_VERSION_NUMBER = "1.0.0.0";
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Lazily created by Instance; kept apart from the base class's own private singleton
        /// field.
        /// </summary>
        private static SimulationOfSystemBoardController _instance;
        /// <summary>
        /// The last info-state commands passed to Execute are kept and reused as output buffers:
        /// the On... methods refill their lists and call OnNewValueReached on them.
        /// </summary>
        private static SetAnalogSensorInfoState _commandSetAnalogSensorInfoState;
        private static SetTemperatureInfoState _commandSetTemperatureInfoState;
        private static SetSolderInfoState _commandSetSolderInfoState;
        /// <summary>
        /// Last level from SetForceSensorLevel, returned as the fifth value by
        /// GetAnalogSensorValues.
        /// </summary>
        private static float _forceSensoreLevel;

        /// <summary>
        /// Index 0 is the reading that moves each tick and is compared with the profile thresholds;
        /// indices 1 to 3 are set to TempInit, Temp1 and Temp2 by a StartSolder with analog info
        /// on.
        /// </summary>
        private readonly double[] _analogValues = new double[] { 1, 2, 3, 4 };
        private readonly Random _random = new Random();
        private readonly System.Timers.Timer _simulationTimer = new System.Timers.Timer();
        private IPridanexProfile _activatedProfile;
        /// <summary>
        /// Added to _analogValues[0] per unit of simulated time on every tick; each state change
        /// picks a new slope.
        /// </summary>
        private double _actualGain;
        /// <summary>
        /// Reset by StartSolder only when analog info is on, and sent with the analog values.
        /// </summary>
        private float _actualTime;
        private PridanexSolderStateType _state;
        /// <summary>
        /// Each flag is true while _analogValues[0] is above the matching profile temperature;
        /// reported through OnTemperatureStateChanged.
        /// </summary>
        private bool _temp1Reached;
        private bool _temp2Reached;
        private bool _temp3Reached;
        private bool _tempInitReached;
        private bool _tempPipetteReached;
        /// <summary>
        /// Zeroed when heating phase 1 begins and compared with the cumulative profile times to end
        /// each phase.
        /// </summary>
        private float _timeInChart;

        #endregion

        /// <summary>
        /// Protected, so callers go through Instance; the tick handler is wired once here.
        /// </summary>
        protected SimulationOfSystemBoardController()
        {
            _logger.Warn("SIMULATION MODE!!!");
            _simulationTimer.Elapsed += _simulationTimer_Elapsed;
        }

        public static new IPridanexController Instance
        {
            // Hides the base Instance with new, so the type named at the call decides which
            // singleton is returned.
            get { return _instance ?? (_instance = new SimulationOfSystemBoardController()); }
        }

        public override bool StartConnection()
        {
            // No transport exists; the connection counts as open only after Init has set
            // Initialized.
            Connected = Initialized;
            return true;
        }

        public override bool StopConnection()
        {
            Connected = false;
            return true;
        }

        public override bool Init()
        {
            _logger.Warn("SIMULATION MODE!!!");
            Initialized = true;

            _logger.Debug("Initialized=" + Initialized);
            return Initialized;
        }

        /// <summary>
        /// Dispatches on the command's runtime type, filling query commands in place. Unrecognized
        /// commands are ignored and still return true. Only StartSolder without an activated
        /// profile returns false.
        /// </summary>
        public override bool Execute(IPridanexCommand command)
        {
            _logger.Warn("SIMULATION MODE!!!");

            var setProfileData = command as SetProfileData;
            if (setProfileData != null)
            {
                _activatedProfile = setProfileData.Profile;
            }
            else if (command is GetFirmwareVersion)
            {
                var firmware = command as GetFirmwareVersion;
                firmware.VersionNumber = "Simulation-SystemBoardControl: " + SIMULATION_VERSION_NUMBER;
            }
            else if (command is SetAnalogSensorInfoState)
            {
                // Storing the command turns on reports into it; a later command of the same type
                // replaces it.
                _commandSetAnalogSensorInfoState = command as SetAnalogSensorInfoState;
            }
            else if (command is SetTemperatureInfoState)
            {
                _commandSetTemperatureInfoState = command as SetTemperatureInfoState;
            }
            else if (command is SetSolderInfoState)
            {
                _commandSetSolderInfoState = command as SetSolderInfoState;
            }
            else if (command is StartSolder)
            {
                if (_activatedProfile == null)
                {
                    _logger.Error("No profile activated! Abort Execute.");
                    return false;
                }

                // Readings and state are reset only when analog info output is on. Otherwise the
                // timer resumes from the current values and state.
                if (_commandSetAnalogSensorInfoState != null && _commandSetAnalogSensorInfoState.InfoOn)
                {
                    _actualTime = 0;
                    _actualGain = 1.5;
                    _analogValues[0] = 24;
                    _analogValues[1] = _activatedProfile.TempInit;
                    _analogValues[2] = _activatedProfile.Temp1;
                    _analogValues[3] = _activatedProfile.Temp2;
                    _state = PridanexSolderStateType.InitialState;
                    OnSolderStateChanged();
                }

                // Starts one-second ticks; the tick handler itself stops and restarts the timer.
                _simulationTimer.Interval = 1000d;
                _simulationTimer.Enabled = true;
            }
            else if (command is StopSolder)
            {
                // Stops ticking and reports Stopped; readings keep their last values.
                _simulationTimer.Stop();
                _simulationTimer.Enabled = false;
                _state = PridanexSolderStateType.Stopped;
                OnSolderStateChanged();
            }
            else if (command is SetPumpPower)
            {
                // Blocks the calling thread for one second and changes no state.
                Thread.Sleep(1000);
            }
            else if (command is GetPositionSwitchState)
            {
                var getPositionSwitchState = command as GetPositionSwitchState;
                // Cleared first so repeated calls still return exactly eight switch states, all
                // true.
                getPositionSwitchState.States.Clear();
                getPositionSwitchState.States.AddRange(new[] { true, true, true, true, true, true, true, true });
            }
            else if (command is SetForceSensorLevel)
            {
                var setForceSensorLevel = command as SetForceSensorLevel;
                _forceSensoreLevel = setForceSensorLevel.Level;
            }
            else if (command is GetAnalogSensorValues)
            {
                var getAnalogSensorValues = command as GetAnalogSensorValues;
                // Returns five values: the four simulated readings as floats, then the force
                // sensor level.
                getAnalogSensorValues.SensorValues.Clear();
                getAnalogSensorValues.SensorValues.AddRange(new[]
                                                                {
                                                                    (float)_analogValues[0], (float)_analogValues[1], (float)_analogValues[2],
                                                                    (float)_analogValues[3], _forceSensoreLevel
                                                                });
            }

            return true;
        }

        /// <summary>
        /// One simulation tick: advance time and the reading, update threshold flags, run the state
        /// machine, publish readings.
        /// </summary>
        private void _simulationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped first so a long tick cannot overlap the next and restarted at the end. The
            // early return on a missing profile leaves the timer stopped, which ends the
            // simulation.
            _simulationTimer.Stop();

            if (_activatedProfile == null)
            {
                _logger.Error("No profile activated.");
                return;
            }

            // Simulated elapsed time per tick lies in [1, 1.1). With gain 1.5 and reading 24, one
            // tick moves the reading to between 25.5 and 25.65.
            double randomNumber = 1 + _random.NextDouble() * 0.1;
            _actualTime += (float)randomNumber;
            _timeInChart += (float)randomNumber;
            _analogValues[0] += _actualGain * randomNumber;

            // Phase boundaries are cumulative: Time1 30, Time2 20, Time3 10, Time4 40 give 30, 50,
            // 60, 100, and rest 120.
            float time1InMs = _activatedProfile.Time1;
            float time2InMs = time1InMs + _activatedProfile.Time2;
            float time3InMs = time2InMs + _activatedProfile.Time3;
            float time4InMs = time3InMs + _activatedProfile.Time4;
            float rest = time4InMs + 20;

            bool temperatureChanged = false;
            // A flag is set when the reading is strictly above its threshold and cleared when
            // strictly below; equality leaves it as is. One event covers any number of changed
            // flags.
            if (_tempInitReached && _activatedProfile.TempInit > _analogValues[0])
            {
                _tempInitReached = false;
                temperatureChanged = true;
            }
            else if (!_tempInitReached && _activatedProfile.TempInit < _analogValues[0])
            {
                _tempInitReached = true;
                temperatureChanged = true;
            }
            if (_temp1Reached && _activatedProfile.Temp1 > _analogValues[0])
            {
                _temp1Reached = false;
                temperatureChanged = true;
            }
            else if (!_temp1Reached && _activatedProfile.Temp1 < _analogValues[0])
            {
                _temp1Reached = true;
                temperatureChanged = true;
            }
            if (_temp2Reached && _activatedProfile.Temp2 > _analogValues[0])
            {
                _temp2Reached = false;
                temperatureChanged = true;
            }
            else if (!_temp2Reached && _activatedProfile.Temp2 < _analogValues[0])
            {
                _temp2Reached = true;
                temperatureChanged = true;
            }
            if (_temp3Reached && _activatedProfile.Temp3 > _analogValues[0])
            {
                _temp3Reached = false;
                temperatureChanged = true;
            }
            else if (!_temp3Reached && _activatedProfile.Temp3 < _analogValues[0])
            {
                _temp3Reached = true;
                temperatureChanged = true;
            }
            if (_tempPipetteReached && _activatedProfile.TempPipette > _analogValues[0])
            {
                _tempPipetteReached = false;
                temperatureChanged = true;
            }
            else if (!_tempPipetteReached && _activatedProfile.TempPipette < _analogValues[0])
            {
                _tempPipetteReached = true;
                temperatureChanged = true;
            }
            if (temperatureChanged)
            {
                OnTemperatureStateChanged();
            }

            switch (_state)
            {
                case PridanexSolderStateType.InitialState:
                    // Heating phase 1 starts once the reading passes TempInit. The slope covers
                    // Temp1 - TempInit over Time1, so 150 to 180 over 30 gives 1 per unit. A Time1
                    // of 0.01 or less uses a fixed 2.5 instead of dividing by almost zero.
                    if (_activatedProfile.TempInit < _analogValues[0])
                    {
                        _timeInChart = 0;
                        if (time1InMs > 0.01)
                        {
                            _actualGain = (_activatedProfile.Temp1 - (double)_activatedProfile.TempInit) / time1InMs;
                        }
                        else
                        {
                            _actualGain = 2.5;
                        }
                        _state = PridanexSolderStateType.HeatingPhase1;
                        OnSolderStateChanged();
                    }
                    break;

                case PridanexSolderStateType.HeatingPhase1:
                    // Each heating phase ends when _timeInChart passes its cumulative boundary,
                    // whether or not the target temperature was reached.
                    if (time1InMs < _timeInChart)
                    {
                        if (_activatedProfile.Time2 > 0.01)
                        {
                            _actualGain = (_activatedProfile.Temp2 - (double)_activatedProfile.Temp1) / _activatedProfile.Time2;
                        }
                        else
                        {
                            _actualGain = 2.5;
                        }
                        _state = PridanexSolderStateType.HeatingPhase2;
                        OnSolderStateChanged();
                    }
                    break;

                case PridanexSolderStateType.HeatingPhase2:
                    if (time2InMs < _timeInChart)
                    {
                        if (_activatedProfile.Time3 > 0.01)
                        {
                            _actualGain = (_activatedProfile.Temp3 - (double)_activatedProfile.Temp2) / _activatedProfile.Time3;
                        }
                        else
                        {
                            _actualGain = 2.5;
                        }
                        _state = PridanexSolderStateType.HeatingPhase3;
                        OnSolderStateChanged();
                    }
                    break;

                case PridanexSolderStateType.HeatingPhase3:
                    if (time3InMs < _timeInChart)
                    {
                        // Almost flat slope while holding temperature.
                        _actualGain = 0.1;
                        _state = PridanexSolderStateType.HoldTemperature;
                        OnSolderStateChanged();
                    }
                    break;

                case PridanexSolderStateType.HoldTemperature:
                    if (time4InMs < _timeInChart)
                    {
                        _actualGain = -1;
                        _state = PridanexSolderStateType.Cooling;
                        OnSolderStateChanged();
                    }
                    break;

                case PridanexSolderStateType.Cooling:
                    // Cooling lasts 20 time units past time4InMs, then the state becomes Stopped
                    // with a slower fall of 0.5 per unit.
                    if (rest < _timeInChart)
                    {
                        _actualGain = -.5;
                        _state = PridanexSolderStateType.Stopped;
                        OnSolderStateChanged();
                    }
                    break;

                default:
                    // In Stopped the reading keeps moving at the last slope until it leaves the 20
                    // to 300 band; the slope then stays 0.
                    if (_analogValues[0] > 300)
                    {
                        _actualGain = 0;
                    }
                    else if (_analogValues[0] < 20)
                    {
                        _actualGain = 0;
                    }
                    break;
            }

            OnAnalogValuesChanged();
            _simulationTimer.Start();
        }

        /// <summary>
        /// Publishes the four readings with _actualTime, skipped when no analog info command is
        /// stored or its InfoOn is false.
        /// </summary>
        private void OnAnalogValuesChanged()
        {
            if (_commandSetAnalogSensorInfoState != null && _commandSetAnalogSensorInfoState.InfoOn)
            {
                _commandSetAnalogSensorInfoState.Time = _actualTime;
                _commandSetAnalogSensorInfoState.SensorValues.Clear();
                _commandSetAnalogSensorInfoState.SensorValues.Add((float) _analogValues[0]);
                _commandSetAnalogSensorInfoState.SensorValues.Add((float) _analogValues[1]);
                _commandSetAnalogSensorInfoState.SensorValues.Add((float) _analogValues[2]);
                _commandSetAnalogSensorInfoState.SensorValues.Add((float) _analogValues[3]);
                _commandSetAnalogSensorInfoState.OnNewValueReached();
            }
        }

        /// <summary>
        /// Six flags: a constant true first, then the five reached flags in threshold order.
        /// </summary>
        private void OnTemperatureStateChanged()
        {
            if (_commandSetTemperatureInfoState != null && _commandSetTemperatureInfoState.InfoOn)
            {
                _commandSetTemperatureInfoState.States.Clear();
                _commandSetTemperatureInfoState.States.Add(true);
                _commandSetTemperatureInfoState.States.Add(_tempInitReached);
                _commandSetTemperatureInfoState.States.Add(_temp1Reached);
                _commandSetTemperatureInfoState.States.Add(_temp2Reached);
                _commandSetTemperatureInfoState.States.Add(_temp3Reached);
                _commandSetTemperatureInfoState.States.Add(_tempPipetteReached);
                _commandSetTemperatureInfoState.OnNewValueReached();
            }
        }

        /// <summary>
        /// One flag per state from InitialState to Cooling; in Stopped all six are false.
        /// </summary>
        private void OnSolderStateChanged()
        {
            if (_commandSetSolderInfoState != null && _commandSetSolderInfoState.InfoOn)
            {
                _commandSetSolderInfoState.States.Clear();
                _commandSetSolderInfoState.States.Add(_state == PridanexSolderStateType.InitialState);
                _commandSetSolderInfoState.States.Add(_state == PridanexSolderStateType.HeatingPhase1);
                _commandSetSolderInfoState.States.Add(_state == PridanexSolderStateType.HeatingPhase2);
                _commandSetSolderInfoState.States.Add(_state == PridanexSolderStateType.HeatingPhase3);
                _commandSetSolderInfoState.States.Add(_state == PridanexSolderStateType.HoldTemperature);
                _commandSetSolderInfoState.States.Add(_state == PridanexSolderStateType.Cooling);
                _commandSetSolderInfoState.OnNewValueReached();
            }
        }

        /// <summary>
        /// Only the timer is released, and only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free other state (managed objects).
                _simulationTimer.Dispose();
            }
        }

        /// <summary>
        /// Hides the base Dispose. Because this class lists IDisposable again, calls through that
        /// interface reach this method, but calls through a base-class reference do not.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
