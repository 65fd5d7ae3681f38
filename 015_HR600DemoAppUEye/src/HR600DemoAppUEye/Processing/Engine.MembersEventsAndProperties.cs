/*
 * Holds the state of the Engine sequencer: device and motion objects, camera and lighting
 * defaults, positioning counts, and a grid of process-state codes. The private constructor wires
 * up the USB device, the static message and abort handlers and the template manager, and callers
 * reach the object through Instance. Writes to Processing read each cell as a command, raise the
 * state-changed events and, for code 4, call SearchForNextProcessState, which walks _stateBuffer
 * to pick the next nonzero cell. The PlacerData and ProfiData setters copy into fixed instances
 * and pass flags on to the inspection algorithms and the template manager. WritePosition appends
 * semicolon-separated lines to the position log while logging is on.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using COM;
using COM.Interfaces;
using EvdeNo.Common;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using EvdeNo.MotionControl.Commands;
using HR600DemoAppUEye.Processing.Helper;
using DorviTro.Core;
using DorviTro.Core.Processing;
using DorviTro.Devices.Cameras;
using Pridanex.Voidless.DL;
using Pridanex.Voidless.UsbDevice;
using OpenCvSharp;
using OpenCvSharp.CPlusPlus;
using Pridanex.Base;

using PRIDANEX.Profile;


using Rectangle = System.Drawing.Rectangle;
using CvRect = OpenCvSharp.CPlusPlus.Rect;

#endregion

namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        #region members

        #region private members

        public IVoidlessDl _dal = new VoidlessDl();

        /// <summary>
        /// Replaced by the device's protocol each time a message whose second field is "Finished"
        /// reaches OnCallMessageHandler.
        /// </summary>
        ProtocollCommands _protocollCommands = new ProtocollCommands();

        public Commands _initCommands = new Commands();

        public Commands _recipeCommands = new Commands();
        public string _recipe = "";

        //CommandTable
        public CrossLinks _crossLinkTableCommands = new CrossLinks();
        private Commands _startCommands = new Commands();
        private string _hr600MbiSerialNumber = "21052005";

        private readonly PlacerDataObj placerData = new PlacerDataObj();

        public readonly ProfilDataObj ProfilData = new ProfilDataObj();

        /// <summary>
        /// Grid of process-state codes with 5 rows and 3 columns. Cell (i, j) maps to _stateBuffer
        /// index i * 10 + j, so cell (2, 1) is index 21. Outside the Processing setter it is
        /// changed in place by SearchForNextProcessState.
        /// </summary>
        private int[,] _processing = new int[5, 3];

        private int[] firstStartProcess = new int[4];

        private int _waitForOkSleepTime = 500;

        private int _waitForNextStepTime = 4000;

        private int _standardPixelClockCam1 = 24;

        private int _standardPixelClockCam2 = 24;

        private int standardPixelClockCamRPC = 24;

        private double standardFramerateCam1 = 10;

        private double standardFramerateCam2 = 10;

        private double standardFramerateCamRPC = 10;


        private double standardExposureCam1 = 15;

        private double standardExposureCam2 = 15;

        private double standardExposureCamRPC = 15;

        private double exposureFindTarget = 60;

        private int imageWidthRPC = 3840;

        private int imageHeightRPC = 2748;

        private int binningRPC = 4;


        /// <summary>
        /// 640 and 512 are half of the 1280 x 1024 size of the test images allocated below.
        /// </summary>
        private float pickerXPosition = 640;

        private float pickerYPosition = 512;

        private int liftPickerOffset = 3500;

        private int _numberOfRepetitionWhenGrabImageFailed = 1;

        private double fiducialShiftThreshold = 10;
        private double fiducialXShiftThreshold = 10;
        private double fiducialYShiftThreshold = 10;
        private double fiducialZShiftThreshold = 10;

        private States nextStateAfterDetectPins = States.Idle;
        /// <summary>
        /// Built from InspectionManager.Instance directly because field initializers run before the
        /// constructor body assigns _inspectionManager.
        /// </summary>
        private readonly AutomaticLightningData _detectPinsBestLightning = new AutomaticLightningData(InspectionManager.Instance);
        #endregion

        #region Lightning parameters

        private Lights lightsTop = new Lights();
        private Lights lightsBottom = new Lights();
        private Lights lightsRPC = new Lights();

        private int lightValueBottomFindFiducialsBottom = 7;
        private int lightValueBottomFindFiducialsTop = 3;
        private int lightValueBottomFindPicker = 7;
        private int lightValueRPC = 7;

        #endregion

        #region positions

        /// <summary>
        /// These objects are readonly and exposed through getter-only properties, so every caller
        /// shares the same instances.
        /// </summary>
        private readonly VacPicker vacPicker = new VacPicker();
        private readonly VacPipette vacPipette = new VacPipette();
        private readonly MotorHead motorHead = new MotorHead();
        private readonly MotorPipette motorPipette = new MotorPipette();
        private readonly IPosition lastPickDownPosition = new PositionHR600(0, 0, 0, 0, 11);
        private int componentPlacingHeightOffset = 1200;


        /// <summary>
        /// Ends with a path separator, so file names can be appended to it directly.
        /// </summary>
        private string simulationPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PRIDANEX GmbH\\HRControl\\";
        private IPosition _newTargetPos = new Position(0);

        private double _targetScale = 1;

        private IPosition motorTestPosition = new PositionHR600(0, 0, 0, 0, 3);

        #endregion

        #region new positioning parameters

        private List<IPosition> platePositions = new List<IPosition>();
        private int tlsPositionCount = 4;
        private int tlsIterationCount = 1;
        private int imtPositionCount = 6;
        private int imtIterationCount = 3;
        private int numberOfRotations = 5;

        #endregion

        #endregion

        #region algorithm sequence flags

        /// <summary>
        /// Starts unsignaled, so any thread calling WaitOne on it blocks until Set is called.
        /// </summary>
        private readonly ManualResetEvent _cameraCalibrationManualResetEvent = new ManualResetEvent(false);

        private bool _padRowSuccess = true;

        private double _previousWorkSheet = -1;

        // determines calibration & printing direction of placer
        private bool moveDirection = true;

        private int tapPositionCount = 6;
        private int tapDistantPositionCount = 3;
        private int tapIterationCount = 3;
        private int tapStepsToMoveUpFromGlass = 2000;

        #endregion

        /// <summary>
        /// Two 1280 x 1024 three-channel 8-bit images, allocated once for the Engine's lifetime.
        /// </summary>
        private IplImage testImgTop = new IplImage(1280, 1024, BitDepth.U8, 3);
        private IplImage testImgBottom = new IplImage(1280, 1024, BitDepth.U8, 3);

        /// <summary>
        /// Private, so code outside the class reaches the engine through Instance.
        /// _inspectionManager must be assigned before MatchingTemplateDataManager is built, because
        /// it is passed into that constructor.
        /// </summary>
        private Engine() : base(States.None, Cmds.None)
        {
            _device = new Pridanex.Voidless.UsbDevice.Device { RcvDispatcher = true, SendDispatcher = true };
            _device.StartDispatchThreads();
            // Both subscriptions are to static events, so those events keep this Engine reachable.
            Pridanex.Base.MessageHandling.OnMessageHandler += OnCallMessageHandler;
            PRIDANEX.Profile.ErrorHandling.OnAbortProcess += OnAbortProcessing;
            _inspectionManager = InspectionManager.Instance;
            MatchingTemplateDataManager = new MatchingTemplateDataManager(this, _inspectionManager);
            // SearchForNextProcessState indexes this buffer with i * 10 + j and wraps its walk at
            // STATE_BUFFER_LENGTH.
            _stateBuffer = new int[STATE_BUFFER_LENGTH];
        }

        #region private methods



        /// <summary>
        /// Handles text from the static message handler. Only messages containing '|' are examined,
        /// and only their second field. "Clean" is ignored. "Finished" pulls the command protocol
        /// from the device and reports its errors. For example, "x|Finished|y" splits into three
        /// parts and outputMessage[1] is "Finished".
        /// </summary>
        private void OnCallMessageHandler(string msg)
        {
                if (msg.Contains("|"))
                {
                    string command = msg;
                    string[] outputMessage = command.Split('|');

                    if (outputMessage.Length == 1)
                    {
                        return;
                    }
                    if (string.CompareOrdinal(outputMessage[1], "Clean") == 0)
                    {
                        return;
                    }
                    if (string.CompareOrdinal(outputMessage[1], "Finished") == 0)
                    {
                        _protocollCommands = _device.GetProtocoll();
                        // Shows one message box for each failed command. A lost connection to the
                        // module shows a single box and ends the loop, so later errors in the list
                        // are not shown.
                        foreach (ProtocollSingeleParameter cmd in _protocollCommands._listOfProtocollCommands)
                        {
                            if (cmd._error)
                            {
                                if (cmd._errorCode == "No connection to voidless modul")
                                {
                                    MessageBox.Show(
                                        "No connection to voidless modul\r\nPlease check connection and restart HRSoft");
                                    break;
                                }
                                MessageBox.Show("Command '" + cmd._command + "'.\r\nError: " +
                                                cmd._errorCode);
                            }
                            
                        }
                        // Updated after the loop, including when the loop ended early, so the
                        // count comes from the device rather than from the boxes shown.
                        NumberOfErrors = _device.GetNumberOfErrors().ToString();
                        
                    }
                }
            
        }

        #endregion

        #region events

        /// <summary>
        /// Each event has explicit accessors that add and remove handlers on its private delegate
        /// field. The raising code null-checks that field and then invokes it directly.
        /// </summary>
        public event Action<int> GoOnWithProcess
        {
            add { goOnWithProcess += value; }
            remove { goOnWithProcess -= value; }
        }

        public event Action<int> ActualDurabilityTest
        {
            add { actualDurabilityTest += value; }
            remove { actualDurabilityTest -= value; }
        }

        public event Action<int> ActualMFUTest
        {
            add { actualMFUTest += value; }
            remove { actualMFUTest -= value; }
        }

        public event IsHeadUp OnIsHeadUp
        {
            add { isHeadUp += value; }
            remove { isHeadUp -= value; }
        }

        public event WriteHeadDown OnWriteHeadDown
        {
            add { writeHeadDown += value; }
            remove { writeHeadDown -= value; }
        }

        public event Action<int> OnSwitchAirOff
        {
            add { switchAirOff += value; }
            remove { switchAirOff -= value; }
        }

        /// <summary>
        /// Raised by the ProcessState setter with the new value on every set, even when the value
        /// is unchanged.
        /// </summary>
        public event Action<int> OnProcessState
        {
            add { processStateCallback += value; }
            remove { processStateCallback -= value; }
        }

        /// <summary>
        /// Raised by the Processing setter once for each cell switched by code 2 or 3, passing the
        /// whole grid.
        /// </summary>
        public event ProcessingStateChanged OnProcessingStateChanged
        {
            add { processingStateChanged += value; }
            remove { processingStateChanged -= value; }
        }

        /// <summary>
        /// Raised by the Processing setter after a code 4 cell has made SearchForNextProcessState
        /// pick the next state.
        /// </summary>
        public event ActualProcessingStateChanged OnActualProcessingStateChanged
        {
            add { actualProcessingStateChanged += value; }
            remove { actualProcessingStateChanged -= value; }
        }

        public event LiveViewer OnLiveViewer
        {
            add { liveViewer += value; }
            remove { liveViewer -= value; }
        }

        public event LiveViewer OnLiveViewerClosed
        {
            add { liveViewerClosed += value; }
            remove { liveViewerClosed -= value; }
        }

        #endregion events

        #region properties

        public ICom ICOM
        {
            get { return iCOM; }
            set { iCOM = value; }
        }

        /// <summary>
        /// Set once in the constructor with this Engine and the inspection manager. The ProfiData
        /// setter relies on it.
        /// </summary>
        internal MatchingTemplateDataManager MatchingTemplateDataManager { get; private set; }

        public int[] FirstStartProcess
        {
            get { return firstStartProcess; }
            set { firstStartProcess = value; }
        }

        public int ProcessState
        {
            get { return _processState; }
            set
            {
                _processState = value;
                if (processStateCallback != null)
                {
                    processStateCallback(_processState);
                }
            }
        }

        public int TensOfActualState
        {
            get { return _tensOfActualState; }
            set { _tensOfActualState = value; }
        }

        public int OnesOfActualState
        {
            get { return _onesOfActualState; }
            set { _onesOfActualState = value; }
        }

        /// <summary>
        /// Returns the static instance field and creates no object itself.
        /// </summary>
        public static Engine Instance
        {
            get { return instance; }
        }

        public int Hr600Status
        {
            get { return hr600Status; }
            set { hr600Status = value; }
        }

        public int ProcessNumbers
        {
            get { return _processNumbers; }
            set { _processNumbers = value; }
        }

        public bool NewFW
        {
            get { return _newFW; }
            set { _newFW = value; }
        }

        public bool PeekReached
        {
            get { return _peekReached; }
            set { _peekReached = value; }
        }

        public bool VoidlessOn { get; set; }

        public bool SolderingInProgress
        {
            get { return _solderingInProgress; }
            set { _solderingInProgress = value; }
        }

        public int SolderMode { get; set; }

        public bool CompletePositioningInProgress
        {
            get { return completePositioningInProgress; }
            set { completePositioningInProgress = value; }
        }

        public bool VirtualPositioning
        {
            get { return virtualPositioning; }
            set { virtualPositioning = value; }
        }

        public bool SystemIsReferenced
        {
            get { return systemIsReferenced; }
            set { systemIsReferenced = value; }
        }

        public int ReferenceMode
        {
            get { return referenceMode; }
            set { referenceMode = value; }
        }


        public bool ProcessingIsInitialized
        {
            get { return processingIsInitialized; }
            set { processingIsInitialized = value; }
        }

        /// <summary>
        /// The getter returns the same readonly object for the engine's lifetime. The setter copies
        /// fields into that object instead of replacing it, so references taken earlier see the new
        /// values. A null value throws NullReferenceException.
        /// </summary>
        public PlacerDataObj PlacerData
        {
            get { return placerData; }

            set
            {
                placerData.AutoDip = value.AutoDip;
                placerData.AutoPrint = value.AutoPrint;
                placerData.TargetPosX = value.TargetPosX;
                placerData.TargetPosY = value.TargetPosY;
                placerData.PlacerPosZ = value.PlacerPosZ;
                placerData.PlaceMode = value.PlaceMode;
                placerData.InvertTargetImage = value.InvertTargetImage;
                placerData.InvertComponentImage = value.InvertComponentImage;
                // The invert flags also go to the inspection algorithms. InvertComponentImage
                // activates the component inversion and sets the pin detection's UseMeanSub to 1
                // or 0. InvertTargetImage does the same for the board inversion and
                // MeanSubInvertTarget.
                _inspectionManager.InvertComponentImageAlgorithm.Parameters.Activated = value.InvertComponentImage;
                _inspectionManager.InvertBoardImageAlgorithm.Parameters.Activated = value.InvertTargetImage;
                _inspectionManager.MatchWithForeknowledgeSubAlgorithm.Parameters.MeanSubInvertTarget = value.InvertTargetImage ? 1 : 0;
                _inspectionManager.RegionPinDetectionAlgorithm.Parameters.UseMeanSub = value.InvertComponentImage ? 1 : 0;
            }
        }

        /// <summary>
        /// Copies only the listed profile fields into the readonly ProfilData object. Any field not
        /// listed keeps its previous value.
        /// </summary>
        public ProfilDataObj ProfiData
        {
            get { return ProfilData; }
            set
            {
                ProfilData.ProfilID = value.ProfilID;
                ProfilData.ProfilName = value.ProfilName;
                ProfilData.OrientationResId = value.OrientationResId;
                ProfilData.DesolderAutomation = value.DesolderAutomation;
                ProfilData.InspectionAutomation = value.InspectionAutomation;
                ProfilData.PlaceAutomation = value.PlaceAutomation;
                ProfilData.SolderAutomation = value.SolderAutomation;
                ProfilData.ProfilType = value.ProfilType;
                ProfilData.Temp3 = value.Temp3;
                // Called after every field is copied, so SwitchProfile sees the complete new
                // profile. ProfiData returns ProfilData itself.
                MatchingTemplateDataManager.SwitchProfile(ProfiData);
            }
        }

        /// <summary>
        /// The setter never stores the given array. It compares it with _processing cell by cell
        /// and treats each differing value as a command for that cell: 2 sets 1 and raises
        /// processingStateChanged, 3 sets 0 and raises it, 7 sets 1 and 8 sets 0 without an event,
        /// and 4 makes the cell the current position and searches for the next state. Other values,
        /// such as 6, are ignored.
        /// </summary>
        public int[,] Processing
        {
            get { return _processing; }
            set
            {
                // Loops over the given array's size. It may be smaller than the 5 x 3 grid but not
                // larger, or indexing _processing throws IndexOutOfRangeException.
                for (int i = 0; i < value.GetLength(0); i++)
                {
                    for (int j = 0; j < value.GetLength(1); j++)
                    {
                        // A cell that already holds the commanded value is skipped, so sending the
                        // same code twice raises no second event.
                        if (value[i, j] != _processing[i, j])
                        {
                            if (value[i, j] == 2) //start process
                            {
                                _processing[i, j] = 1;
                                if (processingStateChanged != null)
                                {
                                    processingStateChanged(_processing);
                                }
                            }
                            if (value[i, j] == 3) // stop process
                            {
                                _processing[i, j] = 0;
                                if (processingStateChanged != null)
                                {
                                    processingStateChanged(_processing);
                                }
                            }
                            if (value[i, j] == 7) // set actual state invisible
                            {
                                _processing[i, j] = 1;
                            }
                            if (value[i, j] == 8)
                            {
                                _processing[i, j] = 0;
                            }
                            // The 4 is not stored here. The current position is set to (i, j), and
                            // the search writes 4 into the cell it selects. That is (i, j) itself
                            // when its old value is nonzero; otherwise it is the next nonzero
                            // cell.
                            if (value[i, j] == 4)
                            {
                                TensOfActualState = i;
                                OnesOfActualState = j;
                                // The search changes the array in place and returns it, so
                                // _processing keeps the same object.
                                _processing = SearchForNextProcessState(_processing);

                                if (actualProcessingStateChanged != null)
                                {
                                    actualProcessingStateChanged(_processing);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the next active cell from the current index, Tens * 10 + Ones. The first pass
        /// takes the lowest-index nonzero cell at or after that index. If there is none, the second
        /// pass wraps around, takes the lowest-index nonzero cell before it, and sets ProcessState
        /// to 2. The chosen cell gets 4 and becomes current; with no nonzero cell the grid is
        /// returned unchanged. Example: with current (1, 2) = 12 and nonzero cells (0, 1) and (2,
        /// 0), the result is (2, 0). With only (0, 1) nonzero, the result is (0, 1).
        /// </summary>
        private int[,] SearchForNextProcessState(int[,] value)
        {
            int i;
            int j;
            for (i = 0; i < value.GetLength(0); i++)
            {
                for (j = 0; j < value.GetLength(1); j++)
                {

                    _actualMarkedProcess = ((TensOfActualState * 10) + OnesOfActualState);
                    int walkStart = _actualMarkedProcess;

                    // For each cell the walk visits every buffer index once. It starts at the
                    // current index, wraps to 0 and stops on returning to the start, and it
                    // matches only where the walked index equals the cell's index.
                    while (_actualMarkedProcess < STATE_BUFFER_LENGTH)
                    {
                        // The slot is marked before the test, so the _stateBuffer check in the
                        // condition always passes. It is cleared again on a miss and stays 1 for
                        // the selected cell.
                        _stateBuffer[_actualMarkedProcess] = 1;
                        // Splits the index back into row and column; 21 gives iTemp 2 and jTemp 1.
                        int iTemp = _actualMarkedProcess / 10;
                        int jTemp = _actualMarkedProcess - (_actualMarkedProcess / 10) * 10;

                        // The >= test keeps cells below the current index out of this pass; the
                        // wrap-around pass below handles them.
                        if (i * 10 + j == iTemp * 10 + jTemp && value[i, j] != 0 && _stateBuffer[_actualMarkedProcess] != 0 && (((i * 10) + j) >= ((TensOfActualState * 10) + OnesOfActualState)))
                        {
                            TensOfActualState = iTemp;
                            OnesOfActualState = jTemp;
                            value[i, j] = 4;
                            return value;
                        }
                        else
                        {
                            _stateBuffer[_actualMarkedProcess] = 0;
                            if (++_actualMarkedProcess >= STATE_BUFFER_LENGTH)
                            {
                                _actualMarkedProcess = 0;
                            }
                            if (_actualMarkedProcess == walkStart)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Reached only when no nonzero cell lies at or after the current index.
            int x;
            int y;
            for (x = 0; x < value.GetLength(0); x++)
            {
                for (y = 0; y < value.GetLength(1); y++)
                {

                    _actualMarkedProcess = ((TensOfActualState * 10) + OnesOfActualState);
                    int walkStart = _actualMarkedProcess;

                    bool finish = false;

                    while (_actualMarkedProcess < STATE_BUFFER_LENGTH)
                    {
                        _stateBuffer[_actualMarkedProcess] = 1;
                        int iTemp = _actualMarkedProcess / 10;
                        int jTemp = _actualMarkedProcess - (_actualMarkedProcess / 10) * 10;

                        if (x * 10 + y == iTemp * 10 + jTemp && value[x, y] != 0)
                        {
                            // finish becomes true once the walk wraps past the end of the buffer,
                            // so only cells reached after the wrap can match, which are those
                            // below the current index. The current index is never tested with
                            // finish set, because the walk stops on returning to it.
                            if (finish && _stateBuffer[_actualMarkedProcess] != 0 && (((x * 10) + y) <= ((TensOfActualState * 10) + OnesOfActualState)))
                            {
                                TensOfActualState = iTemp;
                                OnesOfActualState = jTemp;
                                value[x, y] = 4;
                                // Reports the wrap to a lower cell through ProcessState, which
                                // also raises the process-state callback with 2.
                                ProcessState = 02;
                                return value;
                            }
                        }

                        _stateBuffer[_actualMarkedProcess] = 0;
                        if (++_actualMarkedProcess >= STATE_BUFFER_LENGTH)
                        {
                            finish = true;
                            _actualMarkedProcess = 0;
                        }
                        if (_actualMarkedProcess == walkStart)
                        {
                            break;
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Single-pass variant of the search. It visits cells in row-major order and accepts a
        /// nonzero cell either at or after the current index or, after the wrap, before it. The
        /// result is the first nonzero cell in row-major order, wherever the current position is.
        /// It marks that cell 4 and moves the current position, but leaves ProcessState unchanged.
        /// </summary>
        private int[,] SearchForNextProcessState2(int[,] value)
        {
            int i;
            int j;
            for (i = 0; i < value.GetLength(0); i++)
            {
                for (j = 0; j < value.GetLength(1); j++)
                {
                    _actualMarkedProcess = ((TensOfActualState * 10) + OnesOfActualState);
                    int walkStart = _actualMarkedProcess;

                    bool finish = false;

                    while (_actualMarkedProcess < STATE_BUFFER_LENGTH)
                    {
                        _stateBuffer[_actualMarkedProcess] = 1;
                        int iTemp = _actualMarkedProcess / 10;
                        int jTemp = _actualMarkedProcess - (_actualMarkedProcess / 10) * 10;

                        if (i * 10 + j == iTemp * 10 + jTemp)
                        {
                            if (value[i, j] != 0 && _stateBuffer[_actualMarkedProcess] != 0 && (((i * 10) + j) >= ((TensOfActualState * 10) + OnesOfActualState)))
                            {
                                TensOfActualState = iTemp;
                                OnesOfActualState = jTemp;
                                value[i, j] = 4;
                                return value;
                            }
                            else
                            {
                                if (value[i, j] != 0)
                                {
                                    if (finish && _stateBuffer[_actualMarkedProcess] != 0 && (((i * 10) + j) <= ((TensOfActualState * 10) + OnesOfActualState)))
                                    {
                                        TensOfActualState = iTemp;
                                        OnesOfActualState = jTemp;
                                        value[i, j] = 4;
                                        return value;
                                    }
                                }
                            }
                        }

                        _stateBuffer[_actualMarkedProcess] = 0;
                        if (++_actualMarkedProcess >= STATE_BUFFER_LENGTH)
                        {
                            finish = true;
                            _actualMarkedProcess = 0;
                        }
                        if (_actualMarkedProcess == walkStart)
                        {
                            break;
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Sets ProcessState to 0, which raises its callback, then sends a command grid to
        /// Processing. The 4 in (0, 0) makes that cell current and starts the search, so the first
        /// nonzero cell becomes 4. The 6 entries match no command and leave their cells as they
        /// are, and the 4 x 3 grid never reaches row 4. If (0, 0) already holds 4, no search
        /// happens.
        /// </summary>
        private void ResetActualState()
        {
            ProcessState = 0;
            this.Processing = new int[,]{ {4, 6, 6}, 
                                                {6, 6, 6}, 
                                                {6, 6, 6}, 
                                                {6, 6, 6}};
            ProcessNumbers = 0;
        }

        public bool AutoMode
        {
            get { return _autoMode; }
            set
            {
                _autoMode = value;
            }
        }

        public bool Automated
        {
            get { return _automated; }
            set { _automated = value; }
        }

        public Lights LightsTop
        {
            get { return lightsTop; }
            set { lightsTop = value; }
        }

        public Lights LightsBottom
        {
            get { return lightsBottom; }
            set { lightsBottom = value; }
        }

        public Lights LightsRPC
        {
            get { return lightsRPC; }
            set { lightsRPC = value; }
        }

        public VacPicker VacPicker
        {
            get { return vacPicker; }
        }

        public VacPipette VacPipette
        {
            get { return vacPipette; }
        }

        public MotorPipette MotorPipette
        {
            get { return motorPipette; }
        }

        public MotorHead MotorHead
        {
            get { return motorHead; }
        }

        /// <summary>
        /// Assigns only when the reference differs, which has the same result as a plain
        /// assignment.
        /// </summary>
        public UEye2 Cam1
        {
            get { return cam1; }
            set
            {
                if (cam1 != value)
                {
                    cam1 = value;
                }
            }
        }

        public UEye2 Cam2
        {
            get { return cam2; }
            set
            {
                if (cam2 != value)
                {
                    cam2 = value;
                }
            }
        }

        public UEye2 CamRPC
        {
            get { return camRPC; }
            set
            {
                if (camRPC != value)
                {
                    camRPC = value;
                }
            }
        }

        public double ExposureFindTarget
        {
            get { return exposureFindTarget; }
            set { exposureFindTarget = value; }
        }

        public int NumberDurabilityRepetitions
        {
            get { return numberDurabilityRepetitions; }
            set { numberDurabilityRepetitions = value; }
        }

        public int LightValueTopFindTarget
        {
            get { return lightValueTopFindTarget; }
            set { lightValueTopFindTarget = value; }
        }

        /// <summary>
        /// Setting the flag also reloads calibration data at once, except in the None, Booting and
        /// Initializing states, where only the flag changes.
        /// </summary>
        public bool Simulation
        {
            get { return simulation; }
            set { 
                simulation = value;
                if (State != States.None
                    && State != States.Booting
                    && State != States.Initializing)
                {
                    LoadCalibrationData();
                }
            }
        }

        public int LightValueRPC
        {
            get { return lightValueRPC; }
            set { lightValueRPC = value; }
        }

        public bool DurabiltiyTests { get; set; }

        /// <summary>
        /// Each set is also saved through SaveProcessParameters under the key
        /// "separateRotationStepDuringNormalPositioning", together with a readable description.
        /// </summary>
        public bool SeparateRotationStepDuringNormalPositioning
        {
            get { return _separateRotationStepDuringNormalPositioning; }
            set
            {
                _separateRotationStepDuringNormalPositioning = value;
                _inspectionManager.SaveProcessParameters("separate rotation step during normal positioning",
                                                         "separateRotationStepDuringNormalPositioning",
                                                         _separateRotationStepDuringNormalPositioning);
            }
        }

        /// <summary>
        /// Each set is saved through SaveProcessParameters under the key
        /// "numberOfRepetitionWhenGrabImageFailed". The field initializer gives the value used
        /// until then.
        /// </summary>
        public int NumberOfRepetitionWhenGrabImageFailed
        {
            get { return _numberOfRepetitionWhenGrabImageFailed; }
            set
            {
                _numberOfRepetitionWhenGrabImageFailed = value;
                _inspectionManager.SaveProcessParameters("number of repetitions when grabImage failed",
                                                         "numberOfRepetitionWhenGrabImageFailed",
                                                         _numberOfRepetitionWhenGrabImageFailed);
            }
        }

        public bool WritePositionLog
        {
            get { return _writePositionLog; }
            set { _writePositionLog = value; }
        }

        /// <summary>
        /// While logging is on, appends one line to PositionLogFile, opening the file in append
        /// mode and closing it within the call, so each entry is on disk when the method returns.
        /// The line is made of semicolon-separated label and value pairs, for example
        /// state;Idle;substate;&lt;sub&gt;;x;10;y;20;z;0;rot;0;timeout;&lt;t&gt;;mode;&lt;m&gt;;validdirections;&lt;v&gt;.
        /// </summary>
        public void WritePosition(Position pos, States state, PositioningSubStates substate, int mode, int timeout)
        {
            if(!_writePositionLog)
            {
                return;
            }
            StreamWriter sw = new StreamWriter(_inspectionManager.PositionLogFile, true);
            string msg = "state;" + state + ";substate;" + substate + ";" +
                "x;" + pos.X + ";y;" + pos.Y + ";z;" + pos.Z + ";rot;" + pos.Phi +
                ";timeout;" + timeout + ";mode;" + mode + ";validdirections;" + pos.ValidDirections;
            sw.WriteLine(msg);
            sw.Close();
            return;
        }

        /// <summary>
        /// Same line format for a PositionHR600 argument.
        /// </summary>
        public void WritePosition(PositionHR600 pos, States state, PositioningSubStates substate, int mode, int timeout)
        {
            if (!_writePositionLog)
            {
                return;
            }
            StreamWriter sw = new StreamWriter(_inspectionManager.PositionLogFile, true);
            string msg = "state;" + state + ";substate;" + substate + ";" +
                "x;" + pos.X + ";y;" + pos.Y + ";z;" + pos.Z + ";rot;" + pos.Phi +
                ";timeout;" + timeout + ";mode;" + mode + ";validdirections;" + pos.ValidDirections;
            sw.WriteLine(msg);
            sw.Close();
            return;
        }

        /// <summary>
        /// Same line format for any IPosition; chosen when the argument's static type is IPosition
        /// rather than one of the concrete types.
        /// </summary>
        public void WritePosition(IPosition pos, States state, PositioningSubStates substate, int mode, int timeout)
        {
            if (!_writePositionLog)
            {
                return;
            }
            StreamWriter sw = new StreamWriter(_inspectionManager.PositionLogFile, true);
            string msg = "state;" + state + ";substate;" + substate + ";" + "x;" + pos.X + ";y;" + pos.Y + ";z;" + pos.Z + ";rot;" + pos.Phi + ";timeout;" + timeout + ";mode;" + mode + ";validdirections;" + pos.ValidDirections;
            sw.WriteLine(msg);
            sw.Close();
            return;
        }

        /// <summary>
        /// Logs a named position instead of coordinates: the enum name follows "EnPos;", and no
        /// validdirections field is written.
        /// </summary>
        public void WritePosition(EnPositions pos, States state, PositioningSubStates substate, int mode, int timeout)
        {
            if (!_writePositionLog)
            {
                return;
            }
            StreamWriter sw = new StreamWriter(_inspectionManager.PositionLogFile, true);
            string msg = "state;" + state + ";substate;" + substate + ";" +
                "EnPos;" + pos.ToString() + ";timeout;" + timeout + ";mode;" + mode;
            sw.WriteLine(msg);
            sw.Close();
            return;
        }

        #endregion
    }
}
