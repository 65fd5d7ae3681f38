/*
 * Runs the Engine sequencer's main flow. It maps each state to its action method and handles the
 * End and Save commands. It drives startup from None through Booting and the four substeps of
 * Initializing to Idle, where commands select work states. It also picks the next step of a
 * complete positioning run: from the Processing table when Automated is set, otherwise in a fixed
 * order. Ending stops the cameras, lights, vacuum and picker listeners and returns to None, and
 * Dispose waits for that. Light changes use a Handshake/Timeout polling loop with 10 ms waits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using PRIDANEX.Profile;
using LanreRia;
using GarneVo.Basic;
using DorviTro.Core;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;
using DorviTro.Devices;
using DorviTro.Devices.Cameras;
using COM.Interfaces;
using RentaNex;
using System.Drawing.Drawing2D;
using Pridanex.Base;
using Pridanex.Voidless.DL;

namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        #region Variables    

	    /// <summary>
	    /// Appends one semicolon-separated line to the position log only when _writePositionLog is
	    /// true. For state Positioning, name "dx" and value 1.5, the line is
	    /// "state;Positioning;substate;" then the substate's enum name, then ";Name;dx;Value;1.5".
	    /// </summary>
	    public void WriteValue(object outValue, string name, States state, PositioningSubStates substate)
        {
            if (_writePositionLog == false)
            {
                return;
            }
            // The second argument true opens the file in append mode, so every call adds a line
            // and keeps the earlier ones. The file is opened and closed again on each call.
            StreamWriter file = new StreamWriter(_inspectionManager.PositionLogFile, true);
            
            string outputString = "state;" + state + ";substate;" + substate+";Name;"+ name + ";Value;"+outValue;

            file.WriteLine(outputString);
            // Closing flushes the line and releases the file before the next WriteValue or
            // WriteError call opens it again.
            file.Close();          
        }

        /// <summary>
        /// Uses the same file and the same state/substate prefix as WriteValue, but ends with an
        /// error marker instead of a name/value pair. AbortPositioning calls it with the current
        /// state and SubState.
        /// </summary>
        public void WriteError(States state, PositioningSubStates substate)
        {
            if (_writePositionLog == false)
            {
                return;
            }
            StreamWriter file = new StreamWriter(_inspectionManager.PositionLogFile, true);

            string outputString = "state;" + state + ";substate;" + substate + ";ErrorPositioning!;";

            file.WriteLine(outputString);
            file.Close();
        }

        #region additional parameters

        #region waiting times
        /// <summary>
        /// holds the value for waitForNextStepTime
        /// </summary>
        public int WaitForNextStepTime
        {
            get { return _waitForNextStepTime; }
            // Every assignment is written at once to the process parameters, in section "waiting
            // times" under key "waitForNextStepTime", even when the value is unchanged.
            set
            {
                _waitForNextStepTime = value;
                _inspectionManager.SaveProcessParameters("waiting times", "waitForNextStepTime", _waitForNextStepTime);
            }
        }
        #endregion waiting times

        #endregion additional parameters

        #region find fiducial Parameter
        /// <summary>
        /// Unlike WaitForNextStepTime and TrackingMode, setting this value only changes the field
        /// and does not save it to the process parameters.
        /// </summary>
        public int LightValueBottomFindFiducialsBottom
        {
            get { return lightValueBottomFindFiducialsBottom; }
            set {lightValueBottomFindFiducialsBottom = value; }
        }
        #endregion find fiducial Parameter
        #endregion variables
        #region Properties

        #region tracking
        /// <summary>
        /// Holds the value for the tracking mode
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public int TrackingMode
        {
            get { return _trackingMode; }
            // Every assignment is saved through the inspection manager, in section "tracking mode"
            // under key "trackingMode".
            set
            {
                _trackingMode = value;
                _inspectionManager.SaveProcessParameters("tracking mode", "trackingMode", _trackingMode);
            }
        }

        public int TrackingForceState { get; set; }
        #endregion Tracking

        #endregion Properties

        #region States & Cmds
        /// <summary>
        /// Gets the <see cref="Action{T}"/>s that are executed for the individual states.
        /// </summary>
        protected override Dictionary<States, Action<ActionArgs>> Actions
        {
            // Each read builds a new dictionary. Adding the same state twice in this initializer
            // makes Dictionary.Add throw when the property is read, so each state may appear only
            // once.
            get
            {
                var actions = new Dictionary<States, Action<ActionArgs>>
					{
						// state state action
						{ States.None, None},

						{ States.Booting, Booting },

						{ States.Initializing, Initializing},

						{ States.Error, Error },

						{ States.Idle, Idle },

                        {States.Prepare , Prepare},
                        
                        {States.LiveTop , ShowLiveTop },
                        
                        {States.LiveBottom , ShowLiveBottom },

                        {States.LiveRPC , ShowLiveRPC},

                        {States.FindingTargets , FindTargets },

                        {States.DetectingPins , DetectPins },

                        {States.Positioning , Positioning},

                        {States.DipPositioning , DipPositioning},

                        {States.PrintPositioning , PrintPositioning},
                        
                        {States.CalibratingCamsTogether , CalibrateCamsTogether},

                        {States.Ending , Ending },

                        {States.TopCameraCalibration , TopCameraCalibration},

                        {States.TestImageToMotorConversion , TestImageToMotorConversion},

                        {States.BottomCameraCalibration , BottomCameraCalibration},

                        {States.TestRotation , TestRotation},

                        {States.ImageToMotorPositions , ImageToMotorPositions },

                        {States.TestRelativeImageToMotorConversion , TestRelativeImageToMotorConversion },

                        {States.DetermineOptimalLighting, DetermineOptimalLighting},

                        {States.DetermineTopImageToMotorFactor, DetermineTopImageToMotorFactor},

                        {States.Soldering, Soldering},

                        {States.ReferenceSystem, ReferenceSystem},
                        
                        {States.TestLiftScaling,TestLiftScaling},

                        {States.TestAxisPrecision,TestAxisPrecision},

                        {States.DurabilityTests, DurabilityTests},

                        {States.LightningTests,LightningTests},

                        {States.TestFindPicker, TestFindPicker},

                        {States.TestGrabAndResize, TestGrabAndResize},

                        {States.TestContrastTop, TestContrastTop},

                        {States.Inspect, Inspect},

                        {States.ExampleState, ExampleAction},

                        { States.DeSoldering, DeSoldering}
					};
                return actions;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Loads only the processing parameters. The Initializing state calls LoadAllParameters
        /// instead.
        /// </summary>
        public void LoadInitialParameterFiles()
        {
            LoadProcessingParameters();
        }
        #endregion Constructor

        #region Events

        /// <summary>
        /// Only End and Save have an effect here. End moves straight to Ending from whatever state
        /// is active, and Save stores the displayed image. The other listed commands, and any
        /// command not listed, leave this method with no change.
        /// </summary>
        protected override void OnNewCommand(ActionArgs args)
	    {
		    switch (args.Cmd)
		    {
                case Cmds.End:
                    State = States.Ending;
                    break;

                case Cmds.Save:
                    _inspectionManager.SaveImageToDisplay();
                    break;

                case Cmds.New:
                case Cmds.InspectPosition:
                case Cmds.Print:
                case Cmds.Stop:
                case Cmds.Load:
                case Cmds.LiveTop:
                case Cmds.LiveBottom:
                case Cmds.DetectPins:
                case Cmds.OK:
                case Cmds.Positioning:
                case Cmds.DipPositioning:
                case Cmds.PrintPositioning:
                case Cmds.CalibrateCamsTogether:
                case Cmds.Repeat:
                case Cmds.DetermineOptimalLighting:
                case Cmds.LiveRPC:
                    break;
		    }
	    }

	    #endregion Events

        #region Actions

        /// <summary>
        /// Boot is the only command that leaves None. Any other command keeps the sequencer in
        /// None.
        /// </summary>
        private void None(ActionArgs args)
		{

			switch (args.Cmd)
			{
                case Cmds.Boot: CurrentState = States.Booting;
                    break;
			}
		}

		/// <summary>
		/// Logs the OpenCV build information and then moves to Initializing in a single pass. There
		/// is no failure branch, so startup always continues.
		/// </summary>
		private void Booting(ActionArgs args)
		{
            CheckForIPP();

			CurrentState = States.Initializing;

			Trace.WriteInfo("States.Initializing");
		}

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void CheckForIPP()
        {
            string libraries;
            string modules;

            // Both out strings are written to the trace log unchanged.
            OpenCvSharp.Cv.GetModuleInfo(null, out libraries, out modules);
            Trace.WriteInfo("OpenCV libraries: " + libraries);
            Trace.WriteInfo("OpenCV modules: " + modules);
        }

        /// <summary>
        /// Each call runs one substep and then increments SubState, so the substeps run 0, 1, 2, 3
        /// over successive calls. Idle is reached only in substep 3.
        /// </summary>
        private void Initializing(ActionArgs args)
		{
			Trace.WriteInfo("Initializing");

            switch (SubState)
            {
                case 0:
                    // A missing driver only produces a warning. Initialization continues either
                    // way.
                    CheckForUEyeDriver();
                    try
                    {
                        // A failed parameter load is logged and shown to the user, but InitCameras
                        // and InitAfterParameterLoading still run in the same substep.
                        LoadAllParameters();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteError(ex.ToString());
                        MessageBox.Show("Could not load parameters");
                    }
                    
                    InitCameras();
                    _inspectionManager.InitAfterParameterLoading();
                    ++SubState;
                    break;
                case 1:
                    // These two calculations run one call after parameter loading, in their own
                    // substep.
                    CalculateFactorRotationAngleToMotorPhi();
                    CalculatePlacingLevelFactor();
                    ++SubState;
                    break;
                case 2:
                    // Subscribes to the picker events. Ending unsubscribes them again through
                    // DetachPipetteSwitchOffEventListener.
                    AttachPickerSwitchOffEventListener();
                    ++SubState;
                    break;
                case 3:
                    // This flag is set only here, just before the state becomes Idle.
                    ProcessingIsInitialized = true;
                    CurrentState = States.Idle;
                    break;
            }
		}

	    /// <summary>
	    /// New is the only way out of Error. It restarts Initializing, and every other command is
	    /// ignored.
	    /// </summary>
	    private void Error(ActionArgs args)
		{
			switch (args.Cmd)
			{
				case Cmds.New: CurrentState = States.Initializing;
					break;
			}
		}

		/// <summary>
		/// Each handled command switches to the state of the same name. Positioning commands are
		/// accepted only from Idle, so a command that arrives while another state is active is not
		/// handled here.
		/// </summary>
		private void Idle(ActionArgs args)
		{
            switch (args.Cmd)
			{
                case Cmds.New:
                       CurrentState = States.Prepare;
					break;

                case Cmds.LiveTop:
                    CurrentState = States.LiveTop;
                    break;

                case Cmds.LiveBottom:
                    CurrentState = States.LiveBottom;
                    break;

                case Cmds.LiveRPC:
                    CurrentState = States.LiveRPC;
                    break;

                case Cmds.DetectPins:
                    CurrentState = States.DetectingPins;
                    break;

                case Cmds.Positioning:
                    CurrentState = States.Positioning;
                    break;

                case Cmds.DipPositioning:
                    CurrentState = States.DipPositioning;
                    break;
                case Cmds.PrintPositioning:
                    CurrentState = States.PrintPositioning;
                    break;

                case Cmds.CalibrateCamsTogether:
                    CurrentState = States.CalibratingCamsTogether;
                    break;

                case Cmds.FindTargets:
                    CurrentState = States.FindingTargets;
                    break;

                case Cmds.TopCameraCalibration:
                    CurrentState = States.TopCameraCalibration;
                    break;

                case Cmds.TestImageToMotorConversion:
                    CurrentState = States.TestImageToMotorConversion;
                    break;

                case Cmds.BottomCameraCalibration:
                    CurrentState = States.BottomCameraCalibration;
                    break;

                case Cmds.TestRotation:
                    CurrentState = States.TestRotation;
                    break;

                case Cmds.ImageToMotorPositions:
                    CurrentState = States.ImageToMotorPositions;
                    break;

                case Cmds.TestRelativeImageToMotorConversion:
                    CurrentState = States.TestRelativeImageToMotorConversion;
                    break;

                case Cmds.CompletePositioning:

                    // The flag is set before either path runs. JumpToNextPositioningState only
                    // walks its fixed order while the flag is true; otherwise it resets to Idle.
                    CompletePositioningInProgress = true;

                    // The return value of StateMachineSelector is ignored. When no step is
                    // enabled, the selector itself resets ProcessState and ProcessNumbers and
                    // stays in Idle.
                    if(Automated)
                        StateMachineSelector();

                    else
                        JumpToNextPositioningState();

                    break;
                
                case Cmds.DetermineOptimalLighting:
                    CurrentState = States.DetermineOptimalLighting;
                    break;

                case Cmds.DetermineTopImageToMotorFactor:
                    CurrentState = States.DetermineTopImageToMotorFactor;
                    break;

                case Cmds.Soldering:
                    CurrentState = States.Soldering;
                    break;
                case Cmds.DeSoldering:
                    CurrentState = States.DeSoldering;
                    break;

                case Cmds.ReferenceSystem:
                    CurrentState = States.ReferenceSystem;
                    break;

                case Cmds.TestLiftScaling:
                    CurrentState = States.TestLiftScaling;
                    break;

                case Cmds.TestAxisPrecision:
                    CurrentState = States.TestAxisPrecision;
                    break;

                case Cmds.TestGrabAndResize:
                    CurrentState = States.TestGrabAndResize;
                    break;
                case Cmds.TestContrastTop:
                    CurrentState = States.TestContrastTop;
                    break;

                case Cmds.DurabilityTests:
                    CurrentState = States.DurabilityTests;
                    break;

                case Cmds.LightningTests:
                    CurrentState = States.LightningTests;
                    break;

                case Cmds.ExampleCmd:
                    CurrentState = States.ExampleState;
                    break;

				// Reached for any command Idle does not handle. Running is set to wait only in
				// substep 0, while Ending sets it to end.
				default:
					switch (SubState)
					{
						case 0:
						{
							args.Running = SequencerThreadStates.wait;
						}
						break;
					}
					break;
			}
		}

        /// <summary>
        /// Does no work and returns straight to Idle. In the fixed order it follows Inspect when
        /// DurabiltiyTests is false.
        /// </summary>
        private void Prepare(ActionArgs args)
        {            
            CurrentState = States.Idle;
        }
	
		private void Ending(ActionArgs args)
		{
			// Setting Running to end comes first, so the sequencer stops after this action has
			// released the hardware.
			args.Running = SequencerThreadStates.end;

            // Handlers are detached before live video stops and the cameras close, so
            // OnNextImageReady is no longer subscribed to these cameras while they shut down.
            cam1.EventImageReady -= OnNextImageReady;
            cam2.EventImageReady -= OnNextImageReady;
            camRPC.EventImageReady -= OnNextImageReady;

            cam1.StopLiveVideo();
            cam2.StopLiveVideo();
            camRPC.StopLiveVideo();

            cam1.Close();
            // Each open flag is cleared right after its camera is closed.
            cam1IsOpen = false;
            cam2.Close();
            cam2IsOpen = false;
            camRPC.Close();
            camRPCIsOpen = false;

            SwitchOffTopLight();
            SwitchOffBottomLight();

            // The picker vacuum is switched off and the picker listeners from Initializing substep
            // 2 are detached before the state returns to None.
            PickerVacuumOff();

            DetachPipetteSwitchOffEventListener();
            
            // None is the state Dispose waits for after it sends End.
            CurrentState = States.None;
		}

		#endregion Actions

		#region Methods

		/// <summary>
		/// The device is disposed first. End is sent only if the state is not already None. The
		/// loop then pumps Windows messages with DoEvents until State reads None, for at most 5000
		/// ms.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The Voidless device started its dispatch threads (foreground) in the constructor.
			((IDisposable)_device).Dispose();

			if (State != States.None)
			{
				ExecuteCmd(Cmds.End);
			}

			var sw = System.Diagnostics.Stopwatch.StartNew();

			while (State != States.None)
			{				
				Application.DoEvents();
                // Once 5000 ms have passed, Dispose returns even if the state has not reached
                // None.
                if (sw.ElapsedMilliseconds > 5000) return;
			}
			
		}    

        /// <summary>
        /// Queries WMI for Win32_SystemDriver entries and looks for one whose Description is
        /// exactly "IDS uEye Kernel Driver". Entries without a description are skipped, and the
        /// loop stops at the first match.
        /// </summary>
        private void CheckForUEyeDriver()
        {
            Trace.WriteInfo("Running uEye driver check");

            var isDriverPresent = false;

            try
            {
                var query = new SelectQuery("Win32_SystemDriver");
                var searcher = new ManagementObjectSearcher(query);

                foreach (var obj in searcher.Get())
                {
                    var description = obj["Description"];
                    if (null == description) continue;
                    var descriptionStr = (string)description;

                    // CompareTo returns 0 only for an equal string, so partial or differently
                    // cased descriptions do not count as a match.
                    if (0 != descriptionStr.CompareTo("IDS uEye Kernel Driver")) continue;
                    isDriverPresent = true;
                    break;
                }

                // When no match is found, the user sees an error box with a globally looked-up
                // text and a warning is traced. The caller continues regardless.
                if (!isDriverPresent)
                {
                    string mes = GenFunc.GetGlobalText(13700);
                    MessageBox.Show(mes, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Trace.Write(TraceTypes.Warning, "Could not find uEye driver.");
                }
            }
            catch (Exception ex)
            {
                // A WMI failure is written to System.Diagnostics.Trace and the check is abandoned
                // without showing a message box.
                System.Diagnostics.Trace.Write(ex);
                System.Diagnostics.Trace.Write(TraceTypes.Warning, "Check for uEye driver has been aborted.");
            }
        }

        /// <summary>
        /// AutoDip is checked first, so when AutoDip and AutoPrint are both true the logged type is
        /// Dip. When both are false it is Normal.
        /// </summary>
        void LogPositioningType()
        {
            if (placerData.AutoDip)
            {
                _inspectionManager.PositioningLog.PositioningType = (int)PositioningMode.Dip;
            }
            else if (placerData.AutoPrint)
            {
                _inspectionManager.PositioningLog.PositioningType = (int)PositioningMode.Print;
            }
            else
            {
                _inspectionManager.PositioningLog.PositioningType = (int)PositioningMode.Normal;
            }
            
        }

        /// <summary>
        /// Picks the next step of an automated run from a key, TensOfActualState *
        /// 10 + OnesOfActualState. A check fires only when three
        /// things hold: the key equals its value, the matching Processing cell is 1, and
        /// ProcessState is not 2. With a multiplier of 10, Tens = 1 and Ones = 2 give 12 and select
        /// the Processing[1, 2] step. Every selected step increments ProcessNumbers and returns
        /// true. This method never changes TensOfActualState or OnesOfActualState, so calling it
        /// again with the same values selects the same step.
        /// </summary>
        bool StateMachineSelector()
        {
            // Key 0 is the only step that sets SolderMode to 1, and it does so before entering
            // DeSoldering.
            if ((TensOfActualState * 10 + OnesOfActualState == 0) && Processing[0, 0] == 1 && ProcessState != 2)
            {
                SolderMode = 1;
                CurrentState = States.DeSoldering;
                ProcessNumbers = ProcessNumbers + 1;
                return true;
            }
            if ((TensOfActualState * 10 + OnesOfActualState == 10) && Processing[1, 0] == 1 && ProcessState != 2)
            {
                CurrentState = States.FindingTargets;
                ProcessNumbers = ProcessNumbers + 1;
                return true;
            }
            if ((TensOfActualState * 10 + OnesOfActualState == 11) && Processing[1, 1] == 1 && ProcessState != 2)
            {
                // Key 11 chooses PrintPositioning when AutoPrint is set, otherwise DetectingPins.
                CurrentState = placerData.AutoPrint ? States.PrintPositioning : States.DetectingPins;
                ProcessNumbers = ProcessNumbers + 1;
                return true;
            }
            if ((TensOfActualState * 10 + OnesOfActualState == 12) && Processing[1, 2] == 1 && ProcessState != 2)
            {
                // Key 12 chooses DipPositioning when AutoDip is set, otherwise Positioning.
                CurrentState = placerData.AutoDip ? States.DipPositioning : States.Positioning;
                ProcessNumbers = ProcessNumbers + 1;
                return true;
            }
            if ((TensOfActualState * 10 + OnesOfActualState == 20) && Processing[2, 0] == 1 && ProcessState != 2)
            {
                CurrentState = States.Inspect;
                ProcessNumbers = ProcessNumbers + 1;
                return true;
            }
            if ((TensOfActualState * 10 + OnesOfActualState == 30) && Processing[3, 0] == 1 && ProcessState != 2)
            {
                // Key 30 resets SolderMode to 0 before entering Soldering.
                SolderMode = 0;
                CurrentState = States.Soldering;
                ProcessNumbers = ProcessNumbers + 1;
                return true;
            }
            if ((TensOfActualState * 10 + OnesOfActualState == 40) && Processing[4, 0] == 1 && ProcessState != 2)
            {
                CurrentState = States.DurabilityTests;
                ProcessNumbers = ProcessNumbers + 1;
                return true;
            }
            else
            {
                // Every branch above returns, so this else is reached by any miss: an unlisted key
                // such as 13, a disabled Processing cell, or ProcessState equal to 2. BeginInvoke
                // starts the next durability repetition asynchronously, whereas
                // JumpToNextPositioningState invokes the delegates directly on the calling thread.
                ProcessState = 0;
                ProcessNumbers = 0;
                if (numberDurabilityRepetitions > 0 && actualDurabilityTest != null)
                {
                    numberDurabilityRepetitions--;
                    actualDurabilityTest.BeginInvoke(numberDurabilityRepetitions, null, null);
                }
                CurrentState = States.Idle;
                return false;
            }
        }

        /// <summary>
        /// Fixed order used when Automated is false: Idle, FindingTargets, PrintPositioning or
        /// DetectingPins, then DipPositioning or Positioning, Inspect, then DurabilityTests or
        /// Prepare. Soldering finishes the run.
        /// Any state not listed aborts. If CompletePositioningInProgress is false, this only resets
        /// ProcessNumbers and returns to Idle.
        /// </summary>
        private void JumpToNextPositioningState()
        {
            // When no complete run is active, the step counter is cleared and the engine returns
            // to Idle without saving or aborting anything.
            if (!CompletePositioningInProgress)
            {
                ProcessNumbers = 0;
                CurrentState = States.Idle;
            }
            else
            {
                // Switches on the state that has just finished and sets its successor.
                switch (State)
                {
                    // Leaving Idle does not count as a step. For example, FindingTargets,
                    // DetectingPins, Positioning and Inspect each add one, which raises
                    // ProcessNumbers by 4.
                    case States.Idle:
                        CurrentState = States.FindingTargets;
                        break;

                    case States.FindingTargets:
                        ProcessNumbers = ProcessNumbers + 1;
                        CurrentState = placerData.AutoPrint ? States.PrintPositioning : States.DetectingPins;
                        break;

                    case States.DetectingPins:
                        ProcessNumbers = ProcessNumbers + 1;
                        CurrentState = placerData.AutoDip ? States.DipPositioning : States.Positioning;
                        break;

                    case States.Positioning:
                        ProcessNumbers = ProcessNumbers + 1;
                        CurrentState = States.Inspect;
                        break;

                    case States.DipPositioning:
                        ProcessNumbers = ProcessNumbers + 1;
                        CurrentState = States.Inspect;
                        break;

                    case States.PrintPositioning:
                        ProcessNumbers = ProcessNumbers + 1;
                        CurrentState = States.Inspect;
                        break;

                    case States.Inspect:
                        ProcessNumbers = ProcessNumbers + 1;
                        // The DurabiltiyTests flag decides whether Inspect leads to
                        // DurabilityTests or to Prepare.
                        CurrentState = DurabiltiyTests ? States.DurabilityTests : States.Prepare;                      
                        break;

                    case States.Soldering:
                        ProcessNumbers = ProcessNumbers + 1;
                        // Soldering advances the inspection manager to the next positioning,
                        // clears the run flag and returns to Idle.
                        FinishCompletePositioningProcess();
                        break;


                    case States.DurabilityTests:
                        // Each repetition restarts at FindingTargets. It decrements first, then
                        // calls actualMFUTest and actualDurabilityTest synchronously with the remaining count. At zero the run
                        // goes to Idle and shows a message box.
                        if (numberDurabilityRepetitions > 0)
                        {
                            CurrentState = States.FindingTargets;
                            numberDurabilityRepetitions--;
                            if (actualMFUTest != null)
                                actualMFUTest(numberDurabilityRepetitions);
                            if (actualDurabilityTest != null)
                                actualDurabilityTest(numberDurabilityRepetitions);
                        }
                        else
                        {
                            CurrentState = States.Idle;
                            MessageBox.Show("Durabilitiy Test Finished Select another Position");
                        }
                        break;

                    default:                        
                        // An unexpected state ends the run through AbortPositioning.
                        AbortPositioning();
                        break;
                }
            }
        }

        private void AbortPositioning()
        {
            // The error line is written first, while State and SubState still show where the run
            // stopped. AbortProcess later sets the state to Idle.
            WriteError(State, (PositioningSubStates)SubState);

            Trace.WriteInfo("Abort positioning");

            CompletePositioningInProgress = false;
            VirtualPositioning = false;
            // The counters and flags are cleared before AbortProcess, so a later
            // CompletePositioning starts from a clean run.
            ProcessNumbers = 0;
            Trace.WriteInfo("VirtualPositioning set to false");
            AbortProcess();         
            // Results are saved before the inspection manager moves on to the next positioning.
            _inspectionManager.SavePositioningResults();            
            _inspectionManager.NextPositioning();
            Trace.WriteInfo("Abortion of Positioning finished");

            UnloadMFUOptimizationParameters();
        }

        /// <summary>
        /// Puts the hardware and overlays in a neutral state and returns to Idle: vacuum off, both
        /// live modes off, both lights off, pin-one and crosshair overlays hidden.
        /// </summary>
        private void AbortProcess()
        {
            PickerVacuumOff();
            Cam1SwitchOffLiveMode();
            Cam2SwitchOffLiveMode();
            SwitchOffBottomLight();
            SwitchOffTopLight();

            _inspectionManager.VisualizationAlgorithm.ShowPinOne = false;
            _inspectionManager.VisualizationAlgorithm.ShowCrosshairs = false;

            // Clearing these flags makes the next run treat the component as not lifted, with no
            // lifted-component region of interest set.
            componentAlreadyLifted = false;
            roiForLiftedComponentIsSet = false;

            CurrentState = States.Idle;
        }

        /// <summary>
        /// The normal end of a complete run. Unlike AbortPositioning, nothing is saved here and no
        /// error line is written.
        /// </summary>
        private void FinishCompletePositioningProcess()
        {
            _inspectionManager.NextPositioning();
            CompletePositioningInProgress = false;
            CurrentState = States.Idle;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void OnError()
        {
            ExceptionHandling.OnCallError(13800, 1, true);
        }

        public void OnCallPickerSwitchOff(string eMsg)
        {
            // Stores the switch-off event and logs both the message and the new flag value.
            _pickerSwitchOff = true;
            Trace.Write(TraceTypes.Info, string.Format("OnCallPickerSwitchOff Message: [{0}] Value: [{1}]", eMsg, _pickerSwitchOff.ToString()));
        }
        public void OnCallPickerSwitchOn(string eMsg)
        {
            _pickerSwitchOff = false;
            Trace.Write(TraceTypes.Info, string.Format("OnCallPickerSwitchOn Message: [{0}] Value: [{1}]", eMsg, _pickerSwitchOff.ToString()));
        }
        /// <summary>
        /// Subscribes both picker handlers and starts with the picker marked as switched on. Each
        /// call adds another subscription, so repeated calls make each handler run more than once
        /// per event.
        /// </summary>
        public void AttachPickerSwitchOffEventListener()
        {
            iCOM.OnPickerSwitchOff += OnCallPickerSwitchOff;
            iCOM.OnPickerSwitchOn += OnCallPickerSwitchOn;
            _pickerSwitchOff = false;
        }
        public void DetachPipetteSwitchOffEventListener()
        {
            iCOM.OnPickerSwitchOff -= OnCallPickerSwitchOff;
            iCOM.OnPickerSwitchOn -= OnCallPickerSwitchOn;
        }

        /// <summary>
        /// The value that the switch-off methods write to the lights.
        /// </summary>
        public int LightOffValue
        {
            get { return lightOffValue; }
        }

        /// <summary>
        /// Does nothing in simulation. If the light is already off it only logs. Otherwise it saves
        /// the old value in Handshake and writes the off value, then polls every 10 ms while Value
        /// and Handshake differ.
        /// </summary>
        public void SwitchOffTopLight()
        {
            if (simulation) return;
            if (LightsTop.Value != LightOffValue)
            {
                LightsTop.Handshake = LightsTop.Value;
                LightsTop.Value = LightOffValue;
                while (LightsTop.Value != LightsTop.Handshake)
                {
                    // Timeout is incremented but never reset in this method. Starting from 0, the
                    // limit allows about 500 waits of 10 ms, roughly 5 s, before a warning is
                    // traced and the loop stops.
                    LightsTop.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (LightsTop.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Warning, string.Format("Change Top Light Timout"));
                        break;
                    }
                }
            }
            // The light value is logged after every call, including calls where the light was
            // already off.
            Trace.Write(TraceTypes.Info, string.Format("Top Light after change: [{0}]", LightsTop.Value.ToString()));
        }

        /// <summary>
        /// Uses the same handshake and timeout loop as SwitchOffTopLight, applied to the bottom
        /// light.
        /// </summary>
        public void SwitchOffBottomLight()
        {
            if (simulation) return;
            if (LightsBottom.Value != LightOffValue)
            {
                LightsBottom.Handshake = LightsBottom.Value;
                LightsBottom.Value = LightOffValue;
                while (LightsBottom.Value != LightsBottom.Handshake)
                {
                    LightsBottom.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (LightsBottom.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Warning, string.Format("Change Bottom Light Timout"));
                        break;
                    }
                }
            }
            Trace.Write(TraceTypes.Info, string.Format("Bottom Light after change: [{0}]", LightsBottom.Value.ToString()));
        }

        /// <summary>
        /// Uses the same handshake loop for the RPC light. Neither Ending nor AbortProcess calls
        /// it.
        /// </summary>
        public void SwitchOffRPCLight()
        {
            if (simulation) return;
            if (LightsRPC.Value != LightOffValue)
            {
                LightsRPC.Handshake = LightsRPC.Value;
                LightsRPC.Value = LightOffValue;
                while (LightsRPC.Value != LightsRPC.Handshake)
                {
                    LightsRPC.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (LightsRPC.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Warning, string.Format("Change RPC Light Timout"));
                        break;
                    }
                }
            }
            Trace.Write(TraceTypes.Info, string.Format("RPC Light after change: [{0}]", LightsRPC.Value.ToString()));
        }

        /// <summary>
        /// Uses the same handshake loop as SwitchOffTopLight but with a given target. Requesting
        /// the current value only logs it.
        /// </summary>
        public void ChangeTopLight(int light)
        {
            if (simulation) return;
            if (LightsTop.Value != light)
            {
                LightsTop.Handshake = LightsTop.Value;
                LightsTop.Value = light;
                while (LightsTop.Value != LightsTop.Handshake)
                {
                    LightsTop.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (LightsTop.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Warning, string.Format("Change Top Light Timout"));
                        break;
                    }
                }
            }
            Trace.Write(TraceTypes.Info, string.Format("Top Light after change: [{0}]", LightsTop.Value));
        }

        /// <summary>
        /// Ignores simulation and does not wait. It writes Handshake and Value and returns
        /// immediately, so the light may not have changed yet.
        /// </summary>
        public void ChangeTopLightTest(int light)
        {
            if (LightsTop.Value != light)
            {
                LightsTop.Handshake = LightsTop.Value;
                LightsTop.Value = light;                
            }
            Trace.Write(TraceTypes.Info, string.Format("Top Light after change: [{0}]", LightsTop.Value.ToString()));
        }

        #endregion Methods

    }

}
