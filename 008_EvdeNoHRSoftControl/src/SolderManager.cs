/*
 * Runs a desoldering cycle by reacting to the state changes of a DesolderStateMachine, whose
 * workflow is loaded from an embedded XML resource. Each state the machine enters runs one step
 * here: sending the profile and heater configuration to the system board, checking position
 * switches, starting and stopping solder, and moving the heating head and pipette on worker
 * threads. Progress comes back asynchronously, through motion threads raising Finished and through
 * system board info-state commands pushing analog, temperature and solder updates. Each of these
 * handlers confirms the next workflow action. ComponentManager must be set and Init must succeed
 * before PrepareForSolderProcess, and measurements are collected in locked lists that callers read
 * through copies.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.StateMachine;
using EvdeNo.HRSoftControl.Enums;
using EvdeNo.HRSoftControl.Events;
using EvdeNo.HRSoftControl.Interfaces;
using EvdeNo.HRSoftControl.StateMachine;
using EvdeNo.SystemBoardControl.Commands;
using log4net;

#endregion

namespace EvdeNo.HRSoftControl
{
	/// <summary>
	/// This class is the base functionality for desoldering with a soldering system.
	/// </summary>
	public class SolderManager : ISolderManager
	{
		/// <summary>
		/// Logger keyed to the declaring type, found through reflection so the line names no type.
		/// </summary>
		private static readonly ILog _logger = LogManager.GetLogger(	MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Carries one motion request to a worker thread and back. WaitForPositionReached fills
		/// Result and then calls OnFinished on that same worker thread, so
		/// MotionControlThreadDataFinished also runs off the caller's thread.
		/// </summary>
		private sealed class MotionControlThreadData
		{
			#region Events

			public event EventHandler Finished;

			/// <summary>
			/// Raises Finished with this object as sender; MotionControlThreadDataFinished casts
			/// the sender back to read Action and Result.
			/// </summary>
			public void OnFinished()
			{
				if (Finished != null)
				{
					Finished(this, EventArgs.Empty);
				}
			}

			#endregion

			public MotionControlActionType Action
			{
				get;
				set;
			}

			/// <summary>
			/// PipettePosition is read only by the pipette actions and HeadPosition only by the
			/// heating-head actions.
			/// </summary>
			public int PipettePosition { get; set; }
			public PridanexHeaterHeadPositionType HeadPosition { get; set; }
			public bool Result { get; set; }
		}

		/// <summary>
		/// Selects which MotionControlManager call WaitForPositionReached makes and which step
		/// MotionControlThreadDataFinished confirms afterwards. MovePipetteToParkposition confirms
		/// no workflow step on success.
		/// </summary>
		private enum MotionControlActionType
		{
			MoveHeatingHeadDown,
			MovePipetteDown,
			MovePipetteUp,
			MoveHeatingHeadUp,
			MovePipetteToParkposition,
		}

		/// <summary>
		/// Force levels sent to the board through SetForceSensorLevel: the low level before the
		/// pipette goes down, the high level before it lifts. The low level also decides whether a
		/// failed pipette-down move counts as stopped by the sensor.
		/// </summary>
		private const float FORCE_SENSOR_LEVEL_LOW = 1.5F;
		private const float FORCE_SENSOR_LEVEL_HIGH = 20F;
		/// <summary>
		/// _instance is created lazily by Instance; _componentManager is static, so every instance
		/// shares one component manager.
		/// </summary>
		private static ISolderManager _instance;
		private static IComponentManager _componentManager;
		private IPridanexProfile _actualProfile;
		/// <summary>
		/// One (time in seconds, temperature) point per analog update; cleared at each preparation,
		/// as is _analogValues.
		/// </summary>
		private readonly List<Vector> _actualMeasurements = new List<Vector>();
		/// <summary>
		/// One inner list per analog update, holding every sensor channel stamped with the same
		/// time.
		/// </summary>
		private readonly List<List<Vector>> _analogValues = new List<List<Vector>>();
		/// <summary>
		/// Singleton commands cached by Init. The Delegate methods dereference them, so Init must
		/// have set them before any of those methods runs.
		/// </summary>
		private SetAnalogSensorInfoState _commandSetAnalogSensorInfoState;
		private SetSolderInfoState _commandSetSolderInfoState;
		private SetTemperatureInfoState _commandSetTemperatureInfoState;
		/// <summary>
		/// Starts at 25.0 and keeps its last value until an analog update supplies a valid sensor
		/// channel.
		/// </summary>
		private double _actaulTemperature = 25.0;
		/// <summary>
		/// True only while the latest solder info reported Cooling; FinishDesolder uses it to
		/// decide whether to stop at once.
		/// </summary>
		private bool _coolingActiv;
		/// <summary>
		/// Wall-clock time of the previous analog update, used to advance _desolderTime when the
		/// board supplies no positive time.
		/// </summary>
		private DateTime _timeStamp = DateTime.Now;
		private double _desolderTime;
		private readonly DesolderStateMachine _desolderStateMachine = new DesolderStateMachine();
		private bool _initialized;
		private readonly System.Timers.Timer _simulationTimer = new System.Timers.Timer();
		/// <summary>
		/// Latest values copied from the board's info-state commands; _solderState and
		/// _tempPipetteReached are written inside the locks of the matching state lists.
		/// </summary>
		private PridanexSolderStateType _solderState;
		private readonly List<float> _systemBoardAnalogValues = new List<float>();
		private readonly List<bool> _systemBoardSolderStates = new List<bool>();
		private readonly List<bool> _systemBoardTemeraturStates = new List<bool>();
		private float _systemBoardTimeStamp;
		private bool _tempPipetteReached;

		/// <summary>
		/// This class is the base functionality for desoldering with a soldering system.
		/// </summary>
		protected SolderManager()
		{
			_logger.Debug("Try to create a new instance.");
			_simulationTimer.Enabled = false;
			// The workflow definition is read from the assembly's embedded resource stream, which
			// is disposed once loading ends.
			using (var stream = typeof(SolderManager).Assembly.GetManifestResourceStream("EvdeNo.HRSoftControl.Data.StateMachineDefinitionDesolder.xml"))
			{
				_desolderStateMachine.LoadWorkflowStatesFromResourceStream(stream);
			}
			// Every later state change runs DesolderStateMachine_ActualWorkflowStateChanged, which
			// drives the whole cycle.
			_desolderStateMachine.ActualWorkflowStateChanged += DesolderStateMachine_ActualWorkflowStateChanged;
			_desolderStateMachine.ErrorOccurred += DesolderStateMachine_ErrorOccurred;
			// Defaults to the shared motion manager; the protected internal setter lets other code
			// in the assembly or a subclass replace it.
			MotionControlManager = EvdeNo.HRSoftControl.MotionControlManager.Instance;
		}

		public DesolderStateMachine DesolderStateMachine
		{
			get { return _desolderStateMachine; }
		}

		public IMotionControlManager MotionControlManager
		{
			get;
			protected internal set;
		}

		protected internal static ISolderManager Instance
		{
			// Created on first access through null-coalescing assignment and reused afterwards.
			get { return _instance ?? (_instance = new SolderManager()); }
		}

		/// <summary>
		/// Each read sends a new GetAnalogSensorValues command. It returns -1 when the command
		/// fails, which MotionControlThreadDataFinished handles like a reading at or under the low
		/// force level.
		/// </summary>
		private float ForceSensorValue
		{
			get
			{
				var getAnalogSensorValues = new GetAnalogSensorValues();
				if (_componentManager.SystemBoardController.Execute(getAnalogSensorValues))
				{
					return getAnalogSensorValues.ForceSensorValue;
				}
				return -1F;
			}
		}

		/// <summary>
		/// Each read queries the position switches anew. It returns false both when the command
		/// fails and when the switch reports out of position; only the first case is logged.
		/// </summary>
		public bool StorageTableInCenterPosition
		{
			get
			{
				var getPositionSwitchState = new GetPositionSwitchState();
				if (_componentManager.SystemBoardController.Execute(getPositionSwitchState))
				{
					return getPositionSwitchState.StorageTableInCenterPosition;
				}
				_logger.Error("Error during execute command!");
				return false;
			}
		}

		public bool VisionBoxInStandByPosition
		{
			get
			{
				var getPositionSwitchState = new GetPositionSwitchState();
				if (_componentManager.SystemBoardController.Execute(getPositionSwitchState))
				{
					return getPositionSwitchState.VisionBoxInStandByPosition;
				}
				_logger.Error("Error during execute command!");
				return false;
			}
		}

		#region ISolderManager Members

		/// <summary>
		/// Active means a DesolderState other than Undefined, Ready, DesolderAbort or Error; for
		/// example DesolderingPhase1 gives true. A state that is not a DesolderState gives false.
		/// </summary>
		public bool IsSolderingActive
		{
			get
			{
				var actualState = _desolderStateMachine.ActualWorkflowState as DesolderState;
				return ((actualState != null) &&
						(!actualState.Name.Equals(DesolderStateType.Undefined)) &&
						(!actualState.Name.Equals(DesolderStateType.Ready)) &&
						(!actualState.Name.Equals(DesolderStateType.DesolderAbort)) &&
						(!actualState.Name.Equals(DesolderStateType.Error)));
			}
		}

		/// <summary>
		/// This event is fired when new measurement data are available.
		/// </summary>
		public event EventHandler NewMeasurementData;

		/// <summary>
		/// This event is fired when the specification curve was changed.
		/// </summary>
		public event EventHandler SpecificationCurveChanged;

		/// <summary>
		/// This event is fired when the process state changed.
		/// </summary>
		public event EventHandler SolderStateChanged;

		public IComponentManager ComponentManager
		{
			get { return _componentManager; }
			set { _componentManager = value; }
		}

		/// <summary>
		/// Actual temperature of measurement.
		/// </summary>
		public double ActaulTemperature
		{
			get { return _actaulTemperature; }
		}

		/// <summary>
		/// Last measurment of process.
		/// </summary>
		public Vector LastMeasurment
		{
			get
			{
				Vector result;
				lock (_actualMeasurements)
				{
					// Returns a default Vector, with both coordinates zero, when no measurement
					// exists yet.
					result = _actualMeasurements.Count > 0 ? _actualMeasurements[_actualMeasurements.Count - 1] : new Vector();
				}
				return result;
			}
		}

		/// <summary>
		/// Copies only the newest update's channel list; the result is an empty array before the
		/// first update.
		/// </summary>
		public Vector[] LastAnalogValues
		{
			get
			{
				var retList = new List<Vector>();
				lock (_analogValues)
				{
					if (_analogValues.Count > 0)
					{
						retList.AddRange(_analogValues[_analogValues.Count - 1]);
					}
				}
				return retList.ToArray();
			}
		}

		/// <summary>
		/// Returns true if the instance is initialized.
		/// </summary>
		public bool Initialized
		{
			get { return _initialized; }
		}

		/// <summary>
		/// Defines the specifiaction curve of the process.
		/// </summary>
		public List<Vector> SpecificationCurve { get; set; }

		/// <summary>
		/// Initializes the component manager, starts the connection
		/// and registers for the info state commands of the system board.
		/// </summary>
		public bool Init()
		{
			if (!_initialized)
			{
				// The component manager is initialized only once. After a success, later calls
				// skip straight to starting the connection and subscribing; an earlier
				// subscription is removed first.
				_initialized = _componentManager.Init();
			}
			if (_initialized)
			{
				// A failed component manager Init skips all of this, and the method returns false.
				_componentManager.StartConnection();
				_commandSetAnalogSensorInfoState = SetAnalogSensorInfoState.Instance;
				if (_commandSetAnalogSensorInfoState != null)
				{
					// Removing the handler before adding it keeps exactly one subscription when
					// Init runs again, because removing a handler that is not attached does
					// nothing.
					_commandSetAnalogSensorInfoState.NewValueReached -= CommandAnalogSensorInfoStateNewValueReached;
					_commandSetAnalogSensorInfoState.NewValueReached += CommandAnalogSensorInfoStateNewValueReached;
				}
				else
				{
					_logger.Error("Command SetAnalogSensorInfoState not found or not right type!");
				}

				_commandSetTemperatureInfoState = SetTemperatureInfoState.Instance;
				if (_commandSetTemperatureInfoState != null)
				{
					_commandSetTemperatureInfoState.NewValueReached -= _commandSetTemperatureInfoState_NewValueReached;
					_commandSetTemperatureInfoState.NewValueReached += _commandSetTemperatureInfoState_NewValueReached;
				}
				else
				{
					_logger.Error("Command SetTemperatureInfoState not found or not right type!");
				}

				_commandSetSolderInfoState = SetSolderInfoState.Instance;
				if (_commandSetSolderInfoState != null)
				{
					_commandSetSolderInfoState.NewValueReached -= _commandSetSolderInfoState_NewValueReached;
					_commandSetSolderInfoState.NewValueReached += _commandSetSolderInfoState_NewValueReached;
				}
				else
				{
					_logger.Error("Command SetSolderInfoState not found or not right type!");
				}
			}
			return _initialized;
		}

		/// <summary>
		/// Returns all measurements which are within the give start and stop time.
		/// </summary>
		/// <param name="startTime">Start time in seconds.</param>
		/// <param name="stopTime">Stop time in seconds.</param>
		public List<Vector> GetActualMeasurements(double startTime, double stopTime)
		{
			// Both ends are inclusive, so a range of 2.0 to 5.0 returns points with X equal to 2.0
			// and 5.0. The result is a new list built under the lock.
			lock (_actualMeasurements)
			{
				return _actualMeasurements.Where(item => item.X >= startTime && item.X <= stopTime).ToList();
			}
		}


		/// <summary>
		/// Returns all analog values which was measure with the last process.
		/// </summary>
		public List<List<Vector>> AnalogValues
		{
			get
			{
				var retList = new List<List<Vector>>();
				lock (_analogValues)
				{
					// The outer list is new, but the inner lists are the same objects that
					// SystemBoardAnalogValuesReached stored.
					retList.AddRange(_analogValues);
				}
				return retList;
			}
		}

		/// <summary>
		/// This method prepares the solder manager for the desoldering.
		/// After this the heating phase is started.
		/// </summary>
		public bool PrepareForSolderProcess(IPridanexProfile pridanexProfile, bool useForDesolder)
		{
			// The profile is stored before the null check, so passing null also clears the stored
			// profile, and PreparingForDesolder then returns false.
			_actualProfile = pridanexProfile;
			if (pridanexProfile == null)
			{
				OnErrorOccurred(SolderManagerErrorType.MissingProfile);
				return false;
			}
			// This only confirms the workflow action; the preparation itself runs in the
			// state-changed handler.
			if (!_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.PrepareDesolderProcess))
			{
				_logger.Error("Could not start PrepareDesolderProcess");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Pausing the desolder process is not supported; this reports it and returns false.
		/// </summary>
		public bool PauseSolder()
		{
			OnInfoMessageReached(InfoMessageType.NotImplemented, "NotImplemented");
			return false;
		}


		public event EventHandler<InfoMessageEventArgs> InfoMessageReached;

		/// <summary>
		/// This method stop the desolder process.
		/// </summary>
		public bool StopSolder()
		{
			// Returns true without confirming Stop when the machine already reports Ready. This is
			// also the path taken when the Ready case of the state-changed handler calls this
			// method, if the machine already reports Ready by then.
			if (_desolderStateMachine.ActualWorkflowState.Name.Equals(DesolderStateType.Ready))
			{
				return true;
			}
			return _desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Stop);
		}

		#endregion


		protected virtual void OnSolderStateChanged()
		{
			if (SolderStateChanged != null)
			{
				SolderStateChanged(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Sends the cached info-state command with InfoOn set. StartDesolderProcess switches all
		/// three reports on, and StopDesolderProcess switches them off.
		/// </summary>
		public bool DelegateGetAnalogSensorValues(bool on)
		{
			_commandSetAnalogSensorInfoState.InfoOn = on;
			return _componentManager.SystemBoardController.Execute(_commandSetAnalogSensorInfoState);
		}

		public bool DelegateGetTemperatureInfoState(bool on)
		{
			_commandSetTemperatureInfoState.InfoOn = on;
			return _componentManager.SystemBoardController.Execute(_commandSetTemperatureInfoState);
		}

		public bool DelegateGetSolderInfoState(bool on)
		{
			_commandSetSolderInfoState.InfoOn = on;
			return _componentManager.SystemBoardController.Execute(_commandSetSolderInfoState);
		}

		/// <summary>
		/// The sensor list is replaced under its lock and SystemBoardAnalogValuesReached works from
		/// its own copy; the time is stored outside the lock.
		/// </summary>
		private void CommandAnalogSensorInfoStateNewValueReached(object sender, EventArgs e)
		{
			_systemBoardTimeStamp = _commandSetAnalogSensorInfoState.Time;            
			lock (_systemBoardAnalogValues)
			{
				_systemBoardAnalogValues.Clear();
				_systemBoardAnalogValues.AddRange(_commandSetAnalogSensorInfoState.SensorValues);
			}
			SystemBoardAnalogValuesReached();
		}

		/// <summary>
		/// After the copy, SystemBoardTemperaturInfoChanged may confirm MovePipetteDown based on
		/// the TempPipette flag copied here.
		/// </summary>
		void _commandSetTemperatureInfoState_NewValueReached(object sender, EventArgs e)
		{
			lock (_systemBoardTemeraturStates)
			{
				_systemBoardTemeraturStates.Clear();
				_systemBoardTemeraturStates.AddRange(_commandSetTemperatureInfoState.States);
				_tempPipetteReached = _commandSetTemperatureInfoState.TempPipette;
			}
			SystemBoardTemperaturInfoChanged();
		}

		/// <summary>
		/// After the copy, SystemBoardSolderInfoChanged acts on the new solder state.
		/// </summary>
		void _commandSetSolderInfoState_NewValueReached(object sender, EventArgs e)
		{
			lock (_systemBoardSolderStates)
			{
				_systemBoardSolderStates.Clear();
				_systemBoardSolderStates.AddRange(_commandSetSolderInfoState.States);
				_solderState = _commandSetSolderInfoState.ActualState;
			}
			SystemBoardSolderInfoChanged();
		}

		/// <summary>
		/// The three info reports are switched off first, even when nothing is active. On success
		/// the StopSolder command is sent and Done is confirmed, and the heating head is then
		/// lifted on a worker thread; the method returns true without waiting for that move.
		/// </summary>
		private bool StopDesolderProcess()
		{
			DelegateGetAnalogSensorValues(false);
			DelegateGetTemperatureInfoState(false);
			DelegateGetSolderInfoState(false);

			if (!IsSolderingActive)
			{
				_logger.Debug("Already stopped.");
				return true;
			}

			OnInfoMessageReached(InfoMessageType.SolderManagerTryToStopSolderProcess, "Try to stop solder process.");
			if (_componentManager.SystemBoardController.Execute(new StopSolder()))
			{
				OnInfoMessageReached(InfoMessageType.SolderManagerStopSolderProcessDone, "Stop solder done.");
				if (_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Done))
				{
					MoveHeatingHeadUp();
					return true;
				}
				return false;
			}
			OnInfoMessageReached(InfoMessageType.SolderManagerStopSolderProcessFailed, "Stop solder failed");
			return false;
		}

		/// <summary>
		/// The error is only logged, not forwarded to ErrorOccurred.
		/// </summary>
		private void DesolderStateMachine_ErrorOccurred(object source, PridanexErrorEventArgs e)
		{
			_logger.Error(e.ErrorDefinition.ErrorId);
		}

		#region Events

		/// <summary>
		/// This event is fired when an error has been occurred.
		/// </summary>
		public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

		/// <summary>
		/// Raises an event <see cref="ErrorOccurred"/>.
		/// </summary>
		/// <param name="errorType">Identifies the specific error.</param>
		protected void OnErrorOccurred(SolderManagerErrorType errorType)
		{
			// The error type is wrapped in a SolderManagerErrorDefinition. With no subscribers
			// nothing happens.
			if (ErrorOccurred != null)
			{
				ErrorOccurred(this, new PridanexErrorEventArgs(new SolderManagerErrorDefinition(errorType)));
			}
		}

		internal virtual void OnSpecificationCurveChanged()
		{
			if (SpecificationCurveChanged != null)
			{
				SpecificationCurveChanged(this, EventArgs.Empty);
			}
		}

		internal virtual void OnNewMeasurementData()
		{
			if (NewMeasurementData != null)
			{
				NewMeasurementData(this, EventArgs.Empty);
			}
		}

		internal virtual void OnInfoMessageReached(InfoMessageType messageType, string defaultMessage)
		{
			if (InfoMessageReached != null)
			{
				InfoMessageReached(this, new InfoMessageEventArgs(messageType, defaultMessage));
			}
		}

		#endregion

		/// <summary>
		/// Order matters: old measurements are cleared, then the profile and heater configs are
		/// sent, then both position switches are checked, and only then does motion start. The
		/// pipette park and heating-head moves start on two threads back to back, so they can
		/// overlap, and the method returns before either finishes. The head-down completion later
		/// confirms Done.
		/// </summary>
		private bool PreparingForDesolder()
		{
			if (_actualProfile == null)
			{
				return false;
			}

			lock (_actualMeasurements)
			{
				_actualMeasurements.Clear();
			}
			lock (_analogValues)
			{
				_analogValues.Clear();
			}

			// The second argument is always true here.
			var res = SetProfileDataAndHeaterConfig(_actualProfile, true);
			if (res)
			{
				if (!StorageTableInCenterPosition)
				{
					OnErrorOccurred(SolderManagerErrorType.StorageTableNotInCenterPosition);
					return false;
				}
				OnInfoMessageReached(InfoMessageType.SolderManagerStorageTableInPositionChecked, "Storage table is in position.");
				if (!VisionBoxInStandByPosition)
				{
					OnErrorOccurred(SolderManagerErrorType.VisionBoxNotInStandByPosition);
					return false;
				}
				OnInfoMessageReached(InfoMessageType.SolderManagerVisionBoxInStandByPositionChecked, "Visionbox is in position.");
				MovePipetteToParkposition();
				MoveHeatingHeadDown(_actualProfile.HeaterHeadPosition);
			}
			else
			{
				OnErrorOccurred(SolderManagerErrorType.CouldNotSetProfileData);
			}
			return res;
		}

		/// <summary>
		/// Sends the profile data, then heater configs 1 to 4 in order, each only if the previous
		/// command succeeded. Example: if config 2 fails, the pass with i = 2 sees false, raises
		/// CouldNotSetProfileData and breaks. If config 4 fails, the loop simply ends, so the only
		/// error event comes from PreparingForDesolder.
		/// </summary>
		private bool SetProfileDataAndHeaterConfig(IPridanexProfile profile, bool useForDesolder)
		{
			var setProfileData = new SetProfileData(profile, useForDesolder);
			var res = _componentManager.SystemBoardController.Execute(setProfileData);
			for (var i = 0; i < 4; i++)
			{
				if (res)
				{
					var setHeatingConfig = new SetHeaterConfig();
					switch (i)
					{
						case 0:
							setHeatingConfig.HeaterConfig = profile.HeatertConfig1;
							break;
						case 1:
							setHeatingConfig.HeaterConfig = profile.HeatertConfig2;
							break;
						case 2:
							setHeatingConfig.HeaterConfig = profile.HeatertConfig3;
							break;
						case 3:
							setHeatingConfig.HeaterConfig = profile.HeatertConfig4;
							break;
					}
					res = _componentManager.SystemBoardController.Execute(setHeatingConfig);
				}
				else
				{
					OnErrorOccurred(SolderManagerErrorType.CouldNotSetProfileData);
					break;
				}
			}
			_logger.Debug("result=" + res);
			return res;
		}

		/// <summary>
		/// The &amp;&amp; chain stops at the first failure. Example: if the temperature info fails,
		/// the solder info and StartSolder commands are not sent, all three reports are switched
		/// off, including ones never switched on, and the method returns false.
		/// </summary>
		private bool StartDesolderProcess()
		{
			var res = DelegateGetAnalogSensorValues(true);
			res = res && DelegateGetTemperatureInfoState(true);
			res = res && DelegateGetSolderInfoState(true);
			res = res && _componentManager.SystemBoardController.Execute(new StartSolder());
			if (!res)
			{
				DelegateGetAnalogSensorValues(false);
				DelegateGetTemperatureInfoState(false);
				DelegateGetSolderInfoState(false);
			}
			else
			{
				// Only when the board accepted StartSolder is Done confirmed; the result of that
				// confirmation becomes the return value.
				res = _desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Done);
			}
			return res;
		}

		/// <summary>
		/// On a failed pump command the error is raised and no info message is sent.
		/// </summary>
		private void SwitchVacuum(bool on)
		{
			var setPumpPower = new SetPumpPower { PowerOn = on };
			if (!_componentManager.SystemBoardController.Execute(setPumpPower))
			{
				OnErrorOccurred(SolderManagerErrorType.CouldNotSwitchVacuum);
				return;
			}
			OnInfoMessageReached(InfoMessageType.SolderManagerVacuumActivated, "Vacuum is " + (on ? "on" : "off"));
		}

		/// <summary>
		/// Each Move method starts a new thread and returns at once; the outcome arrives later
		/// through Finished on that thread.
		/// </summary>
		private void MovePipetteDown()
		{
			var actionTheadData = new MotionControlThreadData
									  {
										  Action = MotionControlActionType.MovePipetteDown,
										  PipettePosition = EvdeNo.HRSoftControl.MotionControlManager.PIPETTE_POSITION_PICK_OLD_ELEMENT
									  };
			actionTheadData.Finished += MotionControlThreadDataFinished;
			var moveThread = new Thread(WaitForPositionReached);
			moveThread.Start(actionTheadData);
		}

		private void MovePipetteUp()
		{
			var actionTheadData = new MotionControlThreadData
									  {
										  Action = MotionControlActionType.MovePipetteUp,
										  PipettePosition = EvdeNo.HRSoftControl.MotionControlManager.PIPETTE_POSITION_UP_WITH_OLD_ELEMENT
									  };
			actionTheadData.Finished += MotionControlThreadDataFinished;
			var moveThread = new Thread(WaitForPositionReached);
			moveThread.Start(actionTheadData);
		}

		/// <summary>
		/// Parks the pipette during preparation; its completion confirms no workflow step.
		/// </summary>
		private void MovePipetteToParkposition()
		{
			var actionTheadData = new MotionControlThreadData
									  {
										  Action = MotionControlActionType.MovePipetteToParkposition,
										  PipettePosition = EvdeNo.HRSoftControl.MotionControlManager.PIPETTE_PARK_POSITION
									  };
			actionTheadData.Finished += MotionControlThreadDataFinished;
			var moveThread = new Thread(WaitForPositionReached);
			moveThread.Start(actionTheadData);
		}

		/// <summary>
		/// Lowers the head to the position the profile defines.
		/// </summary>
		private void MoveHeatingHeadDown(PridanexHeaterHeadPositionType heaterPosition)
		{
			var actionTheadData = new MotionControlThreadData
									  {
										  Action = MotionControlActionType.MoveHeatingHeadDown,
										  HeadPosition = heaterPosition
									  };
			actionTheadData.Finished += MotionControlThreadDataFinished;
			var moveThread = new Thread(WaitForPositionReached);
			moveThread.Start(actionTheadData);
		}

		/// <summary>
		/// Passes Undefined as the target head position to MoveHeatingHeadToPosition.
		/// </summary>
		private void MoveHeatingHeadUp()
		{
			var actionTheadData = new MotionControlThreadData
									  {
										  Action = MotionControlActionType.MoveHeatingHeadUp,
										  HeadPosition = PridanexHeaterHeadPositionType.Undefined
									  };
			actionTheadData.Finished += MotionControlThreadDataFinished;
			var moveThread = new Thread(WaitForPositionReached);
			moveThread.Start(actionTheadData);
		}

		/// <summary>
		/// Runs on the worker thread and blocks in the motion call. OnFinished is raised after the
		/// switch in every case, and an unmatched action leaves Result at its default of false.
		/// </summary>
		private void WaitForPositionReached(object dataObject)
		{
			var actionTheadData = dataObject as MotionControlThreadData;
			if (actionTheadData == null)
			{
				return;
			}

			switch (actionTheadData.Action)
			{
				case MotionControlActionType.MoveHeatingHeadDown:
					OnInfoMessageReached(InfoMessageType.SolderManagerMoveHeatingHeadToSolderPosition,
										 "Move heating head to position.");
					actionTheadData.Result = MotionControlManager.MoveHeatingHeadToPosition(actionTheadData.HeadPosition);
					break;

				case MotionControlActionType.MovePipetteDown:
					OnInfoMessageReached(InfoMessageType.SolderManagerMovePipetteDownToPickElement,
										 "Move Pipette to element on board position.");
					actionTheadData.Result = MotionControlManager.MovePipetteToPosition(actionTheadData.PipettePosition);
					break;

				case MotionControlActionType.MovePipetteUp:
					OnInfoMessageReached(InfoMessageType.SolderManagerMovePipetteDownToPickElement,
										 "Move Pipette with element up.");
					actionTheadData.Result = MotionControlManager.MovePipetteToPosition(actionTheadData.PipettePosition);
					break;

				case MotionControlActionType.MovePipetteToParkposition:
					actionTheadData.Result = MotionControlManager.MovePipetteToPosition(actionTheadData.PipettePosition);
					break;

				case MotionControlActionType.MoveHeatingHeadUp:
					OnInfoMessageReached(InfoMessageType.SolderManagerMoveHeatingHeadToParkPosition, "Move heating head to park position..");
					actionTheadData.Result = MotionControlManager.MoveHeatingHeadToPosition(actionTheadData.HeadPosition);
					break;
			}
			actionTheadData.OnFinished();
		}

		/// <summary>
		/// A failed pipette-down move with a force reading above 1.5 raises an error and confirms
		/// nothing. A reading at or below 1.5, such as 0.8 or the -1 from a failed read, counts as
		/// stopped by the sensor, and flow continues as a success to confirm Done. Any other failed
		/// move raises an error and confirms AbortDesolder.
		/// </summary>
		private void MotionControlThreadDataFinished(object sender, EventArgs e)
		{
			var actionTheadData = sender as MotionControlThreadData;
			if (actionTheadData == null)
			{
				return;
			}

			var actionType = actionTheadData.Action;
			_logger.Debug("actualState=" + actionType);

			if (!actionTheadData.Result)
			{
				if (actionType == MotionControlActionType.MovePipetteDown)
				{
					if (ForceSensorValue > FORCE_SENSOR_LEVEL_LOW)
					{
						_logger.Debug("Result of MotionControl was false. actionType=" + actionType);
						OnErrorOccurred(SolderManagerErrorType.MotionControlMovePipetteFaild);
						return;
					}
					OnInfoMessageReached(InfoMessageType.SolderManagerPipetteStoppedByForceSensor, "Pipette stopped by force sensor..");
				}
				else
				{
					_logger.Debug("Result of MotionControl was false. actionType=" + actionType);
					OnErrorOccurred(SolderManagerErrorType.MotionControlFailed);
					_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.AbortDesolder);
					return;
				}
			}
			// On success, each action except the park move confirms Done, which advances the
			// workflow.
			switch (actionType)
			{
				case MotionControlActionType.MoveHeatingHeadDown:
					OnInfoMessageReached(InfoMessageType.SolderManagerHeatingHeadOnSolderPosition, "Heating head is on position.");
					_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Done);
					break;

				case MotionControlActionType.MovePipetteDown:
					OnInfoMessageReached(InfoMessageType.SolderManagerPipetteReadyToPickOldElement,
										 "Pipette is ready to pick old element.");
					_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Done);
					break;

				case MotionControlActionType.MovePipetteUp:
					OnInfoMessageReached(InfoMessageType.SolderManagerOldElementRemoved, "Old element removed.");
					_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Done);
					break;

				case MotionControlActionType.MoveHeatingHeadUp:
					OnInfoMessageReached(InfoMessageType.SolderManagerOldElementRemoved, "Heating head is on park position.");
					_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Done);
					break;
			}
		}

		/// <summary>
		/// Works on a copy of the sensor list. The temperature comes from the channel indexed by
		/// the profile's Sensor value when that index exists; otherwise the old value stays.
		/// </summary>
		private void SystemBoardAnalogValuesReached()
		{
			var analogValues = new List<float>();
			lock (_systemBoardAnalogValues)
			{
				analogValues.AddRange(_systemBoardAnalogValues);
			}
			var timeStamp = _systemBoardTimeStamp;

			if (_actualProfile != null && analogValues.Count  > _actualProfile.Sensor)
				_actaulTemperature = analogValues[_actualProfile.Sensor];

			var elapsedTime = DateTime.Now.Subtract(_timeStamp);
			_timeStamp = DateTime.Now;

			// The time advances by wall-clock time since the last update, for example 12.0 plus
			// 0.5 seconds gives 12.5. A positive board time, such as 13.2, replaces it outright.
			_desolderTime += elapsedTime.TotalSeconds;

			if (timeStamp > 0)
				_desolderTime = timeStamp;

			lock (_actualMeasurements)
			{
				_actualMeasurements.Add(new Vector(_desolderTime, _actaulTemperature));
			}
			// Every channel is stored with the same time as the temperature point, then listeners
			// are notified.
			var vectorList = analogValues.Select(t => new Vector(_desolderTime, t)).ToList();
			lock (_analogValues)
			{
				_analogValues.Add(vectorList);
			}
			OnNewMeasurementData();
		}

		/// <summary>
		/// Only a reported TempPipette flag confirms MovePipetteDown; other temperature updates do
		/// nothing here.
		/// </summary>
		private void SystemBoardTemperaturInfoChanged()
		{
			if (_tempPipetteReached)
				_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.MovePipetteDown);
		}

		private void SystemBoardSolderInfoChanged()
		{
			OnInfoMessageReached(InfoMessageType.Undefined, "NEW SOLDER INFO=" + _solderState);
			// Reset on every solder info message, so it holds only while the board reports
			// Cooling. FinishDesolder reads it.
			_coolingActiv = false;

			// Cooling confirms PickElenentFromBoard and Stopped confirms Stop; any other state
			// only produces the info message above.
			switch (_solderState)
			{
				case PridanexSolderStateType.Cooling:
					_coolingActiv = true;
					_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.PickElenentFromBoard);
					break;
				case PridanexSolderStateType.Stopped:
					_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Stop);
					break;
			}
		}

		/// <summary>
		/// Each workflow state that is entered runs one step here. A false result confirms
		/// AbortDesolder, and SolderStateChanged is raised for every DesolderState handled.
		/// </summary>
		private void DesolderStateMachine_ActualWorkflowStateChanged(object sender, WorkflowStateChangedEventArgs e)
		{
			_logger.Debug("State=" + e.ToState);

			var desolderState = e.ToState as DesolderState;
			if (desolderState == null)
			{
				return;
			}

			var res = false;
			// The state name is an object. A name that is not a DesolderStateType is logged,
			// leaves res false, and so leads to an abort.
			if (desolderState.Name is DesolderStateType)
			{
				switch ((DesolderStateType)desolderState.Name)
				{
					case DesolderStateType.PreparingForDesolder:
						OnInfoMessageReached(InfoMessageType.SolderManagerTryToPrepareSolderProcess,
											 "Try to prepare solder process.");
						res = PreparingForDesolder();
						break;

					case DesolderStateType.StartingDesolder:
						OnInfoMessageReached(InfoMessageType.SolderManagerTryToStartSolderProcess, "Try to start solder process.");
						res = StartDesolderProcess();
						break;

					case DesolderStateType.DesolderingPhase1:
						OnInfoMessageReached(InfoMessageType.Undefined, "DesolderingPhase 1 is active.");
						res = true;
						break;

					case DesolderStateType.DesolderingMovePipetteDown:
						OnInfoMessageReached(InfoMessageType.SolderManagerTryToMovePipetteDown, "Try to move pipette down.");
						// The low force level is set before the pipette goes down; if the board
						// rejects it, the pipette does not move and the workflow aborts.
						res = _componentManager.SystemBoardController.Execute(new SetForceSensorLevel { Level = FORCE_SENSOR_LEVEL_LOW });
						if (res)
							MovePipetteDown();
						break;

					case DesolderStateType.DesolderingPhase2:
						OnInfoMessageReached(InfoMessageType.Undefined, "DesolderingPhase 2 is active.");
						res = true;
						break;

					case DesolderStateType.DesolderingMovePipetteUp:
						OnInfoMessageReached(InfoMessageType.Undefined, "Try to pick element.");
						// The high force level is set before lifting. The vacuum is then switched
						// on; its failure raises an error but does not prevent the lift.
						res = _componentManager.SystemBoardController.Execute(new SetForceSensorLevel { Level = FORCE_SENSOR_LEVEL_HIGH });
						if (res)
						{
							SwitchVacuum(true);
							MovePipetteUp();
						}
						break;

					case DesolderStateType.DesolderingHeatingHeadToParkPosition:
						OnInfoMessageReached(InfoMessageType.Undefined, "Try to move heating head to park position.");
						// The result is true at once; a failed move is reported later by
						// MotionControlThreadDataFinished.
						MoveHeatingHeadUp();
						res = true;
						break;

					case DesolderStateType.FinishDesolder:
						// While cooling, stopping waits for the board to report Stopped, which
						// confirms Stop. Otherwise it stops right away.
						if (_coolingActiv)
						{
							OnInfoMessageReached(InfoMessageType.Undefined, "Desolder done! Wait for cooling down.");
						}
						else
						{
							_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Stop);
						}
						res = true;
						break;

					case DesolderStateType.StoppingDesolder:
						OnInfoMessageReached(InfoMessageType.Undefined, "Try to stop desoldering.");
						res = StopDesolderProcess();
						break;

					case DesolderStateType.Ready:
						OnInfoMessageReached(InfoMessageType.Undefined, "Ready for next desoldering.");
						// StopSolder confirms Stop unless the machine already reports Ready.
						res = StopSolder();
						break;

					// Any other state leaves res false, so entering it also confirms
					// AbortDesolder.
					default:
						_logger.Error("Not implemented!");
						break;
				}
			}
			else
			{
				_logger.Error(string.Concat("Wrong desolderState.Name: ", desolderState.Name.GetType()));
			}

			// Every failed step ends the cycle through the same abort action.
			if (!res)
			{
				_desolderStateMachine.ConfirmWorkflowAction(DesolderActionType.AbortDesolder);
			}
			OnSolderStateChanged();
		}
	}
}
