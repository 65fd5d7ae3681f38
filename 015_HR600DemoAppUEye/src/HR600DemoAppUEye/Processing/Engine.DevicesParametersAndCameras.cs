/*
 * Drives the machine's lights, motors and vacuum valves, loads engine, process and calibration
 * parameters from XML, and manages three uEye cameras. Each device command writes a new Value
 * after copying the old one into Handshake, then polls every 10 ms until Handshake catches up or a
 * Timeout counter passes 500. The cameras are matched by model name, opened, and their pixel
 * clock, framerate and exposure are captured as "standard" values. Switching one camera to live
 * mode first switches the other two off, which restores their standard values. All three cameras
 * report images through one handler, and the state, substate and view properties forward changes
 * to callbacks.
 */
namespace HR600DemoAppUEye.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    
    using COM.Interfaces;
    
    using EvdeNo.Common.FromBase;
    using EvdeNo.MotionControl.Enums;
    using EvdeNo.MotionControl.Interfaces;
    
    using GarneVo.Basic;
    
    using Helper;
    
    using DorviTro.Core.Diagnostics;
    using DorviTro.Core.Processing;
    using DorviTro.Data.Imaging;
    using DorviTro.Devices;
    using DorviTro.Devices.Cameras;

    using OpenCvSharp;
    
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        /// <summary>
        /// Sets the bottom light and blocks until the light's Handshake equals the new Value.
        /// Starting with Timeout at 0, the loop gives up after 501 waits of 10 ms, about 5 s. On
        /// timeout it breaks, so the info trace below still reports the value.
        /// </summary>
        public void ChangeBottomLight(int light)
        {
            // do not switch on/off lights in simulation (slows processing time)
            if (simulation)
            {
                return;
            }

            if (LightsBottom.Value != light)
            {
                // The old value goes into Handshake so that the loop keeps running until Handshake
                // is brought up to the new Value.
                LightsBottom.Handshake = LightsBottom.Value;
                LightsBottom.Value = light;
                while (LightsBottom.Value != LightsBottom.Handshake)
                {
                    LightsBottom.Timeout++;
                    ThreadUtil.WaitParallel(10);

                    if (LightsBottom.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("Change Bottom Light Timout"));
                        break;
                    }
                }
            }

            Trace.Write(TraceTypes.Info, string.Format("Bottom Light after change: [{0}]", LightsBottom.Value));
        }

        /// <summary>
        /// Writes the value and handshake like ChangeBottomLight but neither waits for the
        /// handshake nor skips in simulation, so it returns at once.
        /// </summary>
        public void ChangeBottomLightTest(int light)
        {
            if (LightsBottom.Value != light)
            {
                LightsBottom.Handshake = LightsBottom.Value;
                LightsBottom.Value = light;
            }

            Trace.Write(TraceTypes.Info, string.Format("Bottom Light after change: [{0}]", LightsBottom.Value));
        }

        /// <summary>
        /// Same handshake wait as ChangeBottomLight, but on timeout it returns without the info
        /// trace.
        /// </summary>
        public void ChangeRPCLight(int light)
        {
            // do not switch on/off lights in simulation (slows processing time)
            if (simulation)
            {
                return;
            }

            if (LightsRPC.Value != light)
            {
                LightsRPC.Handshake = LightsRPC.Value;
                LightsRPC.Value = light;
                while (LightsRPC.Value != LightsRPC.Handshake)
                {
                    LightsRPC.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (LightsRPC.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("Change RPC Light Timout"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the heating head with the same handshake wait. Unlike the light methods it has no
        /// simulation check, so it also waits in simulation.
        /// </summary>
        public void MoveHeatingHead(int value)
        {
            if (MotorHead.Value.CompareTo(value) != 0)
            {
                MotorHead.Handshake = MotorHead.Value;
                MotorHead.Value = value;
                while (MotorHead.Value != MotorHead.Handshake)
                {
                    MotorHead.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (MotorHead.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("Change Position Heating Head Timout"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the pipette with the same handshake pattern. It runs in simulation too, and
        /// returns early when the position already equals the request.
        /// </summary>
        public void MovePipette(int value)
        {
            if (MotorPipette.Value.CompareTo(value) != 0)
            {
                MotorPipette.Handshake = MotorPipette.Value;
                MotorPipette.Value = value;
                while (MotorPipette.Value != MotorPipette.Handshake)
                {
                    MotorPipette.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (MotorPipette.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("Change Position Pipette Timout"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Releases the picker vacuum and waits for the handshake. It does nothing when the vacuum
        /// is already off.
        /// </summary>
        public void PickerVacuumOff()
        {
            if (simulation)
            {
                return;
            }

            if (vacPicker.Value)
            {
                vacPicker.Handshake = vacPicker.Value;
                vacPicker.Value = false;
                while (vacPicker.Value != vacPicker.Handshake)
                {
                    vacPicker.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (vacPicker.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("Picker Vacuum Off Timout"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of PickerVacuumOff: switches the picker vacuum on and waits for the handshake,
        /// skipping when it is already on or in simulation.
        /// </summary>
        public void PickerVacuumOn()
        {
            if (simulation)
            {
                return;
            }

            if (!vacPicker.Value)
            {
                vacPicker.Handshake = vacPicker.Value;
                vacPicker.Value = true;
                while (vacPicker.Value != vacPicker.Handshake)
                {
                    vacPicker.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (vacPicker.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("Picker Vacuum On Timout"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Pipette vacuum off with the handshake wait. Unlike the picker variants, it is not
        /// skipped in simulation.
        /// </summary>
        public void PipetteVacuumOff()
        {
            if (vacPipette.Value)
            {
                vacPipette.Handshake = vacPipette.Value;
                vacPipette.Value = false;
                while (vacPipette.Value != vacPipette.Handshake)
                {
                    vacPipette.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (vacPipette.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("Pipette Vacuum Off Timout"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Pipette vacuum on. Like PipetteVacuumOff, it also waits in simulation.
        /// </summary>
        public void PipetteVacuumOn()
        {
            if (!vacPipette.Value)
            {
                vacPipette.Handshake = vacPipette.Value;
                vacPipette.Value = true;
                while (vacPipette.Value != vacPipette.Handshake)
                {
                    vacPipette.Timeout++;
                    ThreadUtil.WaitParallel(10);
                    if (vacPipette.Timeout > 500)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("Pipette Vacuum On Timout"));
                        return;
                    }
                }
            }
        }
        

        /// <summary>
        /// Polled by the process to decide whether auto mode may advance to the next step. The
        /// first call in a new state starts a background wait of _waitForNextStepTime ms. Calls
        /// keep returning false until that wait finishes, and true afterwards.
        /// </summary>
        public bool AutoPositioning()
        {
            // State and substate are packed into one number, e.g. state 3, substate 2 gives 32. A
            // different number means a new step, so all three flags are cleared and the timer
            // restarts.
            if (_actState != (int) CurrentState * 10 + CurrentSubState)
            {
                _initWaitingTime = false;
                _autoModeResults = false;
                _timeGone = false;
            }
            _actState = (int) CurrentState * 10 + CurrentSubState;

            if (AutoMode)
            {
                if (!_initWaitingTime)
                {
                    // The task sets _initWaitingTime itself, then sleeps for the boxed wait time
                    // passed as its state argument.
                    Task<string> callDuration = Task<string>.Factory.StartNew((object input) =>
                    {
                        _initWaitingTime = true;
                        _autoModeResults = false;
                        System.Threading.Thread.Sleep(((int) input));
                        return String.Format("Duration time was {0}.", input);
                    }, _waitForNextStepTime);


                    // Runs after the sleep. _timeGone is set regardless of mode, but
                    // _autoModeResults only if auto mode is still on at that moment.
                    callDuration.ContinueWith(ant =>
                    {
                        _timeGone = true;
                        Console.WriteLine(ant.Result);
                        if (AutoMode)
                        {
                            _autoModeResults = true;
                        }
                    }
                        );
                }

                // Every call blocks for 50 ms, so a caller polling in a loop is
                // paced by this even while the result is false.
                ThreadUtil.WaitParallel(50);
                
                // _timeGone makes the result true even if auto mode was toggled off and back on
                // during the wait.
                if (_timeGone)
                {
                    _autoModeResults = true;
                }
                return _autoModeResults;
            }
            // Outside auto mode no timer runs; the last result is returned after the same 50 ms
            // pacing.
            ThreadUtil.WaitParallel(50);
            return _autoModeResults;
        }

        /// <summary>
        /// Clears the auto-mode flags so that the next AutoPositioning call starts a fresh wait
        /// even within the same state.
        /// </summary>
        public void ResetAutoMode()
        {
            _initWaitingTime = false;
            _autoModeResults = false;
            _timeGone = false;
        }

        private IPosition GetActualPosition()
        {
            return iCOM.GetActualPosition();
        }
        
        /// <summary>
        /// Setting the view always raises the changeView callback, even if the value is unchanged.
        /// </summary>
        public int CurrentView
        {
            get
            {
                return _currentView;
            }
            protected set
            {
                _currentView = value;
                this.OnViewChanged();
            }
        }

        /// <summary>
        /// Each assignment notifies goOnWithProcess with the new substate, with no equality check.
        /// </summary>
        public int CurrentSubStateWhileWaiting
        {
            get
            {
                return _currentSubStateWhileWaiting;
            }
            protected set
            {
                _currentSubStateWhileWaiting = value;
                this.OnGoOnWithProcess();
            }
        }


        /// <summary>
        /// Reads and writes the base sequencer State. A change raises currentStateChanged, and
        /// assigning the same value does nothing.
        /// </summary>
        public States CurrentState
        {
            get
            {
                return this.State;
            }

            protected set
            {
                if (this.State == value)
                {
                    return;
                }

                State = value;
                this.OnCurrentStateChanged();
            }
        }

        /// <summary>
        /// Like CurrentState, but for the substate. Both report the pair through the same callback.
        /// </summary>
        public int CurrentSubState
        {
            get
            {
                return this.SubState;
            }

            protected set
            {
                if (this.SubState == value)
                {
                    return;
                }

                this.SubState = value;
                this.OnCurrentStateChanged();
            }
        }

        private void OnCurrentStateChanged()
        {
            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            Action<int, int> handler = this.currentStateChanged;
            if (handler != null)
            {
                handler((int)State, SubState);
            }
        }

        private void OnViewChanged()
        {
            Action<int> handler = this.changeView;
            if (handler != null)
            {
                handler(_currentView);
            }
        }

        private void OnGoOnWithProcess()
        {
            Action<int> handler = this.goOnWithProcess;
            if (handler != null)
            {
                handler(_currentSubStateWhileWaiting);
            }
        }

        /// <summary>
        /// Aborting is handled as an ordinary Stop command through the sequencer.
        /// </summary>
        private void OnAbortProcessing()
        {
            this.ExecuteCmd(Cmds.Stop);
        }

        /// <summary>
        /// Reads process settings from the process parameter XML by section and key, writing each
        /// into its field by reference.
        /// </summary>
        private void LoadProcessingParameters()
        {
            // Waiting times
            InspectionManager.LoadParameter(_inspectionManager.ProcessParametersXml, "waiting times", "waitForNextStepTime",
                ref (_waitForNextStepTime));

            // Tracking Mode
            InspectionManager.LoadParameter(_inspectionManager.ProcessParametersXml, "tracking mode", "trackingMode",
                ref (_trackingMode));

            // These two reads have no try/catch here, so an exception reaches the caller.
            InspectionManager.LoadParameter(_inspectionManager.ProcessParametersXml,
                "separate rotation step during normal positioning", "separateRotationStepDuringNormalPositioning",
                ref(_separateRotationStepDuringNormalPositioning));

            InspectionManager.LoadParameter(_inspectionManager.ProcessParametersXml,
                                  "number of repetitions when grabImage failed", "numberOfRepetitionWhenGrabImageFailed",
                                  ref _numberOfRepetitionWhenGrabImageFailed);
        }

        /// <summary>
        /// Loads general parameters. Everything runs in one try, so a failing read skips every read
        /// after it, and the user gets a message box.
        /// </summary>
        private void LoadEngineParameters()
        {
            try
            {
                Trace.WriteInfo("LoadEngineParameters");
                // General Project Parameters
                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "waiting times",
                    "waitForOkSleepTime", ref _waitForOkSleepTime);

                // Light Values
                Lights.MaxLightValue = PridanexXmlHelper.LoadParameterInt(_inspectionManager.GeneralParametersXml,
                         "light values", "maxLightValue", Lights.MaxLightValue);

                // The current limit is passed as the last argument, the fallback of this helper
                // call.
                Lights.MinLightValue = PridanexXmlHelper.LoadParameterInt(_inspectionManager.GeneralParametersXml,
                         "light values", "minLightValue", Lights.MinLightValue);

                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "light values", "lightOffValue",
                                ref lightOffValue);

                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "light values", "lightValueBottomFindPicker",
                                ref lightValueBottomFindPicker);

                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "light values", "lightValueTopFindTarget",
                                ref lightValueTopFindTarget);

                // connection setup
                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "HR600MotBus",
                    "hr600MbiSerialNumber", ref _hr600MbiSerialNumber);

                // Camera bandwidth limit is a static setting on the UEye2 class, not a per-camera
                // one, and is read before the cameras are opened.
                UEye2.MaxMBytePerSecond = PridanexXmlHelper.LoadParameterDouble(_inspectionManager.GeneralParametersXml, "camera parameters", "MaxMBytePerSecond", UEye2.MaxMBytePerSecond); 

                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "general",
                    "componentPlacingHeightOffset", ref componentPlacingHeightOffset);

                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "general", "fiducialShiftThreshold",
                    ref (fiducialShiftThreshold));
                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "general", "fiducialXShiftThreshold",
                    ref (fiducialXShiftThreshold));
                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "general", "fiducialYShiftThreshold",
                    ref (fiducialYShiftThreshold));
                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "general", "fiducialZShiftThreshold",
                    ref (fiducialZShiftThreshold));
                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "general", "showPositioningResult",
                    ref (showPositioningResult));
                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "general", "initialBestMatch",
                    ref (initialBestMatch));

                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "diagnosis",
                    "Number of iterations in image to motor diagnosis", ref (imtIterationCount));

                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "diagnosis",
                    "Number of iterations in axis precision diagnosis", ref (tapIterationCount));

                InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "diagnosis",
                    "Number motor steps the Z-axis will be over the glass position", ref (tapStepsToMoveUpFromGlass));

            }
            catch (Exception e)
            {
                Trace.WriteError(e.ToString());
                System.Windows.Forms.MessageBox.Show("Could not load engine parameter");
            }
        }

        /// <summary>
        /// Chooses the calibration source and loads it into the inspection manager, then reads
        /// light and picker values from the same source.
        /// </summary>
        private void LoadCalibrationData()
        {
            try
            {
                Trace.WriteInfo("Loading calibration data");
                PridanexXmlParameter calib;
                if (simulation)
                { // simulation MUST be initialized BEFORE calling the LoadParameters Functions!!!
                    // In simulation a fresh parameter object is named IniPath +
                    // "Simulation\\Calibration", and the image-to-motor conversion saves into the
                    // Simulation folder.
                    calib = new PridanexXmlParameter();
                    simulationPath = _inspectionManager.IniPath + "Simulation\\";
                    calib.Name = simulationPath + "Calibration";
                    _inspectionManager.ImageToMotorConversionAlgorithm.SavePath = simulationPath;
                }
                else
                {
                    // On the real machine the project's calibration XML and calibration path are
                    // used instead.
                    calib = _inspectionManager.CalibrationDataXml;
                    _inspectionManager.ImageToMotorConversionAlgorithm.SavePath = _inspectionManager.CalibrationDataPath;
                }
                _inspectionManager.LoadCalibrationData(calib);


                // lights
                InspectionManager.LoadParameter(calib, "light values", "lightValueBottomFindFiducialsBottom",
                    ref (lightValueBottomFindFiducialsBottom));
                // These values come from the chosen calibration source, so in simulation they
                // differ from the machine's.
                InspectionManager.LoadParameter(calib, "light values", "lightValueBottomFindFiducialsTop",
                    ref (lightValueBottomFindFiducialsTop));

                // Picker 
                InspectionManager.LoadParameter(calib, "picker", "pickerXPosition", ref pickerXPosition);
                // All three picker values are read only after the calibration data has been
                // loaded.
                InspectionManager.LoadParameter(calib, "picker", "pickerYPosition", ref pickerYPosition);
                InspectionManager.LoadParameter(calib, "picker", "liftPickerOffset", ref liftPickerOffset);
            }
            catch (Exception e)
            {
                Trace.WriteError(e.ToString());
                System.Windows.Forms.MessageBox.Show("Could not load Calibration data");
            }
        }

        /// <summary>
        /// Opens top, bottom and RPC cameras in that order. A missing camera is traced and leaves
        /// its IsOpen flag false; it does not throw.
        /// </summary>
        private void InitCameras()
        {
            InitCam1();
            InitCam2();
            InitCamRpc();
        }

        /// <summary>
        /// Opens the top camera. The model name comes from XML, with a built-in default, and is
        /// matched against the enumerated cameras.
        /// </summary>
        private void InitCam1()
        {
            var cameraModelTop = PridanexXmlHelper.LoadParameterString(_inspectionManager.GeneralParametersXml, "camera parameters top",
                "cameraModel", "UI164xLE-C");

            List<UEyeModel> camList = new List<UEyeModel>(UEye2.GetAllCameras());
            int camIndex = camList.FindIndex(x => x.Model == cameraModelTop);

            // A camera that is not found leaves cam1IsOpen false, so the live-mode methods call
            // InitCam1 again next time.
            if (camIndex < 0)
            {
                Trace.Write(TraceTypes.Error, "Cam1 is not plugged in.");
                this.cam1IsOpen = false;
                return;
            }
            Trace.WriteInfo("Found Cam1");
            // Code defaults are set first, then Cam1.xml is loaded into the same parameter object,
            // before Open applies them.
            cam1.SetParametersOnOpen = true;
            CamParameters.SetCam1Parameters(cam1);
            CamParameters.LoadParameters(_inspectionManager.IniPath, "Cam1.xml", cam1.Parameters);
            // Camera port is the list index plus one, e.g. the second listed camera (index 1) gets
            // port 2.
            cam1.UEye2Parameter.CameraPort = camIndex + 1;
            cam1.Open();
            cam1.StopLiveVideo();
            this.cam1IsOpen = true;
            // wait for Cam
            this.cam1.EventImageReady += new Camera2.ImageReady(OnNextImageReady);

            // Pixel clock
            this._standardPixelClockCam1 = cam1.UEye2Parameter.PixelClock;

            // exposure
            standardExposureCam1 = cam1.UEye2Parameter.Exposure;
            // framerate
            standardFramerateCam1 = cam1.UEye2Parameter.Framerate;
            // exposure Find Target
            InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "camera parameters top", "exposureFindTarget", ref (exposureFindTarget));
        }

        /// <summary>
        /// Opens the bottom camera the same way as InitCam1, and also passes its resolution to the
        /// inspection manager as the image size for processing.
        /// </summary>
        private void InitCam2()
        {
            var cameraModelBottom = PridanexXmlHelper.LoadParameterString(_inspectionManager.GeneralParametersXml, "camera parameters bottom",
                                               "cameraModel", "UI154xLE-M");

            List<UEyeModel> camList = new List<UEyeModel>(UEye2.GetAllCameras());
            int camIndex = camList.FindIndex(x => x.Model == cameraModelBottom);

            // As with Cam1, a missing camera is traced and InitCam2 returns, leaving cam2IsOpen
            // false.
            if (camIndex < 0)
            {
                Trace.Write(TraceTypes.Error, "Cam2 is not plugged in.");
                this.cam2IsOpen = false;
                return;
            }
            Trace.WriteInfo("Found Cam2");
            // SetParametersOnOpen is enabled before Open so that the defaults and Cam2.xml are
            // applied when the camera opens.
            cam2.SetParametersOnOpen = true;
            CamParameters.SetCam2Parameters(cam2);
            CamParameters.LoadParameters(_inspectionManager.IniPath, "Cam2.xml", cam2.Parameters);
            cam2.UEye2Parameter.CameraPort = camIndex + 1;
            cam2.Open();
            cam2.StopLiveVideo();
            this.cam2IsOpen = true;
            // wait for Cam
            this.cam2.EventImageReady += new Camera2.ImageReady(OnNextImageReady);

            // Pixel clock
            this._standardPixelClockCam2 = cam2.UEye2Parameter.PixelClock;

            // exposure
            this.standardExposureCam2 = cam2.UEye2Parameter.Exposure;
            // framerate
            this.standardFramerateCam2 = cam2.UEye2Parameter.Framerate;

            // load image dimensions for the image processing
            _inspectionManager.SetImageDimensions(cam2.UEye2Parameter.Resolution.Width, cam2.UEye2Parameter.Resolution.Height);
        }

         /// <summary>
         /// Opens the RPC camera and records its full image size and binning for later use.
         /// </summary>
         private void InitCamRpc()
        {
            var cameraModelRpc = PridanexXmlHelper.LoadParameterString(_inspectionManager.GeneralParametersXml, "camera parameters rpc",
                                               "cameraModel", "UI149xLE-C");

            List<UEyeModel> camList = new List<UEyeModel>(UEye2.GetAllCameras());
            int camIndex = camList.FindIndex(x => x.Model == cameraModelRpc);
    
            // If the model is not found, camRPCIsOpen stays false and none of the size or binning
            // fields are updated.
            if (camIndex < 0)
            {
                Trace.Write(TraceTypes.Error, "CamRPC is not plugged in.");
                this.camRPCIsOpen = false;
                return;
            }
            Trace.WriteInfo("Found CamRPC");
            this.camRPC.SetParametersOnOpen = true;
            CamParameters.SetCamRPCParameters(camRPC);
            CamParameters.LoadParameters(_inspectionManager.IniPath, "CamRPC.xml", camRPC.Parameters);
            camRPC.UEye2Parameter.CameraPort = camIndex + 1;
            camRPC.Open();
            camRPC.StopLiveVideo();
            this.camRPCIsOpen = true;
            // wait for Cam
            this.camRPC.EventImageReady += new Camera2.ImageReady(OnNextImageReady);

            // Pixel clock
            this.standardPixelClockCamRPC = camRPC.UEye2Parameter.PixelClock;

            // exposure
            this.standardExposureCamRPC = camRPC.UEye2Parameter.Exposure;
            // framerate
            this.standardFramerateCamRPC = camRPC.UEye2Parameter.Framerate;

            // load image dimensions for the image processing
            this.imageWidthRPC = (camRPC.UEye2Parameter.Resolution.Width * camRPC.UEye2Parameter.Binning.Width);
            // Resolution is multiplied by binning, e.g. width 640 with binning 2 gives
            // imageWidthRPC 1280.
            this.imageHeightRPC = (camRPC.UEye2Parameter.Resolution.Height * camRPC.UEye2Parameter.Binning.Height);
            // The larger of the two binning factors is kept, e.g. 2 horizontally and 1 vertically
            // gives 2.
            this.binningRPC = Math.Max(camRPC.UEye2Parameter.Binning.Width, camRPC.UEye2Parameter.Binning.Height);
        }


        /// <summary>
        /// Each loader has its own try/catch, so a failure in one still lets the others run.
        /// </summary>
        private void LoadAllParameters()
        {
            this.LoadAlgorithmParameter();
            this.LoadInspectionManagerParameter();
            this.LoadEngineParameters();
            this.LoadCalibrationData();
        }

        private void LoadAlgorithmParameter()
        {
            try
            {
                _inspectionManager.LoadParametersOfEachAlgorithm();
            }
            catch (Exception e)
            {
                Trace.WriteError(e.ToString());
                System.Windows.Forms.MessageBox.Show("Could not load algorithm parameter");
            }
        }

        private void LoadInspectionManagerParameter()
        {
            try
            {
                _inspectionManager.LoadInspectionManagerParameters();
            }
            catch (Exception e)
            {
                Trace.WriteError(e.ToString());
                System.Windows.Forms.MessageBox.Show("Could not load inspection manager parameter");
            }
        }

        /// <summary>
        /// Converts the motor travel of the scale estimation into a pixel shift. The result is
        /// pixelsTotal × shiftFactor × ScaleEstimationMotorShift / motorTravel, rounded by
        /// Convert.ToInt32.
        /// </summary>
        private int CalculatePreliminaryScaleEstimationPixelShift(int shiftFactor)
        {
            int deltaPixelsTotal = Math.Abs(_inspectionManager.StartYy - _inspectionManager.StopYy);
            IPosition startPosition = iCOM.GetPosition(EnPositions.ScaleEstimationStart);
            IPosition goalPosition = iCOM.GetPosition(EnPositions.ScaleEstimationStop);
            // If the start and stop positions share the same Y, deltaMotor is 0 and the double
            // division yields infinity or NaN, which makes Convert.ToInt32 throw
            // OverflowException.
            int deltaMotor = Math.Abs(startPosition.Y - goalPosition.Y);
            // Example: 400 pixels, shiftFactor 2, motor shift 50 and deltaMotor 1000 give
            // 400×2×50/1000 = 40.
            double calcValue = (double)(deltaPixelsTotal * shiftFactor * _inspectionManager.ScaleEstimationMotorShift) / deltaMotor;
            return Convert.ToInt32(calcValue);
        }

        /// <summary>
        /// Makes the top camera the only live camera. It opens or restarts the camera if needed,
        /// stops the others, and sizes the visualization from the top camera's AOI.
        /// </summary>
        public void SwitchCam1ToLiveMode(GrabImageMode mode)
        {
            // do not switch on/off cam in simulation
            if (simulation) {
                return;
            }

            // (re)open cam
            if (!cam1IsOpen)
            {
                InitCam1();
            }

            // A camera in the error state is restarted before use.
            if (cam1.State == DeviceState.Error)
            {
                this.RestartCamera(this.cam1);
            }

            Trace.WriteInfo("SwitchCam1ToLiveMode");
            //switch off other cameras first
            Cam2SwitchOffLiveMode();
            CamRPCSwitchOffLiveMode();

            // grabImageMode is read by OnNextImageReady to decide whether frames are displayed.
            this.grabImageMode = mode;

            this._inspectionManager.VisualizationAlgorithm.SetImageDimensions(cam1.UEye2Parameter.Aoi.Width, cam1.UEye2Parameter.Aoi.Height);

            // recalculate position and size of header fields
            this._inspectionManager.VisualizationAlgorithm.ReCalculateWindowDimensions();

            // Pixel clock and framerate are raised only on the transition into live mode;
            // Cam1SwitchOffLiveMode later restores the values captured at open.
            if (!cam1.Live)
            {
                // Allow live feedback of processing method
                cam1.UEye2Parameter.PixelClock = _inspectionManager.MaxPixelClock;
                cam1.UEye2Parameter.Framerate = _inspectionManager.MaxFramerate;

                cam1.StartLiveVideo();
                // Grab(null) triggers capture after the camera goes live; frames reach
                // OnNextImageReady through the event subscribed in InitCam1.
                cam1.Grab(null);
            }
        }

        /// <summary>
        /// Bottom camera counterpart of SwitchCam1ToLiveMode, with the same order of steps.
        /// </summary>
        public void SwitchCam2ToLiveMode(GrabImageMode mode)
        {
            // do not switch on/off cam in simulation
            if (simulation)
            {
                return;
            }

            // (re)open cam
            if (!cam2IsOpen)
            {
                InitCam2();
            }

            // Like cam1, the bottom camera is restarted here if it reports the error state.
            if (cam2.State == DeviceState.Error)
            {
                this.RestartCamera(this.cam2);
            }
            Trace.WriteInfo("SwitchCam2ToLiveMode");
            //switch off other cameras first
            Cam1SwitchOffLiveMode();
            CamRPCSwitchOffLiveMode();

            // The mode passed in controls whether OnNextImageReady displays the bottom camera's
            // frames.
            this.grabImageMode = mode;

            this._inspectionManager.VisualizationAlgorithm.SetImageDimensions(cam2.UEye2Parameter.Aoi.Width, cam2.UEye2Parameter.Aoi.Height);

            // recalculate position and size of header fields
            this._inspectionManager.VisualizationAlgorithm.ReCalculateWindowDimensions();

            // Max pixel clock and framerate are applied only when the camera was not already live.
            if (!cam2.Live)
            {
                // Allow live feedback of processing method
                cam2.UEye2Parameter.PixelClock = _inspectionManager.MaxPixelClock;
                cam2.UEye2Parameter.Framerate = _inspectionManager.MaxFramerate;

                cam2.StartLiveVideo();
                cam2.Grab(null);
            }
        }

        /// <summary>
        /// Puts the RPC camera live. Display mode is always Normal, and unlike the other two it
        /// keeps its pixel clock and framerate unchanged.
        /// </summary>
        public void SwitchCamRpcToLiveMode()
        {
            // do not switch on/off cam in simulation
            if (simulation)
            {
                return;
            }

            // (re)open cam
            if (!camRPCIsOpen)
            {
                InitCamRpc();
            }

            // The RPC camera is also restarted if it is in the error state before going live.
            if (camRPC.State == DeviceState.Error)
            {
                this.RestartCamera(this.camRPC);
            }
            Trace.WriteInfo("SwitchCamRPCToLiveMode");
            //switch off other cameras first
            Cam1SwitchOffLiveMode();
            Cam2SwitchOffLiveMode();

            this.grabImageMode = GrabImageMode.Normal;

            // The AOI is reset before its size is read, so the visualization gets the reset AOI
            // dimensions.
            ResetAoiCamRPC();

            this._inspectionManager.VisualizationAlgorithm.SetImageDimensions(camRPC.UEye2Parameter.Aoi.Width, camRPC.UEye2Parameter.Aoi.Height);

            // recalculate position and size of header fields
            this._inspectionManager.VisualizationAlgorithm.ReCalculateWindowDimensions();

            // If the RPC camera is already live it is left running without another Grab.
            if (!camRPC.Live)
            {
                // always live
                camRPC.StartLiveVideo();
                camRPC.Grab(null);
            }
        }

        // Turn off live mode
        public void Cam1SwitchOffLiveMode()
        {
            // do not switch on/off cam in simulation
            if (simulation)
            {
                // Switching off can still open the camera: if it is not open, InitCam1 runs first.
                return;
            }

            // (re)open cam
            if (!cam1IsOpen)
            {
                InitCam1();
            }

            // cam1IsOpen is checked again because InitCam1 may have failed to find the camera.
            if (cam1IsOpen && cam1.Live)
            {
                cam1.StopLiveVideo();
                // restore pixel clock
                cam1.UEye2Parameter.PixelClock = this._standardPixelClockCam1;
                // Framerate and exposure go back to the values captured at open, undoing live-mode
                // changes.
                cam1.UEye2Parameter.Framerate = this.standardFramerateCam1;
                cam1.UEye2Parameter.Exposure = this.standardExposureCam1;
            }
        }

        // Turn off live mode
        public void Cam2SwitchOffLiveMode()
        {
            // do not switch on/off cam in simulation
            if (simulation)
            {
                // Like Cam1SwitchOffLiveMode, the bottom camera is opened first if it is not open
                // yet.
                return;
            }

            // (re)open cam
            if (!cam2IsOpen)
            {
                InitCam2();
            }

            // Second check covers the case where InitCam2 could not find the bottom camera.
            if (cam2IsOpen && cam2.Live)
            {
                cam2.StopLiveVideo();
                // restore pixel clock
                cam2.UEye2Parameter.PixelClock = this._standardPixelClockCam2;
                // Restores the framerate and exposure captured in InitCam2 once live video has
                // stopped.
                cam2.UEye2Parameter.Framerate = this.standardFramerateCam2;
                cam2.UEye2Parameter.Exposure = this.standardExposureCam2;
            }
        }

        // Turn off live mode
        public void CamRPCSwitchOffLiveMode()
        {
            // do not switch on/off cam in simulation
            if (simulation)
            {
                // The RPC camera follows the same pattern: simulation skips, and a closed camera
                // is opened first.
                return;
            }

            // (re)open cam
            if (!camRPCIsOpen)
            {
                InitCamRpc();
            }

            // If InitCamRpc found no camera, camRPCIsOpen is still false and nothing is stopped.
            if (camRPCIsOpen && camRPC.Live)
            {
                camRPC.StopLiveVideo();
                // restore pixel clock
                this.camRPC.UEye2Parameter.PixelClock = this.standardPixelClockCamRPC;
                // Framerate and exposure go back to the values recorded when the RPC camera was
                // opened.
                this.camRPC.UEye2Parameter.Framerate = this.standardFramerateCamRPC;
                camRPC.UEye2Parameter.Exposure = this.standardExposureCamRPC;
            }

        }

        /// <summary>
        /// Each call may open a camera that is not open yet, as the individual switch-off methods
        /// do.
        /// </summary>
        private void SwitchOffLiveModeOfAllCameras(){
            Cam1SwitchOffLiveMode();
            Cam2SwitchOffLiveMode();
            CamRPCSwitchOffLiveMode();
        }

        /// <summary>
        /// Shared frame handler for all three cameras. Frames are shown only in Normal mode and
        /// ignored in any other mode.
        /// </summary>
        private void OnNextImageReady(Camera2 camera2, Image image, object target)
        {
            if (grabImageMode == GrabImageMode.Normal)
            {
                // The frame is cast to OpenCvSharp's IplImage, so a frame of another type throws
                // InvalidCastException.
                _inspectionManager.IplImageToDisplay = (IplImage)image;
            }
        }
    }
}
