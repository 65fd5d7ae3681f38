/*
 * Validates settings and calibration records and saves them through a data manager taken from
 * ManagerFactory. Problems are reported by raising ErrorOccurred with a
 * ConfigurationManagerErrorDefinition. Init must run first: it fetches the data manager and
 * initialises it if needed, and every other member dereferences that reference directly. A failed
 * Save raises two events: first a specific one from the check method (invalid fields or
 * duplicate), then a general "not valid" one from Save itself.
 */
using System;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.Events;
using EvdeNo.HRSoftControl.Enums;
using EvdeNo.HRSoftControl.Interfaces;
using EvdeNo.SystemBoardControl;
using log4net;

namespace EvdeNo.HRSoftControl
{
    public class ConfigurationManager : IConfigurationManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region member
        /// <summary>
        /// Holds the single instance; Instance creates it on first access.
        /// </summary>
        private static IConfigurationManager _instance;
        /// <summary>
        /// Assigned only in Init; until then it is null.
        /// </summary>
        private IDataManager _dataManager;
        #endregion

        #region constructor

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private ConfigurationManager() { }

        #endregion

        #region singleton

        public static IConfigurationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _logger.Debug("Create new instance.");
                    _instance = new ConfigurationManager();
                }
                return _instance;
            }
        }

        #endregion

        #region interface implementation
        /// <summary>
        /// Returns false when the factory supplies no data manager. A data manager that is already
        /// initialised is not initialised again, and its IsInitialized value becomes the result.
        /// </summary>
        public bool Init()
        {
            _logger.Debug("Try to init.");
            _dataManager = ManagerFactory.Instance.DataManager;
            _logger.Debug("DataManager=" + (_dataManager == null ? "<null>" : _dataManager.GetType().ToString()));

            if (_dataManager != null)
            {
                var result = _dataManager.IsInitialized;
                if(!result)
                {
                    result = _dataManager.Init();
                }
                return result;
            }

            return false;
        }

        /// <summary>
        /// Queries the data manager on every read rather than caching the state.
        /// </summary>
        public bool IsDataManagerReady
        {
            get { return _dataManager.IsInitialized; }
        }

        public IPridanexCalibration LastCalibration
        {
            get { return _dataManager.LastCalibration; }
        }

        /// <summary>
        /// Raised through OnErrorOccurred. Subscribers should expect more than one event for a
        /// single failed Save call.
        /// </summary>
        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        public IPridanexSettings GetNewSettings()
        {
            return _dataManager.NewSettings;
        }

        public IPridanexCalibration GetNewCalibration()
        {
            return _dataManager.NewCalibration;
        }

        /// <summary>
        /// Null or empty codes raise CodeIsMandatoryField and return null. A whitespace-only code
        /// such as "  " passes that check and is trimmed to "" before the lookup.
        /// </summary>
        public IPridanexSettings GetSettingByCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                OnErrorOccurred(ConfigurationManagerErrorType.CodeIsMandatoryField);
                return null;
            }
            return _dataManager.GetSettingsByCode(code.Trim());
        }

        /// <summary>
        /// The check method runs first. For a duplicate, subscribers receive SettingsDublicateFound
        /// and then SettingsDataNotValid, and nothing is written.
        /// </summary>
        public bool Save(IPridanexSettings pridanexSettings)
        {
            if (!CheckIfSettingsDataAreValid(pridanexSettings))
            {
                _logger.Debug("Data for " + pridanexSettings + " are not valid.");
                OnErrorOccurred(ConfigurationManagerErrorType.SettingsDataNotValid);
                return false;
            }

            //Save Setting
            return _dataManager.SaveData(pridanexSettings);
        }

        /// <summary>
        /// Mirrors Save for settings: CalibrationDublicateFound or
        /// CalibrationHasOneOrMoreInvalidFields comes first, then CalibrationDataNotValid, and only
        /// valid data reaches SaveData.
        /// </summary>
        public bool Save(IPridanexCalibration pridanexCalibration)
        {
            if (!CheckIfCalibrationDataAreValid(pridanexCalibration))
            {
                _logger.Debug("Data for " + pridanexCalibration + " are not valid.");
                OnErrorOccurred(ConfigurationManagerErrorType.CalibrationDataNotValid);
                return false;
            }
            
            //Save Calibration
            return _dataManager.SaveData(pridanexCalibration);
        }

        /// <summary>
        /// The null and HasValidData test runs first. Because of ||, a null argument never reaches
        /// HasValidData or the database duplicate lookup.
        /// </summary>
        public bool CheckIfSettingsDataAreValid(IPridanexSettings pridanexSettings)
        {
            //Check for null
            if (pridanexSettings == null || !pridanexSettings.HasValidData)
            {
                OnErrorOccurred(ConfigurationManagerErrorType.SettingsHasOneOrMoreInvalidFields);
                return false;
            }

            //Check for dublicate in DB
            if (_dataManager.CheckIfDublicateAllreadyExists(pridanexSettings))
            {
                OnErrorOccurred(ConfigurationManagerErrorType.SettingsDublicateFound);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same two-stage check as for settings, with the calibration error codes.
        /// </summary>
        public bool CheckIfCalibrationDataAreValid(IPridanexCalibration pridanexCalibration)
        {
            //Check for null
            if (pridanexCalibration == null || !pridanexCalibration.HasValidData)
            {
                OnErrorOccurred(ConfigurationManagerErrorType.CalibrationHasOneOrMoreInvalidFields);
                return false;
            }

            //Check for dublicate in DB
            if (_dataManager.CheckIfDublicateAllreadyExists(pridanexCalibration))
            {
                OnErrorOccurred(ConfigurationManagerErrorType.CalibrationDublicateFound);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copying the delegate to a local means a subscriber removed between the null test and the
        /// call cannot cause a null invocation. No event is raised when nobody is subscribed.
        /// </summary>
        private void OnErrorOccurred(ConfigurationManagerErrorType errorType)
        {
            var handler = ErrorOccurred;
            if (handler != null)
            {
                handler(this, new PridanexErrorEventArgs(new ConfigurationManagerErrorDefinition(errorType)));
            }
        }
        #endregion
    }
}
