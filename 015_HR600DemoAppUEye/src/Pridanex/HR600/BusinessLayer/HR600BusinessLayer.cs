    /*
     * Acts as a single front object that the host application calls for archive handling, CSV
     * output, user permissions, settings, SQL Server maintenance, timers and a few system helpers.
     * Most methods forward straight to shared singletons (CsvWriter, UserAdministrationManager,
     * SettingsManger, SqlServerManager, EncryptenService) or to the static data wrapper, and log
     * their parameters at Debug level. State kept between calls drives a fixed call order:
     * InitializeNewArchiveObj creates the pending archive, InitializeModel and InitializeProfilCsv
     * fill it, and DoArchivate saves it. Query methods fill a cached list and return its count,
     * and the caller then reads rows one by one by index through the matching row method. Results
     * cross the interface as string tokens, and database progress goes to the window handle stored
     * by the last backup or restore call.
     */
    using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using LanreRia;
using LanreRia.DataObjects;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Interfaces;
using RentaNex;
using Pridanex.HR600.BusinessLayer.Base;
using Pridanex.HR600.BusinessLayer.Encrypten;
using Pridanex.HR600.BusinessLayer.Interfaces;
using Pridanex.HR600.BusinessLayer.Settings;
using Pridanex.HR600.BusinessLayer.SqlManager;
using Pridanex.HR600.BusinessLayer.User;
using Pridanex.HR600.BusinessLayer.Wrapper;
using GarneVo.Basic;
using log4net;
using log4net.Config;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.Win32;
using Point = System.Drawing.Point;

namespace Pridanex.HR600.BusinessLayer
{
    public class HR600BusinessLayer : CommunicationBase, IHR600BlInterface, IUserAdministrationManager, ISettingsManager
    {
        /// <summary>
        /// One static logger for the class, named after the declaring type through reflection so
        /// the name follows the class if it is renamed.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        
        #region Constructor
        /// <summary>
        /// The steps must run in this order: the wrapper is fetched first because the profile
        /// manager is read from it, and the data layer is initialised before the profile manager's
        /// Init. The two Debug calls before the log4net configuration run before this class loads
        /// its logging configuration.
        /// </summary>
        public HR600BusinessLayer()
        {
            _logger.Debug("Try to init DataManager.");
            _dataWrapper = DataLayerToFramework.Instance;
            _profileManager = _dataWrapper.ProfileManager;
            _dataWrapper.InitDataLayer();
            
            _logger.Debug("Try to init ProfileManager.");
            _profileManager.Init();
            
            // ConfigureAndWatch loads the log4net settings from the config file beside the
            // executable and reloads them whenever that file changes.
            XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(System.Windows.Forms.Application.StartupPath + "\\HRSoft.exe.config"));
            
            // Both handlers attach to the SqlServerManager singleton, and this class never
            // detaches them. Each new instance therefore adds another pair of handlers to the same
            // events.
            SqlServerManager.Instance.ProgressEvent += InstanceProgressEventHandler;
            SqlServerManager.Instance.ProcessFinishedEvent += InstanceProcessFinishedHandler;
        }

        /// <summary>
        /// Cache of the last GetArchivQueryResult call. It is cleared at the start of each query
        /// and read by index in GetArchivRowToToken.
        /// </summary>
        private readonly List<IPridanexArchive> _erasPridanexArchivesByMethodeGetArchivQueryResult = new List<IPridanexArchive>();
        /// <summary>
        /// Holds the last archive loaded by GetArchivEntry. The description, model, CSV and
        /// user-name methods all overwrite it, and it becomes null when an id is not found.
        /// </summary>
        private IPridanexArchive _pridanexArchiveFilledByMethodeGetArchivEntry;
        /// <summary>
        /// Parsed rows of the last successful ReadArchivCsv, read by index in GetArchivCsvRow. It
        /// stays null until the first parse, and an early return in ReadArchivCsv keeps the
        /// previous rows.
        /// </summary>
        private List<string[]> _archiveCsvCreatedFromMethodeReadArchivCsv;
        /// <summary>
        /// Window that receives database progress and completion messages. Zero means none is sent.
        /// Only DoDatabaseBackup and DoDatabaseRestore set it, and this class never resets it.
        /// </summary>
        private nint _hwndProgressParent;
        /// <summary>
        /// Both fields are static, so every instance shares them, and each constructor assigns them
        /// again from the same DataLayerToFramework instance.
        /// </summary>
        private static DataLayerToFramework _dataWrapper;
        private static IProfileManager _profileManager;
        /// <summary>
        /// One entry per distinct archive date, built by GetUserTrackingResult and read by index in
        /// GetTrackingRowToToken.
        /// </summary>
        private readonly List<TrackingInfo> _trackingInfosFilledByMethodeGetUserTrackingResult = new List<TrackingInfo>();

        /// <summary>
        /// Pairs an archive date with the number of archives found for it. Equality uses Date
        /// alone, so List.IndexOf finds the existing entry for a date no matter what its counter
        /// holds.
        /// </summary>
        private class TrackingInfo
        {
            public DateTime Date { get; set; }
            public int EntryCounter { get; set; }

            /// <summary>
            /// DateTime.Equals compares full ticks, so two archives on the same calendar day with
            /// different times of day count as different entries. Any object that is not a
            /// TrackingInfo is unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is TrackingInfo trackingInfo)
                {
                    return Date.Equals(trackingInfo.Date);
                }
                return false;
            }

            /// <summary>
            /// Used only in log messages: the short date in the current culture, a colon, then the
            /// counter, for example a date followed by ":3".
            /// </summary>
            public override string ToString()
            {
                return $"{Date.ToShortDateString()}:{EntryCounter}";
            }
        }
        

        #endregion

        #region Image

        /// <summary>
        /// Loads an image file and returns the native bitmap handle from ImageUtil. A new ImageUtil
        /// is created on each call.
        /// </summary>
        public nint LoadHBITMAPFromFile(string sFileName)
        {
            _logger.Debug($"Parameter: sFileName={sFileName}");
            var imageUtil = new ImageUtil();
            return imageUtil.GetHBITMAPFromFile(sFileName);
        }

        /// <summary>
        /// Same as LoadHBITMAPFromFile, but the width and height are passed to ImageUtil for a
        /// scaled bitmap.
        /// </summary>
        public nint LoadScaleHBITMAPFromFile(string sFileName, int nWidth, int nHeight)
        {
            _logger.Debug($"Parameter: sFileName={sFileName}, nWidth={nWidth}, nHeight={nHeight}");
            var imageUtil = new ImageUtil();
            return imageUtil.GetHBITMAPFromFile(sFileName, nWidth, nHeight);
        }

        public void ShowDocument(string sDocument)
        {
            _logger.Debug($"Parameter: sDocument={sDocument}");

            // Opens the document with the shell's "open" verb and no owner window. Whatever
            // ShellExecute returns is ignored, so a failure to open is not reported to the caller.
            Shell32.ShellExecute(0, "open", sDocument, "", "", 5);
        }
        #endregion

        #region Output

        /// <summary>
        /// Points the shared CsvWriter singleton at a new output file. InitializeProfilCsv uses the
        /// same singleton, so whichever of the two ran last decides where WriteCsvTokenLine writes.
        /// </summary>
        public void InitializeNewCsvFile(string output, string delimiter)
        {
            _logger.Debug($"Parameter: output={output}, delimiter={delimiter}");
            CsvWriter.Instance.ResetWriter();
            CsvWriter.Instance.Delimiter = delimiter;
            CsvWriter.Instance.Outfile = output;
        }
        
        /// <summary>
        /// Splits the token into fields and writes them as one CSV line. A token that yields no
        /// fields counts as success with nothing written. Any exception from the writer becomes
        /// false and is not logged.
        /// </summary>
        public bool WriteCsvTokenLine(string token)
        {
            _logger.Debug($"Parameter: token={token}");
            var parameterList = InterfaceFunctions.GetParameterList(token);
            if (parameterList == null || parameterList.Count == 0)
            {
                return true;
            }
            
            try
            {
                CsvWriter.Instance.Write(parameterList.ToArray());
            }
            catch(Exception)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Flushes the shared writer. Any exception is turned into false and is not logged.
        /// </summary>
        public bool FlushCsvFile()
        {
            _logger.Debug("Parameter: ");
            try
            {
                CsvWriter.Instance.Flush();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Archiv

        /// <summary>
        /// Replaces the pending archive. Any earlier one, saved or not, is dropped. The user id is
        /// taken from the logged-in user at this moment, and a new temp CSV path is chosen for the
        /// profile data.
        /// </summary>
        public void InitializeNewArchiveObj(uint profilId, uint timespan, string trackingCode, string imageFile, string description)
        {
            _logger.Debug($"Parameter: profilId={profilId}, timespan={timespan}, trackingCode= {trackingCode}, imageFile={imageFile}, description={description}");
            _archiv = new ArchiveObj
            {
                ProfilId = profilId,
                UserId = UserAdministrationManager.Instance.GetUserId(),
                TimeSpan = timespan,
                ProfilCsvFile = GetTempProfilCsvFileName(),
                ImageFileName = imageFile,
                TrackingCode = trackingCode,
                Description = description
            };
        }

        /// <summary>
        /// Needs InitializeNewArchiveObj to have run first, otherwise it returns false. It
        /// redirects the shared writer to the archive's temp CSV, so later WriteCsvTokenLine and
        /// FlushCsvFile calls fill the profile data that is saved with the archive.
        /// </summary>
        public bool InitializeProfilCsv(string delimiter)
        {
            _logger.Debug($"Parameter: delimiter={delimiter}");
            if (_archiv == null)
            {
                return false;
            }
            
            CsvWriter.Instance.ResetWriter();
            CsvWriter.Instance.Delimiter = delimiter;
            CsvWriter.Instance.Outfile = _archiv.ProfilCsvFile;
            return true;
        }

        /// <summary>
        /// The pending archive. It is null until InitializeNewArchiveObj runs, and DoArchivate
        /// saves it.
        /// </summary>
        private ArchiveObj _archiv;
        /// <summary>
        /// Builds a name from a fixed prefix, the current time as HHmmss and ".csv" in the user
        /// temp directory; at 14:05:09 the name ends in "_140509.csv". Two archives started in the
        /// same second get the same path.
        /// </summary>
        private string GetTempProfilCsvFileName()
        {
            var tempPath = SpecialFolder.GetMyTempDir();
            var fileName = $"{"SolderCsv"}_{DateTime.Now:HHmmss}{".csv"}";
            return Path.Combine(tempPath, fileName);
        }

        /// <summary>
        /// Fills the pending archive's device settings from a 13-field token. With no archive it
        /// returns false. An empty token returns true and leaves DocSetting untouched. Any other
        /// token first replaces DocSetting with a fresh object, so a token with the wrong field
        /// count returns false and leaves that empty object behind.
        /// </summary>
        public bool InitializeModel(string token)
        {
            _logger.Debug($"Parameter: token={token}");
            if (_archiv == null)
            {
                return false; 
            }
            var parameterList = InterfaceFunctions.GetParameterList(token);
            if (parameterList == null || parameterList.Count == 0)
            {
                return true;
            }
            _archiv.DocSetting = new DocSettings();

            // The count matches switch cases 0 to 12. A token with 12 or 14 fields is rejected as
            // a whole, not partly applied.
            const int expectedParameterCount = 13;
            var iCount = parameterList.Count;
            if (iCount != expectedParameterCount)
            {
                return false;
            }

            // The switch maps each field position to one DocSettings property, so the field order
            // in the token is fixed.
            for (var j = 0; j < iCount; j++)
            {
                switch (j)
                {
                    case 0:
                        _archiv.DocSetting.SerialNumber = parameterList[j];
                        break;
                    case 1:
                        _archiv.DocSetting.FirmwareVersion = parameterList[j];
                        break;
                    case 2:
                        _archiv.DocSetting.OstrBusyTime = parameterList[j];
                        break;
                    case 3:
                        _archiv.DocSetting.IrBusyTime = parameterList[j];
                        break;
                    case 4:
                        _archiv.DocSetting.InteriorTemp = parameterList[j];
                        break;
                    case 5:
                        _archiv.DocSetting.DeviceId = parameterList[j];
                        break;
                    case 6:
                        _archiv.DocSetting.TrackingId = parameterList[j];
                        break;
                    case 7:
                        // Convert.ToInt32 on a string parses with the current culture and throws
                        // FormatException for non-numeric text. Nothing here catches it, so the
                        // exception reaches the caller with DocSetting partly filled.
                        _archiv.DocSetting.AutoRecordStart = Convert.ToInt32(parameterList[j]);
                        break;
                    case 8:
                        _archiv.DocSetting.AutoRecordStop = Convert.ToInt32(parameterList[j]);
                        break;
                    case 9:
                        _archiv.DocSetting.TopCoolingType = Convert.ToInt32(parameterList[j]);
                        break;
                    case 10:
                        _archiv.DocSetting.BotCoolingType = Convert.ToInt32(parameterList[j]);
                        break;
                    case 11:
                        _archiv.DocSetting.DocName = parameterList[j];
                        break;
                    case 12:
                        _archiv.DocSetting.RecordDate = parameterList[j];
                        break;
                }
            }
            
            
            return true;
        }

        /// <summary>
        /// Saves the pending archive once. IsSaved blocks a second save of the same recording, and
        /// that call returns false. The temp profile CSV is deleted only after a successful save.
        /// On failure _archiv stays unsaved.
        /// </summary>
        public bool DoArchivate()
        {
            _logger.Debug("Parameter: ");
            if(_archiv == null)
            {
                return false;
            }

            if (_archiv.IsSaved)
            {
                return false;
            }

            // The archive is converted into the data layer's type and then saved. A retry after a
            // failed save converts it again from the unchanged _archiv.
            var erasArchive = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(_archiv);
            var result = _dataWrapper.SaveNewArchive(erasArchive);
            
            if (result)
            {
                _archiv.IsSaved = true;
                FileUtil.DeleteFile(_archiv.ProfilCsvFile);
            }

            return result;
        }

        /// <summary>
        /// Runs the caller's where clause through the data wrapper and caches the result. The list
        /// is cleared before the query, so a query that throws leaves it empty and not stale. Rows
        /// 0 to count-1 can then be read with GetArchivRowToToken.
        /// </summary>
        public int GetArchivQueryResult(string sWhereStatement)
        {
            _logger.Debug($"Parameter: sWhereStatement={sWhereStatement}");
            _erasPridanexArchivesByMethodeGetArchivQueryResult.Clear();

            var archives = _dataWrapper.GetArchivesByWhereStatement(sWhereStatement);

            _erasPridanexArchivesByMethodeGetArchivQueryResult.AddRange(archives);

            return _erasPridanexArchivesByMethodeGetArchivQueryResult.Count;
        }

        /// <summary>
        /// Loads one archive by id into the shared cache and reports whether it exists.
        /// nTransActionId is only logged. The cache is overwritten even when the lookup returns
        /// null.
        /// </summary>
        public bool GetArchivEntry(int nTransActionId, uint nId)
        {
            _logger.Debug($"Parameter: nTransActionId={nTransActionId}, nId={nId}");
            _pridanexArchiveFilledByMethodeGetArchivEntry = _dataWrapper.GetArchiveById(nId);

            var result = _pridanexArchiveFilledByMethodeGetArchivEntry != null;
            _logger.Debug($"result={result}");
            return result;
        }

        /// <summary>
        /// An index at or beyond the cached count returns an empty string. Only the upper bound is
        /// checked, so a negative index makes the list indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public string GetArchivRowToToken(int rowIndex)
        {
            _logger.Debug($"Parameter: rowIndex={rowIndex}");
            if (_erasPridanexArchivesByMethodeGetArchivQueryResult.Count <= rowIndex)
            {
                return string.Empty;
            }
            var pridanexArchive = _erasPridanexArchivesByMethodeGetArchivQueryResult[rowIndex];
            var result = _dataWrapper.ConvertToStringToken(pridanexArchive);
            _logger.Debug($"result={result}");
            return result;
        }

        /// <summary>
        /// Loads the archive through GetArchivEntry, so the cached entry is replaced as a side
        /// effect. An unknown id gives an empty string.
        /// </summary>
        public string GetArchivDescription(uint archivId)
        {
            _logger.Debug($"Parameter: archivId={archivId}");
            if (!GetArchivEntry(0, archivId))
            {
                return string.Empty;
            }

            if (_pridanexArchiveFilledByMethodeGetArchivEntry == null)
            {
                return string.Empty;
            }

            return _pridanexArchiveFilledByMethodeGetArchivEntry.Description;
        }

        /// <summary>
        /// Returns the stored device settings of the archive as a token, in the form produced by
        /// the data wrapper. An unknown id gives an empty string.
        /// </summary>
        public string GetArchivModelToken(uint archivId)
        {
            _logger.Debug($"Parameter: archivId={archivId}");
            if (!GetArchivEntry(0, archivId))
            {
                return string.Empty;
            }

            if (_pridanexArchiveFilledByMethodeGetArchivEntry == null)
            {
                return string.Empty;
            }

            return _dataWrapper.ConvertToStringToken(_pridanexArchiveFilledByMethodeGetArchivEntry.DocSetting);
        }

        /// <summary>
        /// Writes the archive's stored CSV document to a temp file, parses it with the given
        /// delimiter, deletes the file again and caches the rows for GetArchivCsvRow. Every failure
        /// path returns 0, so 0 means either an error or an empty document.
        /// </summary>
        public int ReadArchivCsv(string delimater, uint archivId)
        {
            _logger.Debug($"Parameter: delimater={delimater}, archivId={archivId}");
            if (!GetArchivEntry(0, archivId))
            {
                _logger.Error($"Couldn't load ArchiveEntry with id={archivId}");
                return 0;
            }

            if (_pridanexArchiveFilledByMethodeGetArchivEntry == null)
            {
                _logger.Error("ArchiveEntry is null");
                return 0;
            }

            var csvDoc = _pridanexArchiveFilledByMethodeGetArchivEntry.CsvDocument;
            if (csvDoc == null)
            {
                _logger.Error("CsvDocument is null.");
                return 0;
            }

            // Uses the TEMP environment variable, falls back to a fixed folder on drive C when it
            // is empty, and creates the folder if it does not exist.
            var tempPath = Environment.GetEnvironmentVariable("TEMP");

            if (string.IsNullOrWhiteSpace(tempPath))
            {
                tempPath = @"C:\Temp";
            }

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            // Path.GetFileName drops any folder part of the stored name, so the file always lands
            // in tempPath; a stored name of "C:\x\a.csv" becomes "a.csv" there.
            var csvFilePath = Path.Combine(tempPath, Path.GetFileName(csvDoc.DocName));

            // Document is cast through object to MemoryStream. Any other stream type makes the
            // cast throw InvalidCastException, and that is not caught. ToArray copies the whole
            // buffer regardless of the stream position. A null document gives an empty file.
            var bytes = csvDoc.Document != null ? ((MemoryStream)(object)csvDoc.Document).ToArray() : new byte[0];

            FileStream stream = null;

            try
            {
                stream = new FileStream(csvFilePath, FileMode.OpenOrCreate, FileAccess.Write);
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return 0;
            }
            finally
            {
                stream?.Close();
            }
            // A separate CsvWriter instance does the parsing, so the shared singleton's delimiter
            // and output file are left as they were.
            var csvWriter = new CsvWriter { Delimiter = delimater };

            _archiveCsvCreatedFromMethodeReadArchivCsv = csvWriter.ParseCsv(csvFilePath);
            // The temp file is deleted right after parsing, before the result is checked, so it
            // does not stay behind when parsing returns null.
            FileUtil.DeleteFile(csvFilePath);
            if (_archiveCsvCreatedFromMethodeReadArchivCsv == null)
            {
                return 0;
            }

            return _archiveCsvCreatedFromMethodeReadArchivCsv.Count;
        }

        /// <summary>
        /// Returns one cached CSV row as a token, or an empty string when nothing has been read or
        /// the index is at or past the end. A negative index throws from the list indexer.
        /// </summary>
        public string GetArchivCsvRow(int rowIndex)
        {
            _logger.Debug($"Parameter: rowIndex={rowIndex}");
            if (_archiveCsvCreatedFromMethodeReadArchivCsv == null ||
                _archiveCsvCreatedFromMethodeReadArchivCsv.Count <= rowIndex)
            {
                return string.Empty;
            }
            var stringArray = _archiveCsvCreatedFromMethodeReadArchivCsv[rowIndex];
            var list = stringArray.ToList();

            return _dataWrapper.ConvertToStringToken(list);
        }

        /// <summary>
        /// Returns the name of the user stored with the archive. An empty string, with an error
        /// logged, means the archive or its user could not be found.
        /// </summary>
        public string GetArchivUserName(uint archivId)
        {
            _logger.Debug($"Parameter: archivId={archivId}");
            if (!GetArchivEntry(0, archivId))
            {
                _logger.Error($"Couldn't get Archive Entry fpr id={archivId}");
                return string.Empty;
            }

            if (_pridanexArchiveFilledByMethodeGetArchivEntry == null)
            {
                _logger.Error($"Archive-Entry was null. Id={archivId}");
                return string.Empty;
            }
            
            if (_pridanexArchiveFilledByMethodeGetArchivEntry.User == null)
            {
                _logger.Error($"User for Archive-Entry={_pridanexArchiveFilledByMethodeGetArchivEntry} was null");
                return string.Empty;
            }
            
            return _pridanexArchiveFilledByMethodeGetArchivEntry.User.Name;
        }

        /// <summary>
        /// Returns the date and count of one tracking entry as a token. An index at or past the end
        /// is logged and gives an empty string. A negative index throws from the list indexer.
        /// </summary>
        public string GetTrackingRowToToken(int rowIndex)
        {
            _logger.Debug($"Parameter: rowIndex={rowIndex}");
            if (_trackingInfosFilledByMethodeGetUserTrackingResult.Count <= rowIndex)
            {
                _logger.Error($"Index out of range. rowIndex={rowIndex} >= {_trackingInfosFilledByMethodeGetUserTrackingResult.Count}");
                return string.Empty;
            }
            var trackingInfo = _trackingInfosFilledByMethodeGetUserTrackingResult[rowIndex];
           
            var result = _dataWrapper.ConvertToStringToken(trackingInfo.Date, trackingInfo.EntryCounter);
            _logger.Debug($"result={result}");
            return result;
        }

        /// <summary>
        /// Groups the archives matched by the where clause by their ArchivDate and counts them, in
        /// order of first appearance. For example, three archives whose dates are A, B, A give two
        /// entries: A with count 2, then B with count 1. The return value is the number of distinct
        /// dates.
        /// </summary>
        public int GetUserTrackingResult(string sWhereStatement)
        {
            _logger.Debug($"Parameter: sWhereStatement={sWhereStatement}");
            _trackingInfosFilledByMethodeGetUserTrackingResult.Clear();

            var pridanexArchives = _dataWrapper.GetArchivesByWhereStatement(sWhereStatement);

            foreach (var pridanexArchive in pridanexArchives)
            {
                // A candidate with count 1 is built for each archive. IndexOf uses the overridden
                // Equals, so only Date decides whether it matches an entry already in the list.
                var trackingInfo = new TrackingInfo { Date = pridanexArchive.ArchivDate, EntryCounter = 1 };
                var index = _trackingInfosFilledByMethodeGetUserTrackingResult.IndexOf(trackingInfo);
                if (index < 0)
                {
                    _trackingInfosFilledByMethodeGetUserTrackingResult.Add(trackingInfo);
                    _logger.Debug($"trackingInfo={trackingInfo} added.");
                    continue;
                }

                // TrackingInfo is a class, so raising the counter on the instance taken from the
                // list updates the stored entry in place and needs no write-back.
                trackingInfo = _trackingInfosFilledByMethodeGetUserTrackingResult[index];
                trackingInfo.EntryCounter = trackingInfo.EntryCounter + 1;
                _logger.Debug($"trackingInfo={trackingInfo} updated.");
            }

            return _trackingInfosFilledByMethodeGetUserTrackingResult.Count;
        }

        #endregion

        #region Encrypten
        /// <summary>
        /// The clear text is masked in the log. Encryption itself is done by the shared
        /// EncryptenService singleton.
        /// </summary>
        public string Encrypt(string clearText)
        {
            _logger.Debug("Parameter: clearText=***");
            return EncryptenService.Instance.Encrypt(clearText);
        }

        public string Decrypt(string cipherText)
        {
            _logger.Debug($"Parameter: cipherText={cipherText}");
            return EncryptenService.Instance.Decrypt(cipherText);
        }
        #endregion

        #region User

        /// <summary>
        /// The permission checks and user operations below keep no state in this class. Each result
        /// comes from the UserAdministrationManager singleton and reflects its state at the moment
        /// of the call.
        /// </summary>
        public bool HasUserEditProfilPermission()
        {
            return UserAdministrationManager.Instance.HasUserEditProfilPermission();
        }

        public bool HasUserChangeOptionsPermission()
        {
            return UserAdministrationManager.Instance.HasUserChangeOptionsPermission();
        }

        public bool HasUserFirmwareUpdatePermission()
        {
            return UserAdministrationManager.Instance.HasUserFirmwareUpdatePermission();
        }

        public bool HasUserServiceModePermission()
        {
            return UserAdministrationManager.Instance.HasUserServiceModePermission();
        }

        public bool HasUserAdminUserPermission()
        {
            return UserAdministrationManager.Instance.HasUserAdminUserPermission();
        }

        public bool HasUserDatabaseAdminPermission()
        {
            return UserAdministrationManager.Instance.HasUserDatabaseAdminPermission();
        }

        public bool HasUserSetSernumberPermission()
        {
            return UserAdministrationManager.Instance.HasUserSetSernumberPermission();
        }

        public bool HasUserSetWorkHoursPermission()
        {
            return UserAdministrationManager.Instance.HasUserSetWorkHoursPermission();
        }

        public bool HasUserShowVoltageCurvePermission()
        {
            return UserAdministrationManager.Instance.HasUserShowVoltageCurvePermission();
        }

        public bool HasUserAdminAxisPositionsPermission()
        {
            return UserAdministrationManager.Instance.HasUserAdminAxisPositionsPermission();
        }

        public bool HasUserAdminPlacerCalibrationPermission()
        {
            return UserAdministrationManager.Instance.HasUserAdminPlacerCalibrationPermission();
        }

        public bool HasUserExtraControlsPermission()
        {
            return UserAdministrationManager.Instance.HasUserExtraControlsPermission();
        }

        public bool HasUserSaveStatusPositionPermission()
        {
            return UserAdministrationManager.Instance.HasUserSaveStatusPositionPermission();
        }

        public bool HasUserShowDiagnosePermission()
        {
            return UserAdministrationManager.Instance.HasUserShowDiagnosePermission();
        }

        public bool HasUserShowArchivPermission()
        {
            return UserAdministrationManager.Instance.HasUserShowArchivPermission();
        }

        public bool HasUserShowInstructionsOption()
        {
            return UserAdministrationManager.Instance.HasUserShowInstructionsOption();
        }

        public bool HasUserAutoArchivOption()
        {
            return UserAdministrationManager.Instance.HasUserAutoArchivOption();
        }

        public bool HasUserCalFunctionPermission()
        {
            return UserAdministrationManager.Instance.HasUserCalFunctionPermission();
        }

        public bool HasUserTECalPermission()
        {
            return UserAdministrationManager.Instance.HasUserTECalPermission();
        }

        public bool GetTreeUserByCredentials()
        {
            return UserAdministrationManager.Instance.GetTreeUserByCredentials();
        }

        public bool GetUserByCredentials(string sName, string sPassword)
        {
            return UserAdministrationManager.Instance.GetUserByCredentials(sName, sPassword);
        }

        public void InitializeDefaultUser()
        {
            UserAdministrationManager.Instance.InitializeDefaultUser();
        }

        public bool CreateAdminUser()
        {
            return UserAdministrationManager.Instance.CreateAdminUser();
        }

        public bool CreateInspectorUser()
        {
            return UserAdministrationManager.Instance.CreateInspectorUser();
        }

        public bool LogInUser()
        {
            return UserAdministrationManager.Instance.LogInUser();
        }

        public bool LogOutUser()
        {
            return UserAdministrationManager.Instance.LogOutUser();
        }

        public string GetLastLoggedUser()
        {
            return UserAdministrationManager.Instance.GetLastLoggedUser();
        }

        public string GetCurrentUserName()
        {
            return UserAdministrationManager.Instance.GetCurrentUserName();
        }

        public bool IsUserBlocked()
        {
            return UserAdministrationManager.Instance.IsUserBlocked();
        }

        public bool IsStandardUser()
        {
            return UserAdministrationManager.Instance.IsStandardUser();
        }

        public uint GetUserId()
        {
            return UserAdministrationManager.Instance.GetUserId();
        }

        public bool IsUserLockedIn()
        {
            return UserAdministrationManager.Instance.IsUserLockedIn();
        }

        public bool CanUserLogIn()
        {
            return UserAdministrationManager.Instance.CanUserLogIn();
        }

        public uint ReadAllUserList()
        {
            return UserAdministrationManager.Instance.ReadAllUserList();
        }

        public string GetUserDataFromListByIndex(int index)
        {
            return UserAdministrationManager.Instance.GetUserDataFromListByIndex(index);
        }

        public string GetUserDataById(uint nId)
        {
            return UserAdministrationManager.Instance.GetUserDataById(nId);
        }

        /// <summary>
        /// Passes the data token to the user manager unchanged. The returned uint comes straight
        /// from EditUser.
        /// </summary>
        public uint EditUser(string data)
        {
            _logger.Debug($"Parameter: data={data}");
            return UserAdministrationManager.Instance.EditUser(data);
        }

        public bool DeleteUserById(uint nId)
        {
            _logger.Debug($"Parameter: nId={nId}");
            return UserAdministrationManager.Instance.DeleteUserById(nId);
        }

        public bool CheckUserToProfilTreeConsistence()
        {
            _logger.Debug("Parameter: ");
            return UserAdministrationManager.Instance.CheckUserToProfilTreeConsistence();
        }

        #endregion

        #region Settings

        /// <summary>
        /// The settings methods forward to the SettingsManger singleton. nDefaultMode is passed
        /// through for that manager to use.
        /// </summary>
        public int GetTrackingMode(int nDefaultMode)
        {
            return SettingsManger.Instance.GetTrackingMode(nDefaultMode);
        }

        public bool SetTrackingMode(int nMode)
        {
            return SettingsManger.Instance.SetTrackingMode(nMode);
        }

        public bool IsUserAdminEnabled()
        {
            _logger.Debug("Parameter: ");
            return SettingsManger.Instance.IsUserAdminEnabled();
        }

        public bool SetUserAdminEnabled(bool enabled)
        {
            _logger.Debug($"Parameter: enabled={enabled}");
            return SettingsManger.Instance.SetUserAdminEnabled(enabled);
        }

        public bool IsAutoArchivEnabled()
        {
            _logger.Debug("Parameter: ");
            return SettingsManger.Instance.IsAutoArchivEnabled();
        }

        public bool SetAutoArchivEnabled(bool enabled)
        {
            _logger.Debug($"Parameter: enabled={enabled}");
            return SettingsManger.Instance.SetAutoArchivEnabled(enabled);
        }

        /// <summary>
        /// Each grid has a get and set pair that stores its column widths as one opaque token. This
        /// class does not parse or check these tokens.
        /// </summary>
        public string GetProfilGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");
            return SettingsManger.Instance.GetProfilGridColumnsWidthToken();
        }

        public bool SetProfilGridColumnsWidthToken(string token)
        {
            _logger.Debug($"Parameter: token={token}");
            return SettingsManger.Instance.SetProfilGridColumnsWidthToken(token);
        }
        
        public string GetTrackingGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");
            return SettingsManger.Instance.GetTrackingGridColumnsWidthToken();
        }

        public bool SetTrackingGridColumnsWidthToken(string token)
        {
            _logger.Debug($"Parameter: token={token}");
            return SettingsManger.Instance.SetTrackingGridColumnsWidthToken(token);
        }

        public string GetArchivGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");
            return SettingsManger.Instance.GetArchivGridColumnsWidthToken();
        }

        public bool SetArchivGridColumnsWidthToken(string token)
        {
            _logger.Debug($"Parameter: token={token}");
            return SettingsManger.Instance.SetArchivGridColumnsWidthToken(token);
        }

        public string GetMeasureGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");
            var result = SettingsManger.Instance.GetMeasureGridColumnsWidthToken();
            _logger.Debug($"result={result}");
            return result;
        }

        public bool SetMeasureGridColumnsWidthToken(string token)
        {
            _logger.Debug($"Parameter: token={token}");
            return SettingsManger.Instance.SetMeasureGridColumnsWidthToken(token);
        }

        public string GetTemplateGridColumnsWidthToken()
        {
            _logger.Debug("Parameter: ");
            return SettingsManger.Instance.GetTemplateGridColumnsWidthToken();
        }

        public bool SetTemplateGridColumnsWidthToken(string token)
        {
            _logger.Debug($"Parameter: token={token}");
            return SettingsManger.Instance.SetTemplateGridColumnsWidthToken(token);
        }

        #endregion

        #region SqlServerManager

        /// <summary>
        /// Every SQL Server method below forwards to the SqlServerManager singleton and also writes
        /// the same fixed Info entry to the log on each call.
        /// </summary>
        public string GetAvailableServerInstancesToken()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetAvailableServerInstancesToken();
        }

        public string TryDefaultLocalTrustedConnection()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.TryDefaultLocalTrustedConnection();
        }

        /// <summary>
        /// The Debug line logs no parameters here, so the login and password are not written to the
        /// log. The trusted-connection flag is passed on with the credentials.
        /// </summary>
        public bool InitializeServerInstance(string instance, string login, string password, bool trustedConnection)
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.InitializeServerInstance(instance, login, password, trustedConnection);
        }

        public string GetAvailableDatabasesToken()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetAvailableDatabasesToken();
        }

        public bool CreateDatabase(string database)
        {
            _logger.Debug($"Parameter: database={database}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.CreateDatabase(database);
        }

        public bool DropDatabase(string database)
        {
            _logger.Debug($"Parameter: database={database}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.DropDatabase(database);
        }

        public string GetDatabaseSpaceUsage(string database)
        {
            _logger.Debug($"Parameter: database={database}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetDatabaseSpaceUsage(database);
        }

        public string GetDatabaseFileSize(string database)
        {
            _logger.Debug($"Parameter: database={database}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetDatabaseFileSize(database);
        }

        public string GetLastBackupDate(string database)
        {
            _logger.Debug($"Parameter: database={database}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetLastBackupDate(database);
        }

        public bool ShrinkDatabaseDefault(string database)
        {
            _logger.Debug($"Parameter: database={database}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.ShrinkDatabaseDefault(database);
        }

        public bool ShrinkDatabaseTruncate(string database)
        {
            _logger.Debug($"Parameter: database={database}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.ShrinkDatabaseTruncate(database);
        }

        public bool ShrinkDatabaseNoTruncate(string database)
        {
            _logger.Debug($"Parameter: database={database}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.ShrinkDatabaseNoTruncate(database);
        }

        public int GetActiveDatabaseConnections(string database)
        {
            _logger.Debug($"Parameter: database={database}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetActiveDatabaseConnections(database);
        }

        public string GetBackupDir()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetBackupDir();
        }

        public string GetDefaultDataDir()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetDefaultDataDir();
        }

        public string GetProduct()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetProduct();
        }

        public string GetProductLevel()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetProductLevel();
        }

        public string GetEdition()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetEdition();
        }

        public string GetResourceVersion()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetResourceVersion();
        }

        public string GetHostName()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetHostName();
        }

        public int GetServerLoginCount()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetServerLoginCount();
        }

        public int GetServerLoginMode()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.GetServerLoginMode();
        }


        /// <summary>
        /// Builds a path in the server's backup folder from a fixed prefix, the current time as
        /// yyyyMMdd_HHmm and ".bak". Two calls in the same minute return the same name.
        /// </summary>
        public string GetBackupFileName()
        {
            _logger.Debug("Parameter: ");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            var path = SqlServerManager.Instance.GetBackupDir();
            return Path.Combine(path, $"PridanexHrData_{DateTime.Now:yyyyMMdd_HHmm}.bak");
        }

        /// <summary>
        /// Stores the window handle first so that progress events raised during the backup reach
        /// that window. The file name is passed on exactly as given.
        /// </summary>
        public bool DoDatabaseBackup(nint hwndParent, string database, string filename)
        {
            _logger.Debug($"Parameter: hwndParent={hwndParent}, database={database}, filename={filename}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            _hwndProgressParent = hwndParent;
            return SqlServerManager.Instance.DoDatabaseBackup(database, filename);
        }

        /// <summary>
        /// Unlike the backup, the file name is combined with the server's backup folder: "x.bak"
        /// becomes backup folder plus "\x.bak", while a rooted name such as "D:\y.bak" comes back
        /// from Path.Combine unchanged.
        /// </summary>
        public bool DoDatabaseRestore(nint hwndParent, string database, string filename)
        {
            _logger.Debug($"Parameter: hwndParent={hwndParent}, database={database}, filename={filename}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            _hwndProgressParent = hwndParent;
            var path= SqlServerManager.Instance.GetBackupDir();
            var fullFilename = Path.Combine(path, filename);
            return SqlServerManager.Instance.DoDatabaseRestore(database, fullFilename);
        }

        /// <summary>
        /// Verify leaves _hwndProgressParent unchanged, so any events it raises go to the window
        /// stored by the last backup or restore, if there is one.
        /// </summary>
        public bool DoDatabaseVerify(string database, string filename)
        {
            _logger.Debug($"Parameter: database={database}, filename={filename}");
            _logger.Info("Wurde bisher noch nicht auf neuen Data-Layer umgestellt! Ggf. prüfen ob Umstellung überhaupt notwendig ist!");
            return SqlServerManager.Instance.DoDatabaseVerify(database, filename);
        }

        /// <summary>
        /// Passes the percentage to the GUI as a uint, but only when a progress window has been
        /// stored.
        /// </summary>
        private void InstanceProgressEventHandler(object sender, PercentCompleteEventArgs e)
        {
            if (_hwndProgressParent != IntPtr.Zero)
            {
                GuiEventEngine.DatabaseProgressStep(_hwndProgressParent, (uint) e.Percent);
            }
        }

        /// <summary>
        /// Reports success as 1 and failure as 0 to the stored window.
        /// </summary>
        private void InstanceProcessFinishedHandler(object sender, SuccessEventArgs e)
        {
            if (_hwndProgressParent != IntPtr.Zero)
            {
                GuiEventEngine.DatabaseProcessReady(_hwndProgressParent, (uint) (e.Success ? 1 : 0));
            }
        }
        #endregion

        /// <summary>
        /// Starts a one-shot timer and returns at once. When it fires, the GUI is notified with the
        /// given sender handle. With AutoReset false, Elapsed is raised once; with no synchronizing
        /// object set, it is raised on a thread-pool thread. For example, seconds = 5 gives an
        /// interval of 5000 ms. Zero or a negative value makes the Interval setter throw
        /// ArgumentException.
        /// </summary>
        public void RunUniversalTimer(nint sender, int seconds)
        {
            _logger.Debug($"Parameter: sender={sender}, seconds={seconds}");
            var timer = new Timer
            {
                Interval = seconds * 1000,
                AutoReset = false
            };
            timer.Elapsed += delegate
            {
                timer.Enabled = false;
                GuiEventEngine.UniversalTimerReady(sender);
            };
            timer.Enabled = true;
        }

        /// <summary>
        /// The wait is done entirely by ThreadUtil.WaitParallel with the given number of
        /// milliseconds.
        /// </summary>
        public void RunWaitableTimer(int milliseconds)
        {
            _logger.Debug($"Parameter: milliseconds={milliseconds}");
            ThreadUtil.WaitParallel(milliseconds);
        }

        /// <summary>
        /// Saves the current image as a JPEG with a random name in the temp folder and returns that
        /// path. An empty string means there was no image or saving failed. This method does not
        /// delete the file.
        /// </summary>
        public string GrapCurrentImage()
        {
            _logger.Debug("Parameter: ");
            
            var image = GetCurrentBvImage();
            if (image == null)
            {
                return string.Empty;
            }

            var tempFile = Path.Combine(SpecialFolder.GetTempDir(), EncryptenService.Instance.GetRandomJpegName());

            var result = ImageUtil.SaveAsJpeg(image, tempFile);
            if (!result)
            {
                return string.Empty;
            }

            return tempFile;
        }

        /// <summary>
        /// Deletes the Workspace subtree under the application's key in HKEY_CURRENT_USER. When the
        /// application key is missing, it returns true because there is nothing to delete. When the
        /// key exists but has no Workspace subkey, DeleteSubKeyTree throws ArgumentException and
        /// the method returns false.
        /// </summary>
        public bool DeleteWorkspace()
        {
            _logger.Debug("Parameter: ");
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\PRIDANEX GmbH\HRSoft", true))
            {
                if (key == null)
                {
                    return true;
                }

                try
                {
                    key.DeleteSubKeyTree("Workspace");
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        public string GetLastCalibrationSignature()
        {
            _logger.Debug("Parameter: ");
            return SettingsManger.Instance.GetLastCalibrationSignature();
        }

        /// <summary>
        /// Returns the last calibration as a token in the order user, offset 1, gain 1, offset 2,
        /// gain 2, which is the same order AddNewCalibration reads. Convert.ToString formats the
        /// doubles in the current culture, so the decimal separator may be a comma.
        /// </summary>
        public string GetLastCalibrationObj()
        {
            _logger.Debug("Parameter: ");
            var calObj = SettingsManger.Instance.GetLastCalibrationObj();

            return InterfaceFunctions.GetParameterArray(new List<string>
            {
                calObj.User,
                Convert.ToString(calObj.OffsetTe1),
                Convert.ToString(calObj.GainTe1),
                Convert.ToString(calObj.OffsetTe2),
                Convert.ToString(calObj.GainTe2)
            });
        }

        /// <summary>
        /// Parses a calibration token whose field count must equal CalibrationObj.TokenSize and
        /// passes the object to SettingsManger. A token that yields no fields, or the wrong number
        /// of fields, returns false before anything is stored.
        /// </summary>
        public bool AddNewCalibration(string caltoken)
        {
            _logger.Debug($"Parameter: caltoken={caltoken}");
            var parameterList = InterfaceFunctions.GetParameterList(caltoken);
            if (parameterList == null || parameterList.Count == 0)
            {
                return false;
            }

            var iSize = parameterList.Count;
            if (iSize != CalibrationObj.TokenSize)
            {
                return false;
            }

            var calObj = new CalibrationObj();

            for (var index = 0; index < iSize; index++)
            {
                string sParameter;
                switch (index)
                {
                    case 0:
                        calObj.User = parameterList[index];
                        break;
                    case 1:
                        // Commas are replaced by dots before parsing with the invariant culture,
                        // so "1,5" and "1.5" both become 1.5. This lets tokens from
                        // GetLastCalibrationObj in a comma culture be read back. A field that
                        // still is not a number throws FormatException, and nothing here catches
                        // it.
                        sParameter = parameterList[index].Replace(",", ".");
                        calObj.OffsetTe1 = Convert.ToDouble(sParameter, CultureInfo.InvariantCulture);
                        break;
                    case 2:
                        sParameter = parameterList[index].Replace(",", ".");
                        calObj.GainTe1 = Convert.ToDouble(sParameter, CultureInfo.InvariantCulture);
                        break;
                    case 3:
                        sParameter = parameterList[index].Replace(",", ".");
                        calObj.OffsetTe2 = Convert.ToDouble(sParameter, CultureInfo.InvariantCulture);
                        break;
                    case 4:
                        sParameter = parameterList[index].Replace(",", ".");
                        calObj.GainTe2 = Convert.ToDouble(sParameter, CultureInfo.InvariantCulture);
                        break;
                }
            }

            return SettingsManger.Instance.AddNewCalibration(calObj);
        }

        /// <summary>
        /// GetProcessesByName expects the name without the ".exe" extension and returns an empty
        /// array when nothing matches, so the count is 0 in that case.
        /// </summary>
        public int GetProcessInstanceCount(string processname)
        {
            _logger.Debug($"Parameter: processname{processname}");
            return System.Diagnostics.Process.GetProcessesByName(processname).Length;
        }

        /// <summary>
        /// Starts the recipe program from a fixed install folder. true only means the start call
        /// did not throw. Any exception is shown in a message box and gives false.
        /// </summary>
        public bool OpenVoidlessRecipeHandling()
        {
            try
            {
                var start = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "Pridanex.Voidless.Gui.exe",
                    Arguments = "",
                    WorkingDirectory = @"C:\Program Files (x86)\Pridanex GmbH\Voidless"
                };
                System.Diagnostics.Process.Start(start);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show($"Error recipe handling:{ex.Message}");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Sets the three flags in order. When enabling, it loads the init commands into the
        /// engine's list and sends them to the device. An exception is shown in a message box, and
        /// flags already set stay set. The method returns true in every case, even after an
        /// exception.
        /// </summary>
        public bool InitVoidless(bool initVoidless)
        {
            try
            {
                VoidlessOn = initVoidless;
                ModbusBaseVoidlessOn = initVoidless;
                Engine.VoidlessOn = initVoidless;
                if (initVoidless)
                {
                    Engine._dal.LoadInitCommands(ref Engine._initCommands);
                    Engine._device.SendData(ref Engine._initCommands);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show($"Error on InitVoidless:{ex.Message}");
            }

            return true;
        }

    }
}
