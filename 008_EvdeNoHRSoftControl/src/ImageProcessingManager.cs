/*
 * Acts as a single front for the component manager's image processing controller: each property
 * getter or setter builds or fetches a command object, fills it with a value, and hands it to the
 * controller's Execute. One lazily created instance is reached through Instance. The component
 * manager lives in a static field that must be assigned through ComponentManager before Init or
 * any command member runs, because those members dereference it directly. Init initialises the
 * component manager and forwards controller errors to ErrorOccurred. Live acquisition and the
 * parameter getters use shared command instances whose InfoOn flag records whether this class has
 * already attached its handler. Their change events are re-raised from this object.
 */
using System;
using EvdeNo.Common.Events;
using EvdeNo.HRSoftControl.Events;
using EvdeNo.HRSoftControl.Interfaces;
using ImageProcessingControl.Commands;
using ImageProcessingControl.Events;
using ImageProcessingControl.Interfaces;

namespace EvdeNo.HRSoftControl {
    public class ImageProcessingManager : IImageProcessingManager {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds the one instance that Instance creates on first access; it is typed as the
        /// interface, so callers see only IImageProcessingManager members.
        /// </summary>
        private static IImageProcessingManager _instance = null;
        /// <summary>
        /// Static, so every instance shares one component manager; it is assigned only through the
        /// ComponentManager property and stays null until then.
        /// </summary>
        private static IComponentManager _componentManager = null;
        /// <summary>
        /// Remembers whether the component manager's Init succeeded, so a later Init call does not
        /// initialise it a second time.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Protected so outside code goes through Instance, while subclasses can still be
        /// constructed.
        /// </summary>
        protected ImageProcessingManager() { _logger.Debug("Try to create a new instance."); }

        /// <summary>
        /// The first access creates the instance with the null-coalescing assignment; every later
        /// access returns that same object.
        /// </summary>
        protected internal static IImageProcessingManager Instance => _instance ?? (_instance = new ImageProcessingManager());

        #region IImageProcessingManager Members

        /// <summary>
        /// Returns true once the component manager has initialised. If that Init returns false, the
        /// flag stays false and the next call tries again.
        /// </summary>
        public bool Init() {
            if (!_initialized) {
                _initialized = _componentManager.Init();
            }
            // The error subscription is made on every successful call, including calls made after
            // initialisation has already succeeded; any earlier subscription is removed first.
            if (_initialized) {
                // Removing a handler that is not attached does nothing, so this remove-then-add
                // pair leaves exactly one subscription. Without it, each repeated Init would make
                // a single controller error raise ErrorOccurred several times.
                _componentManager.ImageProcessingController.ErrorOccurred -=
                    Controller_ErrorOccurred;
                _componentManager.ImageProcessingController.ErrorOccurred +=
                    Controller_ErrorOccurred;
            }
            // Copies the result into the public Initialized property, which is set nowhere else.
            Initialized = _initialized;
            return _initialized;
        }

        /// <summary>
        /// Raised through OnErrorOccurred with the controller's original source passed through as
        /// sender.
        /// </summary>
        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Raised by OnLiveImageReached with this manager as sender, once per image the acquisition
        /// command reports while acquisition is on.
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> LiveImageReached;

        public event EventHandler<InfoMessageEventArgs> InfoMessageReached;

        /// <summary>
        /// Uses the shared acquisition command. InfoOn false means no handler is attached yet, so
        /// the first start sets the flag, subscribes and executes. A repeated start only executes
        /// again and adds no second handler. Returns the controller's Execute result, or false if
        /// the command instance is null.
        /// </summary>
        public bool StartImageAcquisition() {
            ImageAquisition command = ImageAquisition.Instance;
            if (command != null) {
                if (!command.InfoOn) {
                    command.InfoOn = true;
                    command.NewMtImageReached += (OnLiveImageReached);
                    return _componentManager.ImageProcessingController.Execute(command);
                }
                return _componentManager.ImageProcessingController.Execute(command);
            }
            return false;
        }

        /// <summary>
        /// Mirror of StartImageAcquisition: the handler is removed only when InfoOn was set, and
        /// the command is executed in both branches, each time with InfoOn false.
        /// </summary>
        public bool StopImageAcquisition() {
            ImageAquisition command = ImageAquisition.Instance;
            if (command != null) {
                if (command.InfoOn) {
                    command.InfoOn = false;
                    command.NewMtImageReached -= OnLiveImageReached;
                    return _componentManager.ImageProcessingController.Execute(command);
                }
                return _componentManager.ImageProcessingController.Execute(command);
            }
            return false;
        }

        /// <summary>
        /// Each read creates a fresh command, executes it, and returns the Image it holds.
        /// Execute's boolean result is ignored, so the caller learns of a failed grab only from the
        /// returned Image.
        /// </summary>
        public IImage GrabImage {
            get {
                GrabImage command = new GrabImage();
                _componentManager.ImageProcessingController.Execute(command);
                return command.Image;
            }
        }

        /// <summary>
        /// The first read sets InfoOn, subscribes OnCameraParameterChanged and executes the command
        /// once. Later reads skip execution and return the command's current CameraParameter, which
        /// stays up to date through the subscribed change event. Returns null if the shared command
        /// is null.
        /// </summary>
        public ICameraParameter GetCameraParameter {
            get {
                GetCameraParameter command = ImageProcessingControl.Commands.GetCameraParameter.Instance;
                if (command != null) {
                    if (!command.InfoOn) {
                        command.InfoOn = true;
                        command.CameraParameterChanged += (OnCameraParameterChanged);
                        _componentManager.ImageProcessingController.Execute(command);
                    }
                    return command.CameraParameter;
                }
                return null;
            }
        }
        /// <summary>
        /// Same first-read subscribe-and-execute pattern as GetCameraParameter, applied to the
        /// shared algorithm parameter command.
        /// </summary>
        public IAlgorithmOutputParameter GetAlgorithmParameter {
            get {
                GetAlgorithmParameter command = ImageProcessingControl.Commands.GetAlgorithmParameter.Instance;
                if (command != null) {
                    if (!command.InfoOn) {
                        command.InfoOn = true;
                        command.AlgorithmParameterChanged += (OnAlgorithmParameterChanged);
                        _componentManager.ImageProcessingController.Execute(command);
                    }
                    return command.AlgorithmParameter;
                }
                return null;
            }
        }
        /// <summary>
        /// Same pattern as GetCameraParameter for the comparator parameter; only the first read
        /// executes the command.
        /// </summary>
        public IComparatorParameter GetComparatorParameter {
            get {
                GetComparatorParameter command = ImageProcessingControl.Commands.GetComparatorParameter.Instance;
                if (command != null) {
                    if (!command.InfoOn) {
                        command.InfoOn = true;
                        command.ComparatorParameterChanged += (OnComparatorParameterChanged);
                        _componentManager.ImageProcessingController.Execute(command);
                    }
                    return command.ComparatorParameter;
                }
                return null;
            }
        }
        /// <summary>
        /// Same pattern as GetCameraParameter for the split optic parameter command and its change
        /// event.
        /// </summary>
        public ISplitOpticParameter GetSplitOpticParameter {
            get {
                GetSplitOpticParameter command = ImageProcessingControl.Commands.GetSplitOpticParameter.Instance;
                if (command != null) {
                    if (!command.InfoOn) {
                        command.InfoOn = true;
                        command.SplitopticParameterChanged += (OnSplitOpticParameterChanged);
                        _componentManager.ImageProcessingController.Execute(command);
                    }
                    return command.SplitOpticParameter;
                }
                return null;
            }
        }

        /// <summary>
        /// Write-only. Each assignment builds a new command carrying the value and executes it at
        /// once, discarding Execute's result. The setters that follow work the same way, each with
        /// its own command type.
        /// </summary>
        public ICameraParameter SetCameraParameter {
            set {
                var command = new SetCameraParameter { CameraParameter = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public double SetCameraFramerate {
            set {
                var command = new SetCameraFramerate { CameraFramerate = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public string SetSettingsFileName {
            set {
                var command = new SetSettingsFileName { SettingsFileName = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public double SetCameraExposure {
            set {
                var command = new SetCameraExposure { CameraExposure = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public int SetCameraPort {
            set {
                var command = new SetCameraPort { CameraPort = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public System.Drawing.Color SetWhiteBalance {
            set {
                var command = new SetWhiteBalance { WhiteBalance = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        /// <summary>
        /// The getter builds a new command without executing it, so it returns that command's
        /// initial SplitChannnel value, not the value last passed to the setter.
        /// </summary>
        public bool UseSplitChannel {
            get {
                UseSplitChannnel command = new UseSplitChannnel();
                return command.SplitChannnel;
            }
            set {
                UseSplitChannnel command = new UseSplitChannnel { SplitChannnel = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        /// <summary>
        /// As with UseSplitChannel, the getter reads an unexecuted new command, while only the
        /// setter reaches the controller.
        /// </summary>
        public bool UseSplitOptic {
            get {
                UseSplitOptic command = new UseSplitOptic();
                return command.SplitOptic;
            }
            set {
                UseSplitOptic command = new UseSplitOptic { SplitOptic = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public ImageProcessingControl.Enums.SplitChannelTypes SetSplitChannelType {
            set {
                var command = new SetSplitChannelType { SplitChannelType = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public IImageFormat SetImageFormat {
            set {
                var command = new SetImageFormat {
                    ImageFormat = value
                };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public System.Drawing.Color SetComparatorColor {
            set {
                var command = new SetComparatorColor { ComparatorColor = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public System.Drawing.Point SetOffsetGreen {
            set {
                var command = new SetOffsetGreen { OffsetGreen = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public double SetSplitOpticZoom {
            set {
                var command = new SetSplitOpticZoom { SplitOpticZoom = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public System.Drawing.Size SetSplitOpticRectangle {
            set {
                var command = new SetSplitOpticRectangle { Rectangle = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public System.Drawing.Size SetSplitOpticMargin {
            set {
                var command = new SetSplitOpticMargin { Margin = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        /// <summary>
        /// The getter returns DebugMode from a new, unexecuted command. The setter executes a
        /// command carrying the value.
        /// </summary>
        public bool UseDebugMode {
            get {
                UseDebugMode command = new UseDebugMode();
                return command.DebugMode;
            }
            set {
                UseDebugMode command = new UseDebugMode { DebugMode = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public System.Drawing.Color SetSplitOpticMarginColor {
            set {
                var command = new SetSplitOpticMarginColor { MarginColor = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public int SetSplitOpticLeft {
            set {
                var command = new SetSplitOpticLeft { Left = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public int SetSplitOpticRight {
            set {
                var command = new SetSplitOpticRight { Right = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public int SetSplitOpticTop {
            set {
                var command = new SetSplitOpticTop { Top = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public int SetSplitOpticBottom {
            set {
                var command = new SetSplitOpticBottom { Bottom = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        /// <summary>
        /// Same first-read subscribe-and-execute pattern as GetCameraParameter, for the threshold
        /// parameter command.
        /// </summary>
        public IThresholdParameter GetThresholdParameter {
            get {
                GetThresholdParameter command = ImageProcessingControl.Commands.GetThresholdParameter.Instance;
                if (command != null) {
                    if (!command.InfoOn) {
                        command.InfoOn = true;
                        command.ThresholdParameterChanged += (OnThresholdParameterChanged);
                        _componentManager.ImageProcessingController.Execute(command);
                    }
                    return command.ThresholdParameter;
                }
                return null;
            }
        }

        /// <summary>
        /// The four boundary setters below each send one colour bound as its own command, so
        /// setting all four means four separate Execute calls.
        /// </summary>
        public int SetLowerBoundaryRed {
            set {
                var command = new SetLowerBoundaryRed { LowerBoundaryRed = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public int SetLowerBoundaryGreen {
            set {
                var command = new SetLowerBoundaryGreen { LowerBoundaryGreen = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public int SetUpperBoundaryGreen {
            set {
                var command = new SetUpperBoundaryGreen { UpperBoundaryGreen = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public int SetUpperBoundaryRed {
            set {
                var command = new SetUpperBoundaryRed { UpperBoundaryRed = value };
                _componentManager.ImageProcessingController.Execute(command);
            }
        }

        public event EventHandler<ImageReceivedEventArgs> NewImageReached;

        /// <summary>
        /// Written only by Init, so it stays false until the component manager has initialised
        /// successfully.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Reads and writes the static field, so assigning it through any instance replaces the
        /// manager for all of them. It must be set before Init, or Init's call on it fails.
        /// </summary>
        public IComponentManager ComponentManager {
            get {
                return _componentManager;
            }
            set {
                _componentManager = value;
            }
        }

        #endregion

        #region Event-Helpers

        /// <summary>
        /// Unlike the other raise helpers, this passes the original source through instead of
        /// substituting this manager.
        /// </summary>
        private void OnErrorOccurred(object source, PridanexErrorEventArgs e) {
            if (ErrorOccurred != null) {
                ErrorOccurred(source, e);
            }
        }

        /// <summary>
        /// The handler that Init attaches to the controller's ErrorOccurred; it only forwards to
        /// OnErrorOccurred.
        /// </summary>
        private void Controller_ErrorOccurred(object source, PridanexErrorEventArgs e) {
            OnErrorOccurred(source, e);
        }

        #endregion

        #region  "On"-functions

        /// <summary>
        /// Attached to the acquisition command by StartImageAcquisition and removed by
        /// StopImageAcquisition. It wraps e.Image in new event args and raises with this manager as
        /// sender, so subscribers never see the command object.
        /// </summary>
        internal virtual void OnLiveImageReached(object sender, ImageReceivedEventArgs e) {
            if (LiveImageReached != null) {
                LiveImageReached(this, new ImageReceivedEventArgs(e.Image));
            }
        }

        #endregion

        #region  IImageProcessingManager Members

        /// <summary>
        /// Each of these events is raised by the matching On method below, which is attached to the
        /// shared command on the first read of the related getter.
        /// </summary>
        public event EventHandler<CameraParameterEventArgs> CameraParameterChanged;
        public event EventHandler<AlgorithmParameterEventArgs> AlgorithmParameterChanged;
        public event EventHandler<ComparatorParameterEventArgs> ComparatorParameterChanged;
        public event EventHandler<SplitOpticParameterEventArgs> SplitOpticParameterChanged;
        public event EventHandler<ThresholdParameterEventArgs> ThresholdParameterChanged;


        #endregion

        #region "On"-Functions

        /// <summary>
        /// Re-wraps the incoming parameter in new args and raises with this manager as sender. The
        /// four methods that follow repeat this pattern for their own parameter types.
        /// </summary>
        internal virtual void OnCameraParameterChanged(object sender, CameraParameterEventArgs e) {
            if (CameraParameterChanged != null) {
                CameraParameterChanged(this,
                    new CameraParameterEventArgs(e.CameraParameter));
            }
        }

        internal virtual void OnAlgorithmParameterChanged(object sender, AlgorithmParameterEventArgs e)
        {
            if (AlgorithmParameterChanged != null)
            {
                AlgorithmParameterChanged(this,
                    new AlgorithmParameterEventArgs(e.AlgorithmParameter));
            }
        }

        internal virtual void OnComparatorParameterChanged(object sender, ComparatorParameterEventArgs e)
        {
            if (ComparatorParameterChanged != null)
            {
                ComparatorParameterChanged(this,
                    new ComparatorParameterEventArgs(e.ComparatorParameter));
            }
        }

        internal virtual void OnSplitOpticParameterChanged(object sender, SplitOpticParameterEventArgs e)
        {
            if (SplitOpticParameterChanged != null)
            {
                SplitOpticParameterChanged(this,
                    new SplitOpticParameterEventArgs(e.SplitOpticParameter));
            }
        }

        internal virtual void OnThresholdParameterChanged(object sender, ThresholdParameterEventArgs e)
        {
            if (ThresholdParameterChanged != null)
            {
                ThresholdParameterChanged(this,
                    new ThresholdParameterEventArgs(e.ThresholdParameter));
            }
        }

        #endregion
    }
}
