/*
 * Keeps one in-memory settings tree for the application, stored as an XML file under the
 * machine-wide application data folder, and hands out, replaces or clears its sections by string
 * key. On construction InitSetting either writes a fresh default tree, or reads the file and fills
 * in what it lacks from a newly built default tree, first as XML elements in GetSettings and then
 * object by object in CopyValues, and writes the merged result back. CheckSettings then compares
 * the sections present with the defined key list and writes once more. GetSetting, SaveSetting and
 * DeleteSetting all work on the shared _settings field, and the last two rewrite the whole file
 * through Write2File after each change. A file that is not valid XML, or does not fit Settings,
 * leads to a prompt that either resets it to defaults or shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.MotionControl;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.UI.Resources;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// This Class is used to manage user settings
    /// It supports saving the user settings in settings class.
    /// </summary>
    public class PridanexSettingManager : IPridanexSettingManager
    {
        /// <summary>
        /// Used only when the settings file cannot be read, to ask whether it should be reset. When
        /// it is null, a bad file is only logged: no reset happens and no shutdown is started.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Receives an ApplicationShutDownEvent only when the user declines to reset an unreadable
        /// file, just before Application.Current.Shutdown is called.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Full path of the XML file, worked out once by GetSettingPath. Every later read and write
        /// goes to this one path.
        /// </summary>
        private readonly string _settingFilePath;
        /// <summary>
        /// The single tree that every public method reads and changes, and that Write2File
        /// serializes. InitSetting replaces it as a whole. While it is null, GetSetting returns
        /// null for every key, SaveSetting returns false, DeleteSetting does nothing and Write2File
        /// writes nothing.
        /// </summary>
        private Settings _settings;
        /// <summary>
        /// One logger for the class, named after its declaring type. Most messages are debug level
        /// and are built only when that level is enabled.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The steps run in a fixed order. The path is resolved, then the tree is loaded or
        /// created, then checked against the defined keys. A normal start therefore writes the file
        /// at least twice: once in InitSetting and once at the end of CheckSettings.
        /// </summary>
        public PridanexSettingManager(IDialogService dialogService, IEventAggregator eventAggregator)
        {
            _dialogService = dialogService;
            _eventAggregator = eventAggregator;
            // Must come before InitSetting, which tests for the file and reads it at this path.
            _settingFilePath = GetSettingPath();
            InitSetting();
            // Runs on the tree InitSetting left behind, so it sees sections that the default merge
            // has already filled in, not the raw content of the file.
            CheckSettings();
        }
        /// <summary>
        /// Delete the key setting.
        /// </summary>
        /// <param name="key">Delete the key setting.</param>
        public void DeleteSetting(string key)
        {
            // The key is logged as given, before any check, so blank keys are logged too.
            if (Logger.IsDebugEnabled) Logger.Debug($"Deleting the setting with key'{key}'");
            // Returns before any write when no tree is loaded or the key is null or whitespace.
            // Any other key, even one that matches none of the branches below, still leads to a
            // full file write at the end.
            if (_settings == null || string.IsNullOrWhiteSpace(key)) return;
            // Keys are compared with ordinal, case-sensitive string equality, so they must match
            // SettingsKeys exactly. Clearing ImageProcessing removes VisionBox and RPCCamera along
            // with it. The two camera checks that follow then find ImageProcessing null and do
            // nothing.
            if (key == SettingsKeys.ImageProcessing)
            {
                _settings.ImageProcessing = null;
            }
            // The VisionBox and RpcCamera keys clear only that camera. The other camera and the
            // ImageProcessing section itself stay in place.
            if (key == SettingsKeys.VisionBox && (_settings.ImageProcessing != null))
            {
                _settings.ImageProcessing.VisionBox = null;
            }
            if (key == SettingsKeys.RpcCamera && (_settings.ImageProcessing != null))
            {
                _settings.ImageProcessing.RPCCamera = null;
            }
            // HrSoft2, NewMotionControl and SystemBoard each clear a top-level section. A section
            // that is already null is skipped, with the same end result.
            if (key == SettingsKeys.HrSoft2 && (_settings.HRSoft2 != null))
            {
                _settings.HRSoft2 = null;
            }
            if (key == SettingsKeys.NewMotionControl && (_settings.MotionControl != null))
            {
                _settings.MotionControl = null;
            }
            if (key == SettingsKeys.SystemBoard && (_settings.SystemBoard != null))
            {
                _settings.SystemBoard = null;
            }
            // Writes the whole tree, so the cleared section is gone from the file. The next time
            // the settings are read, GetSettings and CopyValues fill the section in again from the
            // defaults, so a deletion lasts only until the next load.
            Write2File(_settingFilePath);
        }
        /// <summary>
        /// Returns the setting object of the given key. If key is not found <value>null</value> is returned
        /// </summary>
        /// <param name="key">Key of the setting</param>
        /// <returns>Setting object</returns>
        public object GetSetting(string key)
        {
            if (Logger.IsDebugEnabled) Logger.Debug($"Getting the setting with key'{key}'");
            // A null, empty or whitespace key returns null without touching the tree.
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }
            // Each key maps to one section. The null-conditional chain makes a missing tree or a
            // missing parent return null instead of throwing. For example, VisionBox while
            // ImageProcessing is null gives null.
            if (key == SettingsKeys.ImageProcessing)
            {
                return _settings?.ImageProcessing;
            }
            if (key == SettingsKeys.VisionBox)
            {
                return _settings?.ImageProcessing?.VisionBox;
            }
            if (key == SettingsKeys.RpcCamera)
            {
                return _settings?.ImageProcessing?.RPCCamera;
            }
            if (key == SettingsKeys.HrSoft2)
            {
                return _settings?.HRSoft2;
            }
            if (key == SettingsKeys.NewMotionControl)
            {
                return _settings?.MotionControl;
            }
            if (key == SettingsKeys.SystemBoard)
            {
                return _settings?.SystemBoard;
            }
            // Unknown keys, including those that differ from a defined key only in case, return
            // null. That is the same result as a known section that is not set, so callers cannot
            // tell the two apart.
            return null;
        }

        /// <summary>
        /// Saves the setting object under the given key
        /// </summary>
        /// <param name="key">key of the setting</param>
        /// <param name="settings">setting object</param>
        /// <param name="saveInDb"> indicator , if data should be sveed in Db</param>
        public bool SaveSetting(string key, object settings, bool saveInDb = true)
        {
            if (Logger.IsDebugEnabled) Logger.Debug($"Saving the setting with key'{key}'");

            // This is the only place that returns false. Every later path returns true, including
            // an unknown key, which changes nothing but still rewrites the file.
            if (_settings == null || string.IsNullOrWhiteSpace(key))
            {
                return false;
            }
            if (key == SettingsKeys.ImageProcessing)
            {
                // Each branch casts before it changes anything. A mismatched type therefore throws
                // InvalidCastException and leaves the tree and the file untouched. A null object
                // casts without error and stores null in the section.
                var imageprocessing = (ImageProcessing)settings;
                if (_settings.ImageProcessing == null)
                    _settings.ImageProcessing = new ImageProcessing();
                // The object passed in becomes the section and replaces the previous one as a
                // whole. The section is not merged field by field.
                _settings.ImageProcessing = imageprocessing;
            }
            if (key == SettingsKeys.VisionBox)
            {
                var visionBox = (VisionBox)settings;
                // With no ImageProcessing section yet, a new one is built holding this VisionBox.
                // An existing ImageProcessing keeps its RPCCamera, and only its VisionBox is
                // replaced.
                if (_settings.ImageProcessing == null)
                    _settings.ImageProcessing = new ImageProcessing { VisionBox = visionBox };
                else if (_settings.ImageProcessing.VisionBox == null)
                    _settings.ImageProcessing.VisionBox = new VisionBox();
                _settings.ImageProcessing.VisionBox = visionBox;
            }
            if (key == SettingsKeys.RpcCamera)
            {
                var rpcCamera = (RPCCamera)settings;

                // With no ImageProcessing section yet, a new ImageProcessing is created first so
                // the RPCCamera can be attached to it. The line after this assigns the camera in
                // every case.
                if (_settings.ImageProcessing == null)
                    _settings.ImageProcessing = new ImageProcessing();
                else if (_settings.ImageProcessing.RPCCamera == null)
                    _settings.ImageProcessing.RPCCamera = new RPCCamera();
                _settings.ImageProcessing.RPCCamera = rpcCamera;
            }
            if (key == SettingsKeys.HrSoft2)
            {
                // HrSoft2, SystemBoard and NewMotionControl replace a top-level section in the
                // same way as ImageProcessing does.
                var hRsoft2 = (HRSoft2)settings;

                if (_settings.HRSoft2 == null)
                    _settings.HRSoft2 = new HRSoft2();
                _settings.HRSoft2 = hRsoft2;
            }
            if (key == SettingsKeys.SystemBoard)
            {
                var systemboard = (SystemBoard)settings;

                if (_settings.SystemBoard == null)
                    _settings.SystemBoard = new SystemBoard();
                _settings.SystemBoard = systemboard;
            }
            if (key == SettingsKeys.NewMotionControl)
            {
                var motionControl = (MotionControl)settings;
                if (_settings.MotionControl == null)
                    _settings.MotionControl = new MotionControl();
                _settings.MotionControl = motionControl;
            }

            // Runs for every non-blank key. A ConfigurationException while writing is only logged
            // inside Write2File, so true is still returned then.
            Write2File(_settingFilePath);
            return true;
        }

        /// <summary>
        /// Called by CheckSettings for each defined key whose section is absent. Only
        /// NewMotionControl gets a default section here; a missing section under any other key
        /// stays missing. Nothing is written here, because CheckSettings writes once after its
        /// loop.
        /// </summary>
        private void AddNewSetting(string key)
        {
            if (key == SettingsKeys.NewMotionControl)
            {
                _settings.MotionControl = CreateMotionControlDefaultSetting();
            }
        }

        /// <summary>
        /// Reconciles the section keys present in the loaded tree with GetAllDefinedSettingKeys.
        /// Present keys that are not defined are deleted, and defined keys that are missing are
        /// added. The file is written at the end.
        /// </summary>
        private void CheckSettings()
        {
            // Always the same six keys, in a fixed order.
            var allDefinedSettingKeys = GetAllDefinedSettingKeys();
            // Built from the non-null sections of _settings, not from the file text. By this point
            // the tree has already been merged with the defaults in InitSetting.
            var allSettingKeysFromFile = GetAllSettingKeysFromFile();

            // With no sections at all, InitSetting runs again and reloads or recreates the tree.
            // The list is not rebuilt at this point, so the deletion step below still works on the
            // empty list. The refresh after the deletions picks up whatever the reload produced.
            if (allSettingKeysFromFile.Count == 0)
            {
                InitSetting();
            }
            // Collects keys that are present but not defined. Each one is removed through
            // DeleteSetting, and each removal writes the file on its own.
            var missingKeys = allSettingKeysFromFile.Where(k => !allDefinedSettingKeys.Contains(k)).ToList();
            foreach (var oldKey in missingKeys)
            {
                DeleteSetting(oldKey);
            }
            // Read again because a deletion can remove more than one key. For example, removing
            // ImageProcessing also drops VisionBox and RpcCamera from the list.
            allSettingKeysFromFile = GetAllSettingKeysFromFile();
            // Defined keys with no section now. For example, with MotionControl null the list
            // holds NewMotionControl, and AddNewSetting then fills it from
            // CreateMotionControlDefaultSetting.
            var newKeys = allDefinedSettingKeys.Where(nk => !allSettingKeysFromFile.Contains(nk)).ToList();

            foreach (var newKey in newKeys)
            {
                AddNewSetting(newKey);
            }
            // Writes even when no key was deleted or added.
            Write2File(_settingFilePath);
        }
        /// <summary>
        /// Keeps the value read from the file. A value the file lacks was already read as its
        /// default, because GetSettings adds the missing elements from the defaults; a stored false
        /// or 0 is the user's value and is kept, even where the default is true or non-zero.
        /// </summary>
        private T CompareValues<T>(T @file, T code)
        {
            return @file;
        }

        /// <summary>
        /// For double arguments this overload wins over the generic one. Like it, it keeps the
        /// value read from the file, so a stored 0 (e.g. an RPC window Left of 0) is kept.
        /// </summary>
        private double CompareValues(double @file, double code)
        {
            return @file;
        }
        /// <summary>
        /// Merges the defaults into the settings read from the file, in place, so fields added to
        /// the defaults reach older files. A missing section is taken whole from code. An existing
        /// section is walked field by field: reference fields are filled only where null, and value
        /// fields go through CompareValues, which keeps a stored zero or false. Value fields the
        /// file lacks were already read as their defaults by GetSettings. Parts of code are
        /// assigned by reference, which is why InitSetting passes a freshly built default tree on
        /// each call. Fields not named here keep whatever the file held, or their default where
        /// the file lacks them.
        /// </summary>
        private void CopyValues(Settings code, Settings file)
        {
            //HRSoft2
            if (file.HRSoft2 == null)
            {
                // A missing HRSoft2, or a missing Common inside it, takes the default object
                // whole. The field-by-field checks in the last branch then run only when both
                // exist.
                file.HRSoft2 = code.HRSoft2;
            }
            else if (file.HRSoft2.Common == null)
            {
                file.HRSoft2.Common = code.HRSoft2.Common;
            }
            else
            {
                // Each of the four connection strings is filled only when it is null. An empty
                // string counts as set and is kept.
                if (file.HRSoft2.Common.DatabaseConnection == null)
                {
                    file.HRSoft2.Common.DatabaseConnection = code.HRSoft2.Common.DatabaseConnection;
                }
                else
                {
                    if (file.HRSoft2.Common.DatabaseConnection.DatabaseServerInstance == null)
                    {
                        file.HRSoft2.Common.DatabaseConnection.DatabaseServerInstance =
                            code.HRSoft2.Common.DatabaseConnection.DatabaseServerInstance;
                    }
                    if (file.HRSoft2.Common.DatabaseConnection.Database == null)
                    {
                        file.HRSoft2.Common.DatabaseConnection.Database = code.HRSoft2.Common.DatabaseConnection.Database;
                    }
                    if (file.HRSoft2.Common.DatabaseConnection.Password == null)
                    {
                        file.HRSoft2.Common.DatabaseConnection.Password = code.HRSoft2.Common.DatabaseConnection.Password;
                    }
                    if (file.HRSoft2.Common.DatabaseConnection.Username == null)
                    {
                        file.HRSoft2.Common.DatabaseConnection.Username = code.HRSoft2.Common.DatabaseConnection.Username;
                    }
                }
                // A missing window position takes the whole default. An existing position keeps
                // all four stored coordinates through the double overload.
                if (file.HRSoft2.Common.RPCWindowPosition == null)
                {
                    file.HRSoft2.Common.RPCWindowPosition = code.HRSoft2.Common.RPCWindowPosition;
                }
                else
                {
                    file.HRSoft2.Common.RPCWindowPosition.Left = CompareValues(file.HRSoft2.Common.RPCWindowPosition.Left, code.HRSoft2.Common.RPCWindowPosition.Left);
                    file.HRSoft2.Common.RPCWindowPosition.Top = CompareValues(file.HRSoft2.Common.RPCWindowPosition.Top, code.HRSoft2.Common.RPCWindowPosition.Top);
                    file.HRSoft2.Common.RPCWindowPosition.Width = CompareValues(file.HRSoft2.Common.RPCWindowPosition.Width, code.HRSoft2.Common.RPCWindowPosition.Width);
                    file.HRSoft2.Common.RPCWindowPosition.Height = CompareValues(file.HRSoft2.Common.RPCWindowPosition.Height, code.HRSoft2.Common.RPCWindowPosition.Height);
                }
                // DeviceType and Language are filled only when null. An empty string read from the
                // file stays as it is.
                if (file.HRSoft2.Common.DeviceType == null)
                {
                    file.HRSoft2.Common.DeviceType = code.HRSoft2.Common.DeviceType;
                }
                if (file.HRSoft2.Common.Language == null)
                {
                    file.HRSoft2.Common.Language = code.HRSoft2.Common.Language;
                }
                // A stored 0 here is kept; only a value the file lacks is read as the default, e.g.
                // PrintStationHeightInMilimeter 5 and MotorContactDriveWayInMilimeter 10.
                file.HRSoft2.Common.MotorContactDriveWayInMilimeter = CompareValues(file.HRSoft2.Common.MotorContactDriveWayInMilimeter, code.HRSoft2.Common.MotorContactDriveWayInMilimeter);
                file.HRSoft2.Common.PrintStationHeightInMilimeter = CompareValues(file.HRSoft2.Common.PrintStationHeightInMilimeter, code.HRSoft2.Common.PrintStationHeightInMilimeter);
                file.HRSoft2.Common.VisionBoxDriveResolutionInMicrometer = CompareValues(file.HRSoft2.Common.VisionBoxDriveResolutionInMicrometer, code.HRSoft2.Common.VisionBoxDriveResolutionInMicrometer);
                // A missing chart list takes the whole default list. Otherwise the stored list is
                // repaired entry by entry against the defaults.
                if (file.HRSoft2.Common.ChartList == null)
                {
                    file.HRSoft2.Common.ChartList = code.HRSoft2.Common.ChartList;
                }
                else
                {
                    // Walks the default charts, not the stored ones. Stored charts whose type is
                    // not among the defaults are never looked at, and they stay in the list.
                    foreach (var item in code.HRSoft2.Common.ChartList)
                    {
                        // Charts are matched by ChartType. When the file holds the same type more
                        // than once, only the first match is repaired and the later copies stay as
                        // they were read.
                        var compItem = file.HRSoft2.Common.ChartList.FirstOrDefault(i => i.ChartType == item.ChartType);
                        if (compItem != null)
                        {
                            // default(Color) has alpha, red, green and blue all zero. Only a fully
                            // transparent black therefore counts as unset and gets the default
                            // colour; an opaque black with alpha 255 is kept.
                            if (compItem.SelectedChartColor == default(Color))
                            {
                                compItem.SelectedChartColor = item.SelectedChartColor;
                            }
                            if (compItem.ChartType == default(PridanexChartType))
                            {
                                compItem.ChartType = item.ChartType;
                            }
                            // A thickness below 0.01 in absolute value counts as unset and gets
                            // the default. For example, a stored 0 or 0.005 becomes 2, while 0.01
                            // or 1.5 is kept.
                            if (Math.Abs(compItem.Thickness - 0) < 0.01)
                            {
                                compItem.Thickness = item.Thickness;
                            }
                        }
                        else
                        {
                            // Adds the default chart object itself, at the end of the stored list.
                            // For example, a file with 14 of the 15 default chart types gets the
                            // missing one appended after the stored ones.
                            file.HRSoft2.Common.ChartList.Add(item);
                        }
                    }
                }
            }
            // systemboard
            if (file.SystemBoard == null)
            {
                // The system board follows the same pattern. A missing section or Common is taken
                // whole, and otherwise each sub-object is either filled when null or walked value
                // by value.
                file.SystemBoard = code.SystemBoard;
            }
            else if (file.SystemBoard.Common == null)
            {
                file.SystemBoard.Common = code.SystemBoard.Common;
            }
            else
            {
                if (file.SystemBoard.Common.Connection == null)
                {
                    file.SystemBoard.Common.Connection = code.SystemBoard.Common.Connection;
                }
                else
                {
                    // The IP is filled only when null. The port keeps its stored number, including
                    // 0.
                    if (file.SystemBoard.Common.Connection.IP == null)
                    {
                        file.SystemBoard.Common.Connection.IP = code.SystemBoard.Common.Connection.IP;
                    }
                    file.SystemBoard.Common.Connection.Port = CompareValues(file.SystemBoard.Common.Connection.Port, code.SystemBoard.Common.Connection.Port);
                }
                // Both simulation flags keep their stored values, so a stored false stays false.
                if (file.SystemBoard.Common.Simulation == null)
                {
                    file.SystemBoard.Common.Simulation = code.SystemBoard.Common.Simulation;
                }
                else
                {
                    file.SystemBoard.Common.Simulation.SolderingOnSystemBoard = CompareValues(file.SystemBoard.Common.Simulation.SolderingOnSystemBoard, code.SystemBoard.Common.Simulation.SolderingOnSystemBoard);
                    file.SystemBoard.Common.Simulation.SystemBoardControl = CompareValues(file.SystemBoard.Common.Simulation.SystemBoardControl, code.SystemBoard.Common.Simulation.SystemBoardControl);
                }
                // All three force sensor values keep their stored numbers. For example, a stored
                // Hysteresis of 0 is not replaced by the default 98.
                if (file.SystemBoard.Common.ForceSensor == null)
                {
                    file.SystemBoard.Common.ForceSensor = code.SystemBoard.Common.ForceSensor;
                }
                else
                {
                    file.SystemBoard.Common.ForceSensor.Hard = CompareValues(file.SystemBoard.Common.ForceSensor.Hard, code.SystemBoard.Common.ForceSensor.Hard);
                    file.SystemBoard.Common.ForceSensor.Hysteresis = CompareValues(file.SystemBoard.Common.ForceSensor.Hysteresis, code.SystemBoard.Common.ForceSensor.Hysteresis);
                    file.SystemBoard.Common.ForceSensor.Sensitive = CompareValues(file.SystemBoard.Common.ForceSensor.Sensitive, code.SystemBoard.Common.ForceSensor.Sensitive);
                }
                // Only the temperature threshold is walked. A missing SmokeExtraction object takes
                // the default object with its threshold of 120.
                if (file.SystemBoard.Common.SmokeExtraction == null)
                {
                    file.SystemBoard.Common.SmokeExtraction = code.SystemBoard.Common.SmokeExtraction;
                }
                else
                {

                    file.SystemBoard.Common.SmokeExtraction.TemperatureThresholdValue = CompareValues(file.SystemBoard.Common.SmokeExtraction.TemperatureThresholdValue, code.SystemBoard.Common.SmokeExtraction.TemperatureThresholdValue);
                }
                // A missing ReduceZVelocity object takes the default distance of 15; an existing
                // one keeps its stored distance.
                if (file.SystemBoard.Common.ReduceZVelocity == null)
                {
                    file.SystemBoard.Common.ReduceZVelocity = code.SystemBoard.Common.ReduceZVelocity;
                }
                else
                {
                    file.SystemBoard.Common.ReduceZVelocity.DistanceToReduceVelocityInMillimeter = CompareValues(file.SystemBoard.Common.ReduceZVelocity.DistanceToReduceVelocityInMillimeter, code.SystemBoard.Common.ReduceZVelocity.DistanceToReduceVelocityInMillimeter);
                }
            }
            //Motion Control
            if (file.MotionControl == null)
            {
                // A missing motion control section or Common takes the default whole, the same
                // objects AddNewSetting would produce for that key.
                file.MotionControl = code.MotionControl;
            }
            else if (file.MotionControl.Common == null)
            {
                file.MotionControl.Common = code.MotionControl.Common;
            }
            else
            {

                // Simulation goes through CompareValues like the other values.
                file.MotionControl.Common.Simulation = CompareValues(file.MotionControl.Common.Simulation, code.MotionControl.Common.Simulation);
                // The motion board connection is handled like the system board one: the IP is
                // filled only when null, and the stored port is kept.
                if (file.MotionControl.Common.Connection == null)
                {
                    file.MotionControl.Common.Connection = code.MotionControl.Common.Connection;
                }
                else
                {
                    if (file.MotionControl.Common.Connection.IP == null)
                    {
                        file.MotionControl.Common.Connection.IP = code.MotionControl.Common.Connection.IP;
                    }
                    file.MotionControl.Common.Connection.Port = CompareValues(file.MotionControl.Common.Connection.Port, code.MotionControl.Common.Connection.Port);
                }
                // A missing Parameters object takes the default whole. Otherwise each of the 24
                // values assigned below keeps what the file held.
                if (file.MotionControl.Common.Parameters == null)
                {
                    file.MotionControl.Common.Parameters = code.MotionControl.Common.Parameters;
                }
                else
                {
                    file.MotionControl.Common.Parameters.HeatingHeadMotorAxisGradient = CompareValues(file.MotionControl.Common.Parameters.HeatingHeadMotorAxisGradient, code.MotionControl.Common.Parameters.HeatingHeadMotorAxisGradient);
                    file.MotionControl.Common.Parameters.HeatingHeadMotorPolepairs = CompareValues(file.MotionControl.Common.Parameters.HeatingHeadMotorPolepairs, code.MotionControl.Common.Parameters.HeatingHeadMotorPolepairs);
                    file.MotionControl.Common.Parameters.HeatingHeadParkPosition = CompareValues(file.MotionControl.Common.Parameters.HeatingHeadParkPosition, code.MotionControl.Common.Parameters.HeatingHeadParkPosition);
                    file.MotionControl.Common.Parameters.HeatingHeadSpeedMax = CompareValues(file.MotionControl.Common.Parameters.HeatingHeadSpeedMax, code.MotionControl.Common.Parameters.HeatingHeadSpeedMax);
                    file.MotionControl.Common.Parameters.HeatingHeadSpeedSlow = CompareValues(file.MotionControl.Common.Parameters.HeatingHeadSpeedSlow, code.MotionControl.Common.Parameters.HeatingHeadSpeedSlow);
                    file.MotionControl.Common.Parameters.MaxPercentagePhase = CompareValues(file.MotionControl.Common.Parameters.MaxPercentagePhase, code.MotionControl.Common.Parameters.MaxPercentagePhase);
                    file.MotionControl.Common.Parameters.MotorMicrosteps = CompareValues(file.MotionControl.Common.Parameters.MotorMicrosteps, code.MotionControl.Common.Parameters.MotorMicrosteps);
                    file.MotionControl.Common.Parameters.PipetteMotorAxisGradient = CompareValues(file.MotionControl.Common.Parameters.PipetteMotorAxisGradient, code.MotionControl.Common.Parameters.PipetteMotorAxisGradient);
                    file.MotionControl.Common.Parameters.PipetteMotorPolepairs = CompareValues(file.MotionControl.Common.Parameters.PipetteMotorPolepairs, code.MotionControl.Common.Parameters.PipetteMotorPolepairs);
                    file.MotionControl.Common.Parameters.PipetteParkPosition = CompareValues(file.MotionControl.Common.Parameters.PipetteParkPosition, code.MotionControl.Common.Parameters.PipetteParkPosition);
                    file.MotionControl.Common.Parameters.PipetteSpeedMax = CompareValues(file.MotionControl.Common.Parameters.PipetteSpeedMax, code.MotionControl.Common.Parameters.PipetteSpeedMax);
                    file.MotionControl.Common.Parameters.PipetteSpeedSlow = CompareValues(file.MotionControl.Common.Parameters.PipetteSpeedSlow, code.MotionControl.Common.Parameters.PipetteSpeedSlow);
                    file.MotionControl.Common.Parameters.PipetteSpeedVerySlow = CompareValues(file.MotionControl.Common.Parameters.PipetteSpeedVerySlow, code.MotionControl.Common.Parameters.PipetteSpeedVerySlow);
                    file.MotionControl.Common.Parameters.StepResolution = CompareValues(file.MotionControl.Common.Parameters.StepResolution, code.MotionControl.Common.Parameters.StepResolution);

                    file.MotionControl.Common.Parameters.AccelerationPipette = CompareValues(file.MotionControl.Common.Parameters.AccelerationPipette, code.MotionControl.Common.Parameters.AccelerationPipette);
                    file.MotionControl.Common.Parameters.AccelerationJerkPipette = CompareValues(file.MotionControl.Common.Parameters.AccelerationJerkPipette, code.MotionControl.Common.Parameters.AccelerationJerkPipette);
                    file.MotionControl.Common.Parameters.DecelerationPipette = CompareValues(file.MotionControl.Common.Parameters.DecelerationPipette, code.MotionControl.Common.Parameters.DecelerationPipette);
                    file.MotionControl.Common.Parameters.DecelerationJerkPipette = CompareValues(file.MotionControl.Common.Parameters.DecelerationJerkPipette, code.MotionControl.Common.Parameters.DecelerationJerkPipette);
                    file.MotionControl.Common.Parameters.QuickStopDecelerationPipette = CompareValues(file.MotionControl.Common.Parameters.QuickStopDecelerationPipette, code.MotionControl.Common.Parameters.QuickStopDecelerationPipette);

                    file.MotionControl.Common.Parameters.AccelerationHeatingHead = CompareValues(file.MotionControl.Common.Parameters.AccelerationHeatingHead, code.MotionControl.Common.Parameters.AccelerationHeatingHead);
                    file.MotionControl.Common.Parameters.AccelerationJerkHeatingHead = CompareValues(file.MotionControl.Common.Parameters.AccelerationJerkHeatingHead, code.MotionControl.Common.Parameters.AccelerationJerkHeatingHead);
                    file.MotionControl.Common.Parameters.DecelerationHeatingHead = CompareValues(file.MotionControl.Common.Parameters.DecelerationHeatingHead, code.MotionControl.Common.Parameters.DecelerationHeatingHead);
                    file.MotionControl.Common.Parameters.DecelerationJerkHeatingHead = CompareValues(file.MotionControl.Common.Parameters.DecelerationJerkHeatingHead, code.MotionControl.Common.Parameters.DecelerationJerkHeatingHead);
                    file.MotionControl.Common.Parameters.QuickStopDecelerationHeatingHead = CompareValues(file.MotionControl.Common.Parameters.QuickStopDecelerationHeatingHead, code.MotionControl.Common.Parameters.QuickStopDecelerationHeatingHead);
                }
            }
            //ImageProcessing
            if (file.ImageProcessing == null)
            {
                // A missing ImageProcessing section takes both default cameras at once, and
                // neither camera is walked further.
                file.ImageProcessing = code.ImageProcessing;
            }
            else
            {
                //RPCCamera
                if (file.ImageProcessing.RPCCamera == null)
                {
                    file.ImageProcessing.RPCCamera = code.ImageProcessing.RPCCamera;
                }
                else if (file.ImageProcessing.RPCCamera.Common == null)
                {
                    file.ImageProcessing.RPCCamera.Common = code.ImageProcessing.RPCCamera.Common;
                }
                else
                {
                    // Filled only when null, so a stored empty camera name is kept.
                    if (file.ImageProcessing.RPCCamera.Common.CameraName == null)
                    {
                        file.ImageProcessing.RPCCamera.Common.CameraName = code.ImageProcessing.RPCCamera.Common.CameraName;
                    }
                    if (file.ImageProcessing.RPCCamera.Common.Flip == null)
                    {
                        file.ImageProcessing.RPCCamera.Common.Flip = code.ImageProcessing.RPCCamera.Common.Flip;
                    }
                    else
                    {
                        file.ImageProcessing.RPCCamera.Common.Flip.Horizontal = CompareValues(file.ImageProcessing.RPCCamera.Common.Flip.Horizontal, code.ImageProcessing.RPCCamera.Common.Flip.Horizontal);
                        file.ImageProcessing.RPCCamera.Common.Flip.Vertical = CompareValues(file.ImageProcessing.RPCCamera.Common.Flip.Vertical, code.ImageProcessing.RPCCamera.Common.Flip.Vertical);
                    }
                    if (file.ImageProcessing.RPCCamera.Common.FrameRate == null)
                    {
                        file.ImageProcessing.RPCCamera.Common.FrameRate = code.ImageProcessing.RPCCamera.Common.FrameRate;
                    }
                    else
                    {
                        file.ImageProcessing.RPCCamera.Common.FrameRate.MultiCam = CompareValues(file.ImageProcessing.RPCCamera.Common.FrameRate.MultiCam, code.ImageProcessing.RPCCamera.Common.FrameRate.MultiCam);
                        file.ImageProcessing.RPCCamera.Common.FrameRate.SingleCam = CompareValues(file.ImageProcessing.RPCCamera.Common.FrameRate.SingleCam, code.ImageProcessing.RPCCamera.Common.FrameRate.SingleCam);
                    }
                    if (file.ImageProcessing.RPCCamera.Common.WhiteBalance == null)
                    {
                        file.ImageProcessing.RPCCamera.Common.WhiteBalance = code.ImageProcessing.RPCCamera.Common.WhiteBalance;
                    }
                    else
                    {
                        file.ImageProcessing.RPCCamera.Common.WhiteBalance.Auto = CompareValues(file.ImageProcessing.RPCCamera.Common.WhiteBalance.Auto, code.ImageProcessing.RPCCamera.Common.WhiteBalance.Auto);
                        file.ImageProcessing.RPCCamera.Common.WhiteBalance.Blue = CompareValues(file.ImageProcessing.RPCCamera.Common.WhiteBalance.Blue, code.ImageProcessing.RPCCamera.Common.WhiteBalance.Blue);
                        file.ImageProcessing.RPCCamera.Common.WhiteBalance.Red = CompareValues(file.ImageProcessing.RPCCamera.Common.WhiteBalance.Red, code.ImageProcessing.RPCCamera.Common.WhiteBalance.Red);
                        file.ImageProcessing.RPCCamera.Common.WhiteBalance.Green = CompareValues(file.ImageProcessing.RPCCamera.Common.WhiteBalance.Green, code.ImageProcessing.RPCCamera.Common.WhiteBalance.Green);
                    }
                }

                // Unlike the RPC camera, an existing VisionBox has Common, Comparator and LiveMode
                // checked one after another. A missing part is taken whole, and the others are
                // still walked.
                if (file.ImageProcessing.VisionBox == null)
                {
                    file.ImageProcessing.VisionBox = code.ImageProcessing.VisionBox;
                }
                else
                {
                    if (file.ImageProcessing.VisionBox.Common == null)
                    {
                        file.ImageProcessing.VisionBox.Common = code.ImageProcessing.VisionBox.Common;
                    }
                    else
                    {
                        // Camera name and video format are filled only when null.
                        if (file.ImageProcessing.VisionBox.Common.CameraName == null)
                        {
                            file.ImageProcessing.VisionBox.Common.CameraName = code.ImageProcessing.VisionBox.Common.CameraName;
                        }
                        if (file.ImageProcessing.VisionBox.Common.Flip == null)
                        {
                            file.ImageProcessing.VisionBox.Common.Flip = code.ImageProcessing.VisionBox.Common.Flip;
                        }
                        else
                        {
                            file.ImageProcessing.VisionBox.Common.Flip.Horizontal = CompareValues(file.ImageProcessing.VisionBox.Common.Flip.Horizontal, code.ImageProcessing.VisionBox.Common.Flip.Horizontal);
                            file.ImageProcessing.VisionBox.Common.Flip.Vertical = CompareValues(file.ImageProcessing.VisionBox.Common.Flip.Vertical, code.ImageProcessing.VisionBox.Common.Flip.Vertical);
                        }
                        // Any Tele stored under Common is cleared, whatever it held, to match the
                        // default tree where Common.Tele and Common.WideAngle are null. The
                        // exposure values that are kept live under Comparator and LiveMode
                        // instead.
                        if (file.ImageProcessing.VisionBox.Common.Tele != null)
                        {
                            file.ImageProcessing.VisionBox.Common.Tele = null;
                        }
                        if (file.ImageProcessing.VisionBox.Common.VideoFormat == null)
                        {
                            file.ImageProcessing.VisionBox.Common.VideoFormat = code.ImageProcessing.VisionBox.Common.VideoFormat;
                        }

                        if (file.ImageProcessing.VisionBox.Common.Simulation == null)
                        {
                            file.ImageProcessing.VisionBox.Common.Simulation = code.ImageProcessing.VisionBox.Common.Simulation;
                        }
                        else
                        {
                            // The image folder is filled only when null. The four values after it
                            // keep what the file held, including ImagesPerSecond as a double.
                            if (file.ImageProcessing.VisionBox.Common.Simulation.InputImageFolder == null)
                            {
                                file.ImageProcessing.VisionBox.Common.Simulation.InputImageFolder = code.ImageProcessing.VisionBox.Common.Simulation.InputImageFolder;
                            }
                            file.ImageProcessing.VisionBox.Common.Simulation.CyclicEvaluation = CompareValues(file.ImageProcessing.VisionBox.Common.Simulation.CyclicEvaluation, code.ImageProcessing.VisionBox.Common.Simulation.CyclicEvaluation);
                            file.ImageProcessing.VisionBox.Common.Simulation.ImageProcessingControlSimulation = CompareValues(file.ImageProcessing.VisionBox.Common.Simulation.ImageProcessingControlSimulation, code.ImageProcessing.VisionBox.Common.Simulation.ImageProcessingControlSimulation);
                            file.ImageProcessing.VisionBox.Common.Simulation.ImagesPerSecond = CompareValues(file.ImageProcessing.VisionBox.Common.Simulation.ImagesPerSecond, code.ImageProcessing.VisionBox.Common.Simulation.ImagesPerSecond);
                            file.ImageProcessing.VisionBox.Common.Simulation.OverrideCameraInput = CompareValues(file.ImageProcessing.VisionBox.Common.Simulation.OverrideCameraInput, code.ImageProcessing.VisionBox.Common.Simulation.OverrideCameraInput);
                        }
                        // Only Red and Green are walked, because LightIntensity in the default
                        // tree sets only these two.
                        if (file.ImageProcessing.VisionBox.Common.LightIntensity == null)
                        {
                            file.ImageProcessing.VisionBox.Common.LightIntensity = code.ImageProcessing.VisionBox.Common.LightIntensity;
                        }
                        else
                        {
                            file.ImageProcessing.VisionBox.Common.LightIntensity.Red = CompareValues(file.ImageProcessing.VisionBox.Common.LightIntensity.Red, code.ImageProcessing.VisionBox.Common.LightIntensity.Red);
                            file.ImageProcessing.VisionBox.Common.LightIntensity.Green = CompareValues(file.ImageProcessing.VisionBox.Common.LightIntensity.Green, code.ImageProcessing.VisionBox.Common.LightIntensity.Green);
                        }
                        // As with Tele, a stored WideAngle under Common is dropped. The next write
                        // stores Common with WideAngle set to null.
                        if (file.ImageProcessing.VisionBox.Common.WideAngle != null)
                        {
                            file.ImageProcessing.VisionBox.Common.WideAngle = null;
                        }
                    }

                    // The comparator is walked in three parts: Common with its white balance, then
                    // the Tele exposure, then the WideAngle exposure. Each part is taken whole
                    // from the defaults when it is null.
                    if (file.ImageProcessing.VisionBox.Comparator == null)
                    {
                        file.ImageProcessing.VisionBox.Comparator = code.ImageProcessing.VisionBox.Comparator;
                    }
                    else
                    {
                        if (file.ImageProcessing.VisionBox.Comparator.Common == null)
                        {
                            file.ImageProcessing.VisionBox.Comparator.Common = code.ImageProcessing.VisionBox.Comparator.Common;
                        }
                        else
                        {
                            if (file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance == null)
                            {
                                file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance = code.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance;
                            }
                            else
                            {
                                file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Auto = CompareValues(file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Auto, code.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Auto);
                                file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Blue = CompareValues(file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Blue, code.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Blue);
                                file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Red = CompareValues(file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Red, code.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Red);
                                file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Green = CompareValues(file.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Green, code.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Green);
                            }
                            // The two auto flags and the three numbers keep their stored values,
                            // so a stored Gain or Brightness of 0 stays 0.
                            file.ImageProcessing.VisionBox.Comparator.Common.AutoExposure = CompareValues(file.ImageProcessing.VisionBox.Comparator.Common.AutoExposure, code.ImageProcessing.VisionBox.Comparator.Common.AutoExposure);
                            file.ImageProcessing.VisionBox.Comparator.Common.AutoGain = CompareValues(file.ImageProcessing.VisionBox.Comparator.Common.AutoGain, code.ImageProcessing.VisionBox.Comparator.Common.AutoGain);
                            file.ImageProcessing.VisionBox.Comparator.Common.Brightness = CompareValues(file.ImageProcessing.VisionBox.Comparator.Common.Brightness, code.ImageProcessing.VisionBox.Comparator.Common.Brightness);
                            file.ImageProcessing.VisionBox.Comparator.Common.Framerate = CompareValues(file.ImageProcessing.VisionBox.Comparator.Common.Framerate, code.ImageProcessing.VisionBox.Comparator.Common.Framerate);
                            file.ImageProcessing.VisionBox.Comparator.Common.Gain = CompareValues(file.ImageProcessing.VisionBox.Comparator.Common.Gain, code.ImageProcessing.VisionBox.Comparator.Common.Gain);
                        }

                        if (file.ImageProcessing.VisionBox.Comparator.Tele == null)
                        {
                            file.ImageProcessing.VisionBox.Comparator.Tele = code.ImageProcessing.VisionBox.Comparator.Tele;
                        }
                        else
                        {
                            ((WideAngleExposure)file.ImageProcessing.VisionBox.Comparator.Tele).Exposure = CompareValues(((WideAngleExposure)file.ImageProcessing.VisionBox.Comparator.Tele).Exposure, ((WideAngleExposure)code.ImageProcessing.VisionBox.Comparator.Tele).Exposure);
                        }
                        // A missing WideAngle takes the default exposure object whole; an existing
                        // one keeps its stored exposure.
                        if (file.ImageProcessing.VisionBox.Comparator.WideAngle == null)
                        {
                            file.ImageProcessing.VisionBox.Comparator.WideAngle = code.ImageProcessing.VisionBox.Comparator.WideAngle;
                        }
                        else
                        {
                            file.ImageProcessing.VisionBox.Comparator.WideAngle.Exposure = CompareValues(file.ImageProcessing.VisionBox.Comparator.WideAngle.Exposure, code.ImageProcessing.VisionBox.Comparator.WideAngle.Exposure);
                        }
                    }

                    // Live mode mirrors the comparator. Its Common also carries a FrameRate and a
                    // Contrast, which the comparator does not have.
                    if (file.ImageProcessing.VisionBox.LiveMode == null)
                    {
                        file.ImageProcessing.VisionBox.LiveMode = code.ImageProcessing.VisionBox.LiveMode;
                    }
                    else
                    {
                        if (file.ImageProcessing.VisionBox.LiveMode.Common == null)
                        {
                            file.ImageProcessing.VisionBox.LiveMode.Common = code.ImageProcessing.VisionBox.LiveMode.Common;
                        }
                        else
                        {

                            if (file.ImageProcessing.VisionBox.LiveMode.Common.FrameRate == null)
                            {
                                file.ImageProcessing.VisionBox.LiveMode.Common.FrameRate = code.ImageProcessing.VisionBox.LiveMode.Common.FrameRate;
                            }
                            else
                            {
                                // Both frame rates keep the stored numbers. For example, a stored
                                // MultiCam of 0 is not replaced by the default 2.
                                file.ImageProcessing.VisionBox.LiveMode.Common.FrameRate.MultiCam = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.FrameRate.MultiCam, code.ImageProcessing.VisionBox.LiveMode.Common.FrameRate.MultiCam);
                                file.ImageProcessing.VisionBox.LiveMode.Common.FrameRate.SingleCam = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.FrameRate.SingleCam, code.ImageProcessing.VisionBox.LiveMode.Common.FrameRate.SingleCam);
                            }

                            if (file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance == null)
                            {
                                file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance = code.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance;
                            }
                            else
                            {
                                file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Auto = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Auto, code.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Auto);
                                file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Blue = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Blue, code.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Blue);
                                file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Green = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Green, code.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Green);
                                file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Red = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Red, code.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Red);
                            }

                            file.ImageProcessing.VisionBox.LiveMode.Common.AutoExposure = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.AutoExposure, code.ImageProcessing.VisionBox.LiveMode.Common.AutoExposure);
                            file.ImageProcessing.VisionBox.LiveMode.Common.AutoGain = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.AutoGain, code.ImageProcessing.VisionBox.LiveMode.Common.AutoGain);
                            file.ImageProcessing.VisionBox.LiveMode.Common.Brightness = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.Brightness, code.ImageProcessing.VisionBox.LiveMode.Common.Brightness);
                            file.ImageProcessing.VisionBox.LiveMode.Common.Contrast = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.Contrast, code.ImageProcessing.VisionBox.LiveMode.Common.Contrast);
                            file.ImageProcessing.VisionBox.LiveMode.Common.Gain = CompareValues(file.ImageProcessing.VisionBox.LiveMode.Common.Gain, code.ImageProcessing.VisionBox.LiveMode.Common.Gain);
                        }
                        if (file.ImageProcessing.VisionBox.LiveMode.Tele == null)
                        {
                            file.ImageProcessing.VisionBox.LiveMode.Tele = code.ImageProcessing.VisionBox.LiveMode.Tele;
                        }
                        else
                        {
                            ((WideAngleExposure)file.ImageProcessing.VisionBox.LiveMode.Tele).Exposure = CompareValues(((WideAngleExposure)file.ImageProcessing.VisionBox.LiveMode.Tele).Exposure, ((WideAngleExposure)code.ImageProcessing.VisionBox.LiveMode.Tele).Exposure);
                        }
                        // Same handling as the comparator's WideAngle: taken whole when null,
                        // otherwise the stored exposure is kept.
                        if (file.ImageProcessing.VisionBox.LiveMode.WideAngle == null)
                        {
                            file.ImageProcessing.VisionBox.LiveMode.WideAngle = code.ImageProcessing.VisionBox.LiveMode.WideAngle;
                        }
                        else
                        {
                            file.ImageProcessing.VisionBox.LiveMode.WideAngle.Exposure = CompareValues(file.ImageProcessing.VisionBox.LiveMode.WideAngle.Exposure, code.ImageProcessing.VisionBox.LiveMode.WideAngle.Exposure);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Builds a new HRSoft2 default graph on each call, so objects that CopyValues hands to the
        /// loaded tree are not shared with any other tree. The chart list holds 15 entries, each
        /// with a different ChartType and all with Thickness 2. Five are shown at first:
        /// HeatingHeadTemperature, PipetteTemperature, WindingTemperature, ZSwitch and
        /// PipetteForce. TimezoneGainUnit is set here but not checked in CopyValues, so older files
        /// get it only through GetSettings.
        /// </summary>
        private HRSoft2 CreateDefaultHRsoft2Setting()
        {
            return new HRSoft2
            {
                Common = new HRSoft2CommonValues
                {
                    Language = "en-US",
                    TimezoneGainUnit = "K/s",
                    DeviceType = "HR550",
                    PrintStationHeightInMilimeter = 5,
                    MotorContactDriveWayInMilimeter = 10,
                    VisionBoxDriveResolutionInMicrometer = 100,
                    DatabaseConnection = new Common.Others.Settings.HRSoft2.DatabaseConnection
                    {
                        DatabaseServerInstance = @"localhost\SQLSERVERHR550",
                        Database = "PridanexHRSoft",
                        Username = "sa",
                        Password = "<database-password>"
                    },
                    RPCWindowPosition = new Common.Others.Settings.HRSoft2.RPCWindowPosition
                    {
                        Left = 200,
                        Top = 200,
                        Height = 600,
                        Width = 920
                    },

                    ChartList = new List<PridanexChart>
                    {
                        new PridanexChart{ChartType = PridanexChartType.HeatingHeadTemperature,Show = true,SelectedChartColor = Colors.Red,Thickness=2},
                        new PridanexChart{ChartType =PridanexChartType.PipetteTemperature,Show = true,SelectedChartColor = Colors.Yellow,Thickness=2},
                        new PridanexChart{ChartType =PridanexChartType.WindingTemperature,Show = true,SelectedChartColor = Color.FromArgb(255, 32, 130, 186),Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.SensorAT1,Show =false,SelectedChartColor = Colors.Olive,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.SensorAT2,Show =false,SelectedChartColor = Colors.Orchid,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.SensorAT3,Show =false,SelectedChartColor = Colors.PaleGreen,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.SensorAT4,Show =false,SelectedChartColor = Colors.Cyan,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.SensorAT5,Show =false,SelectedChartColor = Colors.PaleTurquoise,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.SensorRT1,Show =false,SelectedChartColor = Colors.Lime,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.SensorRT2,Show =false,SelectedChartColor = Colors.DarkMagenta,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.SensorRT3,Show =false,SelectedChartColor = Colors.LightPink,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.SensorRT4,Show =false,SelectedChartColor = Colors.Orange,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.ZSwitch,Show =true,SelectedChartColor = Colors.Cyan,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.TSwitch,Show =false,SelectedChartColor = Colors.Brown,Thickness=2},
                        new PridanexChart{ChartType = PridanexChartType.PipetteForce,Show =true,SelectedChartColor = Colors.DarkGreen,Thickness=2}
                    }
                }
            };
        }
        /// <summary>
        /// Builds the RPC camera defaults. All members sit in Common; there are no Comparator or
        /// LiveMode parts as in the vision box. Flip is off in both directions, and the white
        /// balance is manual with fixed red, green and blue values.
        /// </summary>
        private RPCCamera CreateDefaultRPCcameraSetting()
        {
            return new RPCCamera
            {
                Common = new RPCCameraCommonValues
                {
                    CameraName = "DFK 33GX236 [RPCCamera]",
                    Brightness = 60,
                    Gain = 15.1,
                    AutoGain = false,
                    AutoExposure = true,
                    Contrast = 0,
                    Exposure = 0.0333,
                    VideoFormat = "RGB32 (1920x1200)",

                    FrameRate = new FrameRate
                    {
                        SingleCam = 15,
                        MultiCam = 10
                    },
                    Flip = new Flip
                    {
                        Horizontal = false,
                        Vertical = false
                    },
                    WhiteBalance = new WhiteBalance
                    {
                        Auto = false,
                        Red = 104,
                        Green = 64,
                        Blue = 114
                    }
                }
            };
        }
        /// <summary>
        /// Builds a complete default tree, used for new files, for resets and as the merge source
        /// in GetSettings and CopyValues.
        /// </summary>
        private Settings CreateDefaultSettingFile()
        {
            // Both cameras sit under one ImageProcessing. That is the nesting the VisionBox and
            // RpcCamera keys follow in GetSetting, SaveSetting and DeleteSetting.
            return new Settings
            {
                HRSoft2 = CreateDefaultHRsoft2Setting(),
                SystemBoard = CreateSystemBoardDefaultSetting(),
                MotionControl = CreateMotionControlDefaultSetting(),
                ImageProcessing = new ImageProcessing
                {
                    VisionBox = CreateDefaultVisionBoxSetting(),
                    RPCCamera = CreateDefaultRPCcameraSetting()
                }
            };
        }
        /// <summary>
        /// Builds the vision box defaults. Common leaves Tele and WideAngle null, which CopyValues
        /// enforces on loaded files. Exposures are set per mode instead, in Comparator and in
        /// LiveMode, each with a WideAngle and a Tele value. Unlike the RPC camera, Flip is
        /// horizontal by default.
        /// </summary>
        private VisionBox CreateDefaultVisionBoxSetting()
        {
            return new VisionBox
            {
                Common = new VisionBoxCommonValues
                {
                    CameraName = "DFM 25GP031-ML [VisionBox]",
                    Contrast = 0,
                    VideoFormat = "RGB32 (2592x1944)",
                    Flip = new Flip { Horizontal = true, Vertical = false },
                    Tele = null,
                    WideAngle = null,
                    Simulation = new VisionBoxSimulation
                    {
                        ImageProcessingControlSimulation = false,
                        CyclicEvaluation = true,
                        OverrideCameraInput = true,
                        ImagesPerSecond = 0.5,
                        InputImageFolder = @"C:\Users\operator\Pictures\Images\Temp"
                    },
                    LightIntensity = new LightIntensity
                    {
                        Red = 90,
                        Green = 90
                    }
                },
                Comparator = new Comparator
                {
                    Common = new ComparatorCommonValues
                    {
                        Framerate = 15,
                        Brightness = 0,
                        WhiteBalance = new WhiteBalance
                        {
                            Auto = false,
                            Red = 250,
                            Green = 120,
                            Blue = 100
                        },
                        Gain = 0,
                        AutoGain = false,
                        AutoExposure = false
                    },
                    WideAngle = new WideAngleExposure { Exposure = 0.02 },
                    Tele = new TeleExposure { Exposure = 0.04 }
                },
                LiveMode = new LiveMode
                {
                    Common = new CommonValuesLiveMode
                    {
                        Contrast = 0,
                        Brightness = 0,
                        WhiteBalance = new WhiteBalance
                        {
                            Auto = false,
                            Red = 250,
                            Green = 120,
                            Blue = 100
                        },
                        Gain = 0,
                        AutoGain = false,
                        AutoExposure = false,
                        FrameRate = new FrameRate
                        {
                            SingleCam = 15,
                            MultiCam = 2
                        }
                    },
                    WideAngle = new WideAngleExposure { Exposure = 0.02 },
                    Tele = new TeleExposure { Exposure = 0.04 }
                }
            };
        }
        
        /// <summary>
        /// Builds the motion control defaults. Used for every new default tree and by AddNewSetting
        /// when the NewMotionControl section is missing. Simulation starts false, and every
        /// parameter is a fixed literal with nothing derived from another value.
        /// </summary>
        private MotionControl CreateMotionControlDefaultSetting()
        {
            return new MotionControl
            {
                Common = new MotionControlCommonValues
                {
                    Simulation = false,
                    Connection = new BoardConnection
                    {
                        IP = "169.254.10.10",
                        Port = 4711
                    },
                    Parameters = new Parameters
                    {
                        PipetteSpeedMax = 400000,
                        HeatingHeadSpeedMax = 400000,
                        HeatingHeadSpeedSlow = 50000,
                        PipetteSpeedSlow = 50000,
                        PipetteSpeedVerySlow = 15360,
                        PipetteParkPosition = 1000,
                        HeatingHeadParkPosition = -10000,
                        HeatingHeadMotorPolepairs = 200,
                        PipetteMotorPolepairs = 200,
                        HeatingHeadMotorAxisGradient = 3.927,
                        PipetteMotorAxisGradient = 2,
                        StepResolution = 32,
                        MaxPercentagePhase = 85,
                        MotorMicrosteps = 256,
                        AccelerationPipette = 1000000,
                        AccelerationJerkPipette = 1000000,
                        DecelerationPipette = 1000000,
                        DecelerationJerkPipette = 1000000,
                        QuickStopDecelerationPipette = 1000000,
                        AccelerationHeatingHead = 1000000,
                        AccelerationJerkHeatingHead = 1000000,
                        DecelerationHeatingHead = 1000000,
                        DecelerationJerkHeatingHead = 1000000,
                        QuickStopDecelerationHeatingHead = 1000000
                    }
                }
            };
        }
        /// <summary>
        /// Builds the system board defaults. Both simulation flags start false, and the force
        /// sensor's Sensitive value is below its Hard value (785 against 2000).
        /// </summary>
        private SystemBoard CreateSystemBoardDefaultSetting()
        {
            return new SystemBoard
            {
                Common = new SystemBoardCommonValues
                {
                    Connection = new BoardConnection
                    {
                        IP = "169.254.10.50",
                        Port = 4660
                    },
                    ForceSensor = new ForceSensor
                    {
                        Sensitive = 785,
                        Hard = 2000,
                        Hysteresis = 98
                    },
                    Simulation = new SystemBoardSimulation
                    {
                        SystemBoardControl = false,
                        SolderingOnSystemBoard = false
                    },
                    SmokeExtraction = new SmokeExtraction
                    {
                        TemperatureThresholdValue = 120
                    },
                    ReduceZVelocity = new ReduceZVelocity
                    {
                        DistanceToReduceVelocityInMillimeter = 15
                    },
                    
                }
            };
        }

        /// <summary>
        /// One key for each section the public methods can reach. GetSetting, SaveSetting and
        /// DeleteSetting each handle exactly these six keys.
        /// </summary>
        private List<string> GetAllDefinedSettingKeys()
        {
            return new List<string>
            { SettingsKeys.ImageProcessing,
                SettingsKeys.VisionBox,
                SettingsKeys.RpcCamera,
                SettingsKeys.HrSoft2,
                SettingsKeys.NewMotionControl,
                SettingsKeys.SystemBoard,
            };
        }
        /// <summary>
        /// Reports a key for each non-null section of the in-memory tree, in the same order as the
        /// defined keys.
        /// </summary>
        private List<string> GetAllSettingKeysFromFile()
        {
            var settingKeys = new List<string>();
            if (_settings == null)
            {
                // Returns null rather than an empty list when no tree is loaded. An empty list
                // means a tree whose sections are all null.
                return null;
            }
            if (_settings.ImageProcessing != null)
            {
                settingKeys.Add(SettingsKeys.ImageProcessing);
            }
            // VisionBox and RpcCamera are reported only under a non-null ImageProcessing. With
            // ImageProcessing null, none of the three image keys appears.
            if (_settings.ImageProcessing?.VisionBox != null)
            {
                settingKeys.Add(SettingsKeys.VisionBox);
            }
           if (_settings.ImageProcessing?.RPCCamera != null)
            {
                settingKeys.Add(SettingsKeys.RpcCamera);
            }
            if (_settings.HRSoft2 != null)
            {
                settingKeys.Add(SettingsKeys.HrSoft2);
            }
            if (_settings.MotionControl != null)
            {
                settingKeys.Add(SettingsKeys.NewMotionControl);
            }
            if (_settings.SystemBoard != null)
            {
                settingKeys.Add(SettingsKeys.SystemBoard);
            }
            return settingKeys;
        }
        private string GetSettingPath()
        {
            // CommonApplicationData is the machine-wide folder shared by all users, not a per-user
            // one.
            var applicationFolderInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            // Built with forward slashes on top of the resolved folder. Windows accepts them, and
            // DirectoryInfo resolves the result to a full path.
            var settingFolderPath = applicationFolderInfo.FullName + @"/Pridanex GmbH/HRSoft 2/";
            var settingFolder = new DirectoryInfo(settingFolderPath);
            // Create also makes any missing parent folders in the path.
            if (!settingFolder.Exists)
            {
                // Only IOException is caught here. The path is returned even when the folder could
                // not be made, so the failure shows up again when InitSetting creates or opens the
                // file.
                try
                {
                    settingFolder.Create();
                }
                catch (IOException e)
                {
                    if (Logger.IsWarnEnabled) Logger.Warn("IOException occurs in GetSettingPath method", e);
                }
            }
            // The file name is fixed, so every instance of this class reads and writes the same
            // file.
            return settingFolder.FullName + "/PridanexSetting.xml";
        }
        /// <summary>
        /// The file is loaded into an XmlDocument first, so malformed XML fails here with
        /// XmlException. A well-formed file that doesn't fit Settings fails in Deserialize with
        /// InvalidOperationException. InitSetting turns both into the reset prompt.
        /// </summary>
        private Settings GetSettings(string filePath)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("Reading settings from file......");
            // With XmlResolver null, no external DTD or entity is fetched while the file is
            // loaded.
            var file = new XmlDocument { XmlResolver = null };
            file.Load(filePath);
            // Elements the file lacks are taken from the defaults, so only an absent value is read
            // as its default; a stored false or 0 stays as it is.
            var defaults = new XmlDocument();
            using (var memoryStream = new MemoryStream())
            {
                // The defaults are serialized by the same XmlSerializer type that reads the file.
                // Both documents therefore use the same element names and nesting, which
                // AddMissingElements relies on when it matches them by name.
                XmlSerializer.FromTypes(new[] { typeof(Settings) })[0].Serialize(memoryStream, CreateDefaultSettingFile());
                // Rewound so that Load reads the serialized defaults from the start of the stream.
                memoryStream.Position = 0;
                defaults.Load(memoryStream);
            }
            // Changes only the loaded document in memory. The file on disk gets the added elements
            // when InitSetting writes the merged tree back.
            AddMissingElements(defaults.DocumentElement, file.DocumentElement);
            Settings settings;
            // Deserializes from the merged document's text, not from the file. Elements added from
            // the defaults are therefore part of what is read.
            using (var stringReader = new StringReader(file.OuterXml))
            {
                var serializer = XmlSerializer.FromTypes(new[] { typeof(Settings) })[0];
                using (XmlReader reader = new XmlTextReader(stringReader) { XmlResolver = null })
                {
                    // Throws InvalidOperationException when the merged XML does not fit Settings;
                    // InitSetting catches that and offers the reset.
                    settings = (Settings)serializer.Deserialize(reader);
                    reader.Close();
                }
                stringReader.Close();
            }
            return settings;
        }
        /// <summary>
        /// Adds to the file element each child element of the defaults element that it lacks, and
        /// walks on into the children both hold. Repeated elements, the chart list items, are left
        /// to CopyValues, which matches them by ChartType.
        /// </summary>
        private static void AddMissingElements(XmlElement code, XmlElement file)
        {
            // Takes child elements only. Text nodes, comments and attributes are ignored, so
            // anything stored as an attribute is never filled in here.
            var codeChildren = code.ChildNodes.OfType<XmlElement>().ToList();
            // A default child counts only when no sibling shares its name. A list element that
            // appears once is still walked, while its repeated entries are skipped.
            foreach (var codeChild in codeChildren.Where(c => codeChildren.Count(o => o.Name == c.Name) == 1))
            {
                // The indexer returns the first child element with that name. A duplicated element
                // in the file is therefore compared through its first copy only.
                var fileChild = file[codeChild.Name];
                if (fileChild == null)
                {
                    // ImportNode with deep set to true copies the whole default subtree into the
                    // file's document, and AppendChild places it after the existing children.
                    // Elements that the file has and the defaults lack are never removed.
                    file.AppendChild(file.OwnerDocument.ImportNode(codeChild, true));
                }
                else
                {
                    // Recurses only where both sides have the element. A whole missing branch is
                    // covered by the single import above.
                    AddMissingElements(codeChild, fileChild);
                }
            }
        }
        private void InitSetting()
        {
            // Without a file, a fresh default tree is written. With a file, it is read, merged and
            // written back.
            if (!File.Exists(_settingFilePath))
            {
                // The empty file is created and its handle released at once, so Write2File can
                // open the path. If that write then fails with a ConfigurationException, the empty
                // file stays behind. The next load reads it as XML with no root element, which
                // fails with an XmlException and leads to the reset prompt.
                using (File.Create(_settingFilePath)) { }
                _settings = CreateDefaultSettingFile();
                Write2File(_settingFilePath);
            }
            else
            {
                try
                {
                    // Reads the file and fills in the elements it lacks from the defaults, at XML
                    // level.
                    _settings = GetSettings(_settingFilePath);
                    var defaultSettings = CreateDefaultSettingFile();
                    // The defaults are passed as code and the loaded tree as file. Loaded values
                    // therefore win, and the defaults only fill what is still null, plus a few
                    // chart fields.
                    CopyValues(defaultSettings, _settings);
                    // Writes the merged tree back, so the file itself now holds every filled-in
                    // element and value.
                    Write2File(_settingFilePath);
                }
                catch (Exception e) when (e is XmlException || e is InvalidOperationException)
                {
                    // Without a dialog service, _settings keeps its previous value, which is null
                    // on the first call, and only the warning below is logged.
                    if (_dialogService != null)
                    {
                        // When the prompt is confirmed, the unreadable file is overwritten with a
                        // fresh default tree. Otherwise the shutdown event is published and the
                        // application is asked to shut down.
                        if (_dialogService.ShowConfirmationViewModel("SettingsFileIsNotvalid",
                            "SettingsFileIsNotvalidMessageKey", "Yes", "Cancel"))
                        {
                            _settings = CreateDefaultSettingFile();
                            Write2File(_settingFilePath);
                        }
                        else
                        {
                            _eventAggregator.Publish(new ApplicationShutDownEvent());
                            Application.Current.Shutdown();
                        }
                    }
                    // Logged in all three cases: reset, shutdown, or no dialog service.
                    if (Logger.IsWarnEnabled) Logger.Warn("XmlException occurs in InitSetting method.", e);
                }
                catch (ConfigurationException e)
                {
                    // The defaults are set in memory only. Nothing is written here, so the file
                    // keeps its content until the next write.
                    _settings = CreateDefaultSettingFile();
                    if (Logger.IsWarnEnabled) Logger.Warn("ConfigurationException occurs in InitSetting method.", e);
                }
            }
        }

        private void Write2File(string filePath)
        {
            try
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Writing settings to file......");

                // With no tree loaded, nothing is written and the existing file stays as it is.
                if (_settings == null)
                {
                    return;
                }
                // Serializes into memory first and loads the result into an XmlDocument. The file
                // is opened only by Save, after serialization has finished, so a Serialize that
                // throws leaves the old file unchanged.
                var writer = new XmlDocument();
                var serializer = XmlSerializer.FromTypes(new[] { typeof(Settings) })[0];
                using (var memoryStream = new MemoryStream())
                {
                    serializer.Serialize(memoryStream, _settings);
                    memoryStream.Position = 0;
                    writer.Load(memoryStream);
                    // Save replaces the whole file with the current tree. Sections that are null
                    // in the tree are not kept from the old file.
                    writer.Save(filePath);
                    memoryStream.Flush();
                    memoryStream.Close();
                }
            }
            catch (ConfigurationException e)
            {
                // Only ConfigurationException is caught and logged. Other exceptions, such as a
                // serialization or IO failure, reach the caller, which may be the constructor.
                if (Logger.IsWarnEnabled) Logger.Warn("ConfigurationException occurs in Write2File method.", e);
            }
        }
    }

}
