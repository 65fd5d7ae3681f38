/*
 * Runs the processing front end. InitProcessing builds the shared Engine, creates three UEye2
 * camera objects and wires Engine, Com, light, vacuum, motor and device events to handlers here;
 * after that the public methods turn GUI requests into Engine commands, Engine.Processing matrices
 * and integer return codes. Engine reports progress back through CurrentStateChanged, which keeps
 * _actState and the status text up to date and sends the GuiCommands that enable or disable GUI
 * buttons; OnCallExit and ProcessStart poll _actState. Profile data is loaded by id into
 * Engine.PlacerData and Engine.ProfiData. Camera images reach the GUI either through
 * NewLiveViewerImageEvent or through a six-slot ring buffer that registered windows pull from with
 * GetNextBvImage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Pridanex.Base;
using Pridanex.HR600.BusinessLayer.Enums;
using Pridanex.HR600.BusinessLayer.Interfaces;
using Pridanex.HR600.BusinessLayer.MFU;
using Pridanex.HR600.BusinessLayer.User;
using GarneVo.Basic;
using PRIDANEX.Profile;
using log4net;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using RentaNex;
using HR600DemoAppUEye.Processing;
using DorviTro.Core.Diagnostics;
using DorviTro.Devices;
using DorviTro.Devices.Cameras;

namespace Pridanex.HR600.BusinessLayer.Base
{
    /// <summary>
    /// Beinhaltet alle Funktionen um die Bibliothekfunktionen des BusinessLayers zu aktivieren
    /// </summary>
    public partial class ProcessingBase : ControlBase, IProcessingInterface
    {
        #region constants
        /// <summary>
        /// Return codes of the public methods. Most int methods return 0 on success, 1 when a call
        /// throws and 2 when Engine is null. 4 means a failed database update, 5 a failure in
        /// TakeOverTargetPosition or TakeOverPlacePosition, and 7 a failed InitProcessing. The
        /// tracking and wait-time methods return -1 when Engine is null or the call fails.
        /// </summary>
        private const int EngineNotInitialized = -1;
        private const int ProcessingBaseStateOk = 0;
        private const int ComStateExecuteFail = 1;
        private const int ComStateProcessingFail = 2;
        private const int DbNotAvailable = 4;
        private const int XmlReadfail = 5;
        private const int ComStateInitprocessfail = 7;
        /// <summary>
        /// Slot count of the _imgBuffer ring; _imagewriter and _imgreader wrap back to 0 when they
        /// reach it, so valid indexes are 0 to 5.
        /// </summary>
        private const int ImageBufferLength = 6;

        #endregion

        #region events

        /// <summary>
        /// Live-view source. LiveCam wraps the numeric value into the event args, for example
        /// BotCam as IntPtr 1, so the numbers, not the names, travel with NewuEyeCamChangeEvent.
        /// </summary>
        public enum CurCams {
            TopCam = 0,
            BotCam = 1,
            RpcCam = 2,
            BvModul = 3
        }

        #endregion

        #region Members

        /// <summary>
        /// log4net logger named after the declaring type; it records init, exit and profile
        /// loading, while Trace writes the separate process log.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Held by ImageToDisplayChanged for the whole hand-off of one display image, so two
        /// updates never run through the event path or the buffer path at the same time. It is
        /// protected, so derived classes can take the same lock.
        /// </summary>
        protected readonly object _writeImageToGui = new object();
        /// <summary>
        /// Diagnostic window created by StartDiagnostics mode 4 and cleared by
        /// DetachDurabilityTestEventListener after disposing it; OnActualDurabilityTest checks it
        /// for null before forwarding the cycle count.
        /// </summary>
        private Diagnostic _diagnostic;
        /// <summary>
        /// MFU window created by StartDiagnostics mode 9 and cleared by DetachMfuEventListener
        /// after disposing it; OnActualDurabilityTest and OnMfuDurabilityTest check it for null.
        /// </summary>
        private MFU.MFU _mfu;

        /// <summary>
        /// One-element buffers reused by the light handlers: the new Lights value is copied into
        /// element 0 before each Write...Brightness call, so no array is allocated per change.
        /// </summary>
        private readonly float[] _light1Brightness = new float[1];
        /// <summary>
        /// Six-element array handed to WriteHeadMotor by OnCallWriteHeadDown when Engine asks for
        /// the head to go down.
        /// </summary>
        private readonly float[] _headPosDown = new float[6];
        private readonly float[] _light2Brightness = new float[1];
        private readonly float[] _lightRpcBrightness = new float[1]; 
        /// <summary>
        /// Ten-element buffer for WriteHeadMotor; OnCallMotorHeadChanged fills only element 0 from
        /// MotorHead.Value and sends the rest as they are.
        /// </summary>
        private readonly float[] _motorHead = new float[10];
        /// <summary>
        /// One-element buffer for WritePipMotor, filled from MotorPipette.Value by
        /// OnCallMotorPipetteChanged.
        /// </summary>
        private readonly float[] _motorPipette = new float[1];

        /// <summary>
        /// Last seen Engine.Processing cell per stage, cached by OnCallProcessingStateChanged:
        /// desolder [0,0], find target [1,0], detect pins [1,1], positioning [1,2], inspect [2,0],
        /// solder [3,0]. The -1 start value matches no cell value, so the first call treats every
        /// stage as changed.
        /// </summary>
        private int _deSolderProcess = -1;
        private int _findTargetProcess = -1;
        private int _detectPinsProcess = -1;
        private int _positioningProcess = -1;
        private int _inspectProcess = -1;
        private int _solderProcess = -1;

        /// <summary>
        /// Start-stage flags, where 1 marks the stage a run starts at.
        /// OnCallActualProcessingStateChanged sets one of them and zeroes the other five.
        /// SetFirstStartProcess turns the first flag that is 1 into Engine.FirstStartProcess. The
        /// StartAt methods fall back to the desoldering start when none is 1.
        /// </summary>
        private int _deSolderStartProcess = -1;
        private int _findTargetStartProcess = -1;
        private int _detectPinsStartProcess = -1;
        private int _positioningStartProcess = -1;
        private int _inspectStartProcess = -1;
        private int _solderStartProcess = -1;

        /// <summary>
        /// Window handles that receive image, camera and transparency notifications through
        /// GuiEventEngine. The list is created on the first SetImageReceiver call, so null means no
        /// window has ever registered and every forwarder returns at once.
        /// </summary>
        private List<IntPtr> _hwndImageReceiverList;
        /// <summary>
        /// Turns buffered bitmaps into HBITMAP handles for GetNextBvImage and GetLastBvImage.
        /// </summary>
        private ImageUtil _imgutil;
        /// <summary>
        /// Display size tracked while NewLiveViewerImageEvent has subscribers. It starts at 0 by 0,
        /// is updated by SetImageFitSize and is read by AdaptImageSize.
        /// </summary>
        private Size _imagesizeViewer;
        /// <summary>
        /// Display size tracked for the window-handle path. InitProcessing sets it to 768 by 568,
        /// SetImageFitSize updates it while the viewer event has no subscribers, and
        /// RestoreImageFitSize sends it back to InspectionManager.
        /// </summary>
        private Size _imagesize;
        /// <summary>
        /// Ring of copied display images, written by ImageToDisplayChanged and read by
        /// GetNextBvImage, GetCurrentBvImage and GetLastBvImage. The array itself is the lock for
        /// slot access.
        /// </summary>
        private Image[] _imgBuffer;
        /// <summary>
        /// Next slot GetNextBvImage reads; it advances only when that slot held an image.
        /// </summary>
        private int _imgreader;
        /// <summary>
        /// Next slot ImageToDisplayChanged writes. After one write and one read, both indexes point
        /// at the same slot; GetNextBvImage resets both to 0 when they differ.
        /// </summary>
        private int _imagewriter;
        /// <summary>
        /// Profile id stored by SetProfileId and used, cast to uint, for every profile and position
        /// lookup in this class; it is 0 until the first SetProfileId call.
        /// </summary>
        private int _profileId;
        /// <summary>
        /// True while a positioning run is active. ProcessStart, OnStartDurabilityTest and several
        /// substate handlers in CurrentStateChanged set it; the return to Idle (state 4) clears it.
        /// CompletePositioning uses it to continue the active run instead of starting a new one.
        /// </summary>
        private bool _positioningInProcess;
        /// <summary>
        /// Set when FindingTargets starts (state 17, substate 0) and cleared by substates of
        /// Positioning, DipPositioning and PrintPositioning. DetectingPins substates 0 and 7 check
        /// it to choose the wait text and whether to pause.
        /// </summary>
        private bool _waitAtDetectPin;
        /// <summary>
        /// Mirror of the engine state, kept by CurrentStateChanged from the numeric state;
        /// OnCallExit and ProcessStart poll it instead of asking Engine.
        /// </summary>
        private Engine.States _actState;
        /// <summary>
        /// Last status text sent to the GUI; CurrentStateChanged compares it with _msgState so that
        /// each new text is sent only once.
        /// </summary>
        private string _msgActual;

        /// <summary>
        /// Shared state machine, set from Engine.Instance in InitProcessing. It is null until then,
        /// which is the case the Engine != null checks in nearly every public method guard against.
        /// </summary>
        public Engine Engine;

        #endregion

        #region Properties  
        /// <summary>
        /// Public accessors for the start-stage flags, so the GUI side can read or preset them;
        /// they add no checks of their own.
        /// </summary>
        public int DeSolderStartProcess
        {
            get { return _deSolderStartProcess; }

            set { _deSolderStartProcess = value; }
        }

        public int FindTargetStartProcess
        {
            get { return _findTargetStartProcess; }
            set { _findTargetStartProcess = value; }
        }

        public int DetectPinsStartProcess
        {
            get { return _detectPinsStartProcess; }

            set { _detectPinsStartProcess = value; }
        }

        public int PositioningStartProcess
        {
            get { return _positioningStartProcess; }
            set { _positioningStartProcess = value; }
        }

        public int InspectStartProcess
        {
            get { return _inspectStartProcess; }

            set { _inspectStartProcess = value; }
        }

        public int SolderStartProcess
        {
            get { return _solderStartProcess; }

            set { _solderStartProcess = value; }
        }

        /// <summary>
        /// Public accessor for the cached find-target stage value that OnCallProcessingStateChanged
        /// keeps.
        /// </summary>
        public int FindTargetProcess
        {
            get { return _findTargetProcess; }
            set { _findTargetProcess = value; }
        }

        /// <summary>
        /// Set to true by WaitForNextStep, by PrintPositioning's pause path not at all, and by
        /// OnCallGoOnWithProcess whenever the run pauses for the user.
        /// </summary>
        public bool WaitingForNextStep
        {
            get { return _waitingForNextStep; }
            set { _waitingForNextStep = value; }
        }
        #endregion

        #region variables

        /// <summary>
        /// Camera currently shown; LiveCam reads it to build its event, so set it before calling
        /// LiveCam.
        /// </summary>
        private CurCams _live;
        /// <summary>
        /// Poll counter for Timeout. Each call adds one 100 ms step, and it must be zeroed before
        /// each new wait loop.
        /// </summary>
        private int _cnt;
        private bool _waitingForNextStep;
        /// <summary>
        /// Status text chosen by the most recent handler; CurrentStateChanged sends it to the GUI
        /// at its end when it differs from _msgActual.
        /// </summary>
        private string _msgState = "";

        #endregion

        /// <summary>
        /// Only sets up file tracing, so that InitProcessing and everything after it can log; the
        /// engine, cameras and event wiring are built later by InitProcessing.
        /// </summary>
        protected ProcessingBase()
        {
            InitializeTracing();
        }

        /// <summary>
        /// Finalizer that disposes Com and Engine if they are set; it runs on the finalizer thread
        /// at a time the code does not control. OnCallExit also disposes both during shutdown.
        /// </summary>
        ~ProcessingBase()
        {
            _logger.Debug("Try to dispose.");

            if (Com != null)
                Com.Dispose();

            if (Engine != null)
                Engine.Dispose();
                
            _logger.Debug("Done");
        }

        /// <summary>
        /// Name der angemeldeten User
        /// </summary>
        public string ActualUser { get; private set; }

        /// <summary>
        /// Set by TrackingCode from Engine.TrackingMode; while it is true, CompletePositioning
        /// starts nothing and reports error 12006 instead.
        /// </summary>
        public bool ProcessBlocked { get; set; }

        /// <summary>
        /// Method for start initialisation
        /// </summary>
        public int InitProcessing(string language)
        {
            // Any exception below returns ComStateInitprocessfail (7) and shows a message box;
            // subscriptions and objects set up before the failure stay in place.
            var rc = ProcessingBaseStateOk;

            try
            {
                _logger.Debug("Try to init.");

                _live = CurCams.BvModul;
                _actState = Engine.States.None;
                _imgutil = new ImageUtil();
                // Default display size, used by SetImageFitSize and RestoreImageFitSize until a
                // window reports its own size.
                _imagesize = new Size(768, 568);

                // Com is given to Engine right after the singleton is fetched, because the
                // simulation check on the next lines reads it back through Engine.ICOM.
                Engine = Engine.Instance;
                Engine.ICOM = Com;

                // Helper to handle in simulation mode
                if (Engine.ICOM.SimulationMode)
                    Engine.Simulation = true;

                // Three UEye2 camera objects are created. Only Cam1 and Cam2 get state handlers
                // below, and only Cam1 also gets its error and timeout handlers.
                Engine.Cam1 = new UEye2();
                Engine.Cam2 = new UEye2();
                Engine.CamRPC = new UEye2();

                Engine.Cam1.Name = "Cam1";
                Engine.Cam2.Name = "Cam2";
                Engine.CamRPC.Name = "CamRPC";
          
                Engine.Cam1.StateChanged += Cam1_StateChanged;
                Engine.Cam1.LiveAcquisitionError += Cam1_LiveAcquisitionError;
                Engine.Cam1.LiveStartError += Cam1_LiveStartError;
                Engine.Cam1.LiveStopError += Cam1_LiveStopError;
                Engine.Cam1.SingleAcquisitionTimeOut += Cam1_SingleAcquisitionTimeOut;

                Engine.Cam2.StateChanged += Cam2_StateChanged;

                // Engine.Instance is the object just assigned to Engine. These events drive the
                // state display (CurrentStateChanged), view switching, the solder start and the
                // user pauses.
                Engine.Instance.CurrentStateChanged += CurrentStateChanged;
                Engine.Instance.ChangeView += OnViewChanged;
                Engine.Instance.SolderingStart += OnCallSolderingStart;
                Engine.Instance.GoOnWithProcess += OnCallGoOnWithProcess;

                Engine.StateChanged += EngineStateChanged;

                // connect the lights to the Bv state machine ...
                Engine.LightsTop.OutputChanged += OnCallTopLightChanged;
                // The light, vacuum and motor objects raise these when their Value changes; the
                // handlers write the new value to the hardware and, for lights and vacuum, read
                // the state back.
                Engine.LightsBottom.OutputChanged += OnCallBottomLightChanged;
                Engine.LightsRPC.OutputChanged += OnCallRPCLightChanged;
                Engine.VacPicker.VacPickerChanged += OnCallSwitchPickerVaccumChanged;
                Engine.VacPipette.VacPipetteChanged += OnCallSwitchPipetteVaccumChanged;
                Engine.MotorHead.MotorHeadChanged += OnCallMotorHeadChanged;
                Engine.MotorPipette.MotorPipetteChanged += OnCallMotorPipetteChanged;

                // connect modul buttons
                Engine.OnIsHeadUp += OnCallIsHeadUp;
                // Callbacks through which Engine asks this class for the head state, a head-down
                // write, the processing-matrix updates, the process state and switching the air
                // off.
                Engine.OnProcessState += OnCallProcessState;
                Engine.OnWriteHeadDown += OnCallWriteHeadDown;
                Engine.OnProcessingStateChanged += OnCallProcessingStateChanged;
                Engine.OnActualProcessingStateChanged += OnCallActualProcessingStateChanged;
                Engine.OnSwitchAirOff += OnCallSwitchAir;

                // connect the modul callback event handlers
                Com.OnReferencePositionReached += OnGotoReferencePositionDone;

                // connect exit event handlers
                OnExit += OnCallExit;

                // TransparencyEnabling and LiveCam raise these two events without a null check, so
                // they depend on these subscriptions being made.
                TransparencyChangeEvent += SetTransparencyMode;
                NewuEyeCamChangeEvent += NewuEyeCam;

                // Events from the device side: mode state, light, vacuum, profile, peak
                // temperature and head and pipette position. The handlers further down copy each
                // of them into Engine.
                DeviceModeStateEvent += ProcessingBaseDeviceModeStateEvent;
                LightChangedEvent += ProcessingBaseLightChangedEvent;
                VacuumChangedEvent += ProcessingBaseVacuumChangedEvent;
                ProfilChangeEvent += ProcessingBaseProfilChangeEvent;
                PeekTemperaturChangeEvent += ProcessingBasePeekTemperaturChangeEvent;
                HeadStateEvent += ProcessingBaseHeadPositionChangedEvent;
                PipetteStateEvent += ProcessingBasePipettePositionChangedEvent;

                // The parameterless light handlers are subscribed here. LiveTop, LiveBottom,
                // LiveRpc and StopCams raise them asynchronously with BeginInvoke.
                OnTopLightChanged += OnCallTopLightChanged;
                OnBottomLightChanged += OnCallBottomLightChanged;
                OnRpcLightChanged += OnCallRPCLightChanged;

                // Fresh six-slot ring with both indexes at slot 0, so the first written image is
                // also the first one read.
                _imgBuffer = new Image[ImageBufferLength];

                _imgreader = 0;
                _imagewriter = 0;

                // Every new display image from InspectionManager goes through
                // ImageToDisplayChanged from now on.
                InspectionManager.Instance.ImageToDisplayChanged += ImageToDisplayChanged;

                // GlobalText Excel-Datei aufbauen
                GenFunc.dtLanguage = new DbExcel(CommonAppPath + @"//PRIDANEX GmbH//HRControl//LangGlobal", "Globaltexte");
                GenFunc.ActLanguage = language;

                // The language table has to be loaded before InitMessages sets its key and before
                // the Boot command sent by InitStateMachine, because the state handlers look up
                // their texts through GenFunc.GetGlobalText.
                InitMessages();
                InitStateMachine();

                // The user name checked by the StartAt methods and the stage-selection methods,
                // where only Admin and TreeUser may change the processing matrix.
                ActualUser = UserAdministrationManager.Instance.GetCurrentUserName();

                Engine.LoadInitialParameterFiles();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);

                Trace.Write(TraceTypes.Info, string.Format(ex.ToString()));
                rc = ComStateInitprocessfail;
                MessageBox.Show("Could not initialize Processing Base");

            }

            _logger.Debug(string.Format("Done. results={0}", rc));
            return rc;
        }

        private void Cam1_SingleAcquisitionTimeOut()
        {

        }

        private void Cam1_LiveAcquisitionError(int errors)
        {
            string.Format("Fehler: {0}", errors);
        }

        private void Cam1_LiveStopError()
        {

        }

        private void Cam1_LiveStartError()
        {

        }

        private void Cam1_StateChanged(object sender, EventArgs e)
        {
            switch (Engine.Cam1.State)
            {
                case DeviceState.OffLine:
                    break;
                case DeviceState.Initialization:
                    break;
                case DeviceState.Idle:
                    break;
                case DeviceState.Busy:
                    break;
                case DeviceState.Error:
                    break;

            }
        }

        private void Cam2_StateChanged(object sender, EventArgs e)
        {
            switch (Engine.Cam2.State)
            {
                case DeviceState.OffLine:
                    break;
                case DeviceState.Initialization:
                    break;
                case DeviceState.Idle:
                    break;
                case DeviceState.Busy:
                    break;
                case DeviceState.Error:
                    break;
            }
        }

        /// <summary>
        /// Ende des Bestückungsprozesses im Gui
        /// </summary>
        /// <param name="obj"></param>
        private void OnEndDurationNumber(int obj)
        {
            // Ends a durability test started from either window. Stop resets the engine, a
            // five-row matrix of 6s is set, and both listener sets are detached, which disposes
            // the Diagnostic and MFU windows. Detaching both is harmless, because each Detach
            // method checks its window for null.
            Stop();
            Engine.Processing = new int[,]{{6,6,6},
                                           {6,6,6},
                                           {6,6,6},
                                           {6,6,6},
                                           {6,6,6}};

            DetachDurabilityTestEventListener();
            DetachMfuEventListener();
        }

        /// <summary>
        /// Runs for each cycle reported by Engine.ActualDurabilityTest. It resets ProcessState,
        /// applies the start stage again and shows the cycle count in whichever window is open. It
        /// then restarts positioning through OnStartDurabilityTest with the same number as the
        /// repetition count.
        /// </summary>
        private void OnActualDurabilityTest(int cycleNumbers)
        {
            Engine.ProcessState = 0;
            SetFirstStartProcess();
            if (_diagnostic != null)
            {
                _diagnostic.SetActualDurationNumber(cycleNumbers);
            }
            if(_mfu != null)
            {
                _mfu.SetActualDurationNumber(cycleNumbers);
            }
            OnStartDurabilityTest(cycleNumbers);
        }

        private void OnMfuDurabilityTest(int durationCounter)
        {
            // The MFU window hands the count on to its own thread when needed.
            if (_mfu != null)
            {
                _mfu.SetActualDurationNumber(durationCounter);
            }
        }

        /// <summary>
        /// Durabilitytest gestartet
        /// </summary>
        /// <param name="counter"></param>
        private void OnStartDurabilityTest(int counter)
        {
            // Puts Engine into automatic durability mode with counter repetitions. The five-row
            // matrix has a 2 only in cell [4,0] and 6 everywhere else.
            Engine.NumberDurabilityRepetitions = counter;
            Engine.AutoMode = true;
            Engine.DurabiltiyTests = true;

            Engine.Processing = new int[,]{{6,6,6},
                                           {6,6,6},
                                           {6,6,6},
                                           {6,6,6},
                                           {2,6,6}};
            // Marks a run as active, so a later CompletePositioning continues it and the return to
            // Idle re-enables the start buttons.
            _positioningInProcess = true;
            // OnMfuStart has subscribers only while the MFU window is attached; a test started
            // from the Diagnostic window therefore sets Engine.Automated here, and an MFU test
            // leaves it as it was.
            if (OnMfuStart == null)
            {
                Engine.Automated = true;
            }
            // Stop goes first and CompletePositioning second, so the positioning run begins from a
            // stopped engine.
            Engine.ExecuteCmd(Engine.Cmds.Stop);
            Engine.ExecuteCmd(Engine.Cmds.CompletePositioning);
        }

        public void ExitProcessing()
        {
            _logger.Debug("Try to process exit.");

            // Locks the serial port first. It then starts OnCallExit on a thread-pool thread
            // through BeginInvoke and at once tells the GUI to shut down with 1; OnCallExit sends
            // 0 when it has finished. ExitProcessing therefore returns before the engine has
            // stopped.
            Com.LockSerialPort();

            if (OnExit != null)
            {
                OnExit.BeginInvoke(null, null);
            }

            Trace.Write(TraceTypes.Info, string.Format("Start Exit Processing"));
            OnCallShutDown(1);
            _logger.Debug("Done.");
        }

        /// <summary>
        /// Shutdown sequence: show the texts, send Stop and wait for Idle, send End and wait for
        /// None, dispose Engine and Com, then signal the GUI with 0. Each wait loop gives up after
        /// about 11 seconds, because Timeout(1000) returns false on its 11th call, after ten rounds
        /// of 100 ms plus 1000 ms and one last 100 ms. Shutdown therefore does not hang if the
        /// state never arrives.
        /// </summary>
        public void OnCallExit()
        {
            _logger.Debug("Try to call Exit.");

            SetNewShutDownMessage(GenFunc.GetGlobalText(14002));
            ThreadUtil.WaitParallel(2000);

            if (Engine != null)
            {
                _logger.Debug("try to ExecuteCmd Stop");

                Trace.Write(TraceTypes.Info, string.Format("Stop State Machine"));
                Engine.ExecuteCmd(Engine.Cmds.Stop);

                _logger.Debug("try to SetNewShutDownMessage");
                SetNewShutDownMessage(GenFunc.GetGlobalText(14003));
                ThreadUtil.WaitParallel(2000);
                
                // _cnt must be zeroed before each loop, because Timeout resets it only when it
                // expires.
                _cnt = 0;
                _logger.Debug("Wait until command stop is finished");
                // _actState is updated by CurrentStateChanged on Engine's event, so this loop
                // depends on that handler running while this thread waits.
                while (_actState != Engine.States.Idle && Timeout(1000))
                {
                    ThreadUtil.WaitParallel(1000);
                }
                _logger.Debug("Wait for stop finished.");
            }

            if (Engine != null)
            {

                _logger.Debug("Try to End State Machine.");

                Trace.Write(TraceTypes.Info, string.Format("End State Machine"));

                _logger.Debug("try to ExecuteCmd Stop");
                Engine.ExecuteCmd(Engine.Cmds.End);
                    
                _logger.Debug("try to SetNewShutDownMessage");

                SetNewShutDownMessage(GenFunc.GetGlobalText(14004));
                ThreadUtil.WaitParallel(2000);

                _cnt = 0;
                _logger.Debug("Wait until command End is finished");

                // After End the loop waits for state 0, which CurrentStateChanged maps to None.
                while (_actState != Engine.States.None && Timeout(1000))
                {
                    ThreadUtil.WaitParallel(1000);
                }
                _logger.Debug("Wait for End finished.");

                // Engine is disposed before Com, which it was given as ICOM in InitProcessing.
                Engine.Dispose();
                _logger.Debug("Engine disposed.");

                Com.Dispose();  // disconnect serial port
                _logger.Debug("Com disposed.");
              
            }

            Trace.Write(TraceTypes.Info, string.Format("Ready for closing GUI"));
            ThreadUtil.WaitParallel(2000);

            SetNewShutDownMessage(GenFunc.GetGlobalText(14005));
            ThreadUtil.WaitParallel(2000);

            OnCallShutDown(0);
            
            _logger.Debug("Done.");
        }

        /// <summary>
        /// Poll helper. Each call waits 100 ms and counts it in _cnt; it returns true while the
        /// counted time is at most ticks, and false on the first call past it, resetting _cnt. With
        /// ticks 1000, calls 1 to 10 return true (100 to 1000) and call 11 returns false (1100).
        /// </summary>
        private bool Timeout(int ticks)
        {
            _cnt++;
            ThreadUtil.WaitParallel(100);
            if ((_cnt * 100) > ticks)
            {
                _cnt = 0;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Camera view last chosen. Setting it raises nothing by itself; LiveCam must be called to
        /// notify the receivers.
        /// </summary>
        public CurCams Live
        {
            get { return _live; }
            set { _live = value; }
        }

        /// <summary>
        /// Initialisation of the messages
        /// </summary>
        public void InitMessages()
        {
            try
            {
                // Making MsgNo the primary key lets rows be found by message number. A failure is
                // reported as error 12001 through ExceptionHandling instead of being thrown.
                GenFunc.dtLanguage.dt.PrimaryKey = new[] { GenFunc.dtLanguage.dt.Columns["MsgNo"] };
            }
            catch (Exception)
            {
                ExceptionHandling.OnCallError(12001, 1, false);
            }
        }

        /// <summary>
        /// Initialisation of the Programmflow
        /// </summary>
        public void InitStateMachine()
        {
            try
            {
                // Boot reports command failures through its return code; this catch reports error
                // 12003 for anything thrown outside Boot's own try.
                Boot();
            }
            catch (Exception)
            {
                ExceptionHandling.OnCallError(12003, 1, true);
            }
        }

        /// <summary>
        /// Kickstart the programm
        /// </summary>
        public int Boot()
        {
            // Sends the Boot command. It returns 2 when Engine is null, 1 when ExecuteCmd throws
            // and 0 otherwise; the trace is written only after the command was accepted.
            if (Engine != null)
            {
                try
                {
                    Engine.ExecuteCmd(Engine.Cmds.Boot);
                    Trace.Write(TraceTypes.Info, string.Format("Function Boot"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        /// <summary>
        /// Stop Processing
        /// </summary>
        public int Stop()
        {
            // Full stop: show the stop text, end durability mode, send Stop, reset ProcessNumbers,
            // set ProcessState to 2, clean up an active soldering, stop the motors, re-enable the
            // manual buttons and put the engine back into top-camera live view.
            if (Engine != null)
            {
                try
                {
                    StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(14001));
                    Engine.DurabiltiyTests = false;
                    Engine.ExecuteCmd(Engine.Cmds.Stop);
                    Engine.ProcessNumbers = 0;
                    Engine.ProcessState = 2;
                    // Only while soldering: both vacuums go off, the pipette motor is written with
                    // a zeroed one-element array, and the solder process is broken off.
                    if (Engine.SolderingInProgress)
                    {
                        SwitchOffVacuum0State(IntPtr.Zero);
                        SwitchOffVacuum1State(IntPtr.Zero);
                        WritePipMotor(IntPtr.Zero, new float[1]);
                        SendBreakSolderProcess();
                    }
                    // StopProcessInProgress stays true until CompletePositioning,
                    // CalibrateCamsTogether or the Idle state after a positioning run clears it.
                    Com.MotorStop();
                    Com.StopProcessInProgress = true;
                    Engine.VirtualPositioning = false;
                    OnCallSetNewButtonState(GuiCommands.EnableMoveLeftButton);
                    OnCallSetNewButtonState(GuiCommands.EnableMoveRightButton);
                    OnCallSetNewButtonState(GuiCommands.EnableMoveForewardButton);
                    OnCallSetNewButtonState(GuiCommands.EnableMoveBackwardButton);
                    OnCallSetNewButtonState(GuiCommands.EnableMoveDownButton);
                    OnCallSetNewButtonState(GuiCommands.EnableMoveUpButton);
                    OnCallSetNewButtonState(GuiCommands.EnableMoveTurnLeftButton);
                    OnCallSetNewButtonState(GuiCommands.EnableMoveTurnRightButton);
                    OnCallSetNewButtonState(GuiCommands.EnableReferenceSystemButton);
                    OnCallSetNewButtonState(GuiCommands.EnableParkingButton);
                    OnCallSetNewButtonState(GuiCommands.DisableTakeOverTargetPositionButton);
                    OnCallSetNewButtonState(GuiCommands.EnableSwitchCameraButton);
                    Trace.Write(TraceTypes.Info, "Function Stop");
                    // After every successful Stop the engine is left in top-camera live mode.
                    Engine.ExecuteCmd(Engine.Cmds.LiveTop);
                    Trace.Write(TraceTypes.Info, "Function LiveTop");
                    // With VoidlessOn the device's sweep cycles are zeroed as well, as in
                    // StopSoldering.
                    if (VoidlessOn)
                    {
                        Engine._device.SweepCyclesActive = 0;
                    }
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Set new state by the defined position
        /// </summary>
        public int StartAtDeSoldering()
        {
            if (Engine != null)
            {
                try
                {
                    // Only Admin and TreeUser may change the matrix here; anyone else gets text
                    // 10022, and this block leaves the matrix as it was.
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        // The new matrix depends on cell [0,0]. 0 gives a 2 there, 1 gives a 3,
                        // and 1 with DeSolderStartProcess set gives a 4 with 5s elsewhere. Any
                        // other value leaves Engine.Processing unchanged at this step.
                        switch (Engine.Processing[0, 0])
                        {
                            // L
                            case 0:
                                Engine.Processing = new[,]{{2, 6, 6},
                                                           {6, 6, 6},
                                                           {6, 6, 6},
                                                           {6, 6, 6}};
                                break;

                            // X
                            case 1:
                                Engine.Processing = new[,]{{3, 6, 6},
                                                           {6, 6, 6},
                                                           {6, 6, 6},
                                                           {6, 6, 6}};

                                if (DeSolderStartProcess == 1)
                                {
                                    Engine.Processing = new[,]{{4, 5, 5},
                                                               {5, 5, 5},
                                                               {5, 5, 5},
                                                               {5, 5, 5}};
                                }
                                break;
                        }
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));
                    }
                    // If no start flag is 1, the matrix with a 4 in [0,0] is set regardless of the
                    // branch above; this check runs whether or not the user passed the check
                    // above. A 4 at [0,0] is the value OnCallActualProcessingStateChanged turns
                    // into the desoldering start.
                    if (DeSolderStartProcess != 1 &&
                        FindTargetStartProcess != 1 &&
                        DetectPinsStartProcess != 1 &&
                        PositioningStartProcess != 1 &&
                        InspectStartProcess != 1 &&
                        SolderStartProcess != 1)
                    {
                        Engine.Processing = new[,]{{4, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5}};
                    }                        
                    Trace.Write(TraceTypes.Info, string.Format("Setting process state DeSoldering"));
                }

                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Same structure as StartAtDeSoldering for the find-target cell [1,0]: an authorised user
        /// chooses the matrix from the cell's current value, and the start-flag fallback runs
        /// afterwards.
        /// </summary>
        public int StartAtTargetImage()
        {
            if (Engine != null)
            {
                try
                {
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        // A 0 in [1,0] gives row 1 all 2s, and a 1 gives row 1 all 3s, with 6s
                        // elsewhere. A 1 with FindTargetStartProcess set gives a 4 at [1,0] with
                        // 5s elsewhere; other values change nothing.
                        switch (Engine.Processing[1, 0])
                        {
                            // L
                            case 0:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {2, 2, 2},
                                                           {6, 6, 6},
                                                           {6, 6, 6}};
                                break;

                            // X
                            case 1:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {3, 3, 3},
                                                           {6, 6, 6},
                                                           {6, 6, 6}};

                                if (FindTargetStartProcess == 1)
                                {
                                    Engine.Processing = new[,]{{5, 5, 5},
                                                               {4, 5, 5},
                                                               {5, 5, 5},
                                                               {5, 5, 5}};
                                }
                                break;
                        }
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));
                    }
                    // Same fallback as in StartAtDeSoldering: when no start flag is 1, the 4 goes
                    // to [0,0] whatever was chosen above.
                    if (DeSolderStartProcess != 1 &&
                        FindTargetStartProcess != 1 &&
                        DetectPinsStartProcess != 1 &&
                        PositioningStartProcess != 1 &&
                        InspectStartProcess != 1 &&
                        SolderStartProcess != 1)
                    {
                        Engine.Processing = new[,]{{4, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5}};
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Setting process state TargetImage"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Reads cell [1,1]. The 0 and 1 branches set the same row-1 matrices as
        /// StartAtTargetImage, and only DetectPinsStartProcess moves the 4 to [1,1].
        /// </summary>
        public int StartAtDetectPins()
        {
            if (Engine != null)
            {
                try
                {
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        switch (Engine.Processing[1, 1])
                        {
                            // L
                            case 0:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {2, 2, 2},
                                                           {6, 6, 6},
                                                           {6, 6, 6}};
                                break;

                            // X
                            case 1:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {3, 3, 3},
                                                           {6, 6, 6},
                                                           {6, 6, 6}};

                                if (DetectPinsStartProcess == 1)
                                {
                                    Engine.Processing = new[,]{{5, 5, 5},
                                                               {5, 4, 5},
                                                               {5, 5, 5},
                                                               {5, 5, 5}};
                                }
                                break;
                        }
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));

                    }
                    // Fallback to the 4 at [0,0] when no start flag is 1, for every user.
                    if (DeSolderStartProcess != 1 &&
                        FindTargetStartProcess != 1 &&
                        DetectPinsStartProcess != 1 &&
                        PositioningStartProcess != 1 &&
                        InspectStartProcess != 1 &&
                        SolderStartProcess != 1)
                    {
                        Engine.Processing = new[,]{{4, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5}};
                    }
                    
                    Trace.Write(TraceTypes.Info, string.Format("Setting process state DetectPins"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Reads cell [1,2], with the same row-1 matrices as the two methods above;
        /// PositioningStartProcess set moves the 4 to [1,2].
        /// </summary>
        public int StartAtPositioning()
        {
            if (Engine != null)
            {
                try
                {
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        switch (Engine.Processing[1, 2])
                        {
                            // L
                            case 0:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {2, 2, 2},
                                                           {6, 6, 6},
                                                           {6, 6, 6}};
                                break;

                            // X
                            case 1:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {3, 3, 3},
                                                           {6, 6, 6},
                                                           {6, 6, 6}};

                                if (PositioningStartProcess == 1)
                                {
                                    Engine.Processing = new[,]{{5, 5, 5},
                                                               {5, 5, 4},
                                                               {5, 5, 5},
                                                               {5, 5, 5}};
                                }
                                break;
                        }
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));

                    }
                    // Fallback to the 4 at [0,0] when no start flag is 1, for every user.
                    if (DeSolderStartProcess != 1 &&
                        FindTargetStartProcess != 1 &&
                        DetectPinsStartProcess != 1 &&
                        PositioningStartProcess != 1 &&
                        InspectStartProcess != 1 &&
                        SolderStartProcess != 1)
                    {
                        Engine.Processing = new[,]{{4, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5}};
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Setting process state Positioning"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Reads cell [2,0]. 0 gives a 2 and 1 gives a 3 in that cell with 6s elsewhere, and
        /// InspectStartProcess set puts the 4 at [2,0].
        /// </summary>
        public int StartAtInspect()
        {
            if (Engine != null)
            {
                try
                {
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        switch (Engine.Processing[2, 0])
                        {
                            // L
                            case 0:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {6, 6, 6},
                                                           {2, 6, 6},
                                                           {6, 6, 6}};
                                break;

                            // X
                            case 1:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {6, 6, 6},
                                                           {3, 6, 6},
                                                           {6, 6, 6}};

                                if (InspectStartProcess == 1)
                                {
                                    Engine.Processing = new[,]{{5, 5, 5},
                                                               {5, 5, 5},
                                                               {4, 5, 5},
                                                               {5, 5, 5}};
                                }
                                break;
                        }
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));

                    }
                    // Fallback to the 4 at [0,0] when no start flag is 1, for every user.
                    if (DeSolderStartProcess != 1 &&
                        FindTargetStartProcess != 1 &&
                        DetectPinsStartProcess != 1 &&
                        PositioningStartProcess != 1 &&
                        InspectStartProcess != 1 &&
                        SolderStartProcess != 1)
                    {
                        Engine.Processing = new[,]{{4, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5}};
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Setting process state Inspect"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Reads cell [3,0] with the same pattern for the soldering row; SolderStartProcess set
        /// puts the 4 at [3,0].
        /// </summary>
        public int StartingAtSoldering()
        {
            if (Engine != null)
            {
                try
                {
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        switch (Engine.Processing[3, 0])
                        {
                            // L
                            case 0:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {6, 6, 6},
                                                           {6, 6, 6},
                                                           {2, 6, 6}};
                                break;

                            // X
                            case 1:
                                Engine.Processing = new[,]{{6, 6, 6},
                                                           {6, 6, 6},
                                                           {6, 6, 6},
                                                           {3, 6, 6}};

                                if (SolderStartProcess == 1)
                                {
                                    Engine.Processing = new[,]{{5, 5, 5},
                                                               {5, 5, 5},
                                                               {5, 5, 5},
                                                               {4, 5, 5}};
                                }
                                break;
                        }
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));
                    }
                    // Fallback to the 4 at [0,0] when no start flag is 1, for every user.
                    if (DeSolderStartProcess != 1 &&
                        FindTargetStartProcess != 1 &&
                        DetectPinsStartProcess != 1 &&
                        PositioningStartProcess != 1 &&
                        InspectStartProcess != 1 &&
                        SolderStartProcess != 1)
                    {
                        Engine.Processing = new[,]{{4, 5, 5},
                            {5, 5, 5},
                            {5, 5, 5},
                            {5, 5, 5}};
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Setting process state Soldering"));
                }

                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Kickstart the program at the DeSoldering process
        /// </summary>
        public int DeSoldering()
        {
            if (Engine != null)
            {
                try
                {
                    // For authorised users this sets a 4 at [0,0] with 5s elsewhere, without
                    // looking at the current matrix or the start flags. Other users get text
                    // 10022, and the method still returns 0.
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        Engine.Processing = new[,]{{4, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5}};
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Starting process state DeSoldering"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Kickstart the program at the TargetImage process
        /// </summary>
        public int TargetImage()
        {
            if (Engine != null)
            {
                try
                {
                    // The 4 goes to [1,0]; the user check and the return codes are the same as in
                    // DeSoldering.
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                    	Engine.Processing = new[,]{{5, 5, 5},
                    							   {4, 5, 5},
                    							   {5, 5, 5},
                    							   {5, 5, 5}};
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Starting at process state TargetImage"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Kickstart the program at the DetectPins process
        /// </summary>
        public int DetectPins()
        {
            if (Engine != null)
            {
                try
                {
                    // The 4 goes to [1,1]; the other rules are as in DeSoldering.
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        Engine.Processing = new[,]{{5, 5, 5},
                            {5, 4, 5},
                            {5, 5, 5},
                            {5, 5, 5}};
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Starting at process state DetectPins"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Kickstart the program at the Positioning process
        /// </summary>
        public int Positioning()
        {
            if (Engine != null)
            {
                try
                {
                    // The 4 goes to [1,2]; the other rules are as in DeSoldering.
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        Engine.Processing = new[,]{{5, 5, 5},
                                                   {5, 5, 4},
                                                   {5, 5, 5},
                                                   {5, 5, 5}};
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Starting at process state Positioning"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Kickstart the program at the Inspection process
        /// </summary>
        public int Inspect()
        {
            if (Engine != null)
            {
                try
                {
                    // The 4 goes to [2,0]; the other rules are as in DeSoldering.
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        Engine.Processing = new[,]{{5, 5, 5},
                                                   {5, 5, 5},
                                                   {4, 5, 5},
                                                   {5, 5, 5}};
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Starting at process state Inspect"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Kickstart the program at the Soldering process
        /// </summary>
        public int Soldering()
        {
            if (Engine != null)
            {
                try
                {
                    // The 4 goes to [3,0]; the other rules are as in DeSoldering.
                    if (ActualUser == "Admin" || ActualUser == "TreeUser")
                    {
                        Engine.Processing = new[,]{{5, 5, 5},
                                                   {5, 5, 5},
                                                   {5, 5, 5},
                                                   {4, 5, 5}};
                    }
                    else
                    {
                        StateMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(10022));
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Startiong at process state Soldering"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// kick off the calibrate mode of the top cam
        /// </summary>
        public int CalibrateTop()
        {
            if (Engine != null)
            {
                try
                {
                    // As in the other calibration and test methods, Stop is sent before the new
                    // command, so the command starts from a stopped state machine. A failure in
                    // either call returns 1.
                    Engine.ExecuteCmd(Engine.Cmds.Stop);
                    Engine.ExecuteCmd(Engine.Cmds.TopCameraCalibration);
                    Trace.Write(TraceTypes.Info, string.Format("Function CalibrateTop"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Starting the calibration for the bottom cam
        /// </summary>
        public int CalibrateBottom()
        {
            if (Engine != null)
            {
                try
                {
                    // Stop, then BottomCameraCalibration; a failure in either call returns 1.
                    Engine.ExecuteCmd(Engine.Cmds.Stop);
                    Engine.ExecuteCmd(Engine.Cmds.BottomCameraCalibration);
                    Trace.Write(TraceTypes.Info, string.Format("Function CalibrateBottom"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        /// <summary>
        /// Starting saving the picture
        /// </summary>
        public int SaveImage()
        {
            if (Engine != null)
            {
                try
                {
                    // Unlike the calibration methods, no Stop is sent first. StartF3Function sends
                    // the same command.
                    Engine.ExecuteCmd(Engine.Cmds.Save);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveImage"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Saving the target position to the profile
        /// </summary>
        public int SaveTargetToProfile()
        {
            if (Engine != null)
            {
                try
                {
                    // Stores the current position under ccStopTarget and reads that slot back, so
                    // the placer data and the database get the same coordinates.
                    Com.SaveActualPositionAs(EnPositions.ccStopTarget);
                    IPosition position = Com.GetPosition(EnPositions.ccStopTarget);
                    // Rebuilds Engine.PlacerData with these X and Y. That method traces its own
                    // exceptions instead of throwing, so the database update below still runs.
                    SetPlacerProfileData(position.X, position.Y);

                    // A failed update is returned as DbNotAvailable (4).
                    if (!UpdateTargetPosition(0, (uint)_profileId, position.X, position.Y))
                    {
                        return DbNotAvailable;
                    }

                    Trace.Write(TraceTypes.Info, string.Format("Function save TargetPosition to profile"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }


        /// <summary>
        /// Starting the calibration of both cams together
        /// </summary>
        public int CalibrateCamsTogether()
        {
            if (Engine != null)
            {
                try
                {
                    // Clears the StopProcessInProgress flag that Stop set, before the calibration
                    // commands are sent.
                    Com.StopProcessInProgress = false;
                    Engine.ExecuteCmd(Engine.Cmds.Stop);
                    Engine.ExecuteCmd(Engine.Cmds.CalibrateCamsTogether);
                    Trace.Write(TraceTypes.Info, string.Format("Function CalibrateCamsTogether"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Starting the ImageToMotorPositions
        /// </summary>
        public int ImageToMotorPositions()
        {
            if (Engine != null)
            {
                try
                {
                    Engine.ExecuteCmd(Engine.Cmds.Stop);
                    Engine.ExecuteCmd(Engine.Cmds.ImageToMotorPositions);
                    Trace.Write(TraceTypes.Info, string.Format("Function ImageToMotorPositions"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Starting the CompletePositioning
        /// </summary>
        public int CompletePositioning(int mode, bool automated)
        {
            if (Engine != null)
            {
                try
                {
                    // ProcessBlocked is set by TrackingCode when Engine.TrackingMode is 2. A
                    // blocked call only logs and raises error 12006, yet still returns 0.
                    if (!ProcessBlocked)
                    {
                        Com.StopProcessInProgress = false;
                        // automated can only switch Engine.Automated on; false leaves its previous
                        // value.
                        if (automated)
                        {
                            Engine.Automated = true;
                        }
                        // mode 1 is automatic: it continues an active run with CompletePositioning
                        // or starts one with ProcessStart. mode 0 switches AutoMode off and
                        // continues with OK instead. Any other mode only clears
                        // StopProcessInProgress.
                        if (mode == 1)
                        {
                            Engine.AutoMode = true;
                            if (_positioningInProcess)
                            {
                                Engine.ExecuteCmd(Engine.Cmds.CompletePositioning);
                            }
                            else
                            {
                               ProcessStart();
                            }

                        }
                        if (mode == 0)
                        {
                            Engine.AutoMode = false;
                            if (_positioningInProcess)
                            {
                                Engine.Instance.ExecuteCmd(Engine.Cmds.OK);
                            }
                            else
                            {
                                ProcessStart();
                            }
                        }

                       
                    }
                    else
                    {
                        Trace.Write(TraceTypes.Warning, string.Format("ProcessBlockedThroughTracking"));
                        ExceptionHandling.OnCallError(12006, 1, false);
                    }

                    Trace.Write(TraceTypes.Info, string.Format("Function CompletePositioning mode: [{0}]", mode));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            // RepeatDisabled is sent on every path that reaches here, including the blocked one.
            OnCallSetNewButtonState(GuiCommands.RepeatDisabled);
            
            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Starting the Process, not from readyButton
        /// </summary>
        private void ProcessStart()
        {
            // Applies the start stage first. If the engine is not Idle, it stops it and waits 600
            // ms before resetting ProcessState. The run then starts with CompletePositioning, and
            // _positioningInProcess makes the next CompletePositioning call continue it.
            SetFirstStartProcess();
            if (_actState != Engine.States.Idle)
            {
                Engine.ExecuteCmd(Engine.Cmds.Stop);
                ThreadUtil.WaitParallel(600);
                Engine.ProcessState = 0;
                
            }
            Engine.ExecuteCmd(Engine.Cmds.CompletePositioning);
            _positioningInProcess = true;
        }
        
        /// <summary>
        /// Setting the startup process
        /// </summary>
        private int SetFirstStartProcess()
        {
            // The first flag equal to 1, in the order desolder, find target, detect pins,
            // positioning, inspect, solder, picks a four-element FirstStartProcess with a single
            // 1. Find target, detect pins and positioning all map to the second element, for
            // example DetectPins gives {0,1,0,0}. With no flag set, FirstStartProcess keeps its
            // old value. Every path returns 1.
            if (DeSolderStartProcess == 1)
            {
                Engine.FirstStartProcess = new[]{1, 0, 0, 0};
                return 1;
            }
            if (FindTargetStartProcess == 1)
            {
                Engine.FirstStartProcess = new[] { 0, 1, 0, 0 };
                return 1;
            }
            if (DetectPinsStartProcess == 1)
            {
                Engine.FirstStartProcess = new[] { 0, 1, 0, 0 };
                return 1;
            }
            if (PositioningStartProcess == 1)
            {
                Engine.FirstStartProcess = new[] { 0, 1, 0, 0 };
                return 1;
            }
            if (InspectStartProcess == 1)
            {
                Engine.FirstStartProcess = new[] { 0, 0, 1, 0 };
                return 1;
            }
            if (SolderStartProcess == 1)
            {
                Engine.FirstStartProcess = new[] { 0, 0, 0, 1 };
                return 1;
            }
            return 1;
        }

        /// <summary>
        /// Abort the Program
        /// </summary>
        public void Break()
        {
            // With AutoMode off, the next WaitForNextStep takes the manual path, with the beep and
            // an enabled Start button, instead of the automatic one.
            Engine.AutoMode = false;
            OnCallSetNewButtonState(GuiCommands.ShowStartEnabled);
            OnCallSetNewButtonState(GuiCommands.EnableSingleStepButton);
            _msgState = GenFunc.GetGlobalText(2501);
            StateMessageToGui(_msgState);
        }

        /// <summary>
        /// Alle Schritte werfen erneut ausgeführt
        /// </summary>
        public int Repeat()
        {
            if (Engine != null)
            {
                try
                {
                    // Repeat is sent without a Stop first; RepeatDisabled is sent only after the
                    // command went through.
                    Engine.ExecuteCmd(Engine.Cmds.Repeat);
                    Trace.Write(TraceTypes.Info, string.Format("Function Repeat"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            OnCallSetNewButtonState(GuiCommands.RepeatDisabled);

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Kickstart the DetermineOptimalLighting process
        /// </summary>
        public int DetermineOptimalLighting()
        {
            if (Engine != null)
            {
                try
                {
                    Engine.ExecuteCmd(Engine.Cmds.Stop);
                    Engine.ExecuteCmd(Engine.Cmds.DetermineOptimalLighting);
                    Trace.Write(TraceTypes.Info, string.Format("Function DetermineOptimalLighting"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public Array GetProfiles()
        {
            return null;
        }

        /// <summary>
        /// Set the inspection algorithm according with the chip carrier
        /// </summary>
        public int SetProfiles(int chipCarrierIndex)
        {
            if (Engine != null)
            {
                try
                {
                    // Maps the chip-carrier index to the profile name that InspectionManager
                    // loads. 0 and any index outside 0 to 11 both load Unidentified.
                    // SetPlacerProfileData passes the stored filter value here.
                    switch (chipCarrierIndex)
                    {
                        case 0:
                            InspectionManager.Instance.LoadChipCarrierProfile("Unidentified");
                            break;
                        case 1:
                            InspectionManager.Instance.LoadChipCarrierProfile("BGA");
                            break;
                        case 2:
                            InspectionManager.Instance.LoadChipCarrierProfile("QFP");
                            break;
                        case 3:
                            InspectionManager.Instance.LoadChipCarrierProfile("PLCC");
                            break;
                        case 4:
                            InspectionManager.Instance.LoadChipCarrierProfile("MLF");
                            break;
                        case 5:
                            InspectionManager.Instance.LoadChipCarrierProfile("SOIC");
                            break;
                        case 6:
                            InspectionManager.Instance.LoadChipCarrierProfile("CSP");
                            break;
                        case 7:
                            InspectionManager.Instance.LoadChipCarrierProfile("LED");
                            break;
                        case 8:
                            InspectionManager.Instance.LoadChipCarrierProfile("CBGA");
                            break;
                        case 9:
                            InspectionManager.Instance.LoadChipCarrierProfile("Interposer BGA");
                            break;
                        case 10:
                            InspectionManager.Instance.LoadChipCarrierProfile("BGA Stecker");
                            break;
                        case 11:
                            InspectionManager.Instance.LoadChipCarrierProfile("Kleinbauteil");
                            break;

                        default:
                            InspectionManager.Instance.LoadChipCarrierProfile("Unidentified");
                            break;
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function LiveTop filter: [{0}]", chipCarrierIndex));
                }

                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        /// <summary>
        /// Starting the top cams live Mode
        /// </summary>
        public int LiveTop()
        {
            if (Engine != null)
            {
                try
                {
                    Trace.Write(TraceTypes.Info, string.Format("Function LiveTop"));
                    // The receivers are told about the top camera before its live mode starts.
                    Live = CurCams.TopCam;

                    LiveCam();
                    // The top-light handler runs on a thread-pool thread through BeginInvoke, so
                    // it may overlap the ChangeTopLight call a few lines below, which sets the
                    // same find-target value.
                    if(OnTopLightChanged != null)
                        OnTopLightChanged.BeginInvoke(null, null);

                    InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs = false;

                    Engine.Cam2SwitchOffLiveMode();
                    Engine.CamRPCSwitchOffLiveMode();
                    Engine.Cam1.UEye2Parameter.Exposure = Engine.ExposureFindTarget;
                    ThreadUtil.WaitParallel(500);
                    Engine.ChangeTopLight(Engine.LightValueTopFindTarget);
                    Engine.SwitchCam1ToLiveMode(Engine.GrabImageMode.Normal);
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Starting the bottom cams live Mode
        /// </summary>
        public int LiveBottom()
        {
            if (Engine != null)
            {
                try
                {
                    Trace.Write(TraceTypes.Info, string.Format("Function LiveBottom"));
                    Live = CurCams.BotCam;

                    // Same sequence as LiveTop for Cam2, but without the exposure, the pause and
                    // the light step; the bottom light is set only by the asynchronous
                    // OnBottomLightChanged handler.
                    LiveCam();
                    if(OnBottomLightChanged != null)
                        OnBottomLightChanged.BeginInvoke(null, null);

                    InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs = false;

                    Engine.Cam1SwitchOffLiveMode();
                    Engine.CamRPCSwitchOffLiveMode();
                    Engine.SwitchCam2ToLiveMode(Engine.GrabImageMode.Normal);
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Starting the RPC cams live Mode
        /// </summary>
        public int LiveRpc()
        {
            if (Engine != null)
            {
                try
                {
                    Trace.Write(TraceTypes.Info, string.Format("Function LiveRPC"));
                    Live = CurCams.RpcCam;

                    // As LiveBottom, for CamRPC. OnRpcLightChanged switches the top and bottom
                    // lights off and sets the RPC light.
                    LiveCam();
                    if (OnRpcLightChanged != null)
                        OnRpcLightChanged.BeginInvoke(null, null);

                    InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs = false;

                    Engine.Cam1SwitchOffLiveMode();
                    Engine.Cam2SwitchOffLiveMode();
                    Engine.SwitchCamRpcToLiveMode();
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Stop the live mode
        /// </summary>
        public int StopCams()
        {
            if (Engine != null)
            {
                try
                {
                    Trace.Write(TraceTypes.Info, string.Format("Function StopCams"));
                    // Raises the RPC light handler, which switches the top and bottom lights off
                    // and sets the RPC light from Engine.LightValueRPC. It then takes all three
                    // cameras out of live mode; Live is not changed.
                    if (OnRpcLightChanged != null)
                        OnRpcLightChanged.BeginInvoke(null, null);

                    InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs = false;

                    Engine.CamRPCSwitchOffLiveMode();
                    Engine.Cam1SwitchOffLiveMode();
                    Engine.Cam2SwitchOffLiveMode();   
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Changing the light output for the top light
        /// </summary>

        public void OnCallTopLightChanged()
        {
            // switch bottom off.
            Engine.SwitchOffBottomLight();
            // The top light goes to the find-target value. This parameterless overload is the one
            // LiveTop raises asynchronously; the (object, EventArgs) overload further down writes
            // Lights changes to the hardware.
            Engine.ChangeTopLight(Engine.LightValueTopFindTarget);
        }

        /// <summary>
        /// Changing the light output for the bottom light
        /// </summary>

        public void OnCallBottomLightChanged()
        {
            // The bottom light goes to its fiducial value and the top light goes off; LiveBottom
            // raises this asynchronously.
            Engine.ChangeBottomLight(Engine.LightValueBottomFindFiducialsBottom);
            Engine.SwitchOffTopLight();
        }

        /// <summary>
        /// Raised from LiveRpc and StopCams. LightsRPC.Value is assigned directly instead of
        /// through an Engine helper like the other two lights.
        /// </summary>
        public void OnCallRPCLightChanged()
        {
            // switch top and bottom off.
            Engine.SwitchOffTopLight();
            Engine.SwitchOffBottomLight();
            Engine.LightsRPC.Value = Engine.LightValueRPC;
        }


        /// <summary>
        /// The corner and fiducial save methods from here on pass pixel coordinates to
        /// InspectionManager unchanged and trace them. They need only a non-null Engine, not any
        /// particular engine state.
        /// </summary>
        public int SaveTopCameraTopLeftCorner(int x, int y)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SaveTopCameraTopLeftCorner(x, y);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveTopCameraTopLeftCorner x: [{0}] y: [{1}]", x, y));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int SaveTopCameraBottomRightCorner(int x, int y)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SaveTopCameraBottomRightCorner(x, y);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveTopCameraBottomRightCorner x: [{0}] y: [{1}]", x, y));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int SaveBottomCameraTopLeftCorner(int x, int y)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SaveBottomCameraTopLeftCorner(x, y);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveBottomCameraTopLeftCorner x: [{0}] y: [{1}]", x, y));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int SaveBottomCameraBottomRightCorner(int x, int y)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SaveBottomCameraBottomRightCorner(x, y);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveBottomCameraBottomRightCorner x: [{0}] y: [{1}]", x, y));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int SaveTopCalibrationStartX_TopLeftFiducial(int x, int y)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SaveTopCalibrationStartX_TopLeftFiducial(x, y);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveTopCalibrationStartX_TopLeftFiducial x: [{0}] y: [{1}]", x, y));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int SaveTopCalibrationStopX_TopLeftFiducial(int x, int y)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SaveTopCalibrationStopX_TopLeftFiducial(x, y);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveTopCalibrationStopX_TopLeftFiducial x: [{0}] y: [{1}]", x, y));

                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int SaveTopCalibrationStartY_TopRightFiducial(int x, int y)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SaveTopCalibrationStartY_TopRightFiducial(x, y);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveTopCalibrationStartY_TopRightFiducial x: [{0}] y: [{1}]", x, y));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int SaveTopCalibrationStopY_TopRightFiducial(int x, int y)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SaveTopCalibrationStopY_TopRightFiducial(x, y);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveTopCalibrationStopY_TopRightFiducial x: [{0}] y: [{1}]", x, y));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int SetImageToDisplayZoomFactor(int zoomfactor)
        {
            if (Engine != null)
            {
                try
                {
                    // The slider value counts tenths above 1: 0 gives 1.0, 5 gives 1.5 and 20
                    // gives 3.0.
                    InspectionManager.Instance.SetImageToDisplayZoomFactor((float) (zoomfactor/10.0) + 1f);
                    Trace.Write(TraceTypes.Info, string.Format("Function SetImageToDisplayZoomFactor factor: [{0}]", zoomfactor));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        public int SetImageToDisplayRotation(int rotation)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SetImageToDisplayRotation(rotation);
                    Trace.Write(TraceTypes.Info, string.Format("Function SetImageToDisplayRotation factor: [{0}]", rotation));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int OverlayTransparency(int overlay)
        {
            if (Engine != null)
            {
                try
                {
                    // The value is divided by 10 with no range check: 7 gives 0.7 and 10 gives
                    // 1.0.
                    InspectionManager.Instance.VirtualOverlayAlgorithm.OverlayTransparency = (overlay/10.0);
                    Trace.Write(TraceTypes.Info, string.Format("Function OverlayTransparency factor: [{0}]", overlay));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }


        /// <summary>
        /// Set the area of interest when inspecting via the RPC cam
        /// </summary>
        public int SetAoiCamRpc(int topLeftX, int topLeftY, int bottomRightX, int bottomRightY)
        {
            if (Engine != null)
            {
                try
                {
                    // The rectangle goes to Engine here, whereas SetAoiCamTop passes it to
                    // InspectionManager.SetTargetRoi and writes no trace.
                    Engine.SetAoiCamRPC(topLeftX, topLeftY, bottomRightX, bottomRightY);
                    Trace.Write(TraceTypes.Info, string.Format("Function SetAoiCamRPC topLeftX: [{0}] topLeftY: [{1}] bottomRightX: [{2}] bottomRightY: [{3}]",  topLeftX, topLeftY, bottomRightX, bottomRightY));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        public int SetAoiCamTop(int topLeftX, int topLeftY, int bottomRightX, int bottomRightY)
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.SetTargetRoi(topLeftX, topLeftY, bottomRightX, bottomRightY);
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Reset the area of interest when inspecting via the RPC cam
        /// </summary>
        public int ResetAoiCamRpc()
        {
            if (Engine != null)
            {
                try
                {
                    Engine.ResetAoiCamRPC();
                    Trace.Write(TraceTypes.Info, string.Format("Function ResetAoiCamRPC"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Enabled triggering on MFU to start soldering process
        /// </summary>
        public int StartSoldering()
        {
            if (Engine != null)
            {
                try
                {
                    // Air cooling goes off and SolderMode is set to 0 before Stop and the
                    // Soldering command. 0 and 1 are the values OnCallSolderingStart dispatches to
                    // SendStartSolderProcess and SendStartDesolderProcess.
                    SwitchOffAirCoolSwitch(IntPtr.Zero);
                    Engine.SolderMode = 0;
                    Engine.ProcessNumbers = 0;
                    Engine.ExecuteCmd(Engine.Cmds.Stop);
                    Engine.ExecuteCmd(Engine.Cmds.Soldering);
                    Trace.Write(TraceTypes.Info, string.Format("Function StartSoldering"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Enabled triggering on MFU to start desoldering process
        /// </summary>
        public int StartDesoldering()
        {
            if (Engine != null)
            {
                try
                {
                    SwitchOffAirCoolSwitch(IntPtr.Zero);
                    // SolderMode 1 is the value for which OnCallSolderingStart starts the desolder
                    // process.
                    Engine.SolderMode = 1;
                    Engine.ProcessNumbers = 0;
                    Engine.ExecuteCmd(Engine.Cmds.Stop);
                    Engine.ExecuteCmd(Engine.Cmds.DeSoldering);
                    Trace.Write(TraceTypes.Info, string.Format("Function StartDesoldering"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Engine's air-off callback; the state argument is not read, and air cooling is switched
        /// off on every call.
        /// </summary>
        private void OnCallSwitchAir(int state)
        {
            SwitchOffAirCoolSwitch(IntPtr.Zero);
        }


        /// <summary>
        /// Stop the solding or desolding process
        /// </summary>
        public int StopSoldering()
        {
            if (Engine != null)
            {
                try
                {
                    // Breaks off the solder process without sending Stop to the engine; Stop
                    // itself does this only when soldering is in progress.
                    SendBreakSolderProcess();
                    Engine.ProcessNumbers = 0;
                    Trace.Write(TraceTypes.Info, "Function Soldering Stop");
                    if (VoidlessOn)
                    {
                        Engine._device.SweepCyclesActive = 0;
                    }
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// New DB set
        /// </summary>
        public int ActualizeProfile(
            bool autoDip,
            bool autoPrint,
            int placeMode,
            int placerPosZ,
            int targetPosX,
            int targetPosY,
            bool desolderAutomation,
            bool placeAutomation,
            bool inspectionAutomation,
            bool solderAutomation,
            bool invertTargetImage,
            bool invertComponentImage)
        {
            if (Engine != null)
            {
                try
                {
                    Engine.PlacerData.AutoDip = autoDip;
                    Engine.PlacerData.AutoPrint = autoPrint;
                    Engine.PlacerData.PlaceMode = placeMode;
                    Engine.PlacerData.PlacerPosZ = placerPosZ;
                    Engine.PlacerData.TargetPosX = targetPosX;
                    Engine.PlacerData.TargetPosY = targetPosY;
                    Engine.PlacerData.InvertTargetImage = invertTargetImage;
                    Engine.PlacerData.InvertComponentImage = invertComponentImage;
                    // Assigned back through the setter, which hands the invert flags on to the
                    // inspection algorithms.
                    Engine.PlacerData = Engine.PlacerData;

                    // A new ProfilDataObj holds only the four automation flags, so the profile id,
                    // names and other values that SetProfileData stored are not kept.
                    // SetAutomationData then rebuilds Engine.Processing from these flags.
                    Engine.ProfiData = new Engine.ProfilDataObj
                    {
                        DesolderAutomation = desolderAutomation,
                        PlaceAutomation = placeAutomation,
                        InspectionAutomation = inspectionAutomation,
                        SolderAutomation = solderAutomation
                    };

                    SetAutomationData();

                    Trace.Write(TraceTypes.Info, string.Format("ActualizeProfile Positioning: [{0}], [{1}], [{2}], [{3}], [{4}], [{5}]", autoDip, autoPrint, placeMode, placerPosZ, targetPosX, targetPosY));
                    Trace.Write(TraceTypes.Info, string.Format("ActualizeProfile Automation: [{0}], [{1}], [{2}], [{3}]", desolderAutomation, placeAutomation, inspectionAutomation, solderAutomation));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Set profile id
        /// </summary>
        public int SetProfileId(int profileId)
        {
            if (Engine != null)
            {
                try
                {
                    var linkFound = false;
                    // The id is stored before loading, because both loaders read _profileId.
                    _profileId = profileId;

                    // Placer data is loaded first, then profile data, which calls
                    // SetAutomationData and resets Engine.Processing. Each loader traces its own
                    // failures, so a missing profile still returns 0.
                    SetPlacerProfileData();
                    SetProfileData();

                    Trace.Write(TraceTypes.Info, string.Format("Function Set ProfileData: [{0}]", _profileId));

                    // With Voidless on, the cross-link table is reloaded, and every entry whose
                    // guid equals the profile's sends ShowLinkToVoidless, once per match; with no
                    // match, RemoveLinkToVoidless is sent instead. A missing profile makes probj
                    // null, the Guid access throws, and the method returns 1.
                    if (VoidlessOn)
                    {
                        Engine._dal.LoadCrossLinkTableCommands(ref Engine._crossLinkTableCommands, "HR600");
                        var probj = GetProfileBasicsById(0, (uint)_profileId);
                        foreach (var element in Engine._crossLinkTableCommands._listOfCrossLinks.Where(
                            element => string.Compare(element._guid, probj.Guid, StringComparison.Ordinal) == 0))
                        {
                            OnCallSetNewButtonState(GuiCommands.ShowLinkToVoidless);
                            linkFound = true;
                        }
                        if (!linkFound)
                        {
                            OnCallSetNewButtonState(GuiCommands.RemoveLinkToVoidless);
                        }
                    }
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// Method setting the positioning data to the profile
        /// </summary>
        private void SetPlacerProfileData()
        {
            try
            {
                // Loads the stored position record. nAutomation 2 sets AutoDip, 1 sets AutoPrint,
                // and any other value sets neither. The filter value then selects the inspection
                // profile through SetProfiles. A null record only logs an error and leaves
                // PlacerData unchanged.
                var probj = GetPositionBySolderId(0, (uint)_profileId);
                if (probj != null)
                {
                    _logger.Debug($"Create new Engine.PlacerData with probj.nPlacerID={probj.nPlacerID}");

                    Engine.PlacerData = new Engine.PlacerDataObj
                    {
                        AutoDip = (probj.nAutomation == 2),
                        AutoPrint = (probj.nAutomation == 1),
                        TargetPosX = probj.nTargetPosX,
                        TargetPosY = probj.nTargetPosY,
                        PlacerPosZ = probj.nPlacerPosZ,
                        PlaceMode = probj.nPlaceMode,
                        InvertTargetImage = probj.nInvertTargetImageOperator,
                        InvertComponentImage = probj.nInvertComponentImageOperator
                    };

                    SetProfiles((int)probj.nFilterValue);
                }
                else
                {
                    _logger.Error($"No Profile found for _profileId={_profileId}");

                }
            }

            catch (Exception e)
            {
                Trace.Write(TraceTypes.Warning, string.Format(e.ToString()));
            }

        }

        /// <summary>
        /// Method setting the profile data
        /// </summary>
        private void SetProfileData()
        {
            try
            {
                _logger.Debug($"_profileId={_profileId}");

                var probj = GetProfileBasicsById(0, (uint)_profileId);
                if (probj != null)
                {
                    _logger.Debug($"Create new Engine.ProfilDataObj with probj.nProfilID={probj.nProfilID}");

                    // The automation flags come from the record's Has...Automation methods, and
                    // the stored orientation id is shifted by one, so a stored 0 becomes 1.
                    Engine.ProfiData = new Engine.ProfilDataObj
                    {
                        ProfilID = probj.nProfilID,
                        ProfilName = probj.sProfilName,
                        BoardName = probj.sBoardName,
                        Component = probj.sComponent,
                        OrientationResId = probj.nOrientationResID + 1,
                        DesolderAutomation = probj.HasDesolderAutomation(),
                        PlaceAutomation = probj.HasPlaceAutomation(),
                        InspectionAutomation = probj.HasInspectionAutomation(),
                        SolderAutomation = probj.HasSolderAutomation(),
                        ProfilType = probj.nProfilType,
                        Temp3 = probj.nTemp3
                    };

                    // The processing matrix is rebuilt only when a record was found.
                    SetAutomationData();
                }
                else
                {
                    _logger.Error($"No Profile found for _profileId={_profileId}");
                }
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Warning, string.Format(e.ToString()));
            }

        }

        /// <summary>
        /// Setting the program flow by the given positions
        /// </summary>
        /// <returns></returns>
        public void SetAutomationData()
        {
            // Reads all four flags from Engine.ProfiData, so ProfiData must be set first;
            // SetProfileData and ActualizeProfile both do that. Each branch assigns whole new
            // matrices, and SetStatus at the end assigns one more.
            if (Engine.ProfiData.DesolderAutomation)
            {
                Engine.Processing = new[,]
                {
                    {2, 6, 6},
                    {6, 6, 6},
                    {6, 6, 6},
                    {6, 6, 6}
                };

            }
            else
            {
                Engine.Processing = new[,]
                {
                    {3, 0, 0},
                    {6, 6, 6},
                    {6, 6, 6},
                    {6, 6, 6}
                };
            }
            if (Engine.ProfiData.PlaceAutomation)
            {
                Engine.Processing = new[,]
                {
                    {6, 6, 6},
                    {2, 6, 6},
                    {6, 6, 6},
                    {6, 6, 6}
                };

                Engine.Processing = new[,]
                {
                    {6, 6, 6},
                    {6, 2, 6},
                    {6, 6, 6},
                    {6, 6, 6}
                };
                Engine.Processing = new[,]
                {
                    {6, 6, 6},
                    {6, 6, 2},
                    {6, 6, 6},
                    {6, 6, 6}
                };

            }
            else
            {
                Engine.Processing = new[,]
                    {
                        {6, 6, 6},
                        {3, 6, 6},
                        {6, 6, 6},
                        {6, 6, 6}
                    };
                Engine.Processing = new[,]
                    {
                        {6, 6, 6},
                        {6, 3, 6},
                        {6, 6, 6},
                        {6, 6, 6}
                    };
                Engine.Processing = new[,]
                    {
                        {6, 6, 6},
                        {6, 6, 3},
                        {6, 6, 6},
                        {6, 6, 6}
                    };
            }
            if (Engine.ProfiData.InspectionAutomation)
            {
                Engine.Processing = new[,]
                {
                    {6, 6, 6},
                    {6, 6, 6},
                    {2, 6, 6},
                    {6, 6, 6}
                };

            }
            else
            {
                Engine.Processing = new[,]
                {
                    {6, 6, 6},
                    {6, 6, 6},
                    {3, 6, 6},
                    {6, 6, 6}
                };
            }
            if (Engine.ProfiData.SolderAutomation)
            {
                Engine.Processing = new[,]
                {
                    {6, 6, 6},
                    {6, 6, 6},
                    {6, 6, 6},
                    {2, 0, 0}
                };

            }
            else
            {
                Engine.Processing = new[,]
                {
                    {6, 6, 6},
                    {6, 6, 6},
                    {6, 6, 6},
                    {3, 6, 6}
                };
            }
            SetStatus();
        }

        /// <summary>
        /// Setting the status of the process
        /// </summary>
        /// <returns></returns>
        private void SetStatus()
        {
            // Resets the engine's state counters to 0 and sets the matrix with a 4 in [0,0], the
            // same one the StartAt methods use when no start flag is set.
            Engine.TensOfActualState = 0;
            Engine.OnesOfActualState = 0;
            Engine.Processing = new[,]
                {
                    {4, 6, 6},
                    {6, 6, 6},
                    {6, 6, 6},
                    {6, 6, 6}
                };
        }

        /// <summary>
        /// Setting the placer profile
        /// </summary>
        private void SetPlacerProfileData(int x, int y)
        {
            try
            {
                // Same mapping as the parameterless overload, but X and Y come from the caller and
                // there is no null check: a missing record throws inside the try, is traced as a
                // warning, and PlacerData stays as it was. SetProfiles is not called here.
                var probj = GetPositionBySolderId(0, (uint)_profileId);
                Engine.PlacerData = new Engine.PlacerDataObj
                {
                    AutoDip = (probj.nAutomation == 2),
                    AutoPrint = (probj.nAutomation == 1),
                    TargetPosX = x,
                    TargetPosY = y,
                    PlacerPosZ = probj.nPlacerPosZ,
                    PlaceMode = probj.nPlaceMode,
                    InvertTargetImage = probj.nInvertTargetImageOperator,
                    InvertComponentImage = probj.nInvertComponentImageOperator
                };

                Trace.Write(TraceTypes.Info, string.Format("SetPlacerProfileData(int x, int y), nAutomation: [{0}]", probj.nAutomation));
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Warning, string.Format(e.ToString()));
            }

        }

        /// <summary>
        /// As with the (x, y) overload, a missing record is traced as a warning and PlacerData
        /// stays unchanged.
        /// </summary>
        private void SetPlacerProfileData(int z)
        {
            try
            {
                // Replaces only Z. The invert flags are taken from the profile.
                var probj = GetPositionBySolderId(0, (uint)_profileId);
                Engine.PlacerData = new Engine.PlacerDataObj
                {
                    AutoDip = (probj.nAutomation == 2),
                    AutoPrint = (probj.nAutomation == 1),
                    TargetPosX = probj.nTargetPosX,
                    TargetPosY = probj.nTargetPosY,
                    PlaceMode = probj.nPlaceMode,
                    PlacerPosZ = z,
                    InvertTargetImage = probj.nInvertTargetImageOperator,
                    InvertComponentImage = probj.nInvertComponentImageOperator
                };

                Trace.Write(TraceTypes.Info, string.Format("SetPlacerProfileData(int z), nAutomation: [{0}]", probj.nAutomation));
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Warning, string.Format(e.ToString()));
            }

        }

        /// <summary>
        /// Method to take over the target position
        /// </summary>
        public int TakeOverTargetPosition()
        {
            try
            {
                // Reads ccStopTarget without saving the current position first, unlike
                // SaveTargetToProfile, and Engine is not checked. Any exception is reported as
                // XmlReadfail (5), and a failed update as DbNotAvailable (4).
                IPosition position = Com.GetPosition(EnPositions.ccStopTarget);
                SetPlacerProfileData(position.X, position.Y);

                if (!UpdateTargetPosition(0, (uint)_profileId, position.X, position.Y))
                {
                    return DbNotAvailable;
                }
            }

            catch (Exception)
            {
                return XmlReadfail;
            }

            return ProcessingBaseStateOk;
        }

        /// <summary>
        /// Method to take over the place positon
        /// </summary>
        public int TakeOverPlacePosition()
        {
            try
            {
                // Z comes from the ccStopTarget slot, the same slot that TakeOverTargetPosition
                // reads X and Y from; the slot is not saved first.
                IPosition position = Com.GetPosition(EnPositions.ccStopTarget);
                SetPlacerProfileData(position.Z);

                if (UpdatePlacePosition(0, (uint)_profileId, position.Z))
                {
                    return DbNotAvailable;
                }
            }

            catch (Exception)
            {
                return XmlReadfail;
            }

            return ProcessingBaseStateOk;
        }

        /// <summary>
        /// Setting the crosshair display mode
        /// </summary>
        /// <param name="mode"></param>
        public int SetCrosshairMode(int mode)
        {
            if (Engine != null)
            {
                try
                {
                    Trace.Write(TraceTypes.Info, string.Format("Function SetCrosshairMode: [{0}]", mode));
                    // Three presets. 1 shows straight crosshairs only, 2 adds diagonals, circle
                    // and rectangle, and 0 hides them. All three use scale 0.9, and any other mode
                    // leaves the display as it is.
                    if (mode == 1)
                    {
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.DiagonalCrosshairs = false;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowCircle = false;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowRectangle = false;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.CrosshairsScale = 0.9;
                        InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs = true;
                    }
                    if (mode == 2)
                    {
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.DiagonalCrosshairs = true;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowCircle = true;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowRectangle = true;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.CrosshairsScale = 0.9;
                        InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs = true;
                    }
                    if (mode == 0)
                    {
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.DiagonalCrosshairs = false;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowCircle = false;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowRectangle = false;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.CrosshairsScale = 0.9;
                        InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs = false;
                    }
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        /// <summary>
        /// Starting the selected diagnostic tool
        /// </summary>
        /// <param name="mode"></param>
        public int StartDiagnostics(int mode)
        {
            if (Engine != null)
            {
                try
                {
                    Trace.Write(TraceTypes.Info, string.Format("Function StartDiagnostics: [{0}]", mode));
                    // Each mode is tested separately. Modes 1, 2, 3, 5 and 8 stop the engine and
                    // start a test command, and 5 also takes every camera out of live mode first.
                    // Modes 4 and 9 open the Diagnostic or MFU window with its listeners, 7 shows
                    // one message per motor board, and any other value does nothing but still
                    // returns 0.
                    if (mode == 1)
                    {
                        Engine.ExecuteCmd(Engine.Cmds.Stop);
                        Engine.ExecuteCmd(Engine.Cmds.TestRelativeImageToMotorConversion);
                    }
                    if (mode == 2)
                    {
                        Engine.ExecuteCmd(Engine.Cmds.Stop);
                        Engine.ExecuteCmd(Engine.Cmds.TestLiftScaling);
                    }
                    if (mode == 3)
                    {
                        Engine.ExecuteCmd(Engine.Cmds.Stop);
                        Engine.ExecuteCmd(Engine.Cmds.TestAxisPrecision);
                    }
                    if (mode == 4)
                    {
                        // AttachDurabilityTestEventListener subscribes to _diagnostic, so the
                        // field has to be set before the attach.
                        _diagnostic = new Diagnostic();
                        AttachDurabilityTestEventListener();
                        _diagnostic.Show();
                    }
                    if (mode == 5)
                    {
                        Engine.ExecuteCmd(Engine.Cmds.Stop);
                        Engine.Cam1SwitchOffLiveMode();
                        Engine.Cam2SwitchOffLiveMode();
                        Engine.CamRPCSwitchOffLiveMode();
                        Engine.ExecuteCmd(Engine.Cmds.LightningTests);
                    }
                    if (mode == 7)
                    {
                        // Boards 1 to 4 are initialised in turn, and each result waits in a modal
                        // message box before the next board is started.
                        MessageBox.Show(string.Format("Status Motor 1 {0}", Com.InitMotorControlBoard(1) == EnStatus.EnStatusOk ? "Ok" : "Fault"));
                        MessageBox.Show(string.Format("Status Motor 2 {0}", Com.InitMotorControlBoard(2) == EnStatus.EnStatusOk ? "Ok" : "Fault"));
                        MessageBox.Show(string.Format("Status Motor 3 {0}", Com.InitMotorControlBoard(3) == EnStatus.EnStatusOk ? "Ok" : "Fault"));
                        MessageBox.Show(string.Format("Status Motor 4 {0}", Com.InitMotorControlBoard(4) == EnStatus.EnStatusOk ? "Ok" : "Fault"));
                    }
                    if (mode == 8)
                    {
                        Engine.ExecuteCmd(Engine.Cmds.Stop);
                        Engine.ExecuteCmd(Engine.Cmds.TestContrastTop);
                    }
                    if(mode == 9)
                    {
                        // AttachMfuEventListener subscribes to _mfu, so the field has to be set
                        // before the attach.
                        _mfu = new MFU.MFU();
                        AttachMfuEventListener();
                        _mfu.Show();

                    }

                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        /// <summary>
        /// Attach to recive the Events for handle durability test
        /// </summary>
        public void AttachMfuEventListener()
        {
            // Wires the MFU window both ways. Its start and end events drive the durability test
            // here; OnMfuStart and OnMfuStartPending pass readiness from CurrentStateChanged to
            // it; and Engine's cycle events reach OnMfuDurabilityTest and OnActualDurabilityTest.
            // Calling it twice subscribes every handler twice.
            _mfu.StartDurationNumber += OnStartDurabilityTest;
            _mfu.EndDurationNumber += OnEndDurationNumber;
            OnMfuStart += _mfu.OnMFUReady;
            OnMfuStartPending += _mfu.OnMfuReadyPending;
            Engine.Instance.ActualMFUTest += OnMfuDurabilityTest;
            Engine.Instance.ActualDurabilityTest += OnActualDurabilityTest;
        }

        /// <summary>
        /// Detach durability test event handling 
        /// </summary>
        public void DetachMfuEventListener()
        {
            // Removes every subscription made by AttachMfuEventListener, then disposes the window
            // and clears the field. A null _mfu makes the call do nothing, so OnEndDurationNumber
            // can call it in every case.
            if (_mfu != null)
            {
                _mfu.StartDurationNumber -= OnStartDurabilityTest;
                _mfu.EndDurationNumber -= OnEndDurationNumber;
                OnMfuStart -= _mfu.OnMFUReady;
                OnMfuStartPending -= _mfu.OnMfuReadyPending;
                Engine.Instance.ActualMFUTest -= OnMfuDurabilityTest;
                Engine.Instance.ActualDurabilityTest -= OnActualDurabilityTest;

            _mfu.Dispose();
            _mfu = null;
            }
        }

/// <summary>
        /// Attach to recive the Events for handle durability test
        /// </summary>
        public void AttachDurabilityTestEventListener()
        {
            // Same pattern for the Diagnostic window, which also gets its own ActualDurationNumber
            // event connected to its own handler. The window has no readiness events, so
            // OnMfuStart stays without subscribers unless the MFU window is attached too, and
            // OnStartDurabilityTest then sets Engine.Automated itself.
            _diagnostic.StartDurationNumber += OnStartDurabilityTest;
            _diagnostic.EndDurationNumber += OnEndDurationNumber;
            _diagnostic.ActualDurationNumber += _diagnostic.OnActualDurationNumber;
            Engine.Instance.ActualDurabilityTest += OnActualDurabilityTest;
        }

        /// <summary>
        /// Detach durability test event handling 
        /// </summary>
        public void DetachDurabilityTestEventListener()
        {
            // Mirror of AttachDurabilityTestEventListener; like DetachMfuEventListener, it does
            // nothing when the window is null.
            if (_diagnostic != null)
            {
                _diagnostic.StartDurationNumber -= OnStartDurabilityTest;
                _diagnostic.EndDurationNumber -= OnEndDurationNumber;
                _diagnostic.ActualDurationNumber -= _diagnostic.OnActualDurationNumber;
                Engine.Instance.ActualDurabilityTest -= OnActualDurabilityTest;

                _diagnostic.Dispose();
                _diagnostic = null;
            }
        }

        /// <summary>
        /// F1 and F2 only report whether Engine exists; they send no command.
        /// </summary>
        public int StartF1Function()
        {
            if (Engine != null)
            {
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int StartF2Function()
        {
            if (Engine != null)
            {
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int StartF3Function()
        {
            if (Engine != null)
            {
                try
                {
                    // F3 sends the same Save command as SaveImage, again without a Stop first.
                    Engine.ExecuteCmd(Engine.Cmds.Save);
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveImage"));
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        /// <summary>
        /// F4, F5 and F6 each toggle one display setting of InspectionManager's virtual overlay; no
        /// engine command is sent.
        /// </summary>
        public int StartF4Function()
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.VirtualOverlayAlgorithm.Parameters.ToggleDisplayMode();
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;

        }

        public int StartF5Function()
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.VirtualOverlayAlgorithm.Parameters.TogglePinColor();
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        public int StartF6Function()
        {
            if (Engine != null)
            {
                try
                {
                    InspectionManager.Instance.VirtualOverlayAlgorithm.Parameters.ToggleComponentBox();
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        public int StartF7Function()
        {
            if (Engine != null)
            {
                try
                {
                    // Toggles the crosshairs. Switching on always uses the plain style at scale
                    // 0.4, smaller than the 0.9 of SetCrosshairMode.
                    if (!InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs)
                    {
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.DiagonalCrosshairs = false;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowCircle = false;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowRectangle = false;
                        InspectionManager.Instance.VisualizationAlgorithm.Parameters.CrosshairsScale = 0.4;
                        InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs = true;
                    }
                    else
                    {
                        InspectionManager.Instance.VisualizationAlgorithm.ShowCrosshairs = false;
                    }
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        public int StartF8Function()
        {
            if (Engine != null)
            {
                try
                {
                    // Repeat follows the mode switch, as in the Repeat method, but without the
                    // RepeatDisabled GUI command.
                    InspectionManager.Instance.MatchTemplateExtendedAlgorithm2.SwitchToNextMatchingMode();
                    Engine.ExecuteCmd(Engine.Cmds.Repeat);
                }
                catch (Exception)
                {
                    return ComStateExecuteFail;
                }
            }
            else
            {
                return ComStateProcessingFail;
            }

            return ProcessingBaseStateOk;
        }

        public int GetTrackingMode()
        {
            if (Engine != null)
            {
                try
                {
                    // TrackingCode(0) first refreshes ProcessBlocked from the current mode, so
                    // reading the mode also updates the block that CompletePositioning checks. -1
                    // means no Engine or a failure.
                    TrackingCode(0);
                    return Engine.TrackingMode;
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function GetTrackingMode failed"));

                }
            }

            Trace.Write(TraceTypes.Warning, string.Format("Function GetTrackingMode failed: EngineNotInitialized"));
            return EngineNotInitialized;
        }

        public int TrackingCode(int trackingCode)
        {
            if (Engine != null)
            {
                try
                {
                    // Code 0 maps Engine.TrackingMode to ProcessBlocked (0 and 1 unblock, 2
                    // blocks, other modes leave it) and returns 0. Code 1 unblocks and returns 1.
                    // Any other code, like an exception, reaches the trace after the block and
                    // returns -1.
                    switch (trackingCode)
                    {
                        case 0:
                            switch (Engine.TrackingMode)
                            {
                                case 0:
                                    ProcessBlocked = false;
                                    break;
                                case 1:
                                    ProcessBlocked = false;
                                    break;
                                case 2:
                                    ProcessBlocked = true;
                                    break;
                            }
                            return 0;

                        case 1:
                            ProcessBlocked = false;
                            return 1;
                    }
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function SetTrackingMode failed"));
                }

            }
            Trace.Write(TraceTypes.Warning, string.Format("Function SetTrackingMode failed: EngineNotInitialized"));
            return EngineNotInitialized;
        }

        public int SetTrackingMode(int trackingMode)
        {
            if (Engine != null)
            {
                try
                {
                    // Returns Engine.TrackingMode as read back after the assignment.
                    // ProcessBlocked is not updated until TrackingCode(0) runs, for example
                    // through GetTrackingMode.
                    Engine.TrackingMode = trackingMode;
                    return Engine.TrackingMode;
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function SetTrackingMode failed"));
                }
            }

            Trace.Write(TraceTypes.Warning, string.Format("Function SetTrackingMode failed: EngineNotInitialized"));
            return EngineNotInitialized;
        }

        public int TrackingForceState(int forceState)
        {
            if (Engine != null)
            {
                try
                {
                    // Stores the forced tracking state and returns the value read back; -1 means
                    // no Engine or a failure.
                    Engine.TrackingForceState = forceState;
                    return Engine.TrackingForceState;
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function TrackingForceState failed"));
                }
            }

            Trace.Write(TraceTypes.Warning, string.Format("Function TrackingForceState failed: EngineNotInitialized"));
            return EngineNotInitialized;
        }

        public int GetNextStepWaitTime()
        {
            if (Engine != null)
            {
                try
                {
                    // Getter and setter for Engine.WaitForNextStepTime. Like the tracking methods,
                    // they return -1 when Engine is null or the call throws.
                    return Engine.WaitForNextStepTime;
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function GetNextStepWaitTime failed"));
                }
            }

            Trace.Write(TraceTypes.Warning, string.Format("Function GetNextStepWaitTime failed: EngineNotInitialized"));
            return EngineNotInitialized;
        }

        public int SetNextStepWaitTime(int waitTime)
        {
            if (Engine != null)
            {
                try
                {
                    Engine.WaitForNextStepTime = waitTime;
                    return Engine.WaitForNextStepTime;
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function SetNextStepWaitTime failed"));
                }
            }

            Trace.Write(TraceTypes.Warning, string.Format("Function SetNextStepWaitTime failed: EngineNotInitialized"));
            return EngineNotInitialized;
        }

        public bool TeachIn()
        {
            bool rc = false;

            if (Engine != null)
            {
                try
                {
                    // TeachData's result is returned. Once it has returned, the new template state
                    // decides which teach-in GUI commands are sent. A false result from any cause
                    // writes the warning trace below.
                    rc = Engine.MatchingTemplateDataManager.TeachData();
                    var commands = MathchingTemplateDataInformationsHelper.RecommendGuiCommands(Engine.MatchingTemplateDataManager.TemplateDataState);
                    foreach (var command in commands)
                        OnCallSetNewButtonState(command);
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function TeachIn failed"));
                }
            }

            if (!rc)
            {
                Trace.Write(TraceTypes.Warning, string.Format("Function TeachIn failed: EngineNotInitialized"));
            }

            return rc;
        }

        public bool DeleteTeachIn()
        {
            bool rc = false;

            if (Engine != null)
            {
                try
                {
                    // Same pattern as TeachIn, with DeleteData in place of TeachData.
                    rc = Engine.MatchingTemplateDataManager.DeleteData();
                    var commands = MathchingTemplateDataInformationsHelper.RecommendGuiCommands(Engine.MatchingTemplateDataManager.TemplateDataState);
                    foreach (var command in commands)
                        OnCallSetNewButtonState(command);
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function DeleteTeachIn failed"));
                }
            }

            if (!rc)
            {
                Trace.Write(TraceTypes.Warning, string.Format("Function TeachIn failed: DeleteTeachIn"));
            }

            return rc;
        }

        public bool GetSecondPositiongStep()
        {
            if (Engine != null)
            {
                try
                {
                    // Reads whether positioning uses a separate rotation step. false also stands
                    // for no Engine or a failure, so callers cannot tell these cases apart.
                    return Engine.SeparateRotationStepDuringNormalPositioning;
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function GetSecondPositioningStep failed"));
                }
            }

            Trace.Write(TraceTypes.Warning, string.Format("Function GetSecondPositioningStep failed: EngineNotInitialized"));
            return false;
        }

        public bool SetSecondPositioningStep(bool mode)
        {
            bool rc = false;

            if (Engine != null)
            {
                try
                {
                    // rc takes the value of the assignment, which is mode itself, not a value read
                    // back from Engine. No Engine or a failure returns false.
                    rc = Engine.SeparateRotationStepDuringNormalPositioning = mode;
                    return rc;
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.Warning, string.Format("Function GetSecondPositioningStep failed"));
                }
            }

            Trace.Write(TraceTypes.Warning, string.Format("Function GetSecondPositioningStep failed: EngineNotInitialized"));

            return rc;
        }

        #region privateMethods

        private void ProcessingBaseVacuumChangedEvent(object sender, VavuumChangeEventArgs e)
        {
            var vac = e.Vac;
            var stat = e.State;

            // Vacuum changes from the device side are mirrored into Engine: Solder maps to
            // VacPipette and Placer to VacPicker. Handshake and UpdateFromFW are set before Value,
            // so anything Value's change notification triggers already sees them.
            if (vac == (uint)VavuumChangeEventArgs.VacNr.Solder)
            {
                Engine.VacPipette.Handshake = stat;
                Engine.VacPipette.UpdateFromFW = true;
                Engine.VacPipette.Value = stat;
            }
            if (vac == (uint)VavuumChangeEventArgs.VacNr.Placer)
            {
                Engine.VacPicker.Handshake = stat;
                Engine.VacPicker.UpdateFromFW = true;
                Engine.VacPicker.Value = stat;
            }
        }

        private void ProcessingBaseHeadPositionChangedEvent(object sender, HeadChangeEventArgs e)
        {
            // Maps the reported end position to MotorHead values, 10 for Top and 0 for Bot, in the
            // same Handshake, UpdateFromFW, Value order, and records it in HeadIsSave. Any other
            // state changes nothing.
            switch (e.State)
            {
                case (uint)HeadChangeEventArgs.HeadState.Top: // this is 'save'
                    Engine.MotorHead.Handshake = 10;
                    Engine.MotorHead.UpdateFromFW = true;
                    Engine.MotorHead.Value = 10;
                    HeadIsSave = true;
                    break;
                case (uint)HeadChangeEventArgs.HeadState.Bot: // this is 'freeArm', no the head is free, Arm (Pipette) is down!
                    Engine.MotorHead.Handshake = 0;
                    Engine.MotorHead.UpdateFromFW = true;
                    Engine.MotorHead.Value = 0;
                    HeadIsSave = false;
                    break;
            }
        }

        private void ProcessingBasePipettePositionChangedEvent(object sender, HeadChangeEventArgs e)
        {
            // The pipette uses 1 for Top and 2 for Bot and records the result in PipetteIsSave;
            // other states change nothing.
            switch (e.State)
            {
                case (uint)HeadChangeEventArgs.HeadState.Top: // this is 'save'
                    Engine.MotorPipette.Handshake = 1;
                    Engine.MotorPipette.UpdateFromFW = true;
                    Engine.MotorPipette.Value = 1;
                    PipetteIsSave = true;
                    break;
                case (uint)HeadChangeEventArgs.HeadState.Bot: // this is 'freeArm', no the head is free, pipette is down!
                    Engine.MotorPipette.Handshake = 2;
                    Engine.MotorPipette.UpdateFromFW = true;
                    Engine.MotorPipette.Value = 2;
                    PipetteIsSave = false;
                    break;
            }
        }

        private void ProcessingBaseProfilChangeEvent(object sender, ProfilChangeEventArgs e)
        {
            // A profile change from the device side reloads placer data, profile data and the
            // processing matrix just as a GUI call to SetProfileId would; the return code is not
            // passed on.
            SetProfileId((int)e.ProfilId);
        }

        private void ProcessingBasePeekTemperaturChangeEvent(object sender, PeekTemperaturEventArgs e)
        {
            // Only sets Engine.PeekReached to true and traces the reported temperature.
            Engine.PeekReached = true;
            Trace.Write(TraceTypes.Info, string.Format("PeekTemperatur reached: [{0}]", e.PeekTemp));
        }

        private void ProcessingBaseLightChangedEvent(object sender, LightChangeEventArgs e)
        {
            var light = e.Light;
            var mode = e.State;

            // Same mirroring for the lights: Top, Bot and Rpc go to LightsTop, LightsBottom and
            // LightsRPC, with the mode cast to int for both the handshake and the value.
            if (light == (uint)LightChangeEventArgs.LightNr.Top)
            {
                Engine.LightsTop.Handshake = (int) mode;
                Engine.LightsTop.UpdateFromFW = true;
                Engine.LightsTop.Value = (int) mode;
                Trace.Write(TraceTypes.Info, string.Format("state: [{0}] light: [{1}]", mode, light));
            }
            if (light == (uint)LightChangeEventArgs.LightNr.Bot)
            {
                Engine.LightsBottom.Handshake = (int) mode;
                Engine.LightsBottom.UpdateFromFW = true;
                Engine.LightsBottom.Value = (int) mode;
                Trace.Write(TraceTypes.Info, string.Format("state: [{0}] light: [{1}]", mode, light));
            }

			if (light == (uint)LightChangeEventArgs.LightNr.Rpc)
            {
                Engine.LightsRPC.Handshake = (int) mode;
                Engine.LightsRPC.UpdateFromFW = true;
                Engine.LightsRPC.Value = (int) mode;
                Trace.Write(TraceTypes.Info, string.Format("state: [{0}] light: [{1}]", mode, light));
            }
        }

        private void ProcessingBaseDeviceModeStateEvent(object sender, StateChangeEventArgs e)
        {
            // Stores the raw mode number in Engine.Hr600Status and reads the state back before
            // logging. Known modes are logged by name, 14 as a warning; unknown numbers are only
            // stored.
            Engine.Hr600Status = (int)e.State;
            ReadState();
            switch (e.State)
            {
                case 7:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeDesolder: [{0}]", e.State));
                    break;
                case 14:
                    Trace.Write(TraceTypes.Warning, string.Format("HR600 event ModeError: [{0}]", e.State));
                    break;
                case 5:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeMotorDown: [{0}]", e.State));
                    break;
                case 10:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeMotorUp: [{0}]", e.State));
                    break;
                case 2:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeRefheadUp: [{0}]", e.State));
                    break;
                case 1:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeRefpipUp: [{0}]", e.State));
                    break;
                case 12:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeSafety: [{0}]", e.State));
                    break;
                case 6:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeSolder: [{0}]", e.State));
                    break;
                case 8:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeSolderBreak: [{0}]", e.State));
                    break;
                case 4:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeSolderStart: [{0}]", e.State));
                    break;
                case 9:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeSolderStop: [{0}]", e.State));
                    break;
                case 13:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeStand: [{0}]", e.State));
                    break;
                case 3:
                    Trace.Write(TraceTypes.Info, string.Format("HR600 event ModeStandby: [{0}]", e.State));
                    break;
            }
        }

        public void SetTransparencyMode(object sender, StateChangeEventArgs e)
        {
            // Forwards the state to every registered window and does nothing before the first
            // SetImageReceiver call.
            if (_hwndImageReceiverList != null)
            {
                foreach (var handle in _hwndImageReceiverList)
                {
                    GuiEventEngine.SetTransparencyMode(handle, e.State);
                }
            }
        }

        public void NewuEyeCam(object sender, NewuEyeChangeEventArgs cam)
        {
            // Forwards cam.Parent, taken from the event args that LiveCam builds, to every
            // registered window.
            if (_hwndImageReceiverList != null)
            {
                foreach (var handle in _hwndImageReceiverList)
                {
                    GuiEventEngine.NewuEyeCam(handle, cam.Parent);
                }
            }
        }

        public void SetImageReceiver(IntPtr hwndParent)
        {
            if (_hwndImageReceiverList == null)
                _hwndImageReceiverList = new List<IntPtr>();

            // Duplicates are allowed: a handle added twice gets each notification twice and needs
            // two RemoveImageReceiver calls.
            _hwndImageReceiverList.Add(hwndParent);
        }

        public void RemoveImageReceiver(IntPtr hwndParent)
        {
            if (_hwndImageReceiverList == null)
                return;

            _hwndImageReceiverList.Remove(hwndParent);
        }

        public void ClearImageReceiver()
        {
            if (_hwndImageReceiverList == null)
                return;

            _hwndImageReceiverList.Clear();
        }

        public void SetImageFitSize(int width, int height)
        {
            // Which stored size is compared depends on whether NewLiveViewerImageEvent has
            // subscribers, and InspectionManager is told only when the width or height differs
            // from that size. For example, with no subscriber and the default 768 by 568, a call
            // with 768, 568 sends nothing, while 800, 600 is passed on and stored.
            if (NewLiveViewerImageEvent != null)
            {
                if ((_imagesizeViewer.Width != width) || (_imagesizeViewer.Height != height))
                {
                    InspectionManager.Instance.SetImageToDisplayWindowDimensions(width, height);

                    _imagesizeViewer.Width = width;
                    _imagesizeViewer.Height = height;
                }
            }
            else
            {
                if ((_imagesize.Width != width) || (_imagesize.Height != height))
                {
                    InspectionManager.Instance.SetImageToDisplayWindowDimensions(width, height);

                    _imagesize.Width = width;
                    _imagesize.Height = height;
                }
            }
        }

        public void RestoreImageFitSize()
        {
            // Sends the window-path size back even while a viewer subscriber is active.
            InspectionManager.Instance.SetImageToDisplayWindowDimensions(_imagesize.Width, _imagesize.Height);
        }

        private Size AdaptImageSize(Bitmap image)
        {
            // Scales the image to the viewer while keeping its aspect ratio, fitting the viewer's
            // shorter side with integer division. A 400 by 600 viewer and a 768 by 568 image give
            // 400 by 295; an 800 by 600 viewer gives 811 by 600. A zero image width or height
            // throws DivideByZeroException.
            if (_imagesizeViewer.Height > _imagesizeViewer.Width)
            {
                var size = new Size
                {
                    Width = _imagesizeViewer.Width,
                    Height = (_imagesizeViewer.Width * image.Height) / image.Width
                };

                return size;
            }
            else
            {
                var size = new Size
                {
                    Width = (_imagesizeViewer.Height * image.Width) / image.Height,
                    Height = _imagesizeViewer.Height
                };

                return size;
            }
        }

        public void ImageToDisplayChanged(bool b)
        {
            try
            {
                // Called for each new display image; it returns at once when InspectionManager has
                // no image to show.
                if (InspectionManager.Instance.IplImageToDisplay == null)
                {
                    return;
                }

                lock (_writeImageToGui)
                {
                    // With a NewLiveViewerImageEvent subscriber the image goes out as an event;
                    // otherwise it goes into the ring buffer for the registered windows. With
                    // neither, nothing is copied.
                    if (NewLiveViewerImageEvent != null)
                    {
                        Bitmap imgPic;
                        // ToBitmap's result is copied into a new Bitmap and then disposed. The
                        // copy sent with the event is not disposed here, so the subscriber owns
                        // it.
                        using (var tmpPic = InspectionManager.Instance.IplImageToDisplay.ToBitmap())
                            imgPic = new Bitmap(tmpPic);
                        var e = new NewLiveViewerImageEventArgs(imgPic);

                        NewLiveViewerImageEvent.Invoke(this, e);
                    }
                    else
                    {
                        if (_hwndImageReceiverList == null) 
                            return;

                        // make a copy of the image displayed in userGui.
                        lock (_imgBuffer)
                        {
                            // create a copy of the bitmap in the IplImage.
                            Bitmap imgPic1;
                            using (var tmpPic1 = InspectionManager.Instance.IplImageToDisplay.ToBitmap())
                                imgPic1 = new Bitmap(tmpPic1);

                            // The slot's previous image is disposed before being overwritten, so
                            // the ring holds at most six bitmaps.
                            _imgBuffer[_imagewriter]?.Dispose();
                            _imgBuffer[_imagewriter] = imgPic1;

                            // The writer wraps from slot 5 back to 0.
                            if (++_imagewriter >= ImageBufferLength)
                            {
                                _imagewriter = 0;
                            }
                        }
                        // Windows are notified outside the _imgBuffer lock but still inside
                        // _writeImageToGui; GetNextBvImage is the pull side of this notification.
                        foreach (var handle in _hwndImageReceiverList)
                        {
                            GuiEventEngine.NextBvImage(handle);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                    // Exceptions are traced at Info level and swallowed, so one failed image does
                    // not stop later ones.
                    Trace.Write(TraceTypes.Info, string.Format(ex.ToString()));
            }

        }
        public IntPtr GetNextBvImage()
        {
            try
            {
                Bitmap imgPic;

                // Reads the slot at _imgreader; an empty slot returns a zero handle without
                // advancing the reader.
                lock (_imgBuffer)
                {
                    imgPic = (Bitmap) _imgBuffer[_imgreader];
                }

                if(imgPic == null)
                    return  new IntPtr(0);

                // advance reader pointer
                if (++_imgreader >= ImageBufferLength)
                {
                    _imgreader = 0;
                }
                // for testing purpose prompt an error if 
                // writer and reader are not the same
                if (_imagewriter != _imgreader)
                {
                    // After one write and one read, both indexes point at the next slot. Example:
                    // the writer stored slot 2 and moved to 3, the reader reads slot 2 and moves
                    // to 3, and nothing is traced. If two images arrived first, the writer is at 4
                    // and the reader at 3, so both are reset to 0 and the next read starts at slot
                    // 0.
                    Trace.Write(TraceTypes.Info, string.Format("Image to Display is not more synchron. _imagewriter: [{0}]  _imgreader: [{1}]", _imagewriter, _imgreader));
                    _imagewriter = 0;
                    _imgreader = 0;
                }

                // The handle comes from ImageUtil. On an exception, the conversion of a null
                // bitmap below is returned instead.
                return _imgutil.GetHBITMAPFromBitmap(imgPic);
            }
            catch (Exception ex)
            {
                Trace.Write(TraceTypes.Info, string.Format(ex.ToString()));
            }
            return _imgutil.GetHBITMAPFromBitmap(null);
        }

        public Bitmap GetCurrentBvImage()
        {
            try
            {
                if (Engine == null)
                    return null;

                Bitmap imgPic;

                lock (_imgBuffer)
                {
                    // Returns the slot just before _imgreader, wrapping from 0 to slot 5, which is
                    // normally the image GetNextBvImage last handed out. The Bitmap in the buffer
                    // itself is returned, not a copy, and the next write to that slot disposes it.
                    // Without Engine the method returns null.
                    imgPic = _imgreader - 1 >= 0 
                        ? (Bitmap) _imgBuffer[_imgreader -1]
                        : (Bitmap) _imgBuffer[ImageBufferLength - 1];
                }

                return imgPic;
            }
            catch (Exception ex)
            {
                Trace.Write(TraceTypes.Info, string.Format(ex.ToString()));
            }
            return null;
        }

        public IntPtr GetLastBvImage()
        {
            try
            {
                Bitmap imgPic;
                lock (_imgBuffer)
                {
                    // Same slot choice as GetCurrentBvImage, but converted to a handle, with a
                    // zero handle for an empty slot and no Engine check.
                    imgPic = _imgreader - 1 >= 0 
                        ? (Bitmap) _imgBuffer[_imgreader -1]
                        : (Bitmap) _imgBuffer[ImageBufferLength - 1];
                }

                if(imgPic == null)
                    return  new IntPtr(0);

                return _imgutil.GetHBITMAPFromBitmap(imgPic);
            }
            catch (Exception ex)
            {
                Trace.Write(TraceTypes.Info, string.Format(ex.ToString()));
            }

            return _imgutil.GetHBITMAPFromBitmap(null);
        }

        private void InitializeTracing()
        {
            var fileDestination   = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var logPath = fileDestination + @"\PRIDANEX GmbH\HRControl\Logs";


            // Adds a file listener for every trace type, writing to the Logs folder under the
            // common application data folder. Every constructed instance adds one more listener.
            var fileWriter = new TraceFileWriter(
                TraceTypes.All,
                logPath,
                "log",
                1024,
                5,
                true);

            Trace.AddListener(fileWriter);

            // The first entry of each session's log names the machine.
            Trace.WriteInfo($"***** Execute ID[{Environment.MachineName}] *****");
        }

        private void EngineStateChanged(object sender, EventArgs e)
        {
            switch (Engine.State)
            {
                case Engine.States.Idle:
                    break;
                case Engine.States.Prepare:
                    break;
            }
        }

        private void OnCallSolderingStart(int solderMode)
        {
            // 0 starts soldering and 1 desoldering, matching the SolderMode values set by
            // StartSoldering and StartDesoldering; any other value starts nothing.
            switch (solderMode)
            {
                case 0:
                    SendStartSolderProcess();
                    break;
                case 1:
                    SendStartDesolderProcess();
                    break;
            }
        }

        private bool OnCallWriteHeadDown()
        {
            // Answers Engine's head-down request by writing _headPosDown to the head motor and
            // returning the result of the write.
            return WriteHeadMotor(IntPtr.Zero, _headPosDown);
        }

        private void OnCallActualProcessingStateChanged(int[,] process)
        {
            // Turns a 4 in one of the six stage cells of the matrix Engine passes into the start
            // stage. The cell is changed to 1 in that matrix, the matching SetStartProcessAt...
            // command is sent, the stage's flag takes the value now in Engine.Processing, and the
            // other five flags are set to 0. A 4 is acted on only when the flag is not already 4.
            // Example: a 4 at [2,0] sends SetStartProcessAtInspect and clears the other flags.
            for (var row = 0; row < process.GetLength(0); row ++)
                for (var column = 0; column < process.GetLength(1); column++)
            {
                switch (row)
                {
                    case 0:
                        if ((column == 0) && (DeSolderStartProcess != process[row, column]) && (process[row, column] == 4))
                        {
                            process[row, column] = 1;
                            OnCallSetNewButtonState(GuiCommands.SetStartProcessAtDesoldering);
                            DeSolderStartProcess = Engine.Processing[row, column];
                            FindTargetStartProcess = 0;
                            DetectPinsStartProcess = 0;
                            PositioningStartProcess = 0;
                            InspectStartProcess = 0;
                            SolderStartProcess = 0;
                        }
                        break;
                    case 1:
                        switch (column)
                        {
                            case 0:
                                if ((FindTargetStartProcess != process[row, column]) && (process[row, column] == 4)) 
                                {
                                    process[row, column] = 1;
                                    OnCallSetNewButtonState(GuiCommands.SetStartProcessAtTargetImage);
                                    DeSolderStartProcess = 0;
                                    FindTargetStartProcess = Engine.Processing[row, column];
                                    DetectPinsStartProcess = 0;
                                    PositioningStartProcess = 0;
                                    InspectStartProcess = 0;
                                    SolderStartProcess = 0;
                                }
                                break;
                            case 1:
                                if ((DetectPinsStartProcess != process[row, column]) && (process[row, column] == 4))
                                {
                                    process[row, column] = 1;
                                    OnCallSetNewButtonState(GuiCommands.SetStartProcessAtDetectPins);
                                    DeSolderStartProcess = 0;
                                    FindTargetStartProcess = 0;
                                    DetectPinsStartProcess = Engine.Processing[row, column];
                                    PositioningStartProcess = 0;
                                    InspectStartProcess = 0;
                                    SolderStartProcess = 0;
                                }
                                break;
                            case 2:
                                if ((PositioningStartProcess != process[row, column]) && (process[row, column] == 4))
                                {
                                    process[row, column] = 1;
                                    OnCallSetNewButtonState(GuiCommands.SetStartProcessAtPositioning);
                                    DeSolderStartProcess = 0;
                                    FindTargetStartProcess = 0;
                                    DetectPinsStartProcess = 0;
                                    PositioningStartProcess = Engine.Processing[row, column];
                                    InspectStartProcess = 0;
                                    SolderStartProcess = 0;
                                }
                                break;
                        }
                        break;
                    case 2:
                        if ((column == 0) && (InspectStartProcess != process[row, column]) && (process[row, column] == 4))
                        {
                            process[row, column] = 1;
                            OnCallSetNewButtonState(GuiCommands.SetStartProcessAtInspect);
                            DeSolderStartProcess = 0;
                            FindTargetStartProcess = 0;
                            DetectPinsStartProcess = 0;
                            PositioningStartProcess = 0;
                            InspectStartProcess = Engine.Processing[row, column];
                            SolderStartProcess = 0;
                        }
                        break;
                    case 3:
                        if ((column == 0) && (SolderStartProcess != process[row, column]) && (process[row, column] == 4))
                        {
                            process[row, column] = 1;
                            OnCallSetNewButtonState(GuiCommands.SetStartProcessAtSoldering);
                            DeSolderStartProcess = 0;
                            FindTargetStartProcess = 0;
                            DetectPinsStartProcess = 0;
                            PositioningStartProcess = 0;
                            InspectStartProcess = 0;
                            SolderStartProcess = Engine.Processing[row, column];
                        }
                        break;
                }
            }
        }

        private void OnCallProcessingStateChanged(int[,] process)
        {
            // Sends on and off button commands for each stage whose cell changed. The values are
            // read from Engine.Processing; the passed matrix only sets the loop bounds. A cell
            // that changes to 0 sends SwitchOff..., one that changes to 1 sends SwitchOn..., and
            // other values only update the cache. Example: _inspectProcess is 0 and [2,0] is now
            // 1, so SwitchOnInspect is sent.
            for (var row = 0; row < process.GetLength(0); row++)
                for (var column = 0; column < process.GetLength(1); column++)
            {
                switch (row)
                {
                    case 0:
                        if (column == 0)
                        {
                            if (_deSolderProcess != Engine.Processing[row, column])
                            {
                                if (Engine.Processing[row, column] == 0)
                                {
                                    OnCallSetNewButtonState(GuiCommands.SwitchOffDeSoldering);
                                }
                                if (Engine.Processing[row, column] == 1)
                                {
                                    OnCallSetNewButtonState(GuiCommands.SwitchOnDeSoldering);
                                }
                            }
                            _deSolderProcess = Engine.Processing[row, column];
                        }
                        break;
                    case 1:
                        switch (column)
                        {
                            case 0:
                                if (_findTargetProcess != Engine.Processing[row, column])
                                {
                                    if (Engine.Processing[row, column] == 0)
                                    {
                                        OnCallSetNewButtonState(GuiCommands.SwitchOffTargetImage);
                                    }
                                    if (Engine.Processing[row, column] == 1)
                                    {
                                        OnCallSetNewButtonState(GuiCommands.SwitchOnTargetImage);
                                    }
                                }
                                _findTargetProcess = Engine.Processing[row, column];
                                break;
                            case 1:
                                if (_detectPinsProcess != Engine.Processing[row, column])
                                {
                                    if (Engine.Processing[row, column] == 0)
                                    {
                                        OnCallSetNewButtonState(GuiCommands.SwitchOffDetectPins);
                                    }
                                    if (Engine.Processing[row, column] == 1)
                                    {
                                        OnCallSetNewButtonState(GuiCommands.SwitchOnDetectPins);
                                    }
                                }
                                _detectPinsProcess = Engine.Processing[row, column];
                                break;
                            case 2:
                                if (_positioningProcess != Engine.Processing[row, column])
                                {
                                    if (Engine.Processing[row, column] == 0)
                                    {
                                        OnCallSetNewButtonState(GuiCommands.SwitchOffPositioning);
                                    }
                                    if (Engine.Processing[row, column] == 1)
                                    {
                                        OnCallSetNewButtonState(GuiCommands.SwitchOnPositioning);
                                    }
                                }
                                _positioningProcess = Engine.Processing[row, column];
                                break;
                        }
                        break;
                    case 2:
                        if (column == 0)
                        {
                            if (_inspectProcess != Engine.Processing[row, column])
                            {
                                if (Engine.Processing[row, column] == 0)
                                {
                                    OnCallSetNewButtonState(GuiCommands.SwitchOffInspect);
                                }
                                if (Engine.Processing[row, column] == 1)
                                {
                                    OnCallSetNewButtonState(GuiCommands.SwitchOnInspect);
                                }
                            }
                            _inspectProcess = Engine.Processing[row, column];
                        }
                        break;
                    case 3:
                        if (column == 0)
                        {
                            if (_solderProcess != Engine.Processing[row, column])
                            {
                                if (Engine.Processing[row, column] == 0)
                                {
                                    OnCallSetNewButtonState(GuiCommands.SwitchOffSoldering);
                                }
                                if (Engine.Processing[row, column] == 1)
                                {
                                    OnCallSetNewButtonState(GuiCommands.SwitchOnSoldering);
                                }
                            }
                            _solderProcess = Engine.Processing[row, column];
                        }
                        break;
                }
            }
            // Checked on every call, not only on a change: if no cached stage is 1,
            // RemoveStartProcess is sent.
            if ((_deSolderProcess != 1) && 
                (_findTargetProcess != 1) &&
                (_detectPinsProcess != 1) &&
                (_positioningProcess != 1) &&
                (_inspectProcess != 1) &&
                (_solderProcess != 1))
            {
                OnCallSetNewButtonState(GuiCommands.RemoveStartProcess);
             
            }
        }

        private bool OnCallIsHeadUp()
        {
            return IsHeadTopEndPos();
        }

        public void OnCallProcessState(int processState)
        {
            // Only ProcessState 2 gets a response, ProcessEnd; 2 is also the value Stop assigns to
            // Engine.ProcessState.
            switch (processState)
            {
                case 2:
                    OnCallSetNewButtonState(GuiCommands.ProcessEnd);
                    break;
            }
        }

        public void OnCallTopLightChanged(object obj, EventArgs args)
        {
            // Engine's light objects raise this when their Value changes, and obj must be a Lights
            // instance or the cast throws. The value is written to the hardware through the
            // one-element buffer, and the state is read back.
            _light1Brightness[0] = ((Lights) obj).Value;
            WriteLight1Brightness(IntPtr.Zero, _light1Brightness);
            ReadState();
        }

        public void OnCallBottomLightChanged(object obj, EventArgs args)
        {
            _light2Brightness[0] = ((Lights) obj).Value;
            WriteLight2Brightness(IntPtr.Zero, _light2Brightness);
            ReadState();
        }

        public void OnCallRPCLightChanged(object obj, EventArgs args)
        {
            _lightRpcBrightness[0] = ((Lights)obj).Value;
            WriteLightRPCBrightness(IntPtr.Zero, _lightRpcBrightness);
            ReadState();
        }
        public void OnCallSwitchPickerVaccumChanged(object obj, EventArgs args)
        {
            // The picker uses vacuum 1 and the pipette vacuum 0. The current Value decides between
            // on and off, and the state is read back after either.
            if (!Engine.VacPicker.Value)
            {
                SwitchOffVacuum1State(IntPtr.Zero);
                Trace.Write(TraceTypes.Info, string.Format("Vacuum On"));
                ReadState();
            }
            if (Engine.VacPicker.Value)
            {
                SwitchOnVacuum1State(IntPtr.Zero);
                Trace.Write(TraceTypes.Info, string.Format("Vacuum Off"));
                ReadState();
            }
        }

        public void OnCallSwitchPipetteVaccumChanged(object obj, EventArgs args)
        {
            if (!Engine.VacPipette.Value)
            {
                SwitchOffVacuum0State(IntPtr.Zero);
                ReadState();
            }
            if (Engine.VacPipette.Value)
            {
                SwitchOnVacuum0State(IntPtr.Zero);
                ReadState();
            }
        }

        public void OnCallMotorHeadChanged(object obj, EventArgs args)
        {
            // Copies MotorHead.Value into element 0 of the ten-element buffer and writes the whole
            // buffer to the head motor.
            _motorHead[0] = ((MotorHead) obj).Value;
            WriteHeadMotor(IntPtr.Zero, _motorHead);
        }

        public void OnCallMotorPipetteChanged(object obj, EventArgs args)
        {
            // Copies MotorPipette.Value into the one-element buffer and writes it to the pipette
            // motor.
            _motorPipette[0] = ((MotorPipette) obj).Value;
            WritePipMotor(IntPtr.Zero, _motorPipette);
        }

        private void OnViewChanged(int viewIndex)
        {
            OnCallChangeView(viewIndex);
        }

        private void OnCallGoOnWithProcess(int subState)
        {
            // Called through Engine's GoOnWithProcess event; subState is not read. The run is
            // marked as waiting, and Start and single step are disabled.
            _waitingForNextStep = true;
            OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
            OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
        }
        private void EnableXYDrivingButons()
        {
            // Enables the six X, Y and rotation buttons and leaves up and down as they are;
            // DisableXYDrivingButons below is its mirror.
            OnCallSetNewButtonState(GuiCommands.EnableMoveLeftButton);
            OnCallSetNewButtonState(GuiCommands.EnableMoveRightButton);
            OnCallSetNewButtonState(GuiCommands.EnableMoveForewardButton);
            OnCallSetNewButtonState(GuiCommands.EnableMoveBackwardButton);
            OnCallSetNewButtonState(GuiCommands.EnableMoveTurnLeftButton);
            OnCallSetNewButtonState(GuiCommands.EnableMoveTurnRightButton);
        }
        private void DisableXYDrivingButons()
        {
            OnCallSetNewButtonState(GuiCommands.DisableMoveLeftButton);
            OnCallSetNewButtonState(GuiCommands.DisableMoveRightButton);
            OnCallSetNewButtonState(GuiCommands.DisableMoveForewardButton);
            OnCallSetNewButtonState(GuiCommands.DisableMoveBackwardButton);
            OnCallSetNewButtonState(GuiCommands.DisableMoveTurnLeftButton);
            OnCallSetNewButtonState(GuiCommands.DisableMoveTurnRightButton);
        }

        private void CurrentStateChanged(int state, int subState)
        {
            MatchingTemplateDataInformations informations;

            // Engine's progress callback. The numeric state is mapped to Engine.States in
            // _actState, which OnCallExit and ProcessStart poll, and the substate selects GUI
            // commands, status texts and helpers such as WaitForNextStep and LiveCam. States that
            // are not listed leave _actState unchanged, and cases that set no text keep the
            // previous _msgState.
            switch (state)
            {
                case 0:
                    _actState = Engine.States.None;
                    break;
                case 1:
                    _actState = Engine.States.Booting;
                    break;
                case 2:
                    _actState = Engine.States.Initializing;
                    _msgState = GenFunc.GetGlobalText(200);
                    OnCallSetNewButtonState(GuiCommands.EnableStopButton);
                    OnCallSetNewButtonState(GuiCommands.EnableReferenceSystemButton);
                    // The head motor Value is set to 10, the same value a Top report in
                    // ProcessingBaseHeadPositionChangedEvent uses.
                    Engine.MotorHead.Value = 10;
                    break;
                case 3:
                    _actState = Engine.States.Error;
                    OnCallSetNewButtonState(GuiCommands.RemoveCheckedTeachIn);
                    OnCallSetNewButtonState(GuiCommands.RemoveUnchechedTeachIn);
                    break;
                case 4:
                    // Back to Idle. If a positioning run was active, Start and single step are
                    // re-enabled and both run flags are cleared; the teach-in indicators are
                    // removed either way.
                    if (_positioningInProcess)
                    {
                        OnCallSetNewButtonState(GuiCommands.ShowStartEnabled);
                        OnCallSetNewButtonState(GuiCommands.EnableSingleStepButton);
                        _positioningInProcess = false;
                        Com.StopProcessInProgress = false;
                    }
                    OnCallSetNewButtonState(GuiCommands.RemoveCheckedTeachIn);
                    OnCallSetNewButtonState(GuiCommands.RemoveUnchechedTeachIn);
                     _actState = Engine.States.Idle;
                     _msgState = GenFunc.GetGlobalText(1207);
                    break;
                case 5:
                    Engine.MotorHead.Value = 10;
                    _actState = Engine.States.Prepare;
                    break;
                case 6:
                    _actState = Engine.States.Acquiring;
                    break;
                case 7:
                    _actState = Engine.States.Printing;
                    break;
                case 8:
                    _actState = Engine.States.Ending;
                    break;
                case 10:
                    _actState = Engine.States.LiveBottom;
                    // On substate 1, Stop is enabled and the receivers are switched to the bottom
                    // camera; substate 0 does nothing.
                    switch (subState)
                    {
                        case 0:
                            break;
                        case 1:
                            OnCallSetNewButtonState(GuiCommands.EnableStopButton);
                            _msgState = GenFunc.GetGlobalText(1001);
                            Live = CurCams.BotCam;
                            LiveCam();
                            break;
                    }
                    break;
                case 9:
                    _actState = Engine.States.LiveTop;
                    switch (subState)
                    {
                        case 0:
                            break;
                        case 1:
                            _msgState = GenFunc.GetGlobalText(901);
                            Live = CurCams.TopCam;
                            LiveCam();
                            break;
                    }
                    break;
                case 11:
                    _actState = Engine.States.LiveRPC;
                    switch (subState)
                    {
                        case 0:
                            break;
                        case 1:
                            _msgState = GenFunc.GetGlobalText(1101);
                            Live = CurCams.RpcCam;
                            LiveCam();
                            break;
                    }
                    break;
                case 12:
                    _actState = Engine.States.DetectingPins;
                    // Substate 0 starts detection on the BvModul view and marks a run active. 7
                    // enables Repeat and pauses only when the run began at FindingTargets
                    // (_waitAtDetectPin). 8 disables Repeat, Start and single step.
                    switch (subState)
                    {
                        case 0:
                            ExceptionHandling.OnCallError(12002, 0, false);
                            Live = CurCams.BvModul;
                            LiveCam();
                            _positioningInProcess = true;
                            if (_waitAtDetectPin)
                            {
                                _msgState = GenFunc.GetGlobalText(1200);
                            }
                            break;
                        case 1:
                            _msgState = GenFunc.GetGlobalText(1201);
                            break;
                        case 7:
                            OnCallSetNewButtonState(GuiCommands.RepeatEnabled);
                            if (_waitAtDetectPin)
                            {
                                WaitForNextStep();
                            }
                            break;
                        case 14:
                            OnCallSetNewButtonState(GuiCommands.RepeatEnabled);
                            break;
                        case 8:
                            OnCallSetNewButtonState(GuiCommands.RepeatDisabled);
                            OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                            OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                            break;
                    }
                    break;
                case 13:
                    _actState = Engine.States.Positioning;
                    // Substate 2 shows the teach-in button according to the template state, 3
                    // enters virtual positioning with XY buttons, transparency and a pause, 4
                    // leaves it, and 9 leaves it and also disables Start. 13 raises
                    // OnMfuStartPending and, only if that had subscribers, OnMfuReadyPending, both
                    // synchronously with 0.
                    switch (subState)
                    {
                        case 17:
                            break;
                        case 0:
                            ExceptionHandling.OnCallError(12002, 0, false);
                            Live = CurCams.BvModul;
                            LiveCam();
                            _positioningInProcess = true;
                            _waitAtDetectPin = false;
                            break;
                        case 1:
                            _msgState = GenFunc.GetGlobalText(1301);
                            break;
                        case 2:
                            informations = Engine.MatchingTemplateDataManager.RefreshTemplateDataState();
                            if (informations == MatchingTemplateDataInformations.UserCanOnlyTeach)
                            {
                                OnCallSetNewButtonState(GuiCommands.ShowUncheckedTeachIn);
                            }
                            else if (informations == MatchingTemplateDataInformations.UserCanTeachAndDelete)
                            {
                                OnCallSetNewButtonState(GuiCommands.ShowCheckedTeachIn);
                            }
                            break;
                        case 3:
                            OnCallSetNewButtonState(GuiCommands.RepeatEnabled);
                            Engine.VirtualPositioning = true;
                            EnableXYDrivingButons();
                            TransparencyEnabling(1);
                            WaitForNextStep();
                            break;
                        case 4:
                            Engine.VirtualPositioning = false;
                            DisableXYDrivingButons();
                            TransparencyEnabling(0);
                            _msgState = GenFunc.GetGlobalText(1305);
                            break;
                        case 5:
                            OnCallSetNewButtonState(GuiCommands.RemoveUnchechedTeachIn);
                            OnCallSetNewButtonState(GuiCommands.RemoveCheckedTeachIn);
                            break;
                        case 9:
                            OnCallSetNewButtonState(GuiCommands.RemoveUnchechedTeachIn);
                            OnCallSetNewButtonState(GuiCommands.RemoveCheckedTeachIn);
                            DisableXYDrivingButons();
                            TransparencyEnabling(0);
                            OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                            OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                            Engine.VirtualPositioning = false;
                            break;
                        case 13:
                            if (OnMfuStartPending != null)
                            {
                                OnMfuStartPending(0);
                                if (OnMfuReadyPending != null)
                                {
                                    OnMfuReadyPending(0);
                                }
                            }
                            break;
                        case 16:
                            EnableXYDrivingButons();
                            OnCallSetNewButtonState(GuiCommands.EnableMoveDownButton);
                            OnCallSetNewButtonState(GuiCommands.EnableMoveUpButton);
                            OnCallSetNewButtonState(GuiCommands.DisableTakeOverTargetPositionButton);
                            OnCallSetNewButtonState(GuiCommands.EnableSwitchCameraButton);
                            break;
                    }
                    break;
                case 14:
                    {
                        _actState = Engine.States.DipPositioning;
                        // Same pattern as Positioning with other substate numbers: 11 sets the
                        // teach-in indicator, 12 enters virtual positioning and pauses, 13 leaves
                        // it, and 18 enables the manual moves.
                        switch (subState)
                        {
                            case 19:
                                break;
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                Live = CurCams.BvModul;
                                LiveCam();
                                _positioningInProcess = true;
                                _waitAtDetectPin = false;
                                break;
                            case 1:
                                OnCallSetNewButtonState(GuiCommands.RemoveUnchechedTeachIn);
                                OnCallSetNewButtonState(GuiCommands.RemoveCheckedTeachIn);
                                _msgState = GenFunc.GetGlobalText(1305);
                                break;
                            case 4:
                                _msgState = GenFunc.GetGlobalText(1306);
                                break;
                            case 7:
                                _msgState = GenFunc.GetGlobalText(1307);
                                break;
                            case 11:
                                informations = Engine.MatchingTemplateDataManager.RefreshTemplateDataState();
                                if (MathchingTemplateDataInformationsHelper.IsFlagSet(informations, MatchingTemplateDataInformations.UserCanTeachAndDelete))
                                {
                                    OnCallSetNewButtonState(GuiCommands.ShowCheckedTeachIn);
                                }
                                else if (MathchingTemplateDataInformationsHelper.IsFlagSet(informations, MatchingTemplateDataInformations.UserCanOnlyTeach))
                                {
                                    OnCallSetNewButtonState(GuiCommands.ShowUncheckedTeachIn);
                                }
                                break;
                            case 12:
                                OnCallSetNewButtonState(GuiCommands.RepeatEnabled);
                                Engine.VirtualPositioning = true;
                                EnableXYDrivingButons();
                                TransparencyEnabling(1);
                                WaitForNextStep();
                                break;
                            case 13:
                                Engine.VirtualPositioning = false;
                                DisableXYDrivingButons();
                                TransparencyEnabling(0);
                                OnCallSetNewButtonState(GuiCommands.RemoveUnchechedTeachIn);
                                OnCallSetNewButtonState(GuiCommands.RemoveCheckedTeachIn);
                                break;
                            case 18:
                                EnableXYDrivingButons();
                                OnCallSetNewButtonState(GuiCommands.EnableMoveDownButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveUpButton);
                                OnCallSetNewButtonState(GuiCommands.DisableTakeOverTargetPositionButton);
                                OnCallSetNewButtonState(GuiCommands.EnableSwitchCameraButton);
                                break;
                        }
                    }
                    break;
                case 15:
                    {
                        _actState = Engine.States.PrintPositioning;
                        switch (subState)
                        {
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                Live = CurCams.BvModul;
                                LiveCam();
                                _positioningInProcess = true;
                                break;
                            case 1:
                                _msgState = GenFunc.GetGlobalText(1309);
                                break;
                            case 5:
                                _waitAtDetectPin = false;
                                break;
                            case 16:
                                _waitAtDetectPin = false;
                                break;
                            case 6:
                                _msgState = GenFunc.GetGlobalText(1307);
                                break;
                            case 8:
                                informations = Engine.MatchingTemplateDataManager.RefreshTemplateDataState();
                                if (MathchingTemplateDataInformationsHelper.IsFlagSet(informations, MatchingTemplateDataInformations.UserCanTeachAndDelete))
                                {
                                    OnCallSetNewButtonState(GuiCommands.ShowCheckedTeachIn);
                                }
                                else if (MathchingTemplateDataInformationsHelper.IsFlagSet(informations, MatchingTemplateDataInformations.UserCanOnlyTeach))
                                {
                                    OnCallSetNewButtonState(GuiCommands.ShowUncheckedTeachIn);
                                }
                                break;
                            case 9:
                                OnCallSetNewButtonState(GuiCommands.RepeatEnabled);
                                Engine.VirtualPositioning = true;
                                EnableXYDrivingButons();
                                TransparencyEnabling(1);
                                // Substate 9 enters virtual positioning and prompts the user like
                                // WaitForNextStep, but without setting _waitingForNextStep; 5 and
                                // 16 clear _waitAtDetectPin.
                                if (Engine.AutoMode == false)
                                {
                                    SendBeepBuzzer();
                                    OnCallSetNewButtonState(GuiCommands.ShowStartEnabled);
                                    OnCallSetNewButtonState(GuiCommands.EnableSingleStepButton);
                                }
                                else
                                {
                                    OnCallSetNewButtonState(GuiCommands.ShowStartAsBreakEnabled);
                                    _msgState = GenFunc.GetGlobalText(1304);
                                }
                                break;
                            case 10:
                                Engine.VirtualPositioning = false;
                                DisableXYDrivingButons();
                                TransparencyEnabling(0);
                                OnCallSetNewButtonState(GuiCommands.RemoveUnchechedTeachIn);
                                OnCallSetNewButtonState(GuiCommands.RemoveCheckedTeachIn);
                                break;
                            case 15:
                                EnableXYDrivingButons();
                                OnCallSetNewButtonState(GuiCommands.EnableMoveDownButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveUpButton);
                                OnCallSetNewButtonState(GuiCommands.DisableTakeOverTargetPositionButton);
                                OnCallSetNewButtonState(GuiCommands.EnableSwitchCameraButton);
                                break;
                        }
                    }
                    break;
                case 16:
                    {
                        _actState = Engine.States.CalibratingCamsTogether;
                        // Substate 0 disables Start, single step and camera switching for the
                        // joint calibration, and 16 enables them again.
                        switch (subState)
                        {
                            case 17:
                                break;
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                                OnCallSetNewButtonState(GuiCommands.DisableSwitchCameraButton);
                                Live = CurCams.BvModul;
                                LiveCam();
                                _msgState = GenFunc.GetGlobalText(1401);
                                break;
                            case 6:
                                _msgState = GenFunc.GetGlobalText(1405);
                                break;
                            case 7:
                                _msgState = GenFunc.GetGlobalText(1406);
                                break;
                            case 8:
                                _msgState = GenFunc.GetGlobalText(1407);
                                break;
                            case 10:
                                _msgState = GenFunc.GetGlobalText(1409);
                                break;
                            case 12:
                                _msgState = GenFunc.GetGlobalText(1411);
                                break;
                            case 16:
                                OnCallSetNewButtonState(GuiCommands.ShowStartEnabled);
                                OnCallSetNewButtonState(GuiCommands.EnableSwitchCameraButton);
                                OnCallSetNewButtonState(GuiCommands.EnableSingleStepButton);
                                // After the cameras are calibrated together, the firmware mode is
                                // read back and service mode is switched off before the finished text
                                // is shown.
                                Engine.NewFW = Com.GetFWMode();
                                Com.Service((int)EnService.EnServiceOff);
                                _msgState = GenFunc.GetGlobalText(1415);
                                break;
                        }
                    }
                    break;
                case 27:
                    {
                        _actState = Engine.States.Inspect;
                        // Inspect switches the receivers to the top camera instead of BvModul on
                        // substate 0; substates 4 and 6 pause for the user.
                        switch (subState)
                        {
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                Live = CurCams.TopCam;
                                LiveCam();
                                _positioningInProcess = true;
                                break;
                            case 4:
                                WaitForNextStep();
                                break;
                            case 6:
                                WaitForNextStep();
                                break;
                            case 3:
                                OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                                OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                                break;
                        }
                    }
                    break;
                case 17:
                    {
                        _actState = Engine.States.FindingTargets;
                        // Substate 0 starts a run. Every movement, reference, parking and camera
                        // button is disabled, the teach-in indicator is shown disabled when
                        // template data is ready, and _waitAtDetectPin is set so that the later
                        // DetectingPins states pause. 3 enables XY moves and Repeat and pauses; 5
                        // disables them again and offers TakeOverTargetPosition.
                        switch (subState)
                        {
                            case 6:
                                break;
                            case 7:
                                break;
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                _positioningInProcess = true;
                                OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                                OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveLeftButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveRightButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveForewardButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveBackwardButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveDownButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveUpButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveTurnLeftButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveTurnRightButton);
                                OnCallSetNewButtonState(GuiCommands.DisableReferenceSystemButton);
                                OnCallSetNewButtonState(GuiCommands.DisableParkingButton);
                                OnCallSetNewButtonState(GuiCommands.DisableSwitchCameraButton);
                                var informationData = Engine.MatchingTemplateDataManager.RefreshTemplateDataState();
                                if (informationData.HasFlag(MatchingTemplateDataInformations.DataReadyForUsage))
                                {
                                    OnCallSetNewButtonState(GuiCommands.ShowCheckedTeachInDisabled);
                                }
                                _waitAtDetectPin = true;
                                Live = CurCams.BvModul;
                                LiveCam();
                                break;
                            case 2:
                                WaitForNextStep();
                                break;
                            case 1:
                                _msgState = GenFunc.GetGlobalText(1501);
                                break;
                            case 3:
                                OnCallSetNewButtonState(GuiCommands.EnableMoveLeftButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveRightButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveForewardButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveBackwardButton);
                                OnCallSetNewButtonState(GuiCommands.RepeatEnabled);
                                WaitForNextStep();
                                break;
                            case 5:
                                OnCallSetNewButtonState(GuiCommands.DisableMoveLeftButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveRightButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveForewardButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveBackwardButton);
                                OnCallSetNewButtonState(GuiCommands.EnableTakeOverTargetPositionButton);
                                break;
                        }
                    }
                    break;
                case 18:
                    {
                        _actState = Engine.States.TopCameraCalibration;
                        // Only substates 0 and 1 act; the other listed substates do nothing.
                        switch (subState)
                        {
                            case 2:
                                break;
                            case 3:
                                break;
                            case 4:
                                break;
                            case 5:
                                break;
                            case 6:
                                break;
                            case 7:
                                break;
                            case 8:
                                break;
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                                Live = CurCams.BvModul;
                                LiveCam();
                                break;
                            case 1:
                                _msgState = GenFunc.GetGlobalText(1601);
                                break;
                        }
                    }
                    break;
                case 32:
                    _actState = Engine.States.TestImageToMotorConversion;
                    break;
                case 19:
                    {
                        _actState = Engine.States.BottomCameraCalibration;
                        switch (subState)
                        {
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                                Live = CurCams.BvModul;
                                LiveCam();
                                break;
                            case 1:
                                _msgState = GenFunc.GetGlobalText(2001);
                                break;
                            case 12:
                                _msgState = GenFunc.GetGlobalText(12007);
                                break;
                        }
                    }
                    break;
                case 31:
                    _actState = Engine.States.TestRotation;
                    break;
                case 20:
                    {
                        _actState = Engine.States.ImageToMotorPositions;
                        switch (subState)
                        {
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                                Live = CurCams.BvModul;
                                LiveCam();
                                _msgState = GenFunc.GetGlobalText(2601);
                                break;
                            case 1:
                                _msgState = GenFunc.GetGlobalText(2604);
                                break;
                            case 3:
                                _msgState = GenFunc.GetGlobalText(2605);
                                break;
                            case 6:
                                _msgState = GenFunc.GetGlobalText(2603);
                                break;
                        }
                    }
                    break;
                case 22:
                    {
                        _actState = Engine.States.ScaleEstimation;
                        switch (subState)
                        {
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                                Live = CurCams.BvModul;
                                LiveCam();
                                _msgState = GenFunc.GetGlobalText(2604);
                                break;
                            case 2:
                                _msgState = GenFunc.GetGlobalText(2606);
                                break;
                            case 3:
                                _msgState = GenFunc.GetGlobalText(2604);
                                break;
                            case 5:
                                _msgState = GenFunc.GetGlobalText(2606);
                                break;
                            case 6:
                                _msgState = GenFunc.GetGlobalText(2602);
                                break;
                        }
                    }
                    break;
                case 33:
                    _actState = Engine.States.TestRelativeImageToMotorConversion;
                    break;
                case 21:
                    {
                        _actState = Engine.States.DetermineOptimalLighting;
                        // Start and single step are disabled on substate 0 and enabled again on 5.
                        switch (subState)
                        {
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                Live = CurCams.BvModul;
                                LiveCam();
                                OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                                break;
                            case 1:
                                _msgState = GenFunc.GetGlobalText(2401);
                                break;
                            case 5:
                                OnCallSetNewButtonState(GuiCommands.ShowStartEnabled);
                                OnCallSetNewButtonState(GuiCommands.EnableSingleStepButton);
                                break;
                        }
                    }
                    break;
                case 23:
                    {
                        _actState = Engine.States.Soldering;
                        // Substate 0 marks a run active, 2 switches to the BvModul view, 1 and 4
                        // pause, and 13 enables Start, single step and every manual move,
                        // reference and parking button.
                        switch (subState)
                        {
                            case 0:
                                _positioningInProcess = true;
                                break;
                            case 2:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                Live = CurCams.BvModul;
                                LiveCam();
                                break;
                            case 1:
                                WaitForNextStep();
                                break;
                            case 4:
                                WaitForNextStep();
                                break;
                            case 5:
                                _msgState = GenFunc.GetGlobalText(2503);
                                break;
                            case 13:
                                OnCallSetNewButtonState(GuiCommands.ShowStartEnabled);
                                OnCallSetNewButtonState(GuiCommands.EnableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveLeftButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveRightButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveForewardButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveBackwardButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveDownButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveUpButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveTurnLeftButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveTurnRightButton);
                                OnCallSetNewButtonState(GuiCommands.EnableReferenceSystemButton);
                                OnCallSetNewButtonState(GuiCommands.EnableParkingButton);
                                break;
                        }
                    }
                    break;
                case 29:
                    {
                        _actState = Engine.States.DeSoldering;
                        // Substate 0 marks a run active and 1 switches to the BvModul view, one
                        // substate earlier than in Soldering; 3 pauses.
                        switch (subState)
                        {
                            case 0:
                                _positioningInProcess = true;
                                break;
                            case 1:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                Live = CurCams.BvModul;
                                LiveCam();
                                break;
                            case 3:
                                WaitForNextStep();
                                break;
                            case 4:
                                _msgState = GenFunc.GetGlobalText(2503);
                                break;
                            case 12:
                                OnCallSetNewButtonState(GuiCommands.ShowStartEnabled);
                                OnCallSetNewButtonState(GuiCommands.EnableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveLeftButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveRightButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveForewardButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveBackwardButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveDownButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveUpButton);
                                OnCallSetNewButtonState(GuiCommands.EnableMoveTurnLeftButton);
                                OnCallSetNewButtonState(GuiCommands.DisableMoveTurnRightButton);
                                OnCallSetNewButtonState(GuiCommands.EnableReferenceSystemButton);
                                OnCallSetNewButtonState(GuiCommands.EnableParkingButton);
                                break;
                        }
                    }
                    break;
                case 25:
                    {
                        _actState = Engine.States.ReferenceSystem;
                        // Substate 0 disables Start and single step for referencing, and 3 enables
                        // them again.
                        switch (subState)
                        {
                            case 4:
                                break;
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                Live = CurCams.BvModul;
                                LiveCam();
                                OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                                OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                                break;
                            case 1:
                                _msgState = GenFunc.GetGlobalText(13302);
                                break;
                            case 3:
                                _msgState = GenFunc.GetGlobalText(13303);
                                OnCallSetNewButtonState(GuiCommands.ShowStartEnabled);
                                OnCallSetNewButtonState(GuiCommands.EnableSingleStepButton);
                                break;
                        }
                    }
                    break;
                case 30:
                    {
                        _actState = Engine.States.DurabilityTests;
                        switch (subState)
                        {
                            case 0:
                                ExceptionHandling.OnCallError(12002, 0, false);
                                break;
                            case 1:
                                // Substate 1 notifies the MFU window asynchronously through
                                // OnMfuStart.BeginInvoke and then raises the public MfuReady
                                // synchronously, but only when OnMfuStart has subscribers, that is
                                // while the MFU window is attached.
                                if (OnMfuStart != null)
                                {
                                    OnMfuStart.BeginInvoke(0, null, null);
                                    if (MfuReady != null)
                                    {
                                        MfuReady(0);
                                    }
                                }
                                break;
                        }
                    }
                    break;
            }

            // A text is sent only when it differs from the last one sent, and _msgActual is
            // updated after every call.
            if (_msgActual != _msgState)
            {
                StateMessageToGui(_msgState);
            }
            _msgActual = _msgState;
        }

        private void WaitForNextStep()
        {
            // Marks the pause and sets the text that CurrentStateChanged sends at its end. Manual
            // mode beeps and enables Start and single step with text 1303; automatic mode shows
            // Start as Break with text 1304. Every caller is inside CurrentStateChanged, which is
            // what gets the text to the GUI.
            _waitingForNextStep = true;
            if (Engine.AutoMode == false)
            {
                SendBeepBuzzer();
                OnCallSetNewButtonState(GuiCommands.ShowStartEnabled);
                OnCallSetNewButtonState(GuiCommands.EnableSingleStepButton);
                _msgState = GenFunc.GetGlobalText(1303);
            }
            else
            {
                OnCallSetNewButtonState(GuiCommands.ShowStartAsBreakEnabled);
                _msgState = GenFunc.GetGlobalText(1304);
            }
        }

        private void OnGotoReferencePositionDone(string eMsg)
        {
            // Com's reference-position callback; the message is not read, and only the Stop button
            // is enabled.
            OnCallSetNewButtonState(GuiCommands.EnableStopButton);
        }

        private void TransparencyEnabling(int buttonState)
        {
            // Raises TransparencyChangeEvent directly, so without the subscription made in
            // InitProcessing the event is null and the call throws. 1 is sent when virtual
            // positioning starts and 0 when it ends.
            var e = new StateChangeEventArgs((uint)buttonState);
            TransparencyChangeEvent(this, e);
        }

        public void LiveCam()
        {
            // Wraps the Live enum value, not a window handle, in the event args, for example
            // RpcCam as IntPtr 2, and raises NewuEyeCamChangeEvent. InitProcessing subscribes
            // NewuEyeCam to that event; called before then, the null event throws.
            var hwnd = new IntPtr((int) Live);
            var e = new NewuEyeChangeEventArgs(hwnd);
            NewuEyeCamChangeEvent(this, e);
        }

        public bool ChooseRecipe(string recipe)
        {
            // Links the current profile to recipe in the cross-link table. The first entry named
            // recipe gets the profile's guid, name, board and component; without one, a default
            // entry is added and the first entry with an empty name is used instead. In both cases
            // Engine._recipe and the recipe commands are loaded, the message handler gets |Clean,
            // and the table is saved. Errors, including a missing profile, go to a message box,
            // and the method still returns true.
            bool crossLinkFound = false;
            try
            {
                
                Engine._dal.LoadCrossLinkTableCommands(ref Engine._crossLinkTableCommands, "HR600");
                var probj = GetProfileBasicsById(0, (uint)_profileId);

                foreach (
                    var element in
                        Engine._crossLinkTableCommands._listOfCrossLinks.Where(
                            element => string.Compare(element._name, recipe, StringComparison.Ordinal) == 0))
                {
                    element._name = recipe;
                    Engine._recipe = recipe;
                    element._guid = probj.Guid;
                    element._profileName = probj.sProfilName;
                    element._profileBoard = probj.sBoardName;
                    element._profileComponent = probj.sComponent;
                    Engine._dal.LoadRecipeCommands(ref Engine._recipeCommands, recipe);
                    crossLinkFound = true;
                    break;
                }

                if (!crossLinkFound)
                {
                    Engine._dal.AddDefaultCrossLinkTableParameter(ref Engine._crossLinkTableCommands);
                    foreach (var element in Engine._crossLinkTableCommands._listOfCrossLinks.Where(element => string.CompareOrdinal(element._name, "") == 0))
                    {
                        element._name = recipe;
                        Engine._recipe = recipe;
                        element._guid = probj.Guid;
                        element._profileName = probj.sProfilName;
                        element._profileBoard = probj.sBoardName;
                        element._profileComponent = probj.sComponent;
                        Engine._dal.LoadRecipeCommands(ref Engine._recipeCommands, recipe);
                        break;
                    }
                }
                MessageHandling.OnCallMessageHandler("|Clean");
                Engine._dal.SaveCrossLinkTable(ref Engine._crossLinkTableCommands, "HR600");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return true;
        }

        public string GetVoidlessRecipes(bool voidlessActive)
        {
            try
            {
                // Returns all recipes as one parameter string, with the recipe linked to the
                // current profile moved to the front and loaded into Engine; the cross-link table
                // is reloaded for every recipe. With no link and voidlessActive set, a default
                // entry linking the first recipe is added and saved; without a profile, the link
                // button is removed and a message shown instead. Any exception, such as an empty
                // recipe list reaching outputarray[0], shows a box with the exception message as
                // its caption and returns Error.
                var recipeList = Engine._dal.GetAllRecipes();
                var probj = GetProfileBasicsById(0, (uint)_profileId);
                var outputarray = new List<string>();
                var noRecipeAvailable = true;
                foreach (string recipe in recipeList)
                {
                    outputarray.Add(recipe);
                    Engine._dal.LoadCrossLinkTableCommands(ref Engine._crossLinkTableCommands, "HR600");
                    if (probj != null)
                    {
                        foreach (var element in Engine._crossLinkTableCommands._listOfCrossLinks.Where(
                            element =>
                                string.Compare(probj.Guid, element._guid, StringComparison.Ordinal) == 0 &&
                                string.Compare(element._name, recipe, StringComparison.Ordinal) == 0))
                        {
                            outputarray.Remove(recipe);
                            outputarray.Insert(0, recipe);
                            Engine._recipe = recipe;
                            Engine._dal.LoadRecipeCommands(ref Engine._recipeCommands, recipe);
                            noRecipeAvailable = false;
                        }
                    }
                }
                if (noRecipeAvailable)
                {
                    if (voidlessActive)
                    {
                        Engine._dal.AddDefaultCrossLinkTableParameter(ref Engine._crossLinkTableCommands);
                        foreach (
                            var element in
                                Engine._crossLinkTableCommands._listOfCrossLinks.Where(
                                    element => string.CompareOrdinal(element._name, "") == 0))
                        {
                            element._name = outputarray[0];
                            if (probj != null)
                            {
                                element._guid = probj.Guid;
                                element._profileName = probj.sProfilName;
                                element._profileBoard = probj.sBoardName;
                                element._profileComponent = probj.sComponent;
                                Engine._dal.SaveCrossLinkTable(ref Engine._crossLinkTableCommands, "HR600");
                                Engine._recipe = outputarray[0];
                                Engine._dal.LoadRecipeCommands(ref Engine._recipeCommands, outputarray[0]);
                                break;
                            }
                            OnCallSetNewButtonState(GuiCommands.RemoveLinkToVoidless);
                            MessageBox.Show("There is no profile choosen");
                            break;
                        }
                    }
                }
                return InterfaceFunctions.GetParameterArray(outputarray);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error on GetVoidlessRecipes: ", ex.Message);
            }
            return "Error";
        }

        public bool LinkToVoidless(bool voidlessActive)
        {
            try
            {
                // Does nothing unless VoidlessOn is set. With voidlessActive false, only the link
                // button is shown. With true, the link button is removed, the table entry named
                // after the last recipe linked to the current profile is deleted, and the table is
                // saved. The method always returns true, and errors go to a message box.
                if (VoidlessOn)
                {
                    if (!voidlessActive)
                    {
                        OnCallSetNewButtonState(GuiCommands.ShowLinkToVoidless);
                    }
                    else
                    {
                        OnCallSetNewButtonState(GuiCommands.RemoveLinkToVoidless);
                        var probj = GetProfileBasicsById(0, (uint)_profileId);
                        var recipeList = Engine._dal.GetAllRecipes();
                        string recipeToDelete="";
                        foreach (var recipe in recipeList)
                        {
                            Engine._dal.LoadCrossLinkTableCommands(ref Engine._crossLinkTableCommands, "HR600");
                            if (probj != null)
                            {
                                foreach (
                                    var element in
                                        Engine._crossLinkTableCommands._listOfCrossLinks.Where(
                                            element =>
                                                string.Compare(probj.Guid, element._guid, StringComparison.Ordinal) == 0 &&
                                                string.Compare(element._name, recipe, StringComparison.Ordinal) == 0))
                                {
                                    recipeToDelete = recipe;
                                }
                            }
                        }
                        Engine._dal.LoadCrossLinkTableCommands(ref Engine._crossLinkTableCommands, "HR600");
                        var linkToDelete = Engine._crossLinkTableCommands?._listOfCrossLinks?.FirstOrDefault(x => x._name == recipeToDelete);
                        Engine._crossLinkTableCommands?._listOfCrossLinks?.Remove(linkToDelete);
                        Engine._dal.SaveCrossLinkTable(ref Engine._crossLinkTableCommands, "HR600");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error on LinkToVoidless: {0}", ex));
            }
            return true;
        }

        public bool ChangeVoidlessStatus(bool statusVoidless) {
            try 
            {   
                // The flag is set in three places, here, in ModbusBaseVoidlessOn and in Engine, so
                // Stop, StopSoldering, SetProfileId and LinkToVoidless follow it. Turning it on
                // also loads the init commands and sends them to the device. The method always
                // returns true.
                VoidlessOn = statusVoidless;
                ModbusBaseVoidlessOn = statusVoidless;
                Engine.VoidlessOn = statusVoidless;
                if(statusVoidless)
                    {
                        Engine._dal.LoadInitCommands(ref Engine._initCommands);
                        Engine._device.SendData(ref Engine._initCommands);
                    }
            } 
            catch (Exception ex) {
                MessageBox.Show($"Error on ChangeVoidlessStatus:{ex.Message}");
            }  
            return true;
        }

        #endregion
    }
}
