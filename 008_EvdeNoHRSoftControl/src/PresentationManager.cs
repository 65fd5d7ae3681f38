/*
 * Lazily creates one shared manager hub that fetches the user, profile, component, configuration,
 * solder, image-processing, motion-control and workflow managers from ManagerFactory and wires
 * them together. The constructor hands the component manager to the solder, image and motion
 * managers, subscribes to their message and error events, and gives the workflow manager its
 * collaborators before calling its Init. Init then initializes the remaining managers in a fixed
 * order and records success. Messages from sub-managers are re-raised through InfoMessageReached
 * and ErrorMessageReached, with text looked up in the assembly resources by a "type name.member
 * name" key in the culture held in CulturInfo. Static helpers build localized enum lists and
 * profile tree-node texts for the UI.
 */
using System;
using log4net;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Resources;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.HRSoftControl.Events;
using EvdeNo.HRSoftControl.Interfaces;
using EvdeNo.HRSoftControl.Enums;

namespace EvdeNo.HRSoftControl
{
    public class PresentationManager : IPresentationManager
    {
        /// <summary>
        /// One logger for the declaring type, shared by all instances and the static helpers.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stays null until Instance is first read; holds the instance that Instance returns
        /// afterwards.
        /// </summary>
        private static PresentationManager _instance;

        /// <summary>
        /// Captured from the thread that triggers type initialization; every resource lookup in
        /// GetString uses this culture until CulturInfo is set.
        /// </summary>
        private static CultureInfo _culturInfo = Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// Looks up strings under the given base name in the executing assembly's embedded
        /// resources.
        /// </summary>
        private static readonly ResourceManager _resourceManager = new ResourceManager("EvdeNo.HRSoftControl.Properties.Resources", Assembly.GetExecutingAssembly());

        /// <summary>
        /// The manager fields are static, so every instance shares them; each constructor run and
        /// each protected setter overwrites them.
        /// </summary>
        private static IUserManager _userManager;
        private static IProfileManager _profileManager;
        private static IWorkflowManager _workflowManager;
        private static ISolderManager _solderManager;
        private static IComponentManager _componentManager;
        private static IImageProcessingManager _imageProcessingManager;
        private static IConfigurationManager _configurationManager;
        private static IMotionControlManager _motionControlManager;
        /// <summary>
        /// Per instance, and only set to true once every manager in Init has succeeded.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Protected so only this class and subclasses can create instances; a null factory leaves
        /// every manager null and subscribes to nothing.
        /// </summary>
        protected PresentationManager()
        {
            _logger.Debug("Try to initialize manager.");

            var mgrFactory = ManagerFactory.Instance;

            _userManager = mgrFactory != null ? mgrFactory.UserManager : null;
            _profileManager = mgrFactory != null ? mgrFactory.ProfileManager : null;
            // The component manager is fetched before the solder, image and motion managers
            // because each of them is given this reference below.
            _componentManager = mgrFactory != null ? mgrFactory.ComponentManager : null;
            _configurationManager = mgrFactory != null ? mgrFactory.ConfigurationManager : null;

            _solderManager = mgrFactory != null ? mgrFactory.SolderManager : null;
            if (_solderManager != null)
            {
                // Forwarded by _solderManager_InfoMessageReached, which re-raises it through this
                // class's InfoMessageReached.
                _solderManager.InfoMessageReached += _solderManager_InfoMessageReached;
                _solderManager.ComponentManager = _componentManager;
            }
            _imageProcessingManager = mgrFactory != null ? mgrFactory.ImageProcessingManager : null;
            if (_imageProcessingManager != null)
            {
                _imageProcessingManager.InfoMessageReached += _imageProcessingManager_InfoMessageReached;
                _imageProcessingManager.ComponentManager = _componentManager;
                // Image and motion errors arrive here and are re-raised as ErrorMessageReached
                // with a manager-specific message type.
                _imageProcessingManager.ErrorOccurred += ImageControlManager_ErrorOccurred;
            }
            _motionControlManager = mgrFactory != null ? mgrFactory.MotionControlManager : null;
            if (_motionControlManager != null)
            {
                _motionControlManager.ComponentManager = _componentManager;
                _motionControlManager.ErrorOccurred += MotionControlManager_ErrorOccurred;
            }

            // Fetched last because it is given the other managers, which must already be assigned;
            // unlike them it is initialized here in the constructor, not in Init.
            _workflowManager = mgrFactory != null ? mgrFactory.WorkflowManager : null;
            if (_workflowManager != null)
            {
                _workflowManager.SolderManager = _solderManager;
                _workflowManager.MotionControlManager = _motionControlManager;
                _workflowManager.ImageProcessingManager = _imageProcessingManager;
                _workflowManager.UserManager = _userManager;
                _workflowManager.ConfigurationManager = _configurationManager;
                _workflowManager.Init();
            }

            _logger.Debug("Done.");
        }

        public static PresentationManager Instance
        {
            // Creates the instance on the first read and returns the same one on every later read.
            get { return _instance ?? (_instance = new PresentationManager()); }
        }

        public static CultureInfo CulturInfo
        {
            get
            {
                return _culturInfo;
            }
            set
            {
                // A null value is ignored and the previous culture is kept; a change only affects
                // strings looked up afterwards.
                if (value != null)
                {
                    _culturInfo = value;
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read: Key is the enum value, Value is its resource text,
        /// looked up under the full enum type name, a dot and the member name, falling back to the
        /// member name with a logged warning.
        /// </summary>
        public static List<DictionaryEntry> ListOfComponentFilterTypes
        {
            get
            {
                var list = new List<DictionaryEntry>();
                foreach (PridanexComponentFilterType anItem in Enum.GetValues(typeof(PridanexComponentFilterType)))
                {
                    string stringKey = anItem.GetType() + "." + anItem;
                    var entry = new DictionaryEntry { Key = anItem, Value = GetString(stringKey, anItem.ToString()) };
                    list.Add(entry);
                }
                return list;
            }
        }

        /// <summary>
        /// Same pattern as ListOfComponentFilterTypes, over the temperature sensor enum values.
        /// </summary>
        public static List<DictionaryEntry> ListOfSensorTypes
        {
            get
            {
                var list = new List<DictionaryEntry>();
                foreach (PridanexTemperatureSensorType anItem in Enum.GetValues(typeof(PridanexTemperatureSensorType)))
                {
                    string stringKey = anItem.GetType() + "." + anItem;
                    var entry = new DictionaryEntry { Key = anItem, Value = GetString(stringKey, anItem.ToString()) };
                    list.Add(entry);
                }
                return list;
            }
        }

        /// <summary>
        /// Same pattern, over the adapter enum values; GetProfileTreeNodeToolTip uses the same keys
        /// for a profile's adapter.
        /// </summary>
        public static List<DictionaryEntry> ListOfAdapterTypes
        {
            get
            {
                var list = new List<DictionaryEntry>();
                foreach (PridanexAdapterType anItem in Enum.GetValues(typeof(PridanexAdapterType)))
                {
                    string stringKey = anItem.GetType() + "." + anItem;
                    var entry = new DictionaryEntry { Key = anItem, Value = GetString(stringKey, anItem.ToString()) };
                    list.Add(entry);
                }
                return list;
            }
        }

        /// <summary>
        /// Same pattern, over the heater head position enum values.
        /// </summary>
        public static List<DictionaryEntry> ListOfHeaterHeadPositionTypes
        {
            get
            {
                var list = new List<DictionaryEntry>();
                foreach (PridanexHeaterHeadPositionType anItem in Enum.GetValues(typeof(PridanexHeaterHeadPositionType)))
                {
                    string stringKey = anItem.GetType() + "." + anItem;
                    var entry = new DictionaryEntry { Key = anItem, Value = GetString(stringKey, anItem.ToString()) };
                    list.Add(entry);
                }
                return list;
            }
        }

        /// <summary>
        /// Same pattern, over the heater head enum values.
        /// </summary>
        public static List<DictionaryEntry> ListOfHeaterHeadTypes
        {
            get
            {
                var list = new List<DictionaryEntry>();
                foreach (PridanexHeaterHeadType anItem in Enum.GetValues(typeof(PridanexHeaterHeadType)))
                {
                    string stringKey = anItem.GetType() + "." + anItem;
                    var entry = new DictionaryEntry { Key = anItem, Value = GetString(stringKey, anItem.ToString()) };
                    list.Add(entry);
                }
                return list;
            }
        }

        /// <summary>
        /// Same pattern, over the split optic lens enum values.
        /// </summary>
        public static List<DictionaryEntry> ListOfSplitOpticLensTypes
        {
            get
            {
                var list = new List<DictionaryEntry>();
                foreach (PridanexSplitOpticLensType anItem in Enum.GetValues(typeof(PridanexSplitOpticLensType)))
                {
                    string stringKey = anItem.GetType() + "." + anItem;
                    var entry = new DictionaryEntry { Key = anItem, Value = GetString(stringKey, anItem.ToString()) };
                    list.Add(entry);
                }
                return list;
            }
        }

        /// <summary>
        /// Same pattern, over the pipette enum values.
        /// </summary>
        public static List<DictionaryEntry> ListOfPipetteTypes
        {
            get
            {
                var list = new List<DictionaryEntry>();
                foreach (PridanexPipetteType anItem in Enum.GetValues(typeof(PridanexPipetteType)))
                {
                    string stringKey = anItem.GetType() + "." + anItem;
                    var entry = new DictionaryEntry { Key = anItem, Value = GetString(stringKey, anItem.ToString()) };
                    list.Add(entry);
                }
                return list;
            }
        }

        #region IPresentationManager/serviceman Members

        /// <summary>
        /// Has no setter, so it only changes when the constructor runs again.
        /// </summary>
        public virtual IConfigurationManager ConfigurationManager
        {
            get { return _configurationManager; }
        }

        public virtual IUserManager UserManager
        {
            get { return _userManager; }
            protected set { _userManager = value; }
        }

        public virtual IProfileManager ProfileManager
        {
            get { return _profileManager; }
            protected set { _profileManager = value; }
        }

        public virtual IWorkflowManager WorkflowManager
        {
            get { return _workflowManager; }
            protected set { _workflowManager = value; }
        }

        public virtual ISolderManager SolderManager
        {
            get { return _solderManager; }
            protected set { _solderManager = value; }
        }

        public virtual IMotionControlManager MotionControlManager
        {
            get { return _motionControlManager; }
            protected set { _motionControlManager = value; }
        }

        /// <summary>
        /// Not virtual, unlike the other manager properties, so subclasses cannot override it.
        /// </summary>
        public IImageProcessingManager ImageProcessingManager
        {
            get { return _imageProcessingManager; }
            protected set { _imageProcessingManager = value; }
        }

        public virtual IComponentManager ComponentManager
        {
            get { return _componentManager; }
            protected set { _componentManager = value; }
        }



        /// <summary>
        /// Raises a "try to init" message, initializes the managers once, then raises a done or
        /// failed message and returns the result.
        /// </summary>
        public virtual bool Init()
        {
            OnInfoMessageReached(InfoMessageType.PresentationManagerTryToInit);
            // When a previous call succeeded, no manager is initialized again and the method just
            // reports done.
            var isInitialized = _isInitialized;
            if (!_isInitialized)
            {
                // Each && short-circuits, so the first manager that returns false stops the chain
                // and the later managers' Init is not called.
                isInitialized = ComponentManager.Init();
                isInitialized = isInitialized && UserManager.Init();
                isInitialized = isInitialized && ProfileManager.Init();
                isInitialized = isInitialized && SolderManager.Init();
                isInitialized = isInitialized && MotionControlManager.Init();
                isInitialized = isInitialized && ImageProcessingManager.Init();

                // After a partial failure the flag stays false, so the next call runs the whole
                // chain again from ComponentManager.
                _isInitialized = isInitialized;
            }
            OnInfoMessageReached(isInitialized ? InfoMessageType.PresentationManagerInitDone : InfoMessageType.PresentationManagerInitFailed);
            return isInitialized;
        }

        public bool Initialized
        {
            get { return _isInitialized; }
        }

        /// <summary>
        ///   The IPridanexProfileTreeNodes for the actual user
        /// </summary>
        public List<IPridanexProfileTreeNode> ActualPridanexProfileTreeNodes
        {
            get
            {
                var list = new List<IPridanexProfileTreeNode>();

                // Profile nodes visible to the current workflow user come first, and the template
                // node "Vorlagen" is always appended last.
                var actualUser = WorkflowManager.ActualUser;
                list.AddRange(ProfileManager.GetProfileTreeNodes(actualUser, UserManager.AllPridanexUsers));
                list.Add(ProfileManager.GetProfileTemplateTreeNode("Vorlagen"));

                return list;
            }
        }

        /// <summary>
        ///   Get version number of the system board firmware
        /// </summary>
        public string VersionNumberOfSystemBoardFirmware
        {
            get
            {
                // Returns null while the component manager is missing or not yet initialized, so
                // callers must handle null.
                if (_componentManager != null && _componentManager.Initialized)
                {
                    return _componentManager.SystemBoardController.FirmwareVersionNumber;
                }

                return null;
            }
        }

        /// <summary>
        ///   Get version number of the motion control firmware
        /// </summary>
        public string VersionNumberOfMotionControlFirmware
        {
            get
            {
                if (_componentManager != null && _componentManager.Initialized)
                {
                    return _componentManager.MotionController.FirmwareVersionNumber;
                }

                return null;
            }
        }

        public bool MakeReferenzRunOfMotionControl()
        {
            // The pipette reference run only starts if the heating head run returned true; the
            // result is true only if both succeed.
            var referenceRunDone = _motionControlManager.ReferenzRunHeatingHead();
            referenceRunDone = referenceRunDone && _motionControlManager.ReferenzRunPipette();
            return referenceRunDone;
        }

        /// <summary>
        ///   Get version number of the image processing firmware
        /// </summary>
        public string VersionNumberOfImageProcessingFirmware
        {
            get
            {
                if (_componentManager != null && _componentManager.Initialized)
                {
                    return _componentManager.ImageProcessingController.FirmwareVersionNumber;
                }

                return null;
            }
        }

        /// <summary>
        /// Raised for forwarded sub-manager messages and for the manager's own init progress; the
        /// text is localized before raising.
        /// </summary>
        public event EventHandler<InfoMessageEventArgs> InfoMessageReached;
        public event EventHandler<InfoMessageEventArgs> ErrorMessageReached;

        /// <summary>
        /// The error definition's ErrorId becomes the fallback text, used only when no resource
        /// exists for ImageManagerError.
        /// </summary>
        private void ImageControlManager_ErrorOccurred(object source, PridanexErrorEventArgs e)
        {
            OnErrorMessageReached(InfoMessageType.ImageManagerError, e.ErrorDefinition.ErrorId);
        }

        /// <summary>
        /// Same as the image handler, but reported with the MotionManagerError message type.
        /// </summary>
        private void MotionControlManager_ErrorOccurred(object source, PridanexErrorEventArgs e)
        {
            OnErrorMessageReached(InfoMessageType.MotionManagerError, e.ErrorDefinition.ErrorId);
        }

        /// <summary>
        /// The solder manager's own text is only the fallback; a resource string for the message
        /// type replaces it when present.
        /// </summary>
        private void _solderManager_InfoMessageReached(object sender, InfoMessageEventArgs e)
        {
            if (e != null)
            {
                OnInfoMessageReached(e.MessageType, e.Message);
            }
        }

        /// <summary>
        /// Same forwarding as the solder handler, for image processing info messages.
        /// </summary>
        private void _imageProcessingManager_InfoMessageReached(object sender, InfoMessageEventArgs e)
        {
            if (e != null)
            {
                OnInfoMessageReached(e.MessageType, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Looks up the key in the current CulturInfo; when the resource manager returns null, logs
        /// a warning and returns defaultValue.
        /// </summary>
        public static string GetString(string key, string defaultValue)
        {
            var value = _resourceManager.GetString(key, _culturInfo);
            if (value == null)
            {
                _logger.Warn("For key '" + key + "' was no resource string found! ");
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Uses the same key form as ListOfComponentFilterTypes, so one value gets the same text in
        /// both places.
        /// </summary>
        public static string GetString(PridanexComponentFilterType componentFilter)
        {
            var key = componentFilter.GetType() + "." + componentFilter;
            return GetString(key, componentFilter.ToString());
        }

        /// <summary>
        /// Formats name, board and component, for example Name "P1", BoardName "B2", Component "C3"
        /// gives "P1(B2-C3)"; a null profile gives "&lt;null&gt;".
        /// </summary>
        public static string GetProfileTreeNodeText(IPridanexProfile profile)
        {
            if (profile == null)
            {
                return "<null>";
            }
            return profile.Name + "(" + profile.BoardName + "-" + profile.Component + ")";
        }

        /// <summary>
        /// Builds a multi-line tooltip with name, board, component, enabled automation steps, and
        /// localized sensor and adapter text.
        /// </summary>
        public static string GetProfileTreeNodeToolTip(IPridanexProfile profile)
        {
            var tooltip = "<null>";
            if (profile != null)
            {
                // Each enabled step adds a word and a comma, in the fixed order desolder, place,
                // inspection, solder.
                var automationType = profile.AutomationDesolder ? "auslöten," : string.Empty;
                automationType += profile.AutomationPlace ? "platzieren," : string.Empty;
                automationType += profile.AutomationInspection ? "prüfen," : string.Empty;
                automationType += profile.AutomationSolder ? "einlöten," : string.Empty;
                // Drops the trailing comma: desolder and solder enabled gives "auslöten,einlöten,"
                // which becomes "auslöten,einlöten"; with no step enabled the string stays empty.
                if (automationType.Length > 0)
                {
                    automationType = automationType.Substring(0, automationType.Length - 1);
                }

                // Same key form as ListOfSensorTypes and ListOfAdapterTypes; a missing resource
                // yields an empty string here rather than the member name.
                var keySensor = profile.TemperatureSensor.GetType() + "." + profile.TemperatureSensor;
                var keyAdapter = profile.Adapter.GetType() + "." + profile.Adapter;

                tooltip = "Name: " + profile.Name
                    + "\nBoard: " + profile.BoardName
                    + "\nKomponente: " + profile.Component
                    + "\nAutomation: " + automationType
                    + "\nSensor: " + GetString(keySensor, string.Empty)
                    + "\nAdapter: " + GetString(keyAdapter, string.Empty);
            }
            return tooltip;
        }

        /// <summary>
        /// Uses the enum member name as the fallback text when no resource is found.
        /// </summary>
        protected virtual void OnInfoMessageReached(InfoMessageType messageType)
        {
            OnInfoMessageReached(messageType, messageType.ToString());
        }

        protected virtual void OnInfoMessageReached(InfoMessageType messageType, string defaultMessage)
        {
            // With no subscribers, nothing is looked up or logged.
            if (InfoMessageReached != null)
            {
                var key = messageType.GetType() + "." + messageType;
                var stringMessage = GetString(key, defaultMessage);
                InfoMessageReached(this, new InfoMessageEventArgs(messageType, stringMessage));
            }
        }
        /// <summary>
        /// Uses the enum member name as the fallback text, as the info overload does.
        /// </summary>
        protected virtual void OnErrorMessageReached(InfoMessageType messageType)
        {
            OnErrorMessageReached(messageType, messageType.ToString());
        }

        protected virtual void OnErrorMessageReached(InfoMessageType messageType, string defaultMessage)
        {
            // Like the info path, the lookup only happens when ErrorMessageReached has
            // subscribers.
            if (ErrorMessageReached != null)
            {
                var key = messageType.GetType() + "." + messageType;
                var stringMessage = GetString(key, defaultMessage);
                ErrorMessageReached(this, new InfoMessageEventArgs(messageType, stringMessage));
            }
        }
    }
}
