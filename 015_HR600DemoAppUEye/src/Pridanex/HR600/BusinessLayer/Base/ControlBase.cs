/*
 * Connects a window-handle based GUI with a motion-control connection (Com) and the processing
 * engine. It handles manual jogging, sequences, stored positions, referencing, parking, and
 * service and setup modes, and reports results as integer status codes. InitControl must run
 * first: it creates Com, wires every event and loads settings. Connect then fetches and opens the
 * serial port, and each guarded method checks that port before touching Com. Longer work runs on
 * pool threads through BeginInvoke. Results come back as events that end in GuiEventEngine calls
 * to the main frame or to each registered parent window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIDANEX.Profile;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using RentaNex;
using GarneVo.Basic;
using Pridanex.HR600.BusinessLayer.Enums;
using Pridanex.HR600.BusinessLayer.Interfaces;
using System.Runtime.InteropServices;
using Pridanex.HR600.BusinessLayer.Class;
using HR600DemoAppUEye.Processing;
using log4net;
using EvdeNo.HRSoftControl;
using DorviTro.Core.Diagnostics;

namespace Pridanex.HR600.BusinessLayer.Base
{
    /// <summary>
    /// Base class whose public methods mostly return one of the ComState* codes below. The
    /// protected events are raised from this class's own On* methods and handled by private
    /// handlers that InitControl subscribes. Those handlers forward each state to the main frame
    /// window.
    /// </summary>
    public class ControlBase : DBClientBase, IControlInterface
    {
        #region Service Setting

        /// <summary>
        /// Values passed as int to Com.Service by Service(bool): true sends EnServiceOn (1) and
        /// false sends EnServiceOff (0).
        /// </summary>
        public enum EnService
        {
            EnServiceOff = 0,
            EnServiceOn = 1
        }

        #endregion

        #region Setup Setting

        /// <summary>
        /// Values passed as int to Com.Setup by Setup(bool): true sends EnSetupOn (1) and false
        /// sends EnSetupOff (0).
        /// </summary>
        public enum EnSetup
        {
            EnSetupOff = 0,
            EnSetupOn = 1
        }
        #endregion

        /// <summary>
        /// Status codes returned by the public methods and written into slot 0 of GetPosition's
        /// array. Guarded methods return ComStateNotconnect when no port object exists and
        /// ComStateClose when the port exists but is not open. An exception inside the try gives
        /// ComStateWritefail in most methods. Init, InitLimits, Service and Setup give
        /// ComStateNotconnect instead.
        /// </summary>
        private const int ComStateOk = 0;
        private const int ComStateClose = 1;
        private const int ComStateWritefail = 2;
        private const int ComStateNotconnect = 3;
        /// <summary>
        /// Returned only by MovingXYAxisTemporarilyEnabled, when Com reports that manual XY driving
        /// is enabled.
        /// </summary>
        private const int ComStateExecutionEnabled = 5;
        /// <summary>
        /// Set only in InitControl's catch block and handed back through _results.
        /// </summary>
        private const int ComStateInitcontrolfail = 6;

        /// <summary>
        /// Settings locations that InitCommonData passes to Com.InitSystem together with the common
        /// application data folder.
        /// </summary>
        private const string GeneralControlParameter = @"PRIDANEX GmbH//HRControl//GeneralControlParameter";
        private const string SpecificControlSettings = @"PRIDANEX GmbH//HRControl//SpecificControlSettings";
        private const string JEasyPath               = @"PRIDANEX GmbH//HRControl//NanoJEasy//";

        /// <summary>
        /// Engine singleton taken in InitControl. Referencing, head and pipette moves and the
        /// VirtualPositioning switch all go through it, so any method that touches it needs
        /// InitControl to have run.
        /// </summary>
        private HR600DemoAppUEye.Processing.Engine _engine;

        /// <summary>
        /// Latest error and message text. CommitErrorMessage and CommitMessage fill them,
        /// GetLastError and GetLastMessage read them, and InitControl resets both to empty.
        /// </summary>
        private string _lastError;
        private string _lastMessage;

        /// <summary>
        /// Common application data folder, filled by InitCommonData just before it is passed to
        /// InitSystem.
        /// </summary>
        public string CommonAppPath;

        /// <summary>
        /// Port object that Connect reads once from Com.PortParamater. While it is null, every
        /// guarded method returns ComStateNotconnect without calling Com.
        /// </summary>
        public COM.Interfaces.USBtoSerialPort TheSerialComport; //Define object deleget from class USBtoSerialPort

        /// <summary>
        /// Motion-control connection created in InitControl. Nearly every method uses it without a
        /// null check, and only the finalizer disposes it.
        /// </summary>
        public COM.Interfaces.ICom Com;
        /// <summary>
        /// Stored by SetNewShutDownMessage and returned by GetLastShutDownMessage.
        /// </summary>
        public string LastShutDownMessage;
        /// <summary>
        /// Shared between threads: a virtual Start method sets it true before launching
        /// VirtualPositioning on a pool thread. The matching Stop method sets it false, and the
        /// loop runs only while it stays true.
        /// </summary>
        private bool _virtualmovementMode;
        /// <summary>
        /// Returned by InitControl. It keeps its default 0 (ComStateOk) unless the catch block sets
        /// ComStateInitcontrolfail.
        /// </summary>
        private int _results;
        /// <summary>
        /// Position last read from Com by GetPosition.
        /// </summary>
        private IPosition _actualPosition;
        /// <summary>
        /// Parent windows that receive message, error, start/stop and repeat notifications. The
        /// list is created on the first SetParent, so the other methods treat null as an empty
        /// list.
        /// </summary>
        private List<IntPtr> _hwndParentList;

        #region Eventhandler

        /// <summary>
        /// The protected events from here to the Z-axis warning are each raised by a public On*
        /// method in this class. Each is subscribed in InitControl to a private handler that posts
        /// to the main frame handle.
        /// </summary>
        protected delegate void InitialisationRunHandler(object sender, StateChangeEventArgs e);
        protected event InitialisationRunHandler InitialisationRun;

        protected delegate void ShutDownHandler(object sender, StateChangeEventArgs e);
        protected event ShutDownHandler ShutDownEvent;

        protected delegate void ChangeViewHandler(object sender, ChangeViewEventArgs e);
        protected event ChangeViewHandler ChangeViewEvent;

        protected delegate void EnableControlsHandler(object sender, StateChangeEventArgs e);
        protected event EnableControlsHandler EnableControls;

        protected delegate void SetNewPositionHandler(object sender, NewPositionEventArgs e);
        protected event SetNewPositionHandler SetPositionEvent;

        protected delegate void SetButtonStateHandler(object sender, StateChangeEventArgs e);
        protected event SetButtonStateHandler ButtonStateEvent;

        protected delegate void SetMotionControlInitHandler(object sender, StateChangeEventArgs e);
        protected event SetMotionControlInitHandler MotionControlInitEvent;

        /// <summary>
        /// Raised when Com refuses a manual XY drive because of the soft safety mode.
        /// </summary>
        protected delegate void MotionControlZAxisWarningHandler(object sender, EventArgs e);
        protected event MotionControlZAxisWarningHandler MotionControlZAxisWarningEvent;
        
        /// <summary>
        /// MessageEvent and ErrorEvent are invoked without a null check. StateMessageToGui and
        /// ErrorMessageToGui therefore rely on InitControl having subscribed CommitMessage and
        /// CommitErrorMessage.
        /// </summary>
        private delegate void MessageHandler(object sender, MessageEventArgs e);
        private event MessageHandler MessageEvent;

        private delegate void ErrorHandler(object sender, MessageEventArgs e, int state);
        private event ErrorHandler ErrorEvent;

        /// <summary>
        /// OnInit, OnSequence, OnInitLimits, OnParking and OnVirtualMovement are started with
        /// BeginInvoke, so their single handler from InitControl runs on a pool thread while the
        /// caller returns.
        /// </summary>
        private event Init OnInit;

        private event Sequence OnSequence;

        private event InitLimits OnInitLimits;

        private event Parking OnParking;

        private event VirtualMovement OnVirtualMovement;

        /// <summary>
        /// Subscribed to OnCallSendGuiState. OnCallSetNewButtonState forwards a button state only
        /// while this event has a subscriber.
        /// </summary>
        private event SendGuiState OnSendGuiState;

        #endregion Eventhandler

        /// <summary>
        /// Class-wide log4net logger named after the declaring type.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Safety flags for XY moves. Manual X/Y drives, X/Y sequence starts, MoveAbsoluteX/Y and
        /// GotoPosition refuse with error 12004 (state 1) when either flag is false. GoToTarget and
        /// parking instead move the head or pipette first and then drive.
        /// </summary>
        public bool             PipetteIsSave = true;
        public bool             HeadIsSave = true;

        /// <summary>
        /// Main frame handle for view, position, button, initialisation, shutdown and warning
        /// notifications. While it is IntPtr.Zero, those handlers send nothing.
        /// </summary>
        private IntPtr _hwndMainFrame = IntPtr.Zero;
        #region Constructor Destructor

        /// <summary>
        /// No setup happens here. Com, the engine and all event wiring come from InitControl.
        /// </summary>
        protected ControlBase()
        {
        }

        /// <summary>
        /// Releases Com when InitControl has created one. Nothing else in the class disposes it.
        /// </summary>
        ~ControlBase()
        {
            if (Com != null)
            {
                Com.Dispose();
            }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Sets the handle that the Set*, ChangeGuiView and shutdown handlers post to. Passing
        /// IntPtr.Zero makes them send nothing.
        /// </summary>
        public void SetMainFrame(IntPtr hwndParent)
        {
            _hwndMainFrame = hwndParent;
        }

        /// <summary>
        /// Call once before any other method. It creates Com, wires events and loads settings, and
        /// returns 0 on success. On any exception it logs, traces, shows a message box and returns
        /// ComStateInitcontrolfail (6). Each call subscribes every handler again, so a second call
        /// would run each handler twice per event.
        /// </summary>
        public int InitControl(bool simulate)
        {
            try
            {
                _logger.Debug("Try to init.");
                _lastError = string.Empty;
                _lastMessage = string.Empty;

                // Must be assigned before any event can fire, because the Com handlers and the
                // virtual movement code use _engine.
                _engine = HR600DemoAppUEye.Processing.Engine.Instance;

                // The factory result is cast with "as", so any type other than ICom becomes null.
                // That null is turned into an exception so the catch reports
                // ComStateInitcontrolfail.
                Com = COM.MotionControlFactoryNanoTec.Instance.CreateNewMotorConnection() as COM.Interfaces.ICom;
                if (Com == null)
                {
                    throw new InvalidComObjectException("Falsche Typ zurück gegeben.");
                }

                // Simulation mode is set here and again after InitSystem, both times from the same
                // argument. The Com callbacks below feed the GUI axis display, close the
                // initialisation state when init ends and enable controls after referencing. The
                // data, picker and limit callbacks are empty.
                Com.SimulationMode = simulate;

                //Event Handler
                Com.OnDataReceived += OnCallDataReceived;
                Com.OnDataSend += OnCallDataSend;
                Com.OnPositionReached += OnCallPositionReached;
                Com.OnPickerSwitchOn += OnCallPickerSwitchOn;
                Com.OnPickerSwitchOff += OnCallPickerSwitchOff;
                Com.OnLimitStopReached += OnLimitStopReached;
                Com.OnReferencePositionReached += OnGotoReferencePositionDone;
                Com.OnActualPositionChanged += OnCallActualPositionChanged;
                Com.OnInitDone += OnCallInitDone;

                // Gives OnSendGuiState a subscriber, which OnCallSetNewButtonState checks before
                // sending any button state.
                OnSendGuiState += OnCallSendGuiState;

                // ErrorHandling events are static, so these lines connect this instance to error
                // codes, beeps and state messages raised anywhere that class is used.
                ErrorHandling.OnErrorCode += ErrorMessageToGui;
                ErrorHandling.OnErrorBeep += OnErrorBeep;
                ErrorHandling.OnMessageToGui += StateMessageToGui;

                // Internal message and error events end in CommitMessage and CommitErrorMessage.
                // Those store the text and then notify each parent window.
                MessageEvent += new MessageHandler(CommitMessage);
                ErrorEvent += new ErrorHandler(CommitErrorMessage);

                // Handlers for the work started asynchronously by Init, SequenceXxxStart,
                // InitLimits, Parking and the virtual drive Start methods.
                OnInit += OnCallInit;
                OnSequence += OnCallSequence;
                OnInitLimits += OnCallInitLimits;
                OnParking += OnCallParking;
                OnVirtualMovement += OnCallVirtualMovement;

                // GUI-facing events. Each handler here posts to _hwndMainFrame only when that
                // handle is non-zero.
                InitialisationRun += SetInitialisationRunState;
                EnableControls += SetControlEnabledState;
                ShutDownEvent += SetShutDownState;
                ChangeViewEvent += ChangeGuiView;
                SetPositionEvent += SetNewPosition;
                ButtonStateEvent += SetNewButtonState;
                MotionControlInitEvent += SetMotionControlInitState;
                MotionControlZAxisWarningEvent += MotionControlZAxisWarning;
                // Needs Com, so it runs after the factory call. If it throws, the subscriptions
                // above stay in place and the catch still reports failure.
                InitCommonData();

                Com.SimulationMode = simulate;
            }
            catch (Exception ex)
            {
                // Failures are logged, traced and shown to the user, then reported through
                // _results rather than rethrown.
                _logger.Error(ex.Message, ex);
                Trace.Write(TraceTypes.Info, string.Format(ex.ToString()));
                _results = ComStateInitcontrolfail;
                MessageBox.Show("Could not initialize Control Base");
            }
            // Logged on both paths. Only the return value tells success from failure.
            _logger.Debug("Init done.");
            return _results;
        }

        /// <summary>
        /// Reads the common application data folder and loads all control settings through
        /// Com.InitSystem. It must run after Com exists.
        /// </summary>
        private void InitCommonData()
        {
            CommonAppPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Com.InitSystem(CommonAppPath, GeneralControlParameter, SpecificControlSettings, JEasyPath);
        }

        /// <summary>
        /// Returns the open port's name on success, such as "COM5" for a port named COM5. Otherwise
        /// it returns a digit string: "1" if reading Com.PortParamater threw, "2" if InitComport
        /// threw, "3" if the port is still closed after opening, and "4" if no port object was
        /// obtained. The port object is fetched only while TheSerialComport is null.
        /// </summary>
        public string Connect()
        {
            if (TheSerialComport == null)
            {
                try
                {
                    TheSerialComport = Com.PortParamater;
                }
                catch
                {
                    return "1";
                }
            }
            // Also reached when PortParamater returned null, which ends in "4".
            if (TheSerialComport != null)
            {
                try
                {
                    // Opens the port. The open state is then read back from isPortOpen rather than
                    // assumed.
                    Com.InitComport();
                    Trace.Write(TraceTypes.Info, string.Format("Function Connect"));
                }
                catch (Exception)
                {
                    return "2";
                }
                // wurde der serialport erfolgreich geöffnet 

                return TheSerialComport.isPortOpen ? TheSerialComport.PortName : "3";
                 
            }
            return "4";
        }

        /// <summary>
        /// Starts motor initialisation on a pool thread and returns at once. ComStateOk only means
        /// the work was queued. Completion arrives later through Com.OnInitDone, which ends the
        /// initialisation state in the GUI.
        /// </summary>
        public int Init()
        {
            _logger.Debug("Try to init.");
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    _logger.Debug("ComStateClose");
                    return ComStateClose;
                }
                try
                {
                    // BeginInvoke needs a subscriber. If InitControl has not run, OnInit is null,
                    // the resulting exception is caught, and the method returns
                    // ComStateNotconnect.
                    OnInit.BeginInvoke(null, null);
                    Trace.Write(TraceTypes.Info, string.Format("Function Init"));
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex.Message, ex);
                    return ComStateNotconnect;
                }
            }
            else
            {
                _logger.Debug("ComStateNotconnect");
                return ComStateNotconnect;
            }
            _logger.Debug("ComStateOk");
            return ComStateOk;
        }

        /// <summary>
        /// Runs on the pool thread. It switches the GUI to view 1 and sends initialisation state 1
        /// to the main frame before initialising the motors, so the view is active while they move.
        /// OnCallInitDone later sends state 0.
        /// </summary>
        private void OnCallInit()
        {
            _logger.Debug("Event called.");
            OnCallChangeView(1);
            // Initialisierungs-Fenster aktivieren
            StateChangeEventArgs stateLoad = new StateChangeEventArgs(1);
            OnInitialisationRun(stateLoad);

            Com.InitMotors(true);

            _logger.Debug("Event done.");
        }

        /// <summary>
        /// Same GUI preparation as OnCallInit (view 1, initialisation state 1), then Com.InitLimits
        /// on the pool thread.
        /// </summary>
        private void OnCallInitLimits()
        {
            OnCallChangeView(1);
            // Initialisierungs-Fenster aktivieren
            StateChangeEventArgs stateLoad = new StateChangeEventArgs(1);
            OnInitialisationRun(stateLoad);

            Com.InitLimits();
        }

        /// <summary>
        /// Pool-thread part of Parking. It reports code 12002 with state 0. When a safety flag is
        /// false, it moves the head or the pipette, waiting 2000 ms after the pipette move. It then
        /// drives to PositionReferenceHead and stops the motors if ErrorHandling.Positioning
        /// rejects the result. Exceptions are only traced, since no caller waits on this thread.
        /// </summary>
        private void OnCallParking()
        {
            try
            {
                ExceptionHandling.OnCallError(12002, 0, false);
                if (!HeadIsSave)
                {
                    _engine.MoveHeatingHead(10);
                }
                if (!PipetteIsSave)
                {
                    _engine.MovePipette(1);
                    ThreadUtil.WaitParallel(2000);
                }
                if (!ErrorHandling.Positioning(Com.OnGoToPosition(EnPositions.PositionReferenceHead, 1, 30000)))
                {
                    Com.MotorStop();
                }
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Error, "Error at function Parking [" + e + "]");
            }
        }

        /// <summary>
        /// Same guard pattern and return meanings as Init, but queues OnCallInitLimits. ComStateOk
        /// means only that the work was started.
        /// </summary>
        public int InitLimits()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    OnInitLimits.BeginInvoke(null, null);
                    Trace.Write(TraceTypes.Info, string.Format("Function InitLimits"));
                }
                catch (Exception)
                {
                    return ComStateNotconnect;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// When setup is true, Com enters service mode and three button states are sent: disable
        /// single step, show start disabled and disable soldering. When false, service mode ends
        /// and only soldering is re-enabled. The button states reach the GUI only after
        /// InitControl, as OnCallSetNewButtonState requires.
        /// </summary>
        public int Service(bool setup)
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (setup)
                    {
                        Com.Service((int)EnService.EnServiceOn);
                        OnCallSetNewButtonState(GuiCommands.DisableSingleStepButton);
                        OnCallSetNewButtonState(GuiCommands.ShowStartDisabled);
                        OnCallSetNewButtonState(GuiCommands.DisableSoldering);
                    }
                    else
                    {
                        Com.Service((int)EnService.EnServiceOff);
                        OnCallSetNewButtonState(GuiCommands.EnableSoldering);
                    }

                    Trace.Write(TraceTypes.Info,
                        string.Format("Function Service mode: [{0}]", setup));
                }
                catch (Exception)
                {
                    return ComStateNotconnect;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Switches Com's setup mode on or off through the EnSetup values. It sends no button
        /// states, unlike Service.
        /// </summary>
        public int Setup(bool setup)
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.Setup(setup ? (int)EnSetup.EnSetupOn : (int)EnSetup.EnSetupOff);

                    Trace.Write(TraceTypes.Info,
                        string.Format("Function Setup mode: [{0}]", setup));
                }
                catch (Exception)
                {
                    return ComStateNotconnect;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stores mode in the engine. For mode 0 or 1 it then stops the engine and starts system
        /// referencing; any other value only sets ReferenceMode. Mode 1 first spins on the caller's
        /// thread until the engine reports processing initialised. Exceptions give
        /// ComStateWritefail.
        /// </summary>
        public int Reference(int mode)
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    _engine.ReferenceMode = mode;

                    if (mode == 0)
                    {
                        _engine.ExecuteCmd(HR600DemoAppUEye.Processing.Engine.Cmds.Stop);
                        _engine.ExecuteCmd(HR600DemoAppUEye.Processing.Engine.Cmds.ReferenceSystem);
                    }

                    if (mode == 1)
                    {
                        // Loops with no wait or timeout until ProcessingIsInitialized turns true,
                        // so the caller is held for as long as that takes.
                        while (!_engine.ProcessingIsInitialized)
                        {

                        }

                        _engine.ExecuteCmd(HR600DemoAppUEye.Processing.Engine.Cmds.Stop);
                        _engine.ExecuteCmd(HR600DemoAppUEye.Processing.Engine.Cmds.ReferenceSystem);
                    }

                    Trace.Write(TraceTypes.Info, string.Format("Function Reference"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Reports 12002 with state 0 and calls WritePipMotor with a zero handle and a one-element
        /// array. It then queues OnCallParking on a pool thread. The method returns before the
        /// drive ends, so ComStateOk means only that parking was started.
        /// </summary>
        public int Parking()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);

                    WritePipMotor(IntPtr.Zero, new float[1]);

                    if (OnParking != null)
                    {
                        OnParking.BeginInvoke(null, null);
                    }

                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Uses the same head and pipette handling as OnCallParking, but runs on the caller's
        /// thread and drives to the PositionTarget stored by SaveTarget. Unlike parking, an
        /// exception here is traced and also returns ComStateWritefail.
        /// </summary>
        public int GoToTarget()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (!HeadIsSave)
                    {
                        _engine.MoveHeatingHead(10);
                    }
                    if (!PipetteIsSave)
                    {
                        _engine.MovePipette(1);
                        ThreadUtil.WaitParallel(2000);
                    }
                    if (!ErrorHandling.Positioning(Com.OnGoToPosition(EnPositions.PositionTarget, 1, 30000)))
                    {
                        Com.MotorStop();
                    }
                }
                catch (Exception e)
                {
                    Trace.Write(TraceTypes.Error, "Error at function GoToTarget [" + e + "]");
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Saves the current axis position under PositionTarget in Com. GoToTarget later drives
        /// back to it.
        /// </summary>
        public int SaveTarget()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.SaveActualPositionAs(EnPositions.PositionTarget);
                    Trace.Write(TraceTypes.Info, string.Format("Function Save TargetPosition"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Moves the heating head through the engine with the same argument used before GoToTarget
        /// and parking. There is no port check and no safety-flag check.
        /// </summary>
        public void OnCallMoveHead()
        {
            _engine.MoveHeatingHead(10);
        }

        /// <summary>
        /// Moves the pipette through the engine with the same argument used before GoToTarget and
        /// parking. Unlike those paths, it adds no 2000 ms wait afterwards.
        /// </summary>
        public void OnCallMovePipette()
        {
            _engine.MovePipette(1);
        }

        /// <summary>
        /// Starts a continuous drive on axis 1 to the right, ended by ManualRightStop. With either
        /// safety flag false, nothing moves and 12004 is reported with state 1. In virtual
        /// positioning mode, the camera overlay moves instead of the motor. A refusal by the soft
        /// safety mode raises the Z-axis warning, and a refusal by an end switch reports 12005.
        /// Both refusals still return ComStateOk.
        /// </summary>
        public int ManualRightStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    // Code 12002 with state 0 is reported before every move attempt, including
                    // attempts that are then refused.
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (HeadIsSave && PipetteIsSave)
                    {
                        if (_engine.VirtualPositioning)
                        {
                            // The flag is set before BeginInvoke so the pool-thread loop in
                            // VirtualPositioning finds it true on its first check. Set afterwards,
                            // the loop could exit at once.
                            _virtualmovementMode = true;
                            OnVirtualMovement.BeginInvoke("Right", null, null);
                        }
                        else
                        {
                            // ManualDriveRight and ManualDriveLeft take an axis number. In this
                            // class, 1 is used by left/right, 2 by forward/backward, 3 by up/down
                            // and 4 by turning.
                            var value = Com.ManualDriveRight(1);
                            if (value == EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode)
                            {
                                OnMotionControlZAxisWarning();
                            }
                            if (value == EnManualDriveState.EnXYDrivingDisabledByEndSwitch)
                            {
                                ExceptionHandling.OnCallError(12005, 1, false);
                            }
                            Trace.Write(TraceTypes.Info, string.Format("Function ManualRightStart"));
                        }
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Sends sequence "+" for axis 1 on the caller's thread. The other Sequence*Start methods
        /// queue the same kind of call through OnSequence.BeginInvoke instead. SequenceRightStop
        /// ends it with ManualStop(1).
        /// </summary>
        public int SequenceRightStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (HeadIsSave && PipetteIsSave)
                    {
                        Com.SequenceSet(1, "+");
                        Trace.Write(TraceTypes.Info, string.Format("Function SequenceRightStart"));
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Pool-thread handler for OnVirtualMovement. The null check passes whenever this handler
        /// is subscribed. VirtualPositioning then loops until a Stop method clears
        /// _virtualmovementMode.
        /// </summary>
        private void OnCallVirtualMovement(string direction)
        {
            if (OnVirtualMovement != null)
            {
                VirtualPositioning(direction);
            }
        }

        /// <summary>
        /// In virtual mode, clearing the flag ends the overlay loop after its current pass;
        /// otherwise ManualStop(1) halts axis 1. The safety flags are not checked, so a stop is
        /// sent even when a start would be refused.
        /// </summary>
        public int ManualRightStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (_engine.VirtualPositioning)
                    {
                        _virtualmovementMode = false;
                    }
                    else
                    {
                        Com.ManualStop(1);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function ManualRightStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Ends a sequence on axis 1 with the same ManualStop(1) used by the manual stop, but it
        /// never touches the virtual movement flag.
        /// </summary>
        public int SequenceRightStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(1);
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceRightStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Passes the wheel delta to ChangeSpeed for axis 1 without the port checks. Any exception,
        /// including one from a null Com, gives ComStateWritefail.
        /// </summary>
        public int RightMouseWheelHandler(int delta)
        {
            try
            {
                Com.ChangeSpeed(1, delta);
            }
            catch (Exception)
            {
                return ComStateWritefail;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Mirror of ManualRightStart on axis 1. It calls ManualDriveLeft(1) and uses "Left" as the
        /// virtual direction, with the same safety-flag and drive-state handling.
        /// </summary>
        public int ManualLeftStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (HeadIsSave && PipetteIsSave)
                    {
                        if (_engine.VirtualPositioning)
                        {
                            _virtualmovementMode = true;
                            OnVirtualMovement.BeginInvoke("Left", null, null);
                        }
                        else
                        {
                            var value = Com.ManualDriveLeft(1);
                            if (value == EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode)
                            {
                                OnMotionControlZAxisWarning();
                            }
                            if (value == EnManualDriveState.EnXYDrivingDisabledByEndSwitch)
                            {
                                ExceptionHandling.OnCallError(12005, 1, false);
                            }
                            Trace.Write(TraceTypes.Info, string.Format("Function ManualLeftStart"));
                        }
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Queues SequenceSet(1, "-") on a pool thread. When OnSequence has no subscriber, nothing
        /// is sent, yet the call is still traced and returns ComStateOk.
        /// </summary>
        public int SequenceLeftStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (HeadIsSave && PipetteIsSave)
                    {
                        if (OnSequence != null)
                        {
                            OnSequence.BeginInvoke(1, "-", null, null);
                        }
                        Trace.Write(TraceTypes.Info, string.Format("Function SequenceLeftStart"));
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Handler for the Sequence delegate. Address is the axis number (1 to 4 in this class) and
        /// value is the "+" or "-" direction.
        /// </summary>
        private void OnCallSequence(int address, string value)
        {
            Com.SequenceSet(address, value);
        }

        /// <summary>
        /// Mirror of ManualRightStop. It clears the virtual flag or stops axis 1.
        /// </summary>
        public int ManualLeftStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (_engine.VirtualPositioning)
                    {
                        _virtualmovementMode = false;
                    }
                    else
                    {
                        Com.ManualStop(1);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function ManualLeftStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stops axis 1 after a left sequence. It is identical in effect to SequenceRightStop.
        /// </summary>
        public int SequenceLeftStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(1);
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceLeftStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Same as RightMouseWheelHandler. Both wheel handlers adjust the speed of axis 1.
        /// </summary>
        public int LeftMouseWheelHandler(int delta)
        {
            try
            {
                Com.ChangeSpeed(1, delta);
            }
            catch (Exception)
            {
                return ComStateWritefail;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Forward and backward use axis 2. Backwards drives it with ManualDriveLeft(2) and forward
        /// with ManualDriveRight(2). In virtual mode, the direction string "Backward" moves the
        /// overlay up. The safety flags and the returned drive state are handled as in
        /// ManualRightStart.
        /// </summary>
        public int BackwardsStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (HeadIsSave && PipetteIsSave)
                    {
                        if (_engine.VirtualPositioning)
                        {
                            _virtualmovementMode = true;
                            OnVirtualMovement.BeginInvoke("Backward", null, null);
                        }
                        else
                        {
                            var value = Com.ManualDriveLeft(2);
                            if (value == EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode)
                            {
                                OnMotionControlZAxisWarning();
                            }
                            if (value == EnManualDriveState.EnXYDrivingDisabledByEndSwitch)
                            {
                                ExceptionHandling.OnCallError(12005, 1, false);
                            }
                            Trace.Write(TraceTypes.Info, string.Format("Function BackwardsStart"));
                        }
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Queues SequenceSet(2, "+") for backward. For this axis the sequence pairs "+" with
        /// backward, while the manual drive pairs backward with ManualDriveLeft.
        /// </summary>
        public int SequenceBackwardsStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (HeadIsSave && PipetteIsSave)
                    {
                        if (OnSequence != null)
                        {
                            OnSequence.BeginInvoke(2, "+", null, null);
                        }
                        Trace.Write(TraceTypes.Info, string.Format("Function SequenceBackwardsStart"));
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Clears the virtual flag or stops axis 2 with ManualStop(2).
        /// </summary>
        public int BackwardsStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (_engine.VirtualPositioning)
                    {
                        _virtualmovementMode = false;
                    }

                    else
                    {
                        Com.ManualStop(2);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function BackwardsStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stops axis 2 after a backward sequence, without touching the virtual flag.
        /// </summary>
        public int SequenceBackwardsStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(2);
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceBackwardsStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Passes the wheel delta to ChangeSpeed for axis 2 without port checks.
        /// ForwardMouseWheelHandler does the same.
        /// </summary>
        public int BackwardMouseWheelHandler(int delta)
        {
            try
            {
                Com.ChangeSpeed(2, delta);
            }
            catch (Exception)
            {
                return ComStateWritefail;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Drives axis 2 with ManualDriveRight(2). In virtual mode, the direction string "Foreward"
        /// moves the overlay down. Safety flags and drive-state refusals are handled as in the
        /// other X/Y starts.
        /// </summary>
        public int ForewardStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (HeadIsSave && PipetteIsSave)
                    {
                        if (_engine.VirtualPositioning)
                        {
                            _virtualmovementMode = true;
                            OnVirtualMovement.BeginInvoke("Foreward", null, null);
                        }
                        else
                        {
                            var value = Com.ManualDriveRight(2);
                            if (value == EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode)
                            {
                                OnMotionControlZAxisWarning();
                            }
                            if (value == EnManualDriveState.EnXYDrivingDisabledByEndSwitch)
                            {
                                ExceptionHandling.OnCallError(12005, 1, false);
                            }
                            Trace.Write(TraceTypes.Info, string.Format("Function ForewardStart"));
                        }
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Queues SequenceSet(2, "-") for forward, the opposite sign to SequenceBackwardsStart.
        /// </summary>
        public int SequenceForewardStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (HeadIsSave && PipetteIsSave)
                    {
                        if (OnSequence != null)
                        {
                            OnSequence.BeginInvoke(2, "-", null, null);
                        }
                        Trace.Write(TraceTypes.Info, string.Format("Function SequenceForewardStart"));
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Clears the virtual flag or stops axis 2, exactly as BackwardsStop does.
        /// </summary>
        public int ForewardStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (_engine.VirtualPositioning)
                    {
                        _virtualmovementMode = false;
                    }
                    else
                    {
                        Com.ManualStop(2);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function ForewardStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stops axis 2 after a forward sequence with ManualStop(2).
        /// </summary>
        public int SequenceForewardStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(2);
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceForewardStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Same as BackwardMouseWheelHandler; both change the speed of axis 2.
        /// </summary>
        public int ForwardMouseWheelHandler(int delta)
        {
            try
            {
                Com.ChangeSpeed(2, delta);
            }
            catch (Exception)
            {
                return ComStateWritefail;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Up and down use axis 3. Unlike the X/Y drives, this start does not check the safety
        /// flags, does not report 12002, has no virtual mode and ignores the drive state returned
        /// by ManualDriveRight(3).
        /// </summary>
        public int MoveDownStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualDriveRight(3);
                    Trace.Write(TraceTypes.Info, string.Format("Function MoveDownStart"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Queues SequenceSet(3, "+") without the safety-flag check that the X/Y sequence starts
        /// apply.
        /// </summary>
        public int SequenceDownStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (OnSequence != null)
                    {
                        OnSequence.BeginInvoke(3, "+", null, null);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceDownStart"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stops axis 3. There is no virtual branch, since the up/down starts have none.
        /// </summary>
        public int MoveDownStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(3);
                    Trace.Write(TraceTypes.Info, string.Format("Function MoveDownStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stops axis 3 after a downward sequence, the same as MoveDownStop.
        /// </summary>
        public int SequenceDownStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(3);
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceMoveStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Passes the wheel delta to ChangeSpeed for axis 3 without port checks.
        /// </summary>
        public int DownMouseWheelHandler(int delta)
        {
            try
            {
                Com.ChangeSpeed(3, delta);
            }
            catch (Exception)
            {
                return ComStateWritefail;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Drives axis 3 with ManualDriveLeft(3). As with MoveDownStart, there is no safety-flag
        /// check and the returned drive state is ignored.
        /// </summary>
        public int MoveUpStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualDriveLeft(3);
                    Trace.Write(TraceTypes.Info, string.Format("Function MoveUpStart"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Queues SequenceSet(3, "-"), the opposite sign to SequenceDownStart.
        /// </summary>
        public int SequenceUpStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (OnSequence != null)
                    {
                        OnSequence.BeginInvoke(3, "-", null, null);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceUpStart"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stops axis 3 with ManualStop(3).
        /// </summary>
        public int MoveUpStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(3);
                    Trace.Write(TraceTypes.Info, string.Format("Function MoveUpStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stops axis 3 after an upward sequence.
        /// </summary>
        public int SequenceUpStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(3);
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceUpStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Same as DownMouseWheelHandler; both change the speed of axis 3.
        /// </summary>
        public int UpMouseWheelHandler(int delta)
        {
            try
            {
                Com.ChangeSpeed(3, delta);
            }
            catch (Exception)
            {
                return ComStateWritefail;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Turning uses axis 4. Like up/down, it does not check the safety flags and ignores the
        /// drive state. It does support virtual mode, where "TurnRight" rotates the overlay to the
        /// right.
        /// </summary>
        public int TurnRightStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (_engine.VirtualPositioning)
                    {
                        _virtualmovementMode = true;
                        OnVirtualMovement.BeginInvoke("TurnRight", null, null);
                    }
                    else
                    {
                        Com.ManualDriveRight(4);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function TurnRightStart"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Queues SequenceSet(4, "+") with no safety-flag check.
        /// </summary>
        public int SequenceTurnRightStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (OnSequence != null)
                    {
                        OnSequence.BeginInvoke(4, "+", null, null);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceTurnRightStart"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Clears the virtual flag or stops axis 4 with ManualStop(4).
        /// </summary>
        public int TurnRightStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (_engine.VirtualPositioning)
                    {
                        _virtualmovementMode = false;
                    }
                    else
                    {
                        Com.ManualStop(4);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function TurnRightStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stops axis 4 after a turn-right sequence.
        /// </summary>
        public int SequenceTurnRightStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(4);
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceTurnRightStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Passes the wheel delta to ChangeSpeed for axis 4 without port checks.
        /// </summary>
        public int TurnRightMouseWheelHandler(int delta)
        {
            try
            {
                Com.ChangeSpeed(4, delta);
            }
            catch (Exception)
            {
                return ComStateWritefail;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Drives axis 4 with ManualDriveLeft(4), or in virtual mode rotates the overlay left
        /// through "TurnLeft".
        /// </summary>
        public int TurnLeftStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (_engine.VirtualPositioning)
                    {
                        _virtualmovementMode = true;
                        OnVirtualMovement.BeginInvoke("TurnLeft", null, null);
                    }
                    else
                    {
                        Com.ManualDriveLeft(4);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function TurnLeftStart"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Queues SequenceSet(4, "-"), the opposite sign to SequenceTurnRightStart.
        /// </summary>
        public int SequenceTurnLeftStart()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (OnSequence != null)
                    {
                        OnSequence.BeginInvoke(4, "-", null, null);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceTurnLeftStart"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Clears the virtual flag or stops axis 4, as TurnRightStop does.
        /// </summary>
        public int TurnLeftStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (_engine.VirtualPositioning)
                    {
                        _virtualmovementMode = false;
                    }
                    else
                    {
                        Com.ManualStop(4);
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function TurnLeftStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Stops axis 4 after a turn-left sequence.
        /// </summary>
        public int SequenceTurnLeftStop()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.ManualStop(4);
                    Trace.Write(TraceTypes.Info, string.Format("Function SequenceTurnLeftStop"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Same as TurnRightMouseWheelHandler; both change the speed of axis 4.
        /// </summary>
        public int TurnLeftMouseWheelHandler(int delta)
        {
            try
            {
                Com.ChangeSpeed(4, delta);
            }
            catch (Exception)
            {
                return ComStateWritefail;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Passes the request to Com behind the usual port guard. CameraToLaser, HeatingToPicker
        /// and HeatingToCamera follow the same pattern, and none checks the safety flags.
        /// </summary>
        public int HeatingToLaser()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.HeatingToLaser();
                    Trace.Write(TraceTypes.Info, string.Format("Function HeatingToLaser"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Calls Com.CameraToLaser behind the port guard. An exception gives ComStateWritefail.
        /// </summary>
        public int CameraToLaser()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.CameraToLaser();
                    Trace.Write(TraceTypes.Info, string.Format("Function CameraToLaser"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Returns ComStateExecutionEnabled (5) when Com reports manual XY driving enabled, and
        /// ComStateOk (0) for any other drive state. A 0 from this method therefore means "not
        /// enabled", unlike elsewhere.
        /// </summary>
        public int MovingXYAxisTemporarilyEnabled()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (Com.MovingXYAxisEnabled() == EnManualDriveState.EnManualDrivingEnabled)
                    {
                        return ComStateExecutionEnabled;
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Builds the target from the current position so that Y, Z and Phi keep their values. It
        /// then sets X to pos and limits ValidDirections to X. For example, at (100, 200, 0, 0),
        /// MoveAbsoluteX(500) targets (500, 200, 0, 0) with only X valid. The current position is
        /// read before the port checks, outside the try.
        /// </summary>
        public int MoveAbsoluteX(int pos)
        {
            IPosition position = Com.GetActualPosition();
            position.X = pos;
            position.ValidDirections = Position.X_DIRECTION;
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (HeadIsSave && PipetteIsSave)
                    {
                        // ErrorHandling.Positioning judges the result of GoToPosition. When it
                        // returns false, all motors are stopped.
                        if (!ErrorHandling.Positioning(Com.GoToPosition(position, 1, 30000)))
                        {
                            Com.MotorStop();
                        }
                        Trace.Write(TraceTypes.Info, string.Format("Function Move absolut to X position: [{0}]", pos));
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Same as MoveAbsoluteX for the Y axis. Only Y changes, only Y_DIRECTION is valid, and the
        /// safety flags are required.
        /// </summary>
        public int MoveAbsoluteY(int pos)
        {
            IPosition position = Com.GetActualPosition();
            position.Y = pos;
            position.ValidDirections = Position.Y_DIRECTION;
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (HeadIsSave && PipetteIsSave)
                    {
                        if (!ErrorHandling.Positioning(Com.GoToPosition(position, 1, 30000)))
                        {
                            Com.MotorStop();
                        }
                        Trace.Write(TraceTypes.Info, string.Format("Function Move absolut to Y position: [{0}]", pos));
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Same pattern for Z. Unlike X and Y, the move is not gated by the safety flags.
        /// </summary>
        public int MoveAbsoluteZ(int pos)
        {
            IPosition position = Com.GetActualPosition();
            position.Z = pos;
            position.ValidDirections = Position.Z_DIRECTION;
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (!ErrorHandling.Positioning(Com.GoToPosition(position, 1, 30000)))
                    {
                        Com.MotorStop();
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function Move absolut to Z position: [{0}]", pos));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Same pattern for Phi, also without the safety-flag check.
        /// </summary>
        public int MoveAbsolutePhi(int pos)
        {
            IPosition position = Com.GetActualPosition();
            position.Phi = pos;
            position.ValidDirections = Position.PHI_DIRECTION;
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    if (!ErrorHandling.Positioning(Com.GoToPosition(position, 1, 30000)))
                    {
                        Com.MotorStop();
                    }
                    Trace.Write(TraceTypes.Info, string.Format("Function Move absolut to Phi position: [{0}]", pos));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Calls Com.HeatingToPicker behind the port guard.
        /// </summary>
        public int HeatingToPicker()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.HeatingToPicker();
                    Trace.Write(TraceTypes.Info, string.Format("Function HeatingToPicker"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Calls Com.HeatingToCamera behind the port guard.
        /// </summary>
        public int HeatingToCamera()
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.HeatingToCamera();
                    Trace.Write(TraceTypes.Info, string.Format("Function HeatingToCamera"));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Casts posIndex straight to EnPositions without a range check, so the number must be one
        /// of that enum's values. It requires both safety flags and stops the motors when
        /// ErrorHandling.Positioning rejects the drive.
        /// </summary>
        public int GotoPosition(int posIndex)
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    ExceptionHandling.OnCallError(12002, 0, false);
                    if (HeadIsSave && PipetteIsSave)
                    {
                        if (!ErrorHandling.Positioning(Com.OnGoToPosition((EnPositions)posIndex, 1, 30000)))
                        {
                            Com.MotorStop();
                        }
                        Trace.Write(TraceTypes.Info, string.Format("Function GotoPosition posIndex: [{0}]", posIndex));
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(12004, 1, false);
                    }
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Saves the current position under the EnPositions value given by posIndex. GotoPosition
        /// can later drive to it. SaveTarget is the fixed case for PositionTarget.
        /// </summary>
        public int SavePosition(int posIndex)
        {
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    return ComStateClose;
                }
                try
                {
                    Com.SaveActualPositionAs((EnPositions)posIndex);
                    Trace.Write(TraceTypes.Info, string.Format("Function SavePosition posIndex: [{0}]", posIndex));
                }
                catch (Exception)
                {
                    return ComStateWritefail;
                }
            }
            else
            {
                return ComStateNotconnect;
            }
            return ComStateOk;
        }

        /// <summary>
        /// Returns five ints: slot 0 holds the status code, and slots 1 to 4 hold X, Y, Z and Phi.
        /// On any failure only slot 0 is set, so a closed port gives {1, 0, 0, 0, 0}. Success gives
        /// {0, X, Y, Z, Phi}. A successful read also updates _actualPosition.
        /// </summary>
        public int[] GetPosition()
        {
            var position = new int[5];
            if (TheSerialComport != null)
            {
                if (!TheSerialComport.isPortOpen)
                {
                    position[0] = ComStateClose;
                    return position;
                }
                try
                {
                    _actualPosition = Com.GetActualPosition();

                    position[1] = _actualPosition.X;
                    position[2] = _actualPosition.Y;
                    position[3] = _actualPosition.Z;
                    position[4] = _actualPosition.Phi;

                    Trace.Write(TraceTypes.Info, string.Format("Function GetPosition"));
                }
                catch (Exception)
                {
                    position[0] = ComStateWritefail;
                    return position;
                }
            }
            else
            {
                position[0] = ComStateNotconnect;
                return position;
            }
            position[0] = ComStateOk;
            return position;
        }

        /// <summary>
        /// Lists the EnPositions names in a fixed order, ending with PositionCount.
        /// InterfaceFunctions.GetParameterArray turns the list into the returned string.
        /// Convert.ToString on an enum value yields its name.
        /// </summary>
        public string GetPositions()
        {
            List<string> positions = new List<string>
                                          {
                                              Convert.ToString(EnPositions.PositionReference),
                                              Convert.ToString(EnPositions.PositionCamera),
                                              Convert.ToString(EnPositions.PositionTarget),
                                              Convert.ToString(EnPositions.PositionSnapX),
                                              Convert.ToString(EnPositions.PositionSnapY),
                                              Convert.ToString(EnPositions.PositionRotate1),
                                              Convert.ToString(EnPositions.PositionRotate2),
                                              Convert.ToString(EnPositions.PositionRotate3),
                                              Convert.ToString(EnPositions.PositionBackwards),
                                              Convert.ToString(EnPositions.PositionToLeft),
                                              Convert.ToString(EnPositions.PositionToRight),
                                              Convert.ToString(EnPositions.PositionFoward),
                                              Convert.ToString(EnPositions.PositionWaferEdge),
                                              Convert.ToString(EnPositions.PositionWaferOnDbPlate),
                                              Convert.ToString(EnPositions.PositionWaferOnDbPlateAfter),
                                              Convert.ToString(EnPositions.PositionWaferOnDbPlateFoward),
                                              Convert.ToString(EnPositions.PositionWaferOnDbPlateBackwards),
                                              Convert.ToString(EnPositions.PositionWaferOnDbPlateToRight),
                                              Convert.ToString(EnPositions.PositionWaferOnDbPlateToLeft),
                                              Convert.ToString(EnPositions.PositionLaser),
                                              Convert.ToString(EnPositions.PositionPicker),
                                              Convert.ToString(EnPositions.PositionReferenceHead),
                                              Convert.ToString(EnPositions.PositionHeatingHead),
                                              Convert.ToString(EnPositions.PositionPipette),
                                              Convert.ToString(EnPositions.PositionPark),
                                              Convert.ToString(EnPositions.PositionService),
                                              Convert.ToString(EnPositions.PositionCount)
                                          };
            return InterfaceFunctions.GetParameterArray(positions);
        }

        /// <summary>
        /// Version queries pass straight to Com, with no port guard and no exception handling.
        /// </summary>
        public string GetMotorXUserProgrammVersionNo()
        {
            return Com.GetMotorXUserProgramVersion();
        }

        public string GetMotorYUserProgrammVersionNo()
        {
            return Com.GetMotorYUserProgramVersion();
        }

        public string GetMotorZUserProgrammVersionNo()
        {
            return Com.GetMotorZUserProgramVersion();
        }

        /// <summary>
        /// Adds the handle without a duplicate check. A handle registered twice receives each
        /// notification twice until RemoveParent has run twice.
        /// </summary>
        public void SetParent(IntPtr hwndParent)
        {
            if (_hwndParentList == null)
            {
                _hwndParentList = new List<IntPtr>();
            }
            _hwndParentList.Add(hwndParent);
        }

        /// <summary>
        /// List.Remove drops only the first matching handle. An unknown handle, or a list not yet
        /// created, leaves everything unchanged.
        /// </summary>
        public void RemoveParent(IntPtr hwndParent)
        {
            if (_hwndParentList == null)
            {
                return;
            }
            _hwndParentList.Remove(hwndParent);
        }

        /// <summary>
        /// Empties the list but keeps it, so later notifications find no parents and send nothing.
        /// </summary>
        public void ClearParent()
        {
            if (_hwndParentList == null)
            {
                return;
            }
            _hwndParentList.Clear();
        }

        #endregion Public functions

        #region Eventhandlerfunctions

        /// <summary>
        /// Forwards the start/stop state to every registered parent window. With no parents
        /// registered, nothing is sent.
        /// </summary>
        public void CommitStartStop(object sender, StartStopEventArgs e)
        {
            if (_hwndParentList != null)
            {
                foreach (IntPtr hwndParent in _hwndParentList)
                {
                    GuiEventEngine.ProcessStartStopEvent(hwndParent, e.State);
                }
            }
        }

        /// <summary>
        /// Forwards the repeat action to every registered parent window, in registration order.
        /// </summary>
        public void CommitRepeat(object sender, RepeatEventArgs e)
        {
            if (_hwndParentList != null)
            {
                foreach (IntPtr hwndParent in _hwndParentList)
                {
                    GuiEventEngine.ProcessRepeatEvent(hwndParent, e.Action);
                }
            }
        }
        /// <summary>
        /// Sounds the buzzer three times with 1500 ms pauses. The thread raising
        /// ErrorHandling.OnErrorBeep is held for about 3 s plus the buzzer calls.
        /// </summary>
        private void OnErrorBeep()
        {
            SendBeepBuzzer();
            ThreadUtil.WaitParallel(1500);
            SendBeepBuzzer();
            ThreadUtil.WaitParallel(1500);
            SendBeepBuzzer();
        }

        /// <summary>
        /// Wraps the text and raises MessageEvent, which ends in CommitMessage. Called before
        /// InitControl, the event is null and the call throws.
        /// </summary>
        protected void StateMessageToGui(string msgState)
        {
            MessageEventArgs e = new MessageEventArgs(msgState);
            MessageEvent(this, e);
        }

        /// <summary>
        /// event handler function for off line error messages
        /// </summary>
        public void ErrorMessageToGui(int code, int state)
        {
            // Looks up the text for code through GenFunc.GetGlobalText and raises ErrorEvent,
            // passing state through unchanged to CommitErrorMessage.
            MessageEventArgs e = new MessageEventArgs(GenFunc.GetGlobalText(code));
            ErrorEvent(this, e, state);
        }

        /// <summary>
        /// commit message to parent frame
        /// </summary>
        public void CommitMessage(object sender, MessageEventArgs e)
        {
            // The text is stored before the windows are notified. ProcessMessageEvent carries only
            // the handle, so the GUI reads the text through GetLastMessage.
            _lastMessage = e.Message;
            if (_hwndParentList != null)
            {
                foreach (IntPtr hwndParent in _hwndParentList)
                {
                    GuiEventEngine.ProcessMessageEvent(hwndParent);
                }
            }
        }

        public string GetLastMessage()
        {
            return _lastMessage;
        }

        /// <summary>
        /// commit message to parent frame
        /// </summary>
        public void CommitErrorMessage(object sender, MessageEventArgs e, int state)
        {

            // A null e keeps the previous error text but still notifies the parents. State is cast
            // to uint, so a negative value arrives as a large unsigned number; for example, -1
            // becomes 4294967295.
            _logger.Debug("Event called. e=" + ((e != null) ? e.Message : "[null]") + ", state=" + state);
            if (e != null)
            {
                _lastError = e.Message;
            }
            if (_hwndParentList != null)
            {
                foreach (IntPtr hwndParent in _hwndParentList)
                {
                    GuiEventEngine.ProcessErrorEvent(hwndParent, (uint)state);
                }
            }
        }

        public string GetLastError()
        {
            return _lastError;
        }
        #endregion Eventhandler

        #region Nanotec events
        /// <summary>
        /// Subscribed in InitControl but empty, as are the send and picker handlers below. Data
        /// traffic and picker switches have no effect here.
        /// </summary>
        private void OnCallDataReceived(string eMsg)
        {
        }

        private void OnCallDataSend(string eMsg)
        {
        }

        private void OnCallPickerSwitchOn(string eMsg)
        {
        }

        private void OnCallPickerSwitchOff(string eMsg)
        {
        }

        /// <summary>
        /// Forwards each axis position change, with the motor enum as an int type. It ends in
        /// GuiEventEngine.NewAxisPosition on the main frame.
        /// </summary>
        private void OnCallActualPositionChanged(EnMotor motor, int value)
        {
            OnCallSetNewPosition((int)motor, value);
        }

        /// <summary>
        /// Counterpart to the state 1 sent by OnCallInit and OnCallInitLimits. It runs on whatever
        /// thread Com raises OnInitDone on.
        /// </summary>
        private void OnCallInitDone()
        {
            // Initialisierungs-Fenster deactivieren
            StateChangeEventArgs stateLoad = new StateChangeEventArgs(0);
            OnInitialisationRun(stateLoad);
        }

        /// <summary>
        /// Receives the limit stop data of the three axes but does nothing with it.
        /// </summary>
        public void OnLimitStopReached(LimitStopAxis limitStopX, LimitStopAxis limitStopY,
                                       LimitStopAxis limitStopZ)
        {
        }

        /// <summary>
        /// Writes the reached position to the console only. No GUI state changes here.
        /// </summary>
        private void OnCallPositionReached(IPosition posAck)
        {
            System.Console.WriteLine("{0}, {1}, {2}, {3}, ", posAck.X, posAck.Y, posAck.Z, posAck.Phi);
        }

        /// <summary>
        /// When Com reports the reference position, three steps follow in order: the engine is
        /// marked referenced, process controls are enabled with state 1, and the
        /// motion-control-init notification is sent.
        /// </summary>
        private void OnGotoReferencePositionDone(string eMsg)
        {
            _engine.SystemIsReferenced = true;
            StateChangeEventArgs enable = new StateChangeEventArgs(1);
            OnEnableControls(enable);

            OnMotionControlInit();
        }

        #endregion

        #region Eventhandlingfunctions
        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe between check
        /// and call cannot leave a null to invoke. This matters because it is called from pool
        /// threads.
        /// </summary>
        public void OnInitialisationRun(StateChangeEventArgs e)
        {
            InitialisationRunHandler handler = InitialisationRun;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Sends the initialisation state (1 from OnCallInit, 0 from OnCallInitDone) to the main
        /// frame when one is set.
        /// </summary>
        private void SetInitialisationRunState(object sender, StateChangeEventArgs e)
        {
            if (_hwndMainFrame != IntPtr.Zero)
            {
                GuiEventEngine.InitialisationStartStopEvent(_hwndMainFrame, e.State);
            }
        }

        /// <summary>
        /// Stores the text before notifying. ShutDownMessageEvent carries only the handle, so the
        /// GUI fetches the text with GetLastShutDownMessage.
        /// </summary>
        public void SetNewShutDownMessage(string message)
        {
            LastShutDownMessage = message;
            if (_hwndMainFrame != IntPtr.Zero)
            {
                GuiEventEngine.ShutDownMessageEvent(_hwndMainFrame);
            }
        }

        public string GetLastShutDownMessage()
        {
            return LastShutDownMessage;
        }

        /// <summary>
        /// State is cast to uint for the event args. Nothing is sent while ShutDownEvent has no
        /// subscriber, that is, before InitControl.
        /// </summary>
        public void OnCallShutDown(int state)
        {
            if (ShutDownEvent != null)
            {
                StateChangeEventArgs changeState = new StateChangeEventArgs((uint)state);
                ShutDownEvent(this, changeState);
            }
        }

        /// <summary>
        /// Logs the incoming state, then forwards it to the main frame. Both a null e and a zero
        /// handle are skipped.
        /// </summary>
        private void SetShutDownState(object sender, StateChangeEventArgs e)
        {
            _logger.Debug("Try to call ShutDownEvent. e=" + ((e == null) ? "[null]" : e.State.ToString(CultureInfo.InvariantCulture)));
            if (_hwndMainFrame != IntPtr.Zero)
            {
                if (e != null) GuiEventEngine.ShutDownEvent(_hwndMainFrame, e.State);
            }
            _logger.Debug("Done");
        }

        /// <summary>
        /// The view number is cast to uint. OnCallInit and OnCallInitLimits use view 1 before
        /// starting motor work.
        /// </summary>
        public void OnCallChangeView(int viewnumber)
        {
            if (ChangeViewEvent != null)
            {
                ChangeViewEventArgs state = new ChangeViewEventArgs((uint)viewnumber);
                ChangeViewEvent(this, state);
            }
        }

        /// <summary>
        /// Posts the view number to the main frame when a handle is set.
        /// </summary>
        private void ChangeGuiView(object sender, ChangeViewEventArgs e)
        {
            if (_hwndMainFrame != IntPtr.Zero)
            {
                GuiEventEngine.ChangeViewInGui(_hwndMainFrame, e.ViewNumber);
            }
        }

        /// <summary>
        /// Type is the motor number from OnCallActualPositionChanged, cast to uint. The position
        /// value passes through unchanged.
        /// </summary>
        public void OnCallSetNewPosition(int type, int position)
        {
            if (SetPositionEvent != null)
            {
                NewPositionEventArgs newPosition = new NewPositionEventArgs((uint)type, position);
                SetPositionEvent(this, newPosition);
            }
        }

        /// <summary>
        /// Posts the axis type and position to the main frame when a handle is set.
        /// </summary>
        private void SetNewPosition(object sender, NewPositionEventArgs e)
        {
            if (_hwndMainFrame != IntPtr.Zero)
            {
                GuiEventEngine.NewAxisPosition(_hwndMainFrame, e.Type, e.Position);
            }
        }

        /// <summary>
        /// Needs both OnSendGuiState and ButtonStateEvent to have subscribers, which InitControl
        /// provides. Before that, states are dropped silently. The GuiCommands value is cast to
        /// uint for the event args.
        /// </summary>
        public void OnCallSetNewButtonState(GuiCommands state)
        {
            if (OnSendGuiState != null)
            {
                if (ButtonStateEvent != null)
                {
                    StateChangeEventArgs newState = new StateChangeEventArgs((uint)state);
                    ButtonStateEvent(this, newState);
                }
            }
        }

        /// <summary>
        /// Handler for OnSendGuiState, which forwards the state to OnCallSetNewButtonState.
        /// </summary>
        public void OnCallSendGuiState(GuiCommands state)
        {
            OnCallSetNewButtonState(state);
        }

        /// <summary>
        /// Posts the button state to the main frame when a handle is set.
        /// </summary>
        public void SetNewButtonState(object sender, StateChangeEventArgs e)
        {
            if (_hwndMainFrame != IntPtr.Zero)
            {
                GuiEventEngine.NewButtonState(_hwndMainFrame, e.State);
            }
        }

        /// <summary>
        /// Uses the same local-copy pattern as OnInitialisationRun. OnGotoReferencePositionDone
        /// calls it with state 1.
        /// </summary>
        public void OnEnableControls(StateChangeEventArgs e)
        {
            EnableControlsHandler handler = EnableControls;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Posts the enabled state to the main frame's process controls when a handle is set.
        /// </summary>
        private void SetControlEnabledState(object sender, StateChangeEventArgs e)
        {
            if (_hwndMainFrame != IntPtr.Zero)
            {
                GuiEventEngine.EnableProcessControls(_hwndMainFrame, e.State);
            }
        }

        /// <summary>
        /// Always sends state 1, although SetMotionControlInitState passes only the handle on to
        /// the GUI.
        /// </summary>
        public void OnMotionControlInit()
        {
            if (MotionControlInitEvent != null)
            {
                StateChangeEventArgs state = new StateChangeEventArgs(1);
                MotionControlInitEvent(this, state);
            }
        }

        /// <summary>
        /// Notifies the main frame that motion control is initialised. No state value is passed.
        /// </summary>
        private void SetMotionControlInitState(object sender, StateChangeEventArgs e)
        {
            if (_hwndMainFrame != IntPtr.Zero)
            {
                GuiEventEngine.MotionInit(_hwndMainFrame);
            }
        }

        /// <summary>
        /// Raised by the X/Y manual starts when Com refuses a drive due to the soft safety mode.
        /// </summary>
        public void OnMotionControlZAxisWarning()
        {
            if (MotionControlZAxisWarningEvent != null)
            {
                MotionControlZAxisWarningEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Posts the Z-axis warning to the main frame when a handle is set.
        /// </summary>
        private void MotionControlZAxisWarning(object sender, EventArgs e)
        {
            if (_hwndMainFrame != IntPtr.Zero)
            {
                GuiEventEngine.MotionZAxisWarning(_hwndMainFrame);
            }
        }

        /// <summary>
        /// Runs on a pool thread from OnCallVirtualMovement. It shows text 1310 once, then moves
        /// the overlay one step per pass until _virtualmovementMode turns false. The first pass
        /// waits 500 ms and later passes 20 ms, so holding a button for 1 s gives one step at about
        /// 500 ms and roughly 25 more. The flag is checked before each wait, so a stop during a
        /// wait still lets one last step run.
        /// </summary>
        private void VirtualPositioning(string direction)
        {
            var feedback = 0;
            StateMessageToGui(GenFunc.GetGlobalText(1310));
            while (_virtualmovementMode)
            {
                if (feedback == 0)
                {
                    ThreadUtil.WaitParallel(500);
                    feedback = 1;
                }
                else
                {
                    ThreadUtil.WaitParallel(20);
                }
                switch (direction)
                {
                    // Left, Right and the two turn directions map directly to the overlay.
                    // Foreward maps to MoveDown and Backward to MoveUp. An unmatched direction
                    // string loops with waits only.
                    case "Left":
                        InspectionManager.Instance.VirtualOverlayAlgorithm.MoveLeft();
                        break;
                    case "Right":
                        InspectionManager.Instance.VirtualOverlayAlgorithm.MoveRight();
                        break;
                    case "Foreward":
                        InspectionManager.Instance.VirtualOverlayAlgorithm.MoveDown();
                        break;
                    case "Backward":
                        InspectionManager.Instance.VirtualOverlayAlgorithm.MoveUp();
                        break;
                    case "TurnLeft":
                        InspectionManager.Instance.VirtualOverlayAlgorithm.RotateLeft();
                        break;
                    case "TurnRight":
                        InspectionManager.Instance.VirtualOverlayAlgorithm.RotateRight();
                        break;
                }
            }
        }

        #endregion
    }
}
