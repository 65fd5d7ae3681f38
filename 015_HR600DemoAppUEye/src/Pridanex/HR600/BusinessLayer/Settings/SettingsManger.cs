/*
 * Reads and writes persisted program settings through the data layer's configuration manager, each
 * setting keyed by a short code. Getters fetch the record by code, convert it to a SettingsObj
 * through DataLayerToFramework, and fall back to a default when nothing usable is stored. Setters
 * look the record up again and either change its Value01 in place or build a new record from a
 * SettingsObj, then save it and return the save result. Both collaborators sit in static fields
 * filled by the constructor, which the lazily created Instance runs on first access. Calibration
 * methods skip setting codes and use the manager's LastCalibration and Save directly.
 */
#region Usings

using System;
using Pridanex.HR600.BusinessLayer.Wrapper;
using EvdeNo.Common.Interfaces;
using LanreRia.DataObjects;
using System.Reflection;
using log4net;
using EvdeNo.HRSoftControl.Interfaces;

#endregion

namespace Pridanex.HR600.BusinessLayer.Settings
{
    /// <summary>
    /// Die Klasse <c>SettingsManger</c> verwaltet allgemeine Programmeinstellungen.
    /// 
    /// Für das Speichern und Lesen der Einstellungen wird der Konfigurations-Manager
    /// des DataLayer verwendet.
    /// </summary>
    public class SettingsManger
    {
        #region Const

        /// <summary>
        /// Boolean settings are stored as these exact lowercase strings, and reads compare them
        /// case-sensitively.
        /// </summary>
        private const string TRUE_VALUE = "true";
        private const string FALSE_VALUE = "false";
        /// <summary>
        /// Short codes that identify each stored setting record; a getter and its setter must use
        /// the same code or they address different records.
        /// </summary>
        private const string SETTING_CODE_USER_ADMIN_ENABLE = "UAE";
        private const string SETTING_CODE_AUTO_ARCHIV_ENABLE = "AAE";
        private const string SETTING_CODE_TRACKING_FUNCTION="ATF";

        /// <summary>
        /// One code per grid, so each grid keeps its own column-width token.
        /// </summary>
        private const string SETTING_CODE_GRID_COLS_PROFIL_GRID = "GR0";
        private const string SETTING_CODE_GRID_COLS_TEMPLATE_GRID = "GR1";
        private const string SETTING_CODE_GRID_COLS_MEASURE_GRID = "GR2";
        private const string SETTING_CODE_GRID_COLS_ARCHIV_GRID = "GR3";
        private const string SETTING_CODE_GRID_COLS_TRACKING_GRID = "GR4";

        #endregion

        #region Fields
        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection at static
        /// initialisation.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// These fields are static, so every instance shares them, and each constructor call
        /// assigns them again.
        /// </summary>
        private static DataLayerToFramework _dataWrapper;
        private static IConfigurationManager _configurationManager;
        #endregion

        #region Konstruktoren und Singleton Logik

        /// <summary>
        /// Eine Hilfsklasse um die singleton Instanzerstellung zu kümmern.
        /// </summary>
        private static readonly Lazy<SettingsManger> _mySingleton = new Lazy<SettingsManger>(() => new SettingsManger());

        /// <summary>
        /// Caches the wrapper and its configuration manager. Every method below dereferences
        /// _configurationManager and _dataWrapper, so no call may run before a constructor has
        /// finished.
        /// </summary>
        public SettingsManger()
        {
            _dataWrapper = DataLayerToFramework.Instance;
            _configurationManager = _dataWrapper.ConfigurationManager;
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory once, even under concurrent first
        /// access, and then hands back the same object.
        /// </summary>
        public static SettingsManger Instance
        {
            get { return _mySingleton.Value; }
        }
        #endregion

        #region Methoden
        /// <summary>
        /// User administration counts as off unless a record exists and its value is exactly
        /// "true".
        /// </summary>
        public bool IsUserAdminEnabled()
        {
            _logger.Debug("Parameter: ");

            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(SETTING_CODE_USER_ADMIN_ENABLE);
            _logger.Debug("pridanexSettings="+pridanexSettings);
            // The conversion runs only for a record that was found; a missing record leaves obj
            // null.
            SettingsObj obj = pridanexSettings == null ? null : _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexSettings);
            _logger.Debug("obj" + (obj==null ? "[null]": (obj.SettingCode + ":" + obj.Setting0)));

            // No record or an empty value both mean disabled, so a fresh installation starts
            // without user administration.
            if (obj == null)
                return false;
            if (String.IsNullOrEmpty(obj.Setting0))
                return false;

            // The comparison is ordinal and case-sensitive: "true" yields true, while "True" or
            // "1" yield false.
            return obj.Setting0 == TRUE_VALUE;
        }

        /// <summary>
        /// Returns whatever the configuration manager's Save reports, so false means the value was
        /// not persisted.
        /// </summary>
        public bool SetUserAdminEnabled(bool enabled)
        {
            _logger.Debug("Parameter: enabled=" + enabled);

            // This object is used only when no record exists yet, as the template for a new one.
            SettingsObj obj = new SettingsObj();
            obj.SettingCode = SETTING_CODE_USER_ADMIN_ENABLE;
            obj.Setting0 = enabled ? TRUE_VALUE : FALSE_VALUE;

            // An existing record is looked up first, so a repeated call updates that record rather
            // than creating a second one under the same code.
            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(obj.SettingCode);
            if (pridanexSettings == null)
            {
                pridanexSettings = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(obj);
            }
            else
            {
                // Only Value01 of the existing record changes; its other fields keep their stored
                // values.
                pridanexSettings.Value01 = enabled ? TRUE_VALUE : FALSE_VALUE;
            }
            _logger.Debug("Try to save pridanexSettings " + pridanexSettings);
            return _configurationManager.Save(pridanexSettings);
        }

        /// <summary>
        /// Get the current tracking mode.
        /// Tracking off (-> accept only no beloute quality) or standard ...
        /// </summary>
        /// <returns></returns>
        public int GetTrackingMode(int nDefaultMode)
        {
            // Unlike the boolean getters, this reads Value01 straight from the stored record
            // without converting it to a SettingsObj.
            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(SETTING_CODE_TRACKING_FUNCTION);
            if (pridanexSettings == null)
            {
                _logger.Debug("Couldn't find pridanexSettings by Code=ATF");
                return nDefaultMode;
            }
            // Whitespace-only values also fall back to the caller's default. For example, "  "
            // returns nDefaultMode, while "2" goes on to the conversion.
            if (String.IsNullOrWhiteSpace(pridanexSettings.Value01))
            {
                _logger.Debug("pridanexSettings.Value01 is null or empty.");
                return nDefaultMode;
            }
            // Convert.ToInt32 parses with the current culture. "2" yields 2, while a non-numeric
            // value such as "x" throws FormatException and a value beyond the Int32 range throws
            // OverflowException; neither is caught here.
            return Convert.ToInt32(pridanexSettings.Value01);
        }

        /// <summary>
        /// Set the tracking mode to the given value.
        /// Return true, when the tracking mode is updated successfully.
        /// </summary>
        /// <param name="nMode"></param>
        /// <returns></returns>
        public bool SetTrackingMode(int nMode)
        {
            // The mode is stored as its decimal string, for example 3 becomes "3", which
            // GetTrackingMode parses back.
            SettingsObj obj = new SettingsObj();
            obj.SettingCode = SETTING_CODE_TRACKING_FUNCTION;
            obj.Setting0 = Convert.ToString(nMode);

            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(obj.SettingCode);
            if (pridanexSettings == null)
            {
                pridanexSettings = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(obj);
            }
            else
            {
                // The existing record is updated in place with the same string form used for a new
                // record.
                pridanexSettings.Value01 = Convert.ToString(nMode);
            }
            return _configurationManager.Save(pridanexSettings);
        }

        /// <summary>
        /// Same lookup as IsUserAdminEnabled, but the default is the opposite: auto-archiving
        /// counts as on until a value other than "true" is stored.
        /// </summary>
        public bool IsAutoArchivEnabled()
        {
            _logger.Debug("Parameter: ");

            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(SETTING_CODE_AUTO_ARCHIV_ENABLE);
            _logger.Debug("pridanexSettings=" + pridanexSettings);
            SettingsObj obj = pridanexSettings == null ? null : _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexSettings);
            _logger.Debug("obj" + (obj == null ? "[null]" : (obj.SettingCode + ":" + obj.Setting0)));

            // A missing record or an empty value both yield true.
            if (obj == null)
                return true;
            if (String.IsNullOrEmpty(obj.Setting0))
                return true;

            // Any stored value other than exactly "true", including "false" or "TRUE", yields
            // false.
            return obj.Setting0 == TRUE_VALUE;
        }

        /// <summary>
        /// Stores "true" or "false" under the auto-archive code, using the same update-or-create
        /// path as the other setters.
        /// </summary>
        public bool SetAutoArchivEnabled(bool enabled)
        {
            _logger.Debug("Parameter: enabled=" + enabled);

            SettingsObj obj = new SettingsObj();
            obj.SettingCode = SETTING_CODE_AUTO_ARCHIV_ENABLE;
            obj.Setting0 = enabled ? TRUE_VALUE : FALSE_VALUE;

            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(obj.SettingCode);
            if (pridanexSettings == null)
            {
                pridanexSettings = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(obj);
            }
            else
            {
                pridanexSettings.Value01 = enabled ? TRUE_VALUE : FALSE_VALUE;
            }
            _logger.Debug("Try to save pridanexSettings " + pridanexSettings);
            return _configurationManager.Save(pridanexSettings);
        }

        /// <summary>
        /// Rechneranpasste DataGrid Columns-Tokens.
        /// </summary>
        /// <returns></returns>
        public String GetProfilGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");

            // The token is handed back unchanged; this class neither parses nor checks its
            // contents.
            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(SETTING_CODE_GRID_COLS_PROFIL_GRID);
            _logger.Debug("pridanexSettings=" + pridanexSettings);
            SettingsObj obj = pridanexSettings == null ? null : _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexSettings);
            _logger.Debug("obj" + (obj == null ? "[null]" : (obj.SettingCode + ":" + obj.Setting0)));

            // A missing record or an empty value both yield String.Empty, so callers never get
            // null from this getter.
            if (obj == null)
                return String.Empty;
            if (String.IsNullOrEmpty(obj.Setting0))
                return String.Empty;

            return obj.Setting0;
        }

        /// <summary>
        /// Set settings to store the grid-cols token.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool SetProfilGridColumnsWidthToken(String token)
        {
            // A null or empty token is stored as given; reading it back yields String.Empty.
            _logger.Debug("Parameter: token=" + token);

            SettingsObj obj = new SettingsObj();
            obj.SettingCode = SETTING_CODE_GRID_COLS_PROFIL_GRID;
            obj.Setting0 = token;

            // If a record for this grid code exists, only its Value01 is overwritten; otherwise a
            // new record is built from obj.
            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(obj.SettingCode);
            if (pridanexSettings == null)
            {
                pridanexSettings = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(obj);
            }
            else
            {
                pridanexSettings.Value01 = token;
            }
            _logger.Debug("Try to save pridanexSettings " + pridanexSettings);
            return _configurationManager.Save(pridanexSettings);
        }

        /// <summary>
        /// Rechneranpasste DataGrid Columns-Tokens.
        /// </summary>
        /// <returns></returns>
        public String GetTemplateGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");

            // Follows the same read path as the profile grid, under the template grid's code.
            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(SETTING_CODE_GRID_COLS_TEMPLATE_GRID);
            _logger.Debug("pridanexSettings=" + pridanexSettings);
            SettingsObj obj = pridanexSettings == null ? null : _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexSettings);
            _logger.Debug("obj" + (obj == null ? "[null]" : (obj.SettingCode + ":" + obj.Setting0)));

            if (obj == null)
                return String.Empty;
            if (String.IsNullOrEmpty(obj.Setting0))
                return String.Empty;

            return obj.Setting0;
        }

        /// <summary>
        /// Set settings to store the grid-cols token.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool SetTemplateGridColumnsWidthToken(String token)
        {
            _logger.Debug("Parameter: token=" + token);

            // Writes under the template grid's code, so it does not affect the profile grid's
            // token.
            SettingsObj obj = new SettingsObj();
            obj.SettingCode = SETTING_CODE_GRID_COLS_TEMPLATE_GRID;
            obj.Setting0 = token;

            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(obj.SettingCode);
            if (pridanexSettings == null)
            {
                pridanexSettings = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(obj);
            }
            else
            {
                pridanexSettings.Value01 = token;
            }
            _logger.Debug("Try to save pridanexSettings " + pridanexSettings);
            return _configurationManager.Save(pridanexSettings);
        }

        /// <summary>
        /// Reads the measure grid's token; it falls back to String.Empty like the other grid
        /// getters.
        /// </summary>
        public String GetMeasureGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");

            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(SETTING_CODE_GRID_COLS_MEASURE_GRID);
            _logger.Debug("pridanexSettings=" + pridanexSettings);
            SettingsObj obj = pridanexSettings == null ? null : _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexSettings);
            _logger.Debug("obj" + (obj == null ? "[null]" : (obj.SettingCode + ":" + obj.Setting0)));

            if (obj == null)
                return String.Empty;
            if (String.IsNullOrEmpty(obj.Setting0))
                return String.Empty;

            return obj.Setting0;
        }

        /// <summary>
        /// Stores the measure grid's token through the same update-or-create path.
        /// </summary>
        public bool SetMeasureGridColumnsWidthToken(String token)
        {
            _logger.Debug("Parameter: token=" + token);

            SettingsObj obj = new SettingsObj();
            obj.SettingCode = SETTING_CODE_GRID_COLS_MEASURE_GRID;
            obj.Setting0 = token;

            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(obj.SettingCode);
            if (pridanexSettings == null)
            {
                pridanexSettings = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(obj);
            }
            else
            {
                pridanexSettings.Value01 = token;
            }
            _logger.Debug("Try to save pridanexSettings " + pridanexSettings);
            return _configurationManager.Save(pridanexSettings);
        }

        /// <summary>
        /// Rechneranpasste DataGrid Columns-Tokens.
        /// </summary>
        /// <returns></returns>
        public String GetArchivGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");

            // Reads the archive grid's token under its own code.
            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(SETTING_CODE_GRID_COLS_ARCHIV_GRID);
            _logger.Debug("pridanexSettings=" + pridanexSettings);
            SettingsObj obj = _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexSettings);
            _logger.Debug("obj" + (obj == null ? "[null]" : (obj.SettingCode + ":" + obj.Setting0)));

            if (obj == null)
                return String.Empty;
            if (String.IsNullOrEmpty(obj.Setting0))
                return String.Empty;

            return obj.Setting0;
        }

        /// <summary>
        /// Set settings to store the grid-cols token.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool SetArchivGridColumnsWidthToken(String token)
        {
            _logger.Debug("Parameter: token=" + token);

            // Writes the archive grid's token under the same code that
            // GetArchivGridColumnsWidthToken reads.
            SettingsObj obj = new SettingsObj();
            obj.SettingCode = SETTING_CODE_GRID_COLS_ARCHIV_GRID;
            obj.Setting0 = token;

            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(obj.SettingCode);
            if (pridanexSettings == null)
            {
                pridanexSettings = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(obj);
            }
            else
            {
                pridanexSettings.Value01 = token;
            }
            _logger.Debug("Try to save pridanexSettings " + pridanexSettings);
            return _configurationManager.Save(pridanexSettings);
        }

        /// <summary>
        /// Rechneranpasste DataGrid Columns-Tokens.
        /// </summary>
        /// <returns></returns>
        public String GetTrackingGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");

            // Reads the tracking grid's token, which is kept apart from the tracking mode stored
            // under its own code.
            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(SETTING_CODE_GRID_COLS_TRACKING_GRID);
            _logger.Debug("pridanexSettings=" + pridanexSettings);
            SettingsObj obj = pridanexSettings == null ? null : _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexSettings);
            _logger.Debug("obj" + (obj == null ? "[null]" : (obj.SettingCode + ":" + obj.Setting0)));

            if (obj == null)
                return String.Empty;
            if (String.IsNullOrEmpty(obj.Setting0))
                return String.Empty;

            return obj.Setting0;
        }

        /// <summary>
        /// Set settings to store the grid-cols token.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool SetTrackingGridColumnsWidthToken(String token)
        {
            _logger.Debug("Parameter: token=" + token);

            // Stores the tracking grid's token under its grid code.
            SettingsObj obj = new SettingsObj();
            obj.SettingCode = SETTING_CODE_GRID_COLS_TRACKING_GRID;
            obj.Setting0 = token;

            IPridanexSettings pridanexSettings = _configurationManager.GetSettingByCode(obj.SettingCode);
            if (pridanexSettings == null)
            {
                pridanexSettings = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(obj);
            }
            else
            {
                pridanexSettings.Value01 = token;
            }
            _logger.Debug("Try to save pridanexSettings " + pridanexSettings);
            return _configurationManager.Save(pridanexSettings);
        }

        /// <summary>
        /// Builds a display string for the most recent calibration, or returns null when the
        /// manager reports none.
        /// </summary>
        public String GetLastCalibrationSignature()
        {
            _logger.Debug("Parameter: ");
            IPridanexCalibration pridanexCalibration = _configurationManager.LastCalibration;
            _logger.Debug("pridanexCalibration = " + (pridanexCalibration!=null? pridanexCalibration.ToString():"[null]"));

            // Returns null rather than String.Empty here, so callers must check for null before
            // using the result.
            if(pridanexCalibration==null)
                return null;

            // Formats the timestamp with the "f" specifier, followed by " / " and the user name.
            return String.Format("{0:f} / {1}", pridanexCalibration.TimeStamp, pridanexCalibration.UserName);
        }

        /// <summary>
        /// Converts the manager's most recent calibration into a CalibrationObj through the
        /// wrapper.
        /// </summary>
        public CalibrationObj GetLastCalibrationObj()
        {
            _logger.Debug("Parameter: ");
            IPridanexCalibration pridanexCalibration = _configurationManager.LastCalibration;
            _logger.Debug("pridanexCalibration = " + (pridanexCalibration != null ? pridanexCalibration.ToString() : "[null]"));

            // The calibration is handed to the wrapper without a null check, unlike
            // GetLastCalibrationSignature.
            return _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexCalibration);
        }

        /// <summary>
        /// Every call converts the given object into a new store object and saves it. Unlike the
        /// setting setters, nothing is looked up first, so repeated calls each save a separate
        /// calibration.
        /// </summary>
        public bool AddNewCalibration(CalibrationObj obj)
        {
            _logger.Debug("Parameter: obj.User=" + (obj != null ? obj.User : "<null>"));
            // The debug line above writes "<null>" for a null argument; the conversion and save
            // are still attempted.
            IPridanexCalibration pridanexCalibration = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(obj);
            return _configurationManager.Save(pridanexCalibration);
        }
        #endregion
    }
}
