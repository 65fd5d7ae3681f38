/*
 * Holds three force sensor settings for binding: hysteresis, hard level and sensitive level. Each
 * real change is pushed out in two ways. A setter that gets a new value stores it, then publishes
 * a PridanexSettingChangedEvent with a string key and the new value on a background thread. It
 * then calls SaveChanges with that same key. SaveChanges loads the SystemBoard setting, copies
 * only the value named by the key into Common.ForceSensor, and saves the whole setting back.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using EvdeNo.Common.Annotations;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.Model
{
    public class ForceSensorParameterViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// One logger, named after this class, is shared by all instances.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexSettingManager _settingManager;
        private int _forcesensorHysteresis;
        private int _forcesensorLevelHard;
        private int _forcesensorLevelSensitive;
        #endregion

        /// <summary>
        /// Either argument may be null. The setters then skip publishing, and SaveChanges returns
        /// without saving.
        /// </summary>
        public ForceSensorParameterViewModel(IEventAggregator eventAggregator, IPridanexSettingManager settingManager)
        {
            _eventAggregator = eventAggregator;
            _settingManager = settingManager;
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Hysteresis of the force sensor
        /// </summary>
        public int ForcesensorHysteresis
        {
            get => _forcesensorHysteresis;
            set
            {
                // An equal value returns here, so setting the same number again neither publishes
                // an event nor saves the settings.
                if (_forcesensorHysteresis == value)
                    return;

                SetProperty(ref _forcesensorHysteresis, value);
                // The key passed here is the same one given to SaveChanges, which uses it to
                // choose the field to write.
                _eventAggregator?.Publish(
                    new PridanexSettingChangedEvent("ForceSensorHysteresisChangedKey",
                        ForcesensorHysteresis), PublicationThread.BackgroundThread);
                SaveChanges("ForceSensorHysteresisChangedKey");
            }
        }

        /// <summary>
        /// Hardness of the force sensor
        /// </summary>
        public int ForcesensorLevelHard
        {
            get => _forcesensorLevelHard;
            set
            {
                if (_forcesensorLevelHard == value)
                    return;

                SetProperty(ref _forcesensorLevelHard, value);
                // This property's key is ForceSensorInfoChangedKey, which SaveChanges maps to
                // ForceSensor.Hard. For example, changing 5 to 7 publishes that key with 7 and
                // stores Hard = 7.
                _eventAggregator?.Publish(
                    new PridanexSettingChangedEvent("ForceSensorInfoChangedKey", ForcesensorLevelHard),
                    PublicationThread
                        .BackgroundThread);
                SaveChanges("ForceSensorInfoChangedKey");
            }
        }

        /// <summary>
        /// Sensitiveness of the force sensor
        /// </summary>
        public int ForcesensorLevelSensitive
        {
            get => _forcesensorLevelSensitive;
            set
            {
                if (_forcesensorLevelSensitive == value)
                    return;

                SetProperty(ref _forcesensorLevelSensitive, value);
                _eventAggregator?.Publish(
                    new PridanexSettingChangedEvent("ForceSensorSensitiveChangedKey",
                        ForcesensorLevelSensitive), PublicationThread.BackgroundThread);
                SaveChanges("ForceSensorSensitiveChangedKey");
            }
        }
        #endregion

        /// <summary>
        /// With CallerMemberName, a call made with no argument passes the calling member's name in
        /// the event args.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SaveChanges(string key)
        {
            if (_settingManager == null)
                return;

            // The cast yields null when the stored setting is not a SystemBoard, and the check
            // below then returns without saving. A missing Common section also returns.
            var frameworkSettings = _settingManager.GetSetting(SettingsKeys.SystemBoard) as SystemBoard;
            if (frameworkSettings?.Common == null)
                return;

            // set active values
            if (key == "ForceSensorInfoChangedKey")
            {
                frameworkSettings.Common.ForceSensor.Hard = ForcesensorLevelHard;
            }
            else if (key == "ForceSensorHysteresisChangedKey")
            {
                frameworkSettings.Common.ForceSensor.Hysteresis = ForcesensorHysteresis;
            }
            else if (key == "ForceSensorSensitiveChangedKey")
            {
                frameworkSettings.Common.ForceSensor.Sensitive = ForcesensorLevelSensitive;
            }

            // The full SystemBoard object, with the updated field, is written back under the same
            // key.
            _settingManager.SaveSetting(SettingsKeys.SystemBoard, frameworkSettings, true);
            // Checking IsDebugEnabled first skips building the interpolated message when debug
            // logging is off.
            if (Logger.IsDebugEnabled)
                Logger.Debug(
                    $"The changes to the force sensor values hard'{ForcesensorLevelHard}', sensitive'{ForcesensorLevelSensitive}', hysteresis'{ForcesensorHysteresis}' are saved into the settings file");
        }
    }
}
