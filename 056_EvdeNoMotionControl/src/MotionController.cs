/*
 * Provides one shared motion controller. Instance creates it on the first read and returns that
 * same object afterwards. Setting ControlMode sends a SetControlMode command through Execute and
 * stores the new mode only when Execute reports success. Init does no hardware work and only marks
 * the controller as initialized.
 */
namespace EvdeNo.MotionControl {
    using EvdeNo.Common;
    using EvdeNo.Common.Enums;
    using EvdeNo.Common.ErrorDefinitions;
    using EvdeNo.Common.Events;
    using EvdeNo.Common.Interfaces;
    using EvdeNo.MotionControl.Commands;
    using EvdeNo.MotionControl.Enums;
    using log4net;
    public class MotionController : PridanexController {
        /// <summary>
        /// The logger is named after the declaring type, which is found through reflection.
        /// </summary>
        static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        static IPridanexController _instance = null;
        /// <summary>
        /// Holds the mode from the last successful set. Before any set, it is the enum default.
        /// </summary>
        ControlModeType _controlMode;
        /// <summary>
        /// Protected, so outside code obtains the controller through Instance.
        /// </summary>
        protected MotionController()
            : base() {
            _logger.Debug("Singelton!");
        }
        public static IPridanexController Instance {
            get {
                // The ??= pattern constructs the controller only while _instance is null. Every
                // later read returns the stored object.
                return _instance ?? (_instance = new MotionController());
            }
        }
        public ControlModeType ControlMode {
            get {
                // Returns the cached value rather than asking the device.
                return _controlMode;
            }
            set {
                var setControlModeMessage = new SetControlMode { ControlMode = value };
                // On failure the previous mode is kept and a CouldNotExecuteCommand error is raised
                // instead.
                if (this.Execute(setControlModeMessage)) {
                    _controlMode = value;
                } else {
                    OnErrorOccurred(this, new PridanexErrorEventArgs(new CommandErrorDefinition(CommandErrorType.CouldNotExecuteCommand)));
                }
            }
        }
        public override bool Init() {
            // Nothing here can fail, so Init always returns true.
            this.Initialized = true;
            return this.Initialized;
        }
    }
}
