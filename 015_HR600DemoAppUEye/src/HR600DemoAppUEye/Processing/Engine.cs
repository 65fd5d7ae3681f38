/*
 * Declares the shared state of the Engine, a partial class derived from a Sequencer keyed by its
 * own States and Cmds types. Constants fix timeouts, axis bit masks and area-of-interest limits.
 * The fields hold image results from two positions, Excel interop handles, three camera handles
 * with open flags, and host callbacks. Position tables are read through paired position and
 * iteration indices. Any part of the partial class can read or change these fields, and the code
 * here adds only a read-only property and a Win32 import.
 */
namespace HR600DemoAppUEye.Processing
{ 
	using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
    using System.Runtime.InteropServices;
	using System.Windows.Forms;

	using COM.Interfaces;

	using EvdeNo.Common;
	using EvdeNo.HRSoftControl;
	using EvdeNo.MotionControl;
	using EvdeNo.MotionControl.Interfaces;

	using Pridanex.Voidless.UsbDevice;

	using HR600Algorithm;
	using HR600DemoAppUEye.Processing.Helper;


	using DorviTro.Core.Processing;
	using DorviTro.Data;

	using OpenCvSharp;

	using log4net;

    using Font = System.Drawing.Font;
	using Color = System.Drawing.Color;
    
    using Microsoft.Office.Interop.Excel;


	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
	{
		#region Fields

		#region private readonly fields

		private const int waitTimeAfterCameraChange = 11000;
		private const int MinNumberOfFiducialsForCalculation = 10;

		/// <summary>
		/// Sets the fixed length of _stateBuffer, so the buffer always holds exactly 50 entries.
		/// </summary>
		private const int STATE_BUFFER_LENGTH = 50;

		/// <summary>
		/// Each mask is a distinct single bit, so several axes fit into one byte with OR; for
		/// example X and Z together give 0x01 | 0x04 = 0x05.
		/// </summary>
		private const byte XDirection = 0x01;
		private const byte YDirection = 0x02;
		private const byte ZDirection = 0x04;
		private const byte PhiDirection = 0x08;

		/// <summary>
		/// The product is 4 * 7 * 16 = 448, and the same minimum applies to width and height.
		/// </summary>
		private const int MinRpcAoiWidth = 4 * 7 * 16;
		private const int MinRpcAoiHeight = 4 * 7 * 16;

		/// <summary>
		/// The horizontal step is twice the vertical one, so the two dimensions change by different
		/// amounts per step.
		/// </summary>
		private const int RPCAoiHorizontalStep = 4;
		private const int RPCAoiVerticalStep = 2;
		private const int MaxRpcAoiReduction = 4;

        // timeouts for different tasks ...
        private const int StandardTimeout = 25000;
        /// <summary>
        /// Light and movement waits are both 500, one fiftieth of StandardTimeout's 25000.
        /// </summary>
        private const int LightChangeTimeout = 500;
        private const int MovementTimeout = 500; 
        /// <summary>
        /// The trailing backslash lets a file name be appended straight after this folder to form a
        /// relative path.
        /// </summary>
        private const string DiagnosisFolder = "Diagnosis\\";

	    private const int motorShiftFactor = 2;

        private const int TargetScaleEstimationXOffset = 300;
        private const int TargetScaleEstimationYOffset = 100;


        private const int LiveImageWaitTime = 100;
        #endregion private readonly fields

        #region private nonreadonly fields

        #region varibales used by sequencer
        private bool componentAlreadyLifted;
        private bool roiForLiftedComponentIsSet;

        private int nextSubStateAfterDetectPins;

        private int platePositionIndex;  // index for tab and place visits ...

        private List<int> zPositions; // used in calibrate camera positions
        #endregion

        #region used in FlashSolutionHighFevers, StepCalculatePositions

        private int _aboveGlassZ;

        private float _smallestRotationAngle;
        private int _motorRotationPhi;

        // picker lookup ...
        // parameters for calculation of target position in positioning ...
        private Position _pickerAboveComponentPosition;
        private CvPoint _calculatedPickerAboveComponent;
        private int _componentHeight;

        #endregion

        #region used in FlashVirtualOverlay (Fiducial Visualization) ...

        // image processing results of first position ...
        private float _firstTranslationX;
        private float _firstTranslationY;
        private double _firstRotation;
        private CvBox2D _firstComponentBox;

        // image processing results of second position ...
        private float _secondTranslationX;
        private float _secondTranslationY;
        private double _secondRotation;
        private CvBox2D _secondComponentBox;

        // restore original display of virtual overlay ...
        private HR600Algorithm.VirtualOverlayAlgorithm.DisplayType _backupDisplayMode;
        private bool _backupShowComponentBox;

        #endregion

        #region used in ErrorMatrices ...

        /// <summary>
        /// The three Excel interop objects start as null, so no workbook or worksheet exists until
        /// code assigns them.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application _excelApplication = null;
        private Microsoft.Office.Interop.Excel.Workbook _excelWorkbook = null;
        private Microsoft.Office.Interop.Excel._Worksheet _excelWorksheet = null;

        /// <summary>
        /// Both lists start as null rather than empty, so any reader needs them assigned before it
        /// calls Count or indexes them.
        /// </summary>
        private List<CvMat> _errorMatrices = null;		
		private List<CvMat> _referencePositions = null; // used in FlashErrorMatrices, FlashAllErrorMatrices

        // used for estimation in FlashErrorMatrices ...
        private List<float> _distanceToRefPositions;
        private List<float> _invDistanceToRefPositions;
        private CvMat _estimatedErrors;
        private CvMat _numerator;

        #endregion

        #region used in FlashSpiralVisualizationScript, LiveViewary

        private List<IplImage> boardImages;

        private int gridIndex1;
        private int gridIndex2;
        #endregion

        #region other fields
        /// <summary>
        /// Because the field is readonly, it can be set only here or in a constructor, and the
        /// reference stays fixed for the Engine's lifetime.
        /// </summary>
        public readonly IDevice _device;
        private readonly InspectionManager _inspectionManager;
        
        private int _actualMarkedProcess;

        private COM.Interfaces.ICom iCOM;
		private bool _pickerSwitchOff;
		private bool _timeGone;

		private int _processNumbers;

		private bool _solderingInProgress;

		private bool _newFW;
		private bool _peekReached;

		private int hr600Status;

		private int _processState; 
		private int _tensOfActualState; 
		private int _onesOfActualState;
		/// <summary>
		/// The view starts as the integer value of Views.Live.
		/// </summary>
		private int _currentView = (int)Views.Live;

        private int _currentSubStateWhileWaiting;
		private int _actState;
		private bool _autoModeResults;
		private bool _initWaitingTime;
		private bool _autoMode;
		private bool _automated;

		private int _trackingMode;

		private int numberDurabilityRepetitions;
        #endregion
        #region private nonreadonly cameras
        /// <summary>
        /// These flags start false and sit beside cam1, cam2 and camRPC below, which start null.
        /// </summary>
        private bool cam1IsOpen = false;
        private bool cam2IsOpen = false;
        private bool camRPCIsOpen = false;
        #endregion

        private GrabImageMode grabImageMode;

        private bool _separateRotationStepDuringNormalPositioning;

        private bool showPositioningResult;

        private int initialBestMatch;

        private TextWriter diagnosisTextWriter;
        private string diagnosisFileName;
        #endregion private nonreadonly fields

        #endregion fields

        #region Properties

		/// <summary>
		/// Read-only access with no setter, so outside code can read the stored lighting data but
		/// cannot replace it.
		/// </summary>
		public AutomaticLightningData DetectPinsBestLightningData
		{
			get { return _detectPinsBestLightning; }
		}

		#endregion
        
        #region Constructors / cleanup

        /// <summary>
        /// This is the Win32 call that returns the id of the thread that created the window and
        /// writes the owning process id into the out parameter.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int GetWindowThreadProcessId([In] IntPtr hWnd, [Out] out Int32 ProcessId);

		#endregion

        #region Parameters
        
		/// <summary>
		/// The readonly modifier fixes only the array reference, so the 50 int elements can still
		/// be overwritten.
		/// </summary>
		readonly int[] _stateBuffer = new int[STATE_BUFFER_LENGTH];

        #endregion Parameters

        #region Action Delegates

        /// <summary>
        /// This and the other delegate fields below have no initializer, so each stays null until a
        /// handler is assigned.
        /// </summary>
        private Action<int, int> currentStateChanged;


        private Action<int> solderingStart;


        private Action<int> changeView;


        private Action<int> goOnWithProcess;


        private Action<int> actualDurabilityTest;


        private Action<int> actualMFUTest;


        /// <summary>
        /// Unlike the Action fields, these use their own delegate types.
        /// </summary>
        private IsHeadUp isHeadUp;


        private WriteHeadDown writeHeadDown;


        private Action<int> switchAirOff;


        private Action<int> processStateCallback;


        private ProcessingStateChanged processingStateChanged;


        private ActualProcessingStateChanged actualProcessingStateChanged;


		#endregion Action Delegates



        #region Delegates

        private LiveViewer liveViewer;

        private LiveViewer liveViewerClosed;
		#endregion Delegates
        
        #region Cameras

        private DorviTro.Devices.Cameras.UEye2 cam1 = null;
        private DorviTro.Devices.Cameras.UEye2 cam2 = null;
        private DorviTro.Devices.Cameras.UEye2 camRPC = null;

        #endregion Cameras

        private int lightOffValue;

	    private int lightValueTopFindTarget;

        private bool completePositioningInProgress;        
        private bool virtualPositioning;

		private bool systemIsReferenced;
		private int referenceMode;

		private bool processingIsInitialized;

        private int componentPlacingHeight;

        private bool simulation;

        private bool _writePositionLog;

        /// <summary>
        /// Each element is a nullable point, so a slot can hold no value while the other slots keep
        /// their positions.
        /// </summary>
        private Collection<CvPoint2D32f?> topFiducials1;
        private Collection<CvPoint2D32f?> topFiducials2;

        /// <summary>
        /// Two target images are kept side by side, matching the two top-fiducial collections
        /// above.
        /// </summary>
        private IplImage _targetImage1;
        private IplImage _targetImage2;

        private double _placingLevelFactor;

        /// <summary>
        /// Picker positions on the glass and above it are kept in separate arrays.
        /// </summary>
        private CvPoint2D32f[] _pickerPositionsOnGlass;
        private CvPoint2D32f[] _pickerPositionsAboveGlass;

	    private IPosition _pos;
	    private int _posNumber;

        IPosition[] tlsMotorPositions;
        /// <summary>
        /// The picker tables are two-dimensional and are used with tlsPositionIndex and
        /// tlsIterationIndex, which track progress through them.
        /// </summary>
        private CvPoint2D32f[,] tlsPickerPositions;
        private CvPoint2D32f[,] tlsPickerPositionsOnGlass;
        private int tlsPositionIndex;
        private int tlsIterationIndex;

        private IPosition[] imtMotorPositions;
        /// <summary>
        /// This table is used with imtPositionIndex and imtIterationIndex in the same way as the
        /// tls tables above.
        /// </summary>
        private CvPoint2D32f[,] imtPickerPositions;
        private int imtPositionIndex;
        private int imtIterationIndex;

		private bool useVacuum; 

        private MaeanderMovement _meanderMovement;

        private int _direction;

        #region reference correction calibration

        /// <summary>
        /// This single object holds the calibration data for the reference correction.
        /// </summary>
        CalibrationData _calibrationData;

        #endregion

        // states in FlashReferenceAxis ...
        private int nextSubStateAfterReferenceAxis = 0;

        /// <summary>
        /// A flag that the reference-axis sequence can read together with
        /// nextSubStateAfterReferenceAxis.
        /// </summary>
        private bool jumpToReferenceCamera;

        // states of tab and place at separate heights ...
        private IPosition[] tapMotorPositions;
        /// <summary>
        /// The distant positions have their own index, tapDistantPositionIndex, so stepping through
        /// them is separate from tapPositionIndex.
        /// </summary>
        private IPosition[] tapDistantPositions;
        private CvPoint2D32f[,] tapPickerPositions;

        private int tapPositionIndex;
        private int tapDistantPositionIndex;
        private int tapIterationIndex;
    }
}
