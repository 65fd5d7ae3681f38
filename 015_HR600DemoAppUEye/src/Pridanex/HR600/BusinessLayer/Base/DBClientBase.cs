using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Pridanex.HR600.BusinessLayer.Enums;
using Pridanex.HR600.BusinessLayer.Interfaces;
using Pridanex.HR600.BusinessLayer.Wrapper;
using GarneVo.Basic;
using Pridanex.HR600.BusinessLayer.Settings;
using Pridanex.HR600.BusinessLayer.User;
using LanreRia.DataObjects;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Interfaces;
using Pridanex.Database.Client;
using log4net;

namespace Pridanex.HR600.BusinessLayer.Base
{
    /// <summary>
    /// Basisklasse für den Datazugriff,
    /// enthält alle Dll Schnittstellen Funktionen des DBClient
    /// </summary>
    public class DBClientBase : ModBusBase, IDbClientInterface
    {
        #region attributes

        /// <summary>
        /// Logger, wrapper and managers are static, so every instance shares them and each
        /// constructor call replaces and re-initializes them.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //alle Module nutzen diese Instanzen des Wrappers
        private static DataLayerToFramework _dataWrapper;
        private static IConfigurationManager _configurationManager;
        private static IUserManager _userManager;
        private static IProfileManager _profileManager;

        /// <summary>
        /// Search input kept between GetSolderProfilQueryFromMultipleParam and
        /// RequerySolderProfilQuery; it stays null until the first search.
        /// </summary>
        private ProfilDataObj _objLastSearch;
        private int _lastSearchType;

        /// <summary>
        /// Each list below is refilled by the method in its name and read by the index-based
        /// getters. They are per instance, so getters must be called on the same object that ran
        /// the query.
        /// </summary>
        private readonly List<IPridanexProfileTreeNode> _allTreeNodesCreatedFromMethodeGetRootUser = new List<IPridanexProfileTreeNode>();
        private readonly List<IPridanexProfile> _listOfProfilesFromMethodeReadProfilTemplates = new List<IPridanexProfile>();
        private readonly List<IPridanexProfileTreeNode> _allChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers = new List<IPridanexProfileTreeNode>();
        private readonly List<IPridanexProfile> _listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken = new List<IPridanexProfile>();
        private readonly List<LanreRia.DataObjects.TreeNode> _solderNodes;

        #endregion attributes

        #region constructor/destructor
        /// <summary>
        /// Konstruktor
        /// </summary>
        protected DBClientBase()
        {
            _logger.Debug("Try to init DataManager.");
            // The managers are taken from the wrapper before InitDataLayer and initialized after
            // it, in the order user, configuration, profile.
            _dataWrapper = DataLayerToFramework.Instance;
            _configurationManager = _dataWrapper.ConfigurationManager;
            _userManager = _dataWrapper.UserManager;
            _profileManager = _dataWrapper.ProfileManager;
            _dataWrapper.InitDataLayer();

            _logger.Debug("Try to init UserManager.");
            _userManager.Init();

            _logger.Debug("Try to init ConfigurationManager.");
            _configurationManager.Init();

            _logger.Debug("Try to init ProfileManager.");
            _profileManager.Init();

            // Logs the connection string and connects 029's client to the DB host service.
            CreateAndConnectDbClient();
            _lastSearchType = 0;
            _solderNodes = new List<LanreRia.DataObjects.TreeNode>();
        }


        /// <summary>
        /// Destruktor
        /// </summary>
        ~DBClientBase()
        {
            // Runs on the finalizer thread. CloseClientConnection only logs.
            CloseClientConnection();
        }

        #endregion constructor/destructor

        #region Service abhängige Interface Funktionen
        /// <summary>
        /// Erzeugt Service Instanz von DBClientService
        /// und verbindet client mit Service
        /// </summary>
        private void CreateAndConnectDbClient()
        {
            _logger.Debug("Parameter: ");

            // connect to db
            var defaultconnection = _dataWrapper.GetDatabaseConnection();
            _logger.Debug("DefaultConnection=" + defaultconnection);

            // The client endpoint of the program's config leads to the DB host service (004). A
            // host that does not answer is reported by CreateConnectionAutomatic and leaves the
            // channel faulted, so the calls through ZaldeTo return their fallbacks. A process
            // whose config names no client endpoint does not try.
            var clients = System.Configuration.ConfigurationManager.GetSection("system.serviceModel/client") as System.ServiceModel.Configuration.ClientSection;
            if (clients != null && clients.Endpoints.Count > 0)
            {
                ZaldeTo.Instance.CreateConnectionAutomatic();
            }
        }

        /// <summary>
        /// Schließt Client Connection
        /// </summary>
        private void CloseClientConnection()
        {
            _logger.Debug("Parameter: ");
        }
        #endregion Service abhängige Interface Funktionen

        #region Dll Interface Funktionen
        /// <summary>
        /// Always true; there is no service to check.
        /// </summary>
        public bool IsServiceRunning()
        {
            _logger.Debug("Parameter: ");
            return true;
        }


        public bool IsClientConnectionOpend()
        {
            _logger.Debug("Parameter: ");
            return _configurationManager.IsDataManagerReady;
        }

        /// <summary>
        /// Always true, and IsClientConnectionFaulted always false; only IsClientConnectionOpend
        /// asks the configuration manager.
        /// </summary>
        public bool IsClientConnectionClosed()
        {
            _logger.Debug("Parameter: ");
            return true;
        }

        public bool IsClientConnectionFaulted()
        {
            _logger.Debug("Parameter: ");
            return false;
        }

        /// <summary>
        /// Setzt neuen Sql Connectionstring
        /// und öffnet nach SQL Datenbank läuft Service reconnect
        /// </summary>
        /// <param name="sSqlConnection">Sql ConnectionString nach System.Data.SqlClient.SqlConnectionStringBuilder</param>
        public void InitializeConnection(string sSqlConnection)
        {
            _logger.Debug("Parameter: sSqlConnection=" + sSqlConnection);

            if (!_dataWrapper.SetNewDataBaseConnection(sSqlConnection))
            {
                _logger.Error("Could not set new database connection: " + sSqlConnection);
            }
        }


        /// <summary>
        /// Setzt neuen Sql Connectionstring
        /// und öffnet nach SQL Datenbank läuft Service reconnect
        /// </summary>
        /// <param name="server">Server Name, "." = local</param>
        /// <param name="database">Datenbank Name</param>
        /// <param name="user">Benutzername</param>
        /// <param name="password">Password</param>
        /// <param name="trusted">Ignoriert User & Password!, true használja a Windows bejelentkezési azonosítóját</param>
        public void InitializeConnectionEx(string server, string database, string user, string password, bool trusted)
        {
            _logger.Debug("Parameter: server=" + server + ", database=" + database + ", user=" + user + ", password=**********, trusted=" + trusted);

            _dataWrapper.SetNewDataBaseConnection(server, database, user, password, trusted);

            if (!_dataWrapper.SetNewDataBaseConnection(server, database, user, password, trusted))
            {
                _logger.Error("Could not set new database connection: " + server + ", " + database + ", " + user + ", password = **********, " + trusted);
            }
        }

        /// <summary>
        /// Liefert die Datenbank Connection zurück
        /// </summary>
        /// <returns>Connectionstring</returns>
        public string GetDatabaseConnection()
        {
            _logger.Debug("Parameter: ");
            string result = _dataWrapper.GetDatabaseConnection();
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Prüft ob eine Datenbank vorhanden ist
        /// </summary>
        /// <returns></returns>
        public bool CheckDatabaseExist()
        {
            _logger.Debug("Parameter: ");
            // Re-initializes the configuration manager on every call before reading its ready
            // flag.
            _configurationManager.Init();
            var result = _configurationManager.IsDataManagerReady;
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Erstellt alle Datenbanktabellen neu an wenn nicht vorhanden
        /// </summary>
        /// <returns></returns>
        public bool CreateMissingTables()
        {
            _logger.Debug("Parameter: ");
            return _dataWrapper.InitDataLayer();
        }

        /// <summary>
        /// Setzt den Passwortlogin
        /// und öffnet nach SQL Datenbank läuft Service reconnect
        /// </summary>
        /// <returns></returns>
        public bool DefinePasswordLogin()
        {
            _logger.Debug("Parameter: ");
            return ((Pridanex.Database.Client.Base.DBClientBase)ZaldeTo.Instance).DefinePasswordLogin();
        }

        /// <summary>
        /// Setzt den Passwortlogin
        /// und öffnet nach SQL Datenbank läuft Service reconnect
        /// </summary>
        /// <returns></returns>
        public bool ChangeToPasswordLogin()
        {
            _logger.Debug("Parameter: ");
            return ((Pridanex.Database.Client.Base.DBClientBase)ZaldeTo.Instance).ChangeToPasswordLogin();
        }

        /// <summary>
        /// Ermittelt die aktuellen SQL UserRechte für eine SQL Datenbank
        /// </summary>
        /// <returns>0 = nicht vorhanden</returns>
        public bool DbAuthorization()
        {
            _logger.Debug("Parameter: ");
            return ((Pridanex.Database.Client.Base.DBClientBase)ZaldeTo.Instance).DbAuthorization();
        }

        /// <summary>
        /// Erzeugt eine neue Datenbank und attached dies an die Connection
        /// </summary>
        /// <returns>true bei Erfolg</returns>
        public bool CreateNewSqlDatabase()
        {
            _logger.Debug("Parameter: ");
            // The database folder is created under the program data folder before the database is
            // created there.
            string sDatabaseFile = Path.Combine(SpecialFolder.GetProgramDataFolder(), @"PRIDANEX GmbH\HRControl\Database");
            FileUtil.CreateDirectory(sDatabaseFile);

            return _dataWrapper.CreateNewDataBase(sDatabaseFile);
        }

        /// <summary>
        /// Attached eine Datenbank an die aktuelle Connection
        /// </summary>
        /// <param name="sDatabaseFile">Pfad nach der Datenbank .mdf Datei</param>
        /// <returns>true wenn Vorhanden</returns>
        public bool AttachSqlDatabase(string sDatabaseFile)
        {
            _logger.Debug("Parameter: sDatabaseFile=" + sDatabaseFile);
            _logger.Debug("This methode is no longer necessary! Return alwas True!");
            return true;
        }

        /// <summary>
        /// Detached eine Datenbank an die aktuelle Connection
        /// </summary>
        /// <returns>true bei Erfolg</returns>
        public bool DetachSqlDatabase()
        {
            _logger.Debug("Parameter: ");
            _logger.Debug("This methode is no longer necessary! Return alwas True!");
            return true;
        }

        /// <summary>
        /// Always -1. The transaction ids passed to other methods are ignored.
        /// </summary>
        public int GetNewTransactionId()
        {
            _logger.Debug("Parameter: ");
            _logger.Debug("This methode is no longer necessary! Return alwas -1!");
            return -1;
        }

        /// <summary>
        /// Commit auf vorhandener transaction id
        /// </summary>
        /// <param name="nTransActionId">vorhandene gültige transaction id</param>
        /// <returns>true bei Erfolg</returns>
        public bool CommitAndCloseTransactionId(int nTransActionId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId);
            _logger.Debug("This methode is no longer necessary! Return alwas True!");
            return true;
        }

        /// <summary>
        /// Rollback auf vorhandener transaction id
        /// </summary>
        /// <param name="nTransActionId">vorhandene gültige transaction id</param>
        /// <returns>true bei Erfolg</returns>
        public bool RollbackAndCloseTransactionId(int nTransActionId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId);
            _logger.Debug("This methode is no longer necessary! Return alwas True!");
            return true;
        }

        /// <summary>
        /// Prüft ob Datenbank Schemaupdates vorhanden sind
        /// </summary>
        /// <returns>true bei Updates</returns>
        public bool CheckAvailableDatabaseUpdates()
        {
            _logger.Debug("Parameter: ");
            return _dataWrapper.CheckIfDatabaseVersionIsDifferent();
        }

        public bool ProceedDatabaseUpdates()
        {
            _logger.Debug("Parameter: ");
            return _dataWrapper.ProceedDatabaseUpdates();
        }

        /// <summary>
        /// Importiert Daten in die Datenbank welche über das Creator-Tool
        /// aus einer .nef Datei erzeugt wurden
        /// </summary>
        /// <param name="filename">Pfad zur .nef Datei</param>
        /// <returns>true bei Erfolg</returns>
        public bool StartDataImport(string filename)
        {
            _logger.Debug("Parameter: filename=" + filename);
            var result = _dataWrapper.StartDataImport(filename);
            _logger.Debug("result=" + result);
            return result;
        }

        public bool HandleDefaultProfilImports(string language)
        {
            _logger.Debug("Parameter: language=" + language);
            return _dataWrapper.HandleDefaultProfilImports(language);
        }

        /// <summary>
        /// fügt neues Dokument der Datenbank hinzu
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="sDescription">Bezeichnung des Dokuments</param>
        /// <param name="sDocPath">Path zur Datei</param>
        /// <returns>Id, 0 wenn keinen Erfolg</returns>
        public uint InsertNewDocument(int nTransActionId, string sDescription, string sDocPath)
        {
            // The transaction id is only logged, as in all methods here. The transaction methods
            // do no work, so no call groups several saves.
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", sDescription=" + sDescription + ", sDocPath=" + sDocPath);
            uint result = 0;
            
            // true stores the file as a document. InsertNewImage passes false, but both end up in
            // the same document store and id space that GetDocumentById reads.
            IPridanexDocument pridanexDocument = _profileManager.CreateNewPridanexDocument(sDescription, sDocPath, true);
            if (pridanexDocument != null)
            {
                // 0 is returned when creation fails, so 0 is never a valid document id here.
                result = (uint)_dataWrapper.GetId(pridanexDocument);               
            }            
            return result;
        }

        /// <summary>
        /// fügt neues Image der Datenbank hinzu
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="sDescription">Bezeichnung des Images</param>
        /// <param name="sImagePath">Path zur Datei</param>
        /// <returns>Id, 0 wenn keinen Erfolg</returns>
        public uint InsertNewImage(int nTransActionId, string sDescription, string sImagePath)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", sDescription=" + sDescription + ", sImagePath=" + sImagePath);
            uint result = 0;
            IPridanexDocument pridanexDocument = _profileManager.CreateNewPridanexDocument(sDescription, sImagePath, false);
            if(pridanexDocument != null)
            {
                result = (uint)_dataWrapper.GetId(pridanexDocument);
            }
            
            return result;
        }

        /// <summary>
        /// ersetzt das vorhandene Dokument in der Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Id aus Datenbank</param>
        /// <param name="sDocPath">Path nach der Datei</param>
        /// <returns>true bei Erfolg</returns>
        public bool ReplaceDocument(int nTransActionId, uint nId, string sDocPath)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", sDocPath=" + sDocPath);
            var document = _dataWrapper.GetDocumentById(nId);
            if (document != null)
            {
                // Only the content and file name are replaced. The stored description is kept.
                IPridanexDocument pridanexDocument = _profileManager.CreateNewPridanexDocument(document.Description, sDocPath, true);
                if (pridanexDocument == null)
                {
                    _logger.Error("Couldn't create document from " + sDocPath);
                    return false;
                }
                document.Document = pridanexDocument.Document;
                document.DocName = pridanexDocument.DocName;
                var result = _profileManager.Save(document);
                _logger.Debug("result=" + result);
                return result;
            }
            _logger.Error("No Document with id:" + nId + " found!");
            return false;
        }

        /// <summary>
        /// ersetzt das vorhandene Image in der Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Id aus Datenbank</param>
        /// <param name="sImagePath">Path nach der Datei</param>
        /// <returns>true bei Erfolg</returns>
        public bool ReplaceImage(int nTransActionId, uint nId, string sImagePath)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", sImagePath=" + sImagePath);
            var document = _dataWrapper.GetDocumentById(nId);
            if (document != null)
            {
                IPridanexDocument pridanexDocument = _profileManager.CreateNewPridanexDocument(document.Description, sImagePath, false);
                if (pridanexDocument == null)
                {
                    _logger.Error("Couldn't create image from " + sImagePath);
                    return false;
                }
                document.Document = pridanexDocument.Document;
                document.DocName = pridanexDocument.DocName;
                var result = _profileManager.Save(document);
                _logger.Debug("result=" + result);
                return result;
            }
            _logger.Error("No Document with id:" + nId + " found!");
            return false;
        }

        /// <summary>
        /// ändert Dokument Bezeichnung
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Id aus Datenbank</param>
        /// <param name="sDescription">neue Bezeichnung</param>
        /// <returns>true bei Erfolg</returns>
        public bool UpdateDocumentDescription(int nTransActionId, uint nId, string sDescription)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", sDescription=" + sDescription);
            var document = _dataWrapper.GetDocumentById(nId);
            if (document != null)
            {
                document.Description = sDescription;
                var result = _profileManager.Save(document);
                _logger.Debug("result=" + result);
                return result;
            }

            _logger.Error("No Document with id:" + nId + " found!");
            return false;
        }

        /// <summary>
        /// Löscht Dokument aus Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Id aus Datenbank</param>
        /// <returns>true bei Erfolg</returns>
        public bool DeleteDocumentById(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            var document = _dataWrapper.GetDocumentById(nId);
            if (document != null)
            {
                var result = _profileManager.Delete(document);
                _logger.Debug("result=" + result);
                return result;
            }

            _logger.Error("No Document with id:" + nId + " found!");
            return false;
        }

        /// <summary>
        /// liefert die Bezeichnung des Dokuments
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Id aus Datenbank</param>
        /// <returns>Bezeichnung aus Datenbank</returns>
        public string GetDocumentDescription(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            var document = _dataWrapper.GetDocumentById(nId);

            if (document != null)
            {
                return document.Description;
            }

            _logger.Error("No Document with id:" + nId + " found!");
            return string.Empty;
        }

        /// <summary>
        /// liefert ein Bitmap aus der Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Id aus Datenbank</param>
        /// <returns>Handle zu einem Bitmap Objekt</returns>
        public IntPtr GetHBITMAPByDocId(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            // Both a missing record and a record without content give IntPtr.Zero.
            Stream document = null;
            IPridanexDocument pridanexDocument = _dataWrapper.GetDocumentById(nId);
            if (pridanexDocument != null)
            {
                document = pridanexDocument.Document;
            }
            else
            {
                _logger.Error("No Document with id:" + nId + " found!");
            }
            if (document == null)
                return IntPtr.Zero;

            var imageUtil = new ImageUtil();
            return imageUtil.GetHBITMAPFromStream(document);
        }

        /// <summary>
        /// liefert ein Bitmap aus der Datenbank wenn Document vom Typ Image ist
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Id aus Datenbank</param>
        /// <param name="nWidth">Breite des Rückgabebitmaps</param>
        /// <param name="nHeight">Höhe des Rückgabebitmaps</param>
        /// <returns>Handle zu einem Bitmap Objekt</returns>
        public IntPtr GetScaleHBITMAPByDocId(int nTransActionId, uint nId, int nWidth, int nHeight)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nWidth=" + nWidth + ", nHeight=" + nHeight);
            Stream document = null;
            IPridanexDocument pridanexDocument = _dataWrapper.GetDocumentById(nId);

            if (pridanexDocument != null)
            {
                document = pridanexDocument.Document;
            }
            else
            {
                _logger.Error("No Document with id:" + nId + " found!");
            }
            if (document == null)
                return IntPtr.Zero;

            var imageUtil = new ImageUtil();
            return imageUtil.GetHBITMAPFromStream(document, nWidth, nHeight);
        }

        /// <summary>
        /// Öffnet Dokument aus Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Id aus Datenbank</param>
        public void ShowDocument(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            var sPath = SpecialFolder.GetMyTempDir();
            string sFile = null;
            // The temp folder is created on demand. The file is named after the stored DocName, so
            // two documents with the same name share one file.
            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }

            var document = _dataWrapper.GetDocumentById(nId);
            if (document != null)
            {
                sFile = Path.Combine(sPath, Path.GetFileName(document.DocName));
                FileStream fs = null;
                try
                {
                    fs = new FileStream(sFile, FileMode.Create,
                        FileAccess.Write);
                    // The content must be a MemoryStream. Any other stream type throws, the
                    // exception is logged, and the file is still handed to the shell because sFile
                    // is already set.
                    var nArr = ((MemoryStream)document.Document).ToArray();
                    fs.Write(nArr, 0, nArr.Length);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                }
                finally
                {
                    if (fs != null) fs.Close();
                }
            }

            if (!string.IsNullOrEmpty(sFile))
            {
                // The last argument 5 is the Win32 show command SW_SHOW. The file opens in
                // whatever program the shell associates with its extension.
                Shell32.ShellExecute(0, "open", sFile, "", "", 5);
            }
        }

        /// <summary>
        /// Reads one heater block of five floats: the config id as a plain number, then four floats
        /// whose raw bit patterns carry the byte-sized settings. On return nIndex has moved 5 slots
        /// on. nZone comes from the argument (0 to 3), not from the array.
        /// </summary>
        private HeaterConfigDataObj GetHeaterConfigObjFromValues(ref int nIndex, float[] fValues, uint nZone)
        {
            var result = new HeaterConfigDataObj
            {
                nConfigID = (uint) fValues[nIndex++],
                nZone = nZone
            };

            // The four floats after the config id are not numbers. BitConverter.GetBytes hands
            // back the float's four bytes in machine byte order, and each byte is one setting.
            // Boost values 10, 20 and 30 sit in the float whose bytes are [10, 20, 30, 0]. The
            // slot must reach this code bit-for-bit, so any arithmetic or rounding on it on the
            // way scrambles the settings.
            byte[] nArr;
            byte[] nArr2;
            byte[] nArr3;
            byte[] nArr4;

            //float->uint
            nArr = BitConverter.GetBytes(fValues[nIndex++]);
            // Byte 3 of this float and of the next three is never read. TransformHeaterConfig
            // always writes 0 there.
            result.nBoostBotHeater1 = nArr[0];
            result.nBoostBotHeater2 = nArr[1];
            result.nBoostBotHeater3 = nArr[2];

            nArr2 = BitConverter.GetBytes(fValues[nIndex++]);
            // Any nonzero byte counts as enabled, so 1 and 255 both give true.
            result.bBotHeater1Enable = nArr2[0] > 0;
            result.bBotHeater2Enable = nArr2[1] > 0;
            result.bBotHeater3Enable = nArr2[2] > 0;

            nArr3 = BitConverter.GetBytes(fValues[nIndex++]);
            // Top heater 2 sits in byte 0 and top heater 1 in byte 1. TransformHeaterConfig uses
            // the same swapped order, and both methods must change together.
            result.bTopHeater2Enable = nArr3[0] > 0;
            result.bTopHeater1Enable = nArr3[1] > 0;

            nArr4 = BitConverter.GetBytes(fValues[nIndex++]);
            result.nControlMode = nArr4[0];
            result.nFanSpeed = nArr4[1];
            result.nBalance = nArr4[2];

            return result;
        }

        private PlacerDataObj GetPositionsFromValues(ref int nIndex, float[] fValues)
        {
            return new PlacerDataObj
            {
                nAutomation = (int)fValues[nIndex++],
                nTargetPosX = (int)fValues[nIndex++],
                nTargetPosY = (int)fValues[nIndex++],
                nPlacerPosZ = (int)fValues[nIndex++],
                nPlaceMode = (int)fValues[nIndex++],
                nScaleX = (int)fValues[nIndex++],
                nScaleY = (int)fValues[nIndex++],
                nInvertTargetImageOperator = ((int)fValues[nIndex++]) != 0,
                nInvertComponentImageOperator = ((int)fValues[nIndex++]) != 0,
                nFilterValue = (uint)fValues[nIndex++]
            };
        }

        /// <summary>
        /// Builds a profile from the interop pair. The token holds six text fields, and fValues
        /// holds 54 floats in a fixed layout: indices 0-23 profile values, 24-33 placer values,
        /// 34-53 four heater blocks of 5. A shorter array throws IndexOutOfRangeException partway
        /// through.
        /// </summary>
        private ProfilDataObj GetDataObjFromComIterop(string sValueToken, float[] fValues)
        {
            var profilData = new ProfilDataObj();
            //aus Übergabeparameter filtern
            var listValues = InterfaceFunctions.GetParameterList(sValueToken);
            // Missing tokens become the literal "<undefined>" rather than null or empty. A token
            // with only three parts yields "<undefined>" for both print positions and the Guid.
            profilData.sProfilName = (listValues.Count < 1 ? "<undefined>" : listValues[0].Trim());
            profilData.sBoardName = (listValues.Count < 2 ? "<undefined>" : listValues[1].Trim());
            profilData.sComponent = (listValues.Count < 3 ? "<undefined>" : listValues[2].Trim());
            profilData.sPrintPosX = (listValues.Count < 4 ? "<undefined>" : listValues[3].Trim());
            profilData.sPrintPosY = (listValues.Count < 5 ? "<undefined>" : listValues[4].Trim());
            profilData.Guid = (listValues.Count < 6 ? "<undefined>" : listValues[5].Trim());

            //aus Float values
            int nIndex = 0;
            // Float to uint truncates toward zero, so 12.9 arrives as 12. The slots are expected
            // to hold whole non-negative numbers.
            profilData.nProfilID = (uint)fValues[nIndex++];
            profilData.nCalibrationValue = (uint)fValues[nIndex++];
            profilData.nImageID = (uint)fValues[nIndex++];
            profilData.nDocID = (uint)fValues[nIndex++];
            profilData.nDeviceType = (uint)fValues[nIndex++];
            profilData.nTime1 = (uint)fValues[nIndex++];
            profilData.nTime2 = (uint)fValues[nIndex++];
            profilData.nTime3 = (uint)fValues[nIndex++];
            profilData.nTime4 = (uint)fValues[nIndex++];
            profilData.nTempInit = (uint)fValues[nIndex++];
            profilData.nTemp1 = (uint)fValues[nIndex++];
            profilData.nTemp2 = (uint)fValues[nIndex++];
            profilData.nTemp3 = (uint)fValues[nIndex++];
            profilData.nTempLiquid = (uint)fValues[nIndex++];
            profilData.nTemp3Desolder = (uint)fValues[nIndex++];
            profilData.nTempPipette = (uint)fValues[nIndex++];
            profilData.nTime4Desolder = (uint)fValues[nIndex++];
            profilData.nAutomation = (uint)fValues[nIndex++];
            profilData.nProfilType = (uint)fValues[nIndex++];
            profilData.nSynchronisation = (uint)fValues[nIndex++];
            profilData.nOrientationResID = (uint)fValues[nIndex++];
            profilData.nSensor = (uint)fValues[nIndex++];
            profilData.nAdapterResID = (uint)fValues[nIndex++];
            profilData.nHeadPos = (uint)fValues[nIndex++];

            // Order matters: the placer block starts at index 24, then heater zones 0, 1, 2 and 3
            // follow at 34, 39, 44 and 49.
            profilData.PlacerData = GetPositionsFromValues(ref nIndex, fValues);
            profilData.HeatertConfig1 = GetHeaterConfigObjFromValues(ref nIndex, fValues, 0);
            profilData.HeatertConfig2 = GetHeaterConfigObjFromValues(ref nIndex, fValues, 1);
            profilData.HeatertConfig3 = GetHeaterConfigObjFromValues(ref nIndex, fValues, 2);
            profilData.HeatertConfig4 = GetHeaterConfigObjFromValues(ref nIndex, fValues, 3);

            return profilData;
        }

        /// <summary>
        /// Writes the inverse of GetHeaterConfigObjFromValues: 5 floats per heater. Every byte
        /// offset and the swapped top-heater order must match that method, or the values come back
        /// in the wrong fields.
        /// </summary>
        private void TransformHeaterConfig(HeaterConfigDataObj obj, ref int nIndex, float[] fValues)
        {
            fValues[nIndex++] = obj.nConfigID;
            var nArr1 = new byte[4];

            // float->uint
            nArr1[0] = (byte)obj.nBoostBotHeater1;
            nArr1[1] = (byte)obj.nBoostBotHeater2;
            nArr1[2] = (byte)obj.nBoostBotHeater3;
            // BitConverter.ToSingle reinterprets the four bytes as a float without converting
            // them. The result is usually a tiny denormal value and must be passed on untouched.
            fValues[nIndex++] = BitConverter.ToSingle(nArr1, 0);

            var nArr2 = new byte[4];
            // Convert.ToByte maps true to 1 and false to 0, which the reader turns back into a
            // bool with "> 0".
            nArr2[0] = Convert.ToByte(obj.bBotHeater1Enable);
            nArr2[1] = Convert.ToByte(obj.bBotHeater2Enable);
            nArr2[2] = Convert.ToByte(obj.bBotHeater3Enable);
            fValues[nIndex++] = BitConverter.ToSingle(nArr2, 0);

            var nArr3 = new byte[4];
            nArr3[0] = Convert.ToByte(obj.bTopHeater2Enable);
            nArr3[1] = Convert.ToByte(obj.bTopHeater1Enable);
            fValues[nIndex++] = BitConverter.ToSingle(nArr3, 0);

            var nArr4 = new byte[4];
            nArr4[0] = (byte)obj.nControlMode;
            nArr4[1] = (byte)obj.nFanSpeed;
            nArr4[2] = (byte)obj.nBalance;
            fValues[nIndex++] = BitConverter.ToSingle(nArr4, 0);
        }

        private void TransformPositionValues(PlacerDataObj obj, ref int nIndex, float[] fValues)
        {
            fValues[nIndex++] = obj.nAutomation;
            fValues[nIndex++] = obj.nTargetPosX;
            fValues[nIndex++] = obj.nTargetPosY;
            fValues[nIndex++] = obj.nPlacerPosZ;
            fValues[nIndex++] = obj.nPlaceMode;
            fValues[nIndex++] = obj.nScaleX;
            fValues[nIndex++] = obj.nScaleY;
            // The placer flags go out as 1 or 0, and GetPositionsFromValues reads any nonzero
            // value as true.
            fValues[nIndex++] = Convert.ToInt32(obj.nInvertTargetImageOperator);
            fValues[nIndex++] = Convert.ToInt32(obj.nInvertComponentImageOperator);
            fValues[nIndex++] = obj.nFilterValue;
        }

        /// <summary>
        /// Inverse of GetDataObjFromComIterop. It fills the same 54-slot layout in place and
        /// rebuilds the six-part text token. The caller's array must have at least 54 entries.
        /// </summary>
        private void TransformProfilObjToCom(ProfilDataObj obj, ref string sValues, float[] fValues)
        {
            // A null sValues is rejected even though the value is replaced below. Callers pass
            // string.Empty or a token.
            if (sValues == null)
                throw new ArgumentNullException("sValues");

            var listValues = new List<string>();

            //aus Übergabeparameter zusammenbauen
            listValues.Add(obj.sProfilName);
            listValues.Add(obj.sBoardName);
            listValues.Add(obj.sComponent);
            listValues.Add(obj.sPrintPosX);
            listValues.Add(obj.sPrintPosY);
            listValues.Add(obj.Guid);

            // Only these six text fields go into the token. Anything beyond them in a caller's
            // original token is lost on a round trip.
            sValues = InterfaceFunctions.GetParameterArray(listValues);

            //aus Float values
            int nIndex = 0;

            // The uint fields become float, which holds whole numbers exactly only up to
            // 16,777,216. A larger id or value is rounded, so 16,777,217 is stored as 16,777,216.
            fValues[nIndex++] = obj.nProfilID;
            fValues[nIndex++] = obj.nCalibrationValue;
            fValues[nIndex++] = obj.nImageID;
            fValues[nIndex++] = obj.nDocID;
            fValues[nIndex++] = obj.nDeviceType;
            fValues[nIndex++] = obj.nTime1;
            fValues[nIndex++] = obj.nTime2;
            fValues[nIndex++] = obj.nTime3;
            fValues[nIndex++] = obj.nTime4;
            fValues[nIndex++] = obj.nTempInit;
            fValues[nIndex++] = obj.nTemp1;
            fValues[nIndex++] = obj.nTemp2;
            fValues[nIndex++] = obj.nTemp3;
            fValues[nIndex++] = obj.nTempLiquid;
            fValues[nIndex++] = obj.nTemp3Desolder;
            fValues[nIndex++] = obj.nTempPipette;
            fValues[nIndex++] = obj.nTime4Desolder;
            fValues[nIndex++] = obj.nAutomation;
            fValues[nIndex++] = obj.nProfilType;
            fValues[nIndex++] = obj.nSynchronisation;
            fValues[nIndex++] = obj.nOrientationResID;
            fValues[nIndex++] = obj.nSensor;
            fValues[nIndex++] = obj.nAdapterResID;
            fValues[nIndex++] = obj.nHeadPos;
            // PlacerData and all four heater configs must be non-null here. A missing block throws
            // NullReferenceException after the first slots are already written.
            TransformPositionValues(obj.PlacerData, ref nIndex, fValues);

            TransformHeaterConfig(obj.HeatertConfig1, ref nIndex, fValues);
            TransformHeaterConfig(obj.HeatertConfig2, ref nIndex, fValues);
            TransformHeaterConfig(obj.HeatertConfig3, ref nIndex, fValues);
            TransformHeaterConfig(obj.HeatertConfig4, ref nIndex, fValues);
        }

        /// <summary>
        /// exportiert ein Profil aus Datenbank in angegebene Datei
        /// </summary>
        /// <param name="nId">Id aus Datenbank</param>
        /// <param name="outpath">Pfad zum Ausgabeverzeichnis</param>
        /// <returns>true bei Erfolg</returns>
        public bool ExportProfilById(uint nId, string outpath)
        {
            _logger.Debug("Parameter: nId=" + nId + ", outpath=" + outpath);
            var result = false;

            // Returns false when the id is not found, without touching outpath.
            var pridanexProfile = _dataWrapper.GetProfileById(nId);
            if (pridanexProfile != null)
            {
                result = _dataWrapper.ExportPridanexProfile(pridanexProfile, outpath);
            }
            else
            {
                _logger.Error("Could't found profile with id=" + nId);
            }

            _logger.Debug("result=" + result);
            return result;
        }

        public bool CheckProfilGuidExistance(string guid)
        {
            _logger.Debug("Parameter: guid=" + guid);
            var pridanexProfile = _profileManager.GetProfileByGuid(guid);
            _logger.Debug("pridanexProfile=" + pridanexProfile);
            return pridanexProfile != null;
        }

        public bool CheckImportExistance(string file)
        {
            _logger.Debug("Parameter: file=" + file);
            // The file is read only to get its Guid. True means a profile with that Guid is
            // already stored; an unreadable file gives false.
            var pridanexProfile = _dataWrapper.ImportPridanexProfile(file);
            if (pridanexProfile != null)
            {
                var existingProfile = _profileManager.GetProfileByGuid(pridanexProfile.Guid);
                _logger.Debug("existingProfile=" + existingProfile);
                return existingProfile != null;
            }

            _logger.Error("Could't import Profile from " + file);
            return false;
        }

        /// <summary>
        /// importiert ein Profil aus Datei in die Datenbank
        /// </summary>
        /// <param name="parentId">übergeordnetes Element</param>
        /// <param name="file">Datei</param>
        /// <returns>Id des Profils, 0 wenn keinen Erfolg</returns>
        public uint ImportProfilFromFile(uint parentId, string file)
        {
            _logger.Debug("Parameter: parentId=" + parentId + ", file=" + file);
            var pridanexProfile = _dataWrapper.ImportPridanexProfile(file);
            // Unlike InsertNewProfil, nothing here is checked for null and only the parent node is
            // saved. The return value is the id that GetId reports after that save.
            var parentnode = _dataWrapper.GetProfileTreeNodeById(parentId);
            _profileManager.AddProfileToTreeNode(pridanexProfile, parentnode);
            _profileManager.Save(parentnode);

            return (uint)_dataWrapper.GetId(pridanexProfile);
        }

        /// <summary>
        /// Fügt neues Profil in die Datenbank ein
        /// Voraussetzung: fValues enthält alle Datenwerte des Profils
        /// und sValueToken enthält Teil der Werte aus fValues als string 
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="sValueToken">String für zusätzliche Werte</param>
        /// <param name="fValues">Array float Werten</param>
        /// <param name="parentId">übergeordnetes Element</param>
        /// <returns>Id des Profils, 0 wenn keinen Erfolg</returns>
        public uint InsertNewProfil(int nTransActionId, string sValueToken, float[] fValues, uint parentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", sValueToken=" + sValueToken + ", fValues.Length=" + fValues.Length + ", parentId=" + parentId);

            // The existing comment applies: any id in fValues[0] is ignored.
            var profilDataObject = GetDataObjFromComIterop(sValueToken, fValues);
            //der Wert 0 ist normal, dann wird in der Datenbank ein neuer Datensatz angelegt, ansonst ein vorhandener aktualisiert
            profilDataObject.nProfilID = 0;
            var pridanexProfile = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(profilDataObject);
            if (pridanexProfile == null)
            {
                _logger.Error("Couldn't create PridanexProfile by ProfilDataObj.");
                return 0;
            }
            // Steps run in order and return 0 at the first failure. A later failure does not undo
            // earlier steps, so a saved profile can remain without its tree node saved.
            var parentTreeNode = _dataWrapper.GetProfileTreeNodeById(parentId);
            if (parentTreeNode == null)
            {
                _logger.Error("Couldn't find PridanexProfileTreeNode by Id=" + parentId);
                return 0;
            }
            if (!_profileManager.AddProfileToTreeNode(pridanexProfile, parentTreeNode))
            {
                _logger.Error("Couldn't add PridanexProfile=" + pridanexProfile + " to PridanexProfileTreeNode=" + parentTreeNode);
                return 0;
            }
            if (!_profileManager.Save(pridanexProfile))
            {
                _logger.Error("Couldn't save PridanexProfile=" + pridanexProfile);
                return 0;
            }
            if (!_profileManager.Save(parentTreeNode))
            {
                _logger.Error("Couldn't save PridanexProfileTreeNode=" + parentTreeNode);
                return 0;
            }
            return (uint)_dataWrapper.GetId(pridanexProfile);
        }

        /// <summary>
        /// liefert das benötigte Profil aus der Datenbank ab
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <param name="fValues">float Arrayfür die Daten</param>
        /// <returns>String enthält weitere Datenwerte</returns>
        public string GetProfilById(int nTransActionId, uint nId, float[] fValues)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", fValues.Length=" + fValues.Length);
            var pridanexProfile = _dataWrapper.GetProfileById(nId);

            // When no data object comes back, fValues is left untouched and an empty string is
            // returned.
            var profilDataObject = _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexProfile);
            if (profilDataObject == null)
                return "";

            string sRetPara = string.Empty;
            TransformProfilObjToCom(profilDataObject, ref sRetPara, fValues);
            return sRetPara;
        }

        /// <summary>
        /// liefert das benötigte Profil aus der Datenbank ab
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <param name="fValues">float Arrayfür die Daten</param>
        /// <returns>String enthält weitere Datenwerte</returns>
        public string GetTemplateProfilById(int nTransActionId, uint nId, float[] fValues)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", fValues.Length=" + fValues.Length);
            ProfilDataObj profilDataObject;
            var pridanexProfile = _dataWrapper.GetProfileTemplateById(nId);
            profilDataObject = _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexProfile);
            if (profilDataObject == null) return "";
            string sRetPara = string.Empty;
            TransformProfilObjToCom(profilDataObject, ref sRetPara, fValues);
            return sRetPara;
        }

        /// <summary>
        /// liefert das Profil ohne Einfluss der Synchronisation
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="sValueToken">String für zusätzliche Werte</param>
        /// <param name="nId">Datenbank Id</param>
        /// <param name="fValues">float Arry für die Daten</param>
        /// <returns>String enthält weitere Datenwerte</returns>
        public string SetProfilHeaterSynchronisations(int nTransActionId, string sValueToken, uint nId, float[] fValues)
        {
            // A null token is replaced with string.Empty, because TransformProfilObjToCom rejects
            // null.
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", sValueToken='" + sValueToken + "', nId=" + nId + ", fValues.Length=" + fValues.Length);
            if (sValueToken == null)
                sValueToken = string.Empty;

            ProfilDataObj profilDataObject = GetDataObjFromComIterop(sValueToken, fValues);

            //Synchronisation ausgewählt ?
            if (profilDataObject.nSynchronisation != (uint)SynchronisationMode.SynchNone)
            {
                profilDataObject.nTemp3Desolder = profilDataObject.nTemp3; //Löten
                profilDataObject.nTime4 = profilDataObject.nTime4Desolder; //Entlöten
            }
            // Returns the rebuilt six-part token, with "<undefined>" where the input had fewer
            // parts.
            TransformProfilObjToCom(profilDataObject, ref sValueToken, fValues);
            return sValueToken;
        }

        /// <summary>
        /// liefert die Hauptbasisdaten eines Profils aus der Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <returns>String enthält die Hauptbasisdaten</returns>
        public string GetProfilBasicsById(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            ProfilDataObj profilDataObject;
            var pridanexProfile = _dataWrapper.GetProfileById(nId);
            profilDataObject = _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexProfile);
            if (profilDataObject == null) return "";
            // Eight tokens in a different order from the six-part profile token: orientation is
            // inserted after the component, and the placer filter value is appended last.
            // PlacerData must be non-null.
            var listValues = new List<string>
            {
                //aus Übergabeparameter filtern
                profilDataObject.sProfilName,
                profilDataObject.sBoardName,
                profilDataObject.sComponent,
                //Orientierung
                Convert.ToString(profilDataObject.nOrientationResID),
                //X-Offset
                profilDataObject.sPrintPosX,
                //Y-Offset
                profilDataObject.sPrintPosY,
                profilDataObject.Guid,
                Convert.ToString(profilDataObject.PlacerData.nFilterValue)
            };
            return InterfaceFunctions.GetParameterArray(listValues);
        }

        /// <summary>
        /// liefert die Hauptbasisdaten eines Profils aus der Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <returns>String enthält die Hauptbasisdaten</returns>
        public ProfilDataObj GetProfileBasicsById(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);

            var pridanexProfile = _dataWrapper.GetProfileById(nId);
            return _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexProfile);
        }


        /// <summary>
        /// aktualisiert das Profil in der Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="sValueToken">String für zusätzliche Werte</param>
        /// <param name="fValues">Array für Profildaten</param>
        /// <returns>true bei Erfolg</returns>
        public bool UpdateProfil(int nTransActionId, string sValueToken, float[] fValues)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", sValueToken=" + sValueToken + ", fValues.Length=" + fValues.Length);
            var profilDataObject = GetDataObjFromComIterop(sValueToken, fValues);
            // The id for the update comes from fValues[0]. Unlike InsertNewProfil, it is not
            // reset, so it selects the record to overwrite.
            var pridanexObject = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(profilDataObject);
            var result = _profileManager.Save(pridanexObject);
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Löscht Profildaten aus der Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <returns>true bei Erfolg</returns>
        public bool DeleteProfil(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            _dataWrapper.GetProfileById(nId);
            return ((Pridanex.Database.Client.Base.CBClientProfilManagerBase)ZaldeTo.Instance).DeleteProfil(nTransActionId, nId);
        }

        /// <summary>
        /// liefert die Heizzoneninfos aus einem Profil aus der Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <returns>String enthält die Heizzonenda</returns>
        public HeaterConfigDataObj GetHeaterConfigById(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            // nId is a heater configuration id, not a profile id.
            var erasPlattformConfig = _dataWrapper.GetHeaterConfigById(nId);
            return _dataWrapper.CreateCommonDataObjectByEvdeNoObject(erasPlattformConfig);
        }



        public PlacerDataObj GetPositionBySolderId(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            var pridanexProfile = _dataWrapper.GetProfileById(nId);
            if (pridanexProfile == null)
            {
                _logger.Error("Couldn't find PridanexProfile by Id=" + nId);
                // Null is returned both for a missing profile and when the placer conversion gives
                // null.
                return null;
            }
            var placerDataObj = _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexProfile.PlacerData);
            if (placerDataObj == null)
            {
                _logger.Error("Couldn't create PlacerDataObj from pridanexProfile.PlacerData=" + pridanexProfile.PlacerData);
            }
            return placerDataObj;
        }

        /// <summary>
        /// Speichert Suchparameter für die Datenbankabfrage
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="sValueToken">String für zusätzliche Suchwerte</param>
        /// <param name="fValues">Array für float Suchwerte</param>
        /// <param name="nSearchType">
        /// 0 = ProfilName
        /// 1 = Board
        /// 2 = Component
        /// 3 = Profil, Board
        /// 4 = Profil, Board, Component
        /// 5 = only Board, Component
        /// </param>
        /// <returns>Anzahl der Rückgabe</returns>
        public int GetSolderProfilQueryFromMultipleParam(int nTransActionId, string sValueToken, float[] fValues, int nSearchType)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", sValueToken=" + sValueToken + ", fValues.Length=" + fValues.Length + ", nSearchType=" + nSearchType);

            // The parsed search object and type are kept for later calls to
            // RequerySolderProfilQuery. fValues must therefore hold the full 54-slot layout even
            // though only the text fields are searched.
            _objLastSearch = GetDataObjFromComIterop(sValueToken, fValues);
            _lastSearchType = nSearchType;

            return RequerySolderProfilQuery(nTransActionId);
        }


        /// <summary>
        /// Lädt die letzte Solderprofilliste nach
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <returns>Anzahl der Rückgabewerte</returns>
        public int RequerySolderProfilQuery(int nTransActionId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId);
            // filter by possible userprofil
            var listOfProfileIds = GetPossibleUserProfilIdFilter();

            IList<IPridanexProfile> result;
            // Search type 5 bypasses the per-user id filter, and so does every type when the
            // filter string is empty. Types 0 to 4 all run the same name/board/component query;
            // only type 5 differs.
            if (_lastSearchType == 5)
            {
                // only Board und Component
                result = _profileManager.GetProfilesByBoardAndComponent(
                    _objLastSearch.sBoardName,
                    _objLastSearch.sComponent);
                _logger.Debug("Found for sBoardName='" + _objLastSearch.sBoardName + "' and sComponent='" + _objLastSearch.sComponent + "' pridanexProfiles.Count=" + result.Count);
                _listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.Clear();
                _listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.AddRange(result);
                return result.Count;
            }

            result = _profileManager.GetProfilesByProfileNameOrBoardOrComponent(
                        _objLastSearch.sProfilName,
                        _objLastSearch.sBoardName,
                        _objLastSearch.sComponent);

            // With a filter, only results whose id appears in the list are kept. Filter "3,7,9"
            // against results with ids 7, 8 and 9 gives 2. long.Parse throws on an empty part, so
            // the filter must not hold ",," or a leading comma.
            if (!string.IsNullOrWhiteSpace(listOfProfileIds))
            {
                _logger.Debug("listOfProfileIds='" + listOfProfileIds + "', pridanexProfiles.Count=" + result.Count);
                var ids = listOfProfileIds.Split(',');
                var listOfIds = ids.Select(long.Parse).ToList();
                result = result.Where(pridanexProfile => listOfIds.Contains(_dataWrapper.GetId(pridanexProfile))).ToList();
                _logger.Debug("counter=" + result.Count);
            }

            _listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.Clear();
            _listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.AddRange(result);
            return result.Count;
        }

        /// <summary>
        /// Returns a comma list of every profile id anywhere in the current user's tree, or
        /// string.Empty for "no filter". With user administration off, the logged-in user is always
        /// used. With it on, only a standard user is filtered.
        /// </summary>
        private string GetPossibleUserProfilIdFilter()
        {
            // ist der Admin aktiv muss ein evtl. UserProfil als Filter geladen werden
            // Softwaretest: standard userprofile see only his own profiles
            uint userId = 0;
            if (!SettingsManger.Instance.IsUserAdminEnabled())
            {
                userId = UserAdministrationManager.Instance.GetUserId();
            }
            else
            {
                if (UserAdministrationManager.Instance.IsStandardUser())
                {
                    userId = UserAdministrationManager.Instance.GetUserId();
                }
            }

            // A user id of 0 means no filter at all, so every match is counted.
            if (userId == 0)
            {
                //we don't have  an userid no filter
                return string.Empty;
            }

            var existingPridanexUser = _dataWrapper.GetUserById(userId);

            // A user with no tree, or with a tree that holds no profiles, also yields
            // string.Empty. That means no filter rather than zero results.
            if (existingPridanexUser != null && existingPridanexUser.ProfilTree != null)
            {
                var listOfProfileIds = this.ListOfProfileIdsInTreeNodeChilds(existingPridanexUser.ProfilTree);

                // Drops the trailing comma left by ListOfProfileIdsInTreeNodeChilds, so "3,7,"
                // becomes "3,7".
                if (listOfProfileIds.Length > 1 && listOfProfileIds[listOfProfileIds.Length - 1] == ',')
                {
                    listOfProfileIds = listOfProfileIds.Substring(0, listOfProfileIds.Length - 1);
                }

                return listOfProfileIds;
            }
            return string.Empty;
        }

        /// <summary>
        /// Walks the whole subtree depth-first and appends "id," for every profile node with an id
        /// above 0. A profile linked from several nodes appears several times, which is harmless
        /// for the Contains test.
        /// </summary>
        private string ListOfProfileIdsInTreeNodeChilds(IPridanexProfileTreeNode treeNode)
        {
            var listTokenParameter = "";
            foreach (var childNode in treeNode.ChildNodes)
            {
                if (childNode.NodeType == PridanexProfileTreeNodeType.ProfileNode)
                {
                    var pridanexProfile = childNode.Data as IPridanexProfile;
                    if (pridanexProfile != null)
                    {
                        var pridanexProfileId = _dataWrapper.GetId(pridanexProfile);
                        if (pridanexProfileId > 0)
                        {
                            _logger.Debug("ProfileId=" + pridanexProfileId + " found in childNode=" + childNode);
                            listTokenParameter += pridanexProfileId + ",";
                        }
                    }
                }
                // The recursion runs for every child, including profile nodes, so profiles below
                // profile nodes are collected too.
                listTokenParameter = listTokenParameter + this.ListOfProfileIdsInTreeNodeChilds(childNode);
            }
            return listTokenParameter;
        }

        /// <summary>
        /// liefert die Anzahl der letzten Datenbankabfrage
        /// </summary>
        /// <returns></returns>
        public int GetQueryResultCount()
        {
            _logger.Debug("Parameter: ");
            return _listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.Count;
        }

        /// <summary>
        /// liefert anhand der Anzahl der letzten Abfrage einen Datensatz
        /// </summary>
        /// <param name="nIndex">position aus dem Ergebnis</param>
        /// <param name="fValues">float Array für die Profildaten</param>
        /// <returns>String mit den weiteren Profildaten</returns>
        public string GetProfilFromQuery(int nIndex, float[] fValues)
        {
            _logger.Debug("Parameter: nIndex=" + nIndex + ", fValues.Count=" + fValues.Count());
            // nIndex is checked only against the upper bound, so a negative index throws instead
            // of returning an empty string. The list read here is filled by
            // GetProfilesForParentNode and by the search methods.
            if (_listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.Count <= nIndex)
            {
                _logger.Error("nIndex=" + nIndex + " was outside _listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.Count=" + _listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.Count);
                return string.Empty;
            }

            var pridanexProfile = _listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken[nIndex];
            var listValues = new List<string>
            {
                //aus Übergabeparameter filtern
                pridanexProfile.Name,
                pridanexProfile.BoardName,
                pridanexProfile.Component,
                pridanexProfile.PrintPosX,
                pridanexProfile.PrintPosY,
                pridanexProfile.Guid
            };

            var sRetPara = DataLayerToFramework.GetParameterArray(listValues);
            _logger.Debug("parameterValues=" + sRetPara);
            //Damit die Profile im ProfileEditor bei Open->Select (ungesehen ob mit GetProfilFromQuery oder mit NodesWithoutDataObj)
            //korrekt angezeigt werden, ist es sinnvoll die Daten aller Profile (von diese die von pridanexProfile kommen) komplett auszufüllen. Dazu hilft
            //die Funktion FillArrayOfFloatValues auf die Datenfelder auszufüllen und die zu Rückgabezwecke füllen.
            fValues = FillArrayOfFloatValues(fValues, pridanexProfile);
            return sRetPara;
        }

        /// <summary>
        /// Setzt Datenwerte aus dem pridanexProfile in angegebenes Arrays.
        /// </summary>
        /// <param name="inputFloatValues">einzutragende Werte für das Profil float-Array</param>
        /// <param name="pridanexProfile">Datenobjekt, deren Werte angetragen werden sollen</param>
        /// <returns>Funktion gibt das Ergebnis-Array zurück.</returns>
        private float[] FillArrayOfFloatValues(float[] inputFloatValues, IPridanexProfile pridanexProfile)
        {
            var fValues = inputFloatValues;
            fValues[0] = _dataWrapper.GetId(pridanexProfile);
            fValues[1] = pridanexProfile.CalibrationValue;
            fValues[2] = pridanexProfile.ImageID;
            fValues[3] = pridanexProfile.DocID;
            fValues[4] = pridanexProfile.DeviceType;
            fValues[5] = pridanexProfile.Time1;
            fValues[6] = pridanexProfile.Time2;
            fValues[7] = pridanexProfile.Time3;
            fValues[8] = pridanexProfile.Time4;
            fValues[9] = pridanexProfile.TempInit;
            fValues[10] = pridanexProfile.Temp1;
            fValues[11] = pridanexProfile.Temp2;
            fValues[12] = pridanexProfile.Temp3;
            fValues[13] = pridanexProfile.TempLiquid;
            fValues[14] = pridanexProfile.Temp3Desolder;
            fValues[15] = pridanexProfile.TempPipette;
            fValues[16] = pridanexProfile.Time4Desolder;
            fValues[17] = pridanexProfile.Automation;
            fValues[18] = pridanexProfile.ProfilType;
            fValues[19] = pridanexProfile.Synchronisation;
            fValues[20] = pridanexProfile.OrientationResID;
            fValues[21] = pridanexProfile.Sensor;
            fValues[22] = pridanexProfile.AdapterResID;
            // Index 23 is always written as 0, whatever head position the stored profile would
            // have.
            fValues[23] = 0; //headposition :nHeadPos (noch nicht in der Datenbank)
            return fValues;
        }

        /// <summary>
        /// Liefert Anzahl von Profilvorlagen nach 'language'.
        /// </summary>
        /// <param name="nTransActionId">aktive Transaktion oder -1,falls es nur abrufmodus ist</param>
        /// <param name="language">Sprache des abzurufenden Profilvorlagen</param>
        /// <returns>Anzahl von Profilvorlagen.</returns>
        public int ReadProfilTemplates(int nTransActionId, string language)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", language=" + language);
            // Replaces the previous template list. GetTemplateProfilByIndex and
            // GetProfilTemplateCount read the result.
            this._listOfProfilesFromMethodeReadProfilTemplates.Clear();
            this._listOfProfilesFromMethodeReadProfilTemplates.AddRange(_profileManager.GetProfileTemplatesByLanguage(language));
            return this._listOfProfilesFromMethodeReadProfilTemplates.Count;
        }

        /// <summary>
        /// Liefert Anzahl von Profilvorlagen
        /// </summary>
        /// <returns>Anzahl von Profilvorlagen (?).</returns>
        public int GetProfilTemplateCount()
        {
            _logger.Debug("Parameter: ");
            return this._listOfProfilesFromMethodeReadProfilTemplates.Count;
        }

        /// <summary>
        /// Liefert eine Profilvorlage aus Abfragerezultat nach Index.
        /// </summary>
        /// <param name="nIndex">Position in prinzip der Liste</param>
        /// <param name="fValues">Gibt die Werte des Profils zurück</param>
        /// <returns>Gibt spezifische Positionen von des Profils (Datenbankname, Brettname, usw. )zurück.</returns>
        public string GetTemplateProfilByIndex(int nIndex, float[] fValues)
        {
            _logger.Debug("Parameter: nIndex=" + nIndex + ", fValues.Count=" + fValues.Count());
            //einfache validaton für index
            if (this._listOfProfilesFromMethodeReadProfilTemplates.Count <= nIndex)
            {
                _logger.Error("nIndex=" + nIndex + " was outside _listOfProfilesFromMethodeReadProfilTemplates.Count=" + this._listOfProfilesFromMethodeReadProfilTemplates.Count);
                return string.Empty;
            }

            var pridanexProfile = this._listOfProfilesFromMethodeReadProfilTemplates[nIndex];
            var listValues = new List<string>(){
			 //aus Übergabeparameter filtern
			 pridanexProfile.Name,
			 pridanexProfile.BoardName,
			 pridanexProfile.Component,
			 pridanexProfile.PrintPosX,
			 pridanexProfile.PrintPosY,
			 pridanexProfile.Guid
            };

            var sRetPara = DataLayerToFramework.GetParameterArray(listValues);
            _logger.Debug("parameterValues=" + sRetPara);

            fValues = FillArrayOfFloatValues(fValues, pridanexProfile);
            return sRetPara;
        }

        /// <summary>
        /// Aktualisiert die XPos, YPos für einen Datensatz
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <param name="nPosX">XPosition</param>
        /// <param name="nPosY">YPosition</param>
        /// <returns>true bei Erfolg</returns>
        public bool UpdatePrintPosition(int nTransActionId, uint nId, int nPosX, int nPosY)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nPosX=" + nPosX + ", nPosY=" + nPosY);

            var pridanexProfile = _dataWrapper.GetProfileById(nId);
            if (pridanexProfile == null)
            {
                _logger.Error("Couldn't find PridanexProfile by id=" + nId);
                return false;
            }

            // Print positions are stored as text. Invariant formatting writes -5 as "-5", with no
            // group separators in any culture.
            pridanexProfile.PrintPosX = nPosX.ToString(CultureInfo.InvariantCulture);
            pridanexProfile.PrintPosY = nPosY.ToString(CultureInfo.InvariantCulture);
            return _profileManager.Save(pridanexProfile);
        }

        /// <summary>
        /// Aktualisiert Targetpositionen Datensatzes
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <param name="nPosX">XPosition</param>
        /// <param name="nPosY">YPosition</param>
        /// <returns>true bei Erfolg</returns>
        public bool UpdateTargetPosition(int nTransActionId, uint nId, int nPosX, int nPosY)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nPosX=" + nPosX + ", nPosY=" + nPosY);

            var pridanexProfile = _dataWrapper.GetProfileById(nId);
            if (pridanexProfile == null)
            {
                _logger.Error("Couldn't find PridanexProfile by id=" + nId);
                return false;
            }
            if (pridanexProfile.PlacerData == null)
            {
                _logger.Error("PridanexProfile with Id=" + nId + " has no PlacerData!");
                return false;
            }

            // A profile without PlacerData is rejected rather than given a new one.
            pridanexProfile.PlacerData.TargetPosX = nPosX;
            pridanexProfile.PlacerData.TargetPosY = nPosY;
            return _profileManager.Save(pridanexProfile);
        }

        /// <summary>
        /// Aktualisiert die ZPos für einen Datensatz
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <param name="nPosition">ZPosition</param>
        /// <returns>true bei Erfolg</returns>
        public bool UpdatePlacePosition(int nTransActionId, uint nId, int nPosition)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nPosition=" + nPosition);
            var pridanexProfile = _dataWrapper.GetProfileById(nId);
            if (pridanexProfile == null)
            {
                _logger.Error("Couldn't find PridanexProfile by id=" + nId);
                return false;
            }
            if (pridanexProfile.PlacerData == null)
            {
                _logger.Error("PridanexProfile with Id=" + nId + " has no PlacerData!");
                return false;
            }

            pridanexProfile.PlacerData.PlacerPosZ = nPosition;
            return _profileManager.Save(pridanexProfile);
        }

        /// <summary>
        ///  Fügt ein Container an einen bestehenden Knoten ein
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="name">name des Elements</param>
        /// <param name="parentId">übergeordetes Element</param>
        /// <returns>ID des neuen Elements</returns>
        public uint AddTreeContainer(int nTransActionId, string name, uint parentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", name=" + name + ", parentId=" + parentId);

            var existingTreeNode = _dataWrapper.GetProfileTreeNodeById(parentId);
            var containerNode = _profileManager.AddContainerToTreeNode(name, existingTreeNode);
            if (containerNode == null)
            {
                _logger.Error("Couldn't add container=" + name + " to PridanexProfileTreeNode=" + existingTreeNode);
                return 0;
            }
            if (!_profileManager.Save(containerNode))
            {
                _logger.Error("Couldn't save new container node=" + containerNode);
                return 0;
            }
            var result = (uint)_dataWrapper.GetId(containerNode);
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Entfernt ein Container aus einem bestehendem Knoten
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nodeId">ID des Containers</param>
        /// <returns></returns>
        public bool RemoveTreeContainer(int nTransActionId, uint nodeId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId);

            // A missing node or a non-container node counts as success here. RenameContainer
            // returns false in the same cases.
            var existingTreeNode = _dataWrapper.GetProfileTreeNodeById(nodeId);
            if (existingTreeNode == null)
            {
                _logger.Error("Couldn't found PridanexProfileTreeNode with id=" + nodeId);
                return true;
            }

            if (existingTreeNode.NodeType != PridanexProfileTreeNodeType.ContainerNode)
            {
                _logger.Error("PridanexProfileTreeNode=" + existingTreeNode + " is not from Type ContainerNode");
                return true;
            }

            var result = _profileManager.Delete(existingTreeNode);
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Ändert den Namen des Containers
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nodeId">ID des Containers</param>
        /// <param name="newName">Neuer Containernamen</param>
        /// <returns></returns>
        public bool RenameContainer(int nTransActionId, uint nodeId, string newName)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId + ", newName=" + newName);

            var existingTreeNode = _dataWrapper.GetProfileTreeNodeById(nodeId);
            if (existingTreeNode == null)
            {
                _logger.Error("Couldn't found PridanexProfileTreeNode with id=" + nodeId);
                return false;
            }

            if (existingTreeNode.NodeType != PridanexProfileTreeNodeType.ContainerNode)
            {
                _logger.Error("PridanexProfileTreeNode=" + existingTreeNode + " is not from Type ContainerNode");
                return false;
            }

            // A container node keeps its name as a plain string in Data.
            existingTreeNode.Data = newName;
            var result = _profileManager.Save(existingTreeNode);
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Entfernt ein Eintrag aus einem bestehendem Knoten
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nodeId">ID des Eintrags</param>
        /// <returns>true bei Erfolg</returns>
        public bool RemoveTreeSolderNode(int nTransActionId, uint nodeId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId);

            // As in RemoveTreeContainer, a missing node or a non-profile node returns true without
            // deleting anything.
            var existingTreeNode = _dataWrapper.GetProfileTreeNodeById(nodeId);
            if (existingTreeNode == null)
            {
                _logger.Error("Couldn't found PridanexProfileTreeNode with id=" + nodeId);
                return true;
            }

            if (existingTreeNode.NodeType != PridanexProfileTreeNodeType.ProfileNode)
            {
                _logger.Error("PridanexProfileTreeNode=" + existingTreeNode + " is not from Type ProfileNode");
                return true;
            }

            var result = _profileManager.Delete(existingTreeNode);
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Bewegt einen Container Knoten zu anderen Stelle im Profilbaum
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nodeId">ID des Knotens</param>
        /// <param name="newParentId">ID des neuen Übergeordneten Element</param>
        /// <returns>true bei Erfolg</returns>
        public bool MoveTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId + ", newParentId=" + newParentId);

            var existingTreeNode = _dataWrapper.GetProfileTreeNodeById(nodeId);
            if (existingTreeNode == null)
            {
                _logger.Error("Couldn't found PridanexProfileTreeNode with id=" + nodeId);
                return false;
            }

            var newParentTreeNode = _dataWrapper.GetProfileTreeNodeById(newParentId);
            if (newParentTreeNode == null)
            {
                _logger.Error("Couldn't found new Parent-PridanexProfileTreeNode with id=" + newParentId);
                return false;
            }

            // Any node type may be moved. Only the moved node is saved, not the new parent.
            existingTreeNode.Parent = newParentTreeNode;

            var result = _profileManager.Save(existingTreeNode);
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Kopiert einen Container Knoten in einem anderen Container Knoten
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nodeId">ID des Knotens</param>
        /// <param name="newParentId">ID des neuen Übergeordnetes Element</param>
        /// <returns>ID des kopierten Kontainers</returns>
        public uint CopyTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId + ", newParentId=" + newParentId);
            uint result;
            var newParentTreeNode = _dataWrapper.GetProfileTreeNodeById(newParentId);
            if (newParentTreeNode == null)
            {
                _logger.Error("Couldn't found new Parent-PridanexProfileTreeNode with id=" + newParentId);
                return 0;
            }

            var existingTreeNode = _dataWrapper.GetProfileTreeNodeById(nodeId);
            if (existingTreeNode == null)
            {
                _logger.Error("Couldn't found PridanexProfileTreeNode to clone with id=" + nodeId);
                return 0;
            }

            // Returns 0 on any failure, otherwise the id of the saved clone.
            var clone = _profileManager.Clone(existingTreeNode);
            if (clone == null)
            {
                _logger.Error("Couldn't clone existing PridanexProfileTreeNode=" + existingTreeNode);
                return 0;
            }
            clone.Parent = newParentTreeNode;
            if (!_profileManager.Save(clone))
            {
                _logger.Error("Couldn't save new cloned PridanexProfileTreeNode=" + clone);
                return 0;
            }
            result = (uint)_dataWrapper.GetId(clone);
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Ermittelt den Suchstring für alle in ContainerNode enthaltenen Profile        
        /// </summary>       
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nodeId">ID des Containers</param>
        /// <returns>Suchstring für eine Datenbankabfrage</returns>
        public string GetSolderProfilIdFilterFromContainerNode(int nTransActionId, uint nodeId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId);

            var existingTreeNode = _dataWrapper.GetProfileTreeNodeById(nodeId);
            if (existingTreeNode == null)
            {
                _logger.Error("Couldn't found PridanexProfileTreeNode with id=" + nodeId);
                return string.Empty;
            }

            var result = "";
            foreach (var childNode in existingTreeNode.ChildNodes)
            {
                if (childNode.NodeType == PridanexProfileTreeNodeType.ProfileNode)
                {
                    var pridanexProfile = childNode.Data as IPridanexProfile;
                    if (pridanexProfile != null)
                    {
                        var pridanexProfileId = _dataWrapper.GetId(pridanexProfile);
                        if (pridanexProfileId > 0)
                        {
                            result = result + pridanexProfileId + ",";
                        }
                    }
                }
            }

            // Strips the trailing comma, so "4,12," becomes "4,12". No profile children give
            // string.Empty.
            if (result.Length > 1 && result[result.Length - 1] == ',')
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }

        /// <summary>
        /// liefert aus der letzten Datenabfrage die Anzahl der Root User
        /// im Profiltree eines user liegen auch alle benötigten Userinfos als Knoten
        /// </summary>
        /// <returns>Anzahl der Root User</returns>
        public int GetRootUser()
        {
            _logger.Debug("Try to GetRootUser");
            //config file Scheck
            bool addTreeUser = false;
            this._allTreeNodesCreatedFromMethodeGetRootUser.Clear();

            uint userId = 0;
            if (!SettingsManger.Instance.IsUserAdminEnabled())
            {
                userId = UserAdministrationManager.Instance.GetUserId();
                addTreeUser = true;
                _logger.Debug("addTreeUser = true");
            }

            if (UserAdministrationManager.Instance.IsStandardUser())
            {
                userId = UserAdministrationManager.Instance.GetUserId();
            }

            if (userId > 0)
            {
                var existingPridanexUser = _dataWrapper.GetUserById(userId);
                if (existingPridanexUser != null && existingPridanexUser.ProfilTree != null)
                {
                    this._allTreeNodesCreatedFromMethodeGetRootUser.Add(existingPridanexUser.ProfilTree);
                }
            }
            else
            {
                //all user
                foreach (var pridanexUser in _userManager.AllPridanexUsers)
                {
                    if (pridanexUser.UserGroup == PridanexUserGroupType.TreeUser && addTreeUser == false)
                    {
                        continue;
                    }

                    if (pridanexUser.ProfilTree != null)
                    {
                        this._allTreeNodesCreatedFromMethodeGetRootUser.Add(pridanexUser.ProfilTree);
                    }
                }
            }

            return this._allTreeNodesCreatedFromMethodeGetRootUser.Count;
        }

        /// <summary>
        /// liefert den Treenodestring mit allen Userdaten und den Rootnode aus der letzten Datenbankabfrage
        /// </summary>
        /// <param name="index">Position aus der Datenbankabfrage</param>
        /// <returns>TreeNodeString für Belegung im ProfileEditor</returns>
        public string GetUserNodeByIndex(int index)
        {
            _logger.Debug("Try to GetUserNodeByIndex index=" + index);
            // An index past the end returns "", while a negative index throws.
            if (index < this._allTreeNodesCreatedFromMethodeGetRootUser.Count)
            {
                var treeNode = this._allTreeNodesCreatedFromMethodeGetRootUser[index];
                return _dataWrapper.ConvertToStringToken(treeNode);
            }
            return "";
        }

        /// <summary>
        /// Prüft ob dieser Eintrag ein UserNode ist
        /// </summary>
        /// <param name="nodeId">NodeId</param>
        /// <returns>true, wenn Fund</returns>
        public bool IsNodeUserNode(uint nodeId)
        {
            _logger.Debug("Try to IsNodeUserNode nodeId=" + nodeId);
            // Only the roots from the last GetRootUser count. Before that call this is always
            // false.
            return this._allTreeNodesCreatedFromMethodeGetRootUser.Any(treeNode => _dataWrapper.CheckTreeNodeId(treeNode, nodeId));
        }

        /// <summary>
        /// Adds all direct children first and then descends, level by level within each branch.
        /// Root with A(a1, a2) and B(b1) gives A, B, a1, a2, b1. Callers clear the list first,
        /// because this only appends.
        /// </summary>
        private void ReFillListAllChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers(IPridanexProfileTreeNode rootNode)
        {
            foreach (var pridanexProfileChildNode in rootNode.ChildNodes)
            {
                this._allChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers.Add(pridanexProfileChildNode);
            }
            foreach (var pridanexProfileChildNode in rootNode.ChildNodes)
            {
                if (pridanexProfileChildNode.ChildNodes.Count > 0)
                {
                    ReFillListAllChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers(pridanexProfileChildNode);
                }
            }
        }

        /// <summary>
        /// liefert die Anzahl der Zweige aus der letzten Datenbankabfrage, nach einer best. ProfileId
        /// </summary>
        /// <param name="nodeId">Nodeld aus der Datenbankabfrage</param>
        /// <returns>Anzahl der Zweige im TreeNode</returns>
        public int GetUserContainerBranch(uint nodeId)
        {
            _logger.Debug("Try to GetUserContainerBranch nodeId=" + nodeId);
            this._allChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers.Clear();
            foreach (var treeNode in this._allTreeNodesCreatedFromMethodeGetRootUser)
            {
                if (_dataWrapper.CheckTreeNodeId(treeNode, nodeId))
                {
                    ReFillListAllChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers(treeNode);
                    break;
                }
            }
            return this._allChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers.Count;
        }

        /// <summary>
        /// liefert die Anzahl der Childs aus der letzten Datenbankabfrage, nach einer best. ProfileId
        /// </summary>
        /// <param name="nodeId">Nodeld aus der Datenbankabfrage</param>
        /// <returns>Anzahl der Childs des Treeknoten</returns>
        public int GetNodeFollowers(uint nodeId)
        {
            _logger.Debug("Try to GetNodeFollowers nodeId=" + nodeId);
            this._allChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers.Clear();
            foreach (var treeNode in this._allTreeNodesCreatedFromMethodeGetRootUser)
            {
                if (_dataWrapper.CheckTreeNodeId(treeNode, nodeId))
                {
                    ReFillListAllChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers(treeNode);
                    break;
                }
            }

            return this._allChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers.Count;
        }

        /// <summary>
        /// liefert die Tree Node anhand der Indexposition, diese Node stammt aus der letzten Datenbankabfrage
        /// </summary>
        /// <param name="index">Position aus der letzten Datenbankabfrage</param>
        /// <returns>Den Treenode als String für den ProfileEditor</returns>
        public string GetBranchNodeByIndex(int index)
        {
            _logger.Debug("Try to GetBranchNodeByIndex index=" + index);
            // Only the upper bound is checked, so a negative index throws.
            if (index < this._allChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers.Count)
            {
                var treeNode = this._allChildTreeNodesCreatedFromMethodeGetUserContainerBranchOrGetNodeFollowers[index];
                return _dataWrapper.ConvertToStringToken(treeNode);
            }
            return "";
        }

        /// <summary>
        /// liefert anhand der übergebenen nodeId den Profilstringliste für den Iterop
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nodeId">Node Id</param>
        /// <returns>Anzahl der gefundenen Profile im Profileditor</returns>
        public int GetProfilesForParentNode(int nTransActionId, uint nodeId)
        {
            _logger.Debug("Try to GetProfilesForParentNode nodeId=" + nodeId);

            var existingTreeNode = _dataWrapper.GetProfileTreeNodeById(nodeId);
            if (existingTreeNode == null)
            {
                _logger.Error("Couldn't found PridanexProfileTreeNode with id=" + nodeId);
                return 0;
            }

            var result = "";
            foreach (var childNode in existingTreeNode.ChildNodes)
            {
                if (childNode.NodeType == PridanexProfileTreeNodeType.ProfileNode)
                {
                    var pridanexProfile = childNode.Data as IPridanexProfile;
                    if (pridanexProfile != null)
                    {
                        var id = _dataWrapper.GetId(pridanexProfile);
                        if (id > 0)
                        {
                            result = result + id + ",";
                        }
                    }
                }
            }

            // A single id without a comma has length 1 or more and is left as is.
            if (result.Length > 1 && result[result.Length - 1] == ',')
            {
                result = result.Substring(0, result.Length - 1);
            }

            // An empty id list clears the result list and returns 0.
            return GetSolderProfilQueryFromProfilIdToken(nTransActionId, result);
        }

        /// <summary>
        /// Refills the result list in the order of AllProfiles, not the order of the token. A
        /// repeated id in the token does not repeat a profile.
        /// </summary>
        private int GetSolderProfilQueryFromProfilIdToken(int nTransActionId, string profilIdToken)
        {
            _logger.Debug("Parameter nTransActionId=" + nTransActionId + ", profilIdToken=" + profilIdToken);
            this._listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.Clear();

            if (!string.IsNullOrWhiteSpace(profilIdToken))
            {
                var ids = profilIdToken.Split(',');
                var listOfIds = ids.Select(long.Parse).ToList();
                foreach (var pridanexProfile in _profileManager.AllProfiles)
                {
                    var id = _dataWrapper.GetId(pridanexProfile);
                    if (!listOfIds.Contains(id))
                        continue;
                    this._listOfProfilesFromMethodeGetSolderProfilQueryFromProfilIdToken.Add(pridanexProfile);
                }
            }

            return this.GetQueryResultCount();

        }

        /// <summary>
        /// Aktualisiert den Kalibrierungswert in der Datenbank
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <param name="nCalValue">neuer Kalibrierungswert</param>
        /// <returns>true bei Erfolg</returns>
        public bool UpdateCalibrationValue(int nTransActionId, uint nId, uint nCalValue)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nCalValue=" + nCalValue);

            var pridanexProfile = _dataWrapper.GetProfileById(nId);
            if (pridanexProfile == null)
            {
                _logger.Error("Couldn't find PridanexProfile by id=" + nId);
                return false;
            }

            pridanexProfile.CalibrationValue = nCalValue;
            return _profileManager.Save(pridanexProfile);
        }

        /// <summary>
        /// Setzt den Kalibrierungswert in der Datenbank zurück auf Startwert
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="nId">Datenbank Id</param>
        /// <returns>true bei Erfolg</returns>
        public bool ResetCalibrationValue(int nTransActionId, uint nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            // Writes the fixed start value through UpdateCalibrationValue, so a missing profile
            // gives false the same way.
            return UpdateCalibrationValue(nTransActionId, nId, 100000);
        }

        /// <summary>
        /// löscht ausgewählte Profile in der Profilliste
        /// </summary>
        public void ClearProfilSelection()
        {
            _logger.Debug("Parameter: ");
            this._solderNodes.Clear();
        }

        /// <summary>
        /// liefert die Anzahl der Elemente der ausgewählten Profile in der Profilliste
        /// </summary>
        /// <returns>Anzahl aller Profile in der Profilliste</returns>
        public int GetProfilSelectionCount()
        {
            _logger.Debug("Parameter: ");
            return this._solderNodes.Count;
        }

        /// <summary>
        /// fügt ein ausgewähltes Element in die Profilliste
        /// </summary>
        /// <param name="nParentId">TreeNode Id des Elternelementes</param>
        /// <param name="nProfilId">TreeNode Id des Profilelementes</param>
        public void AddToProfilSelection(uint nParentId, uint nProfilId)
        {
            // Only the profile id and the node type are used later. nParentId is stored but plays
            // no part in remove, move or copy.
            _logger.Debug("Parameter: nParentId=" + nParentId + ", nProfilId=" + nProfilId);
            var treeNode = new LanreRia.DataObjects.TreeNode(nParentId, 0)
            {
                ObjectId = nProfilId,
                TreeNodeType = (uint)PridanexProfileTreeNodeType.ProfileNode
            };
            this._solderNodes.Add(treeNode);
        }

        /// <summary>
        /// Entfernt die ausgewählten Element in der Profilliste
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <returns>true bei Erfolg</returns>
        public bool RemoveTreeSolderNodes(int nTransActionId)
        {
            // The selection is never cleared by these operations. Calling again repeats the work
            // unless ClearProfilSelection is called first.
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId);
            if (this._solderNodes.Count == 0)
                return true;

            var result = true;
            foreach (var treeNode in this._solderNodes)
            {
                // The lookup is by node type and profile id, so every tree node that shows this
                // profile is deleted, not just the one under the selected parent. The && stops
                // further Delete calls after the first failure, but the loops still run to the
                // end.
                var existingPridanexPrifileTreeNodeList = _dataWrapper.GetProfileTreeNodeByTypeAndObjectId(treeNode.TreeNodeType, treeNode.ObjectId);
                foreach (var existingTreeNode in existingPridanexPrifileTreeNodeList)
                {
                    result = result && _profileManager.Delete(existingTreeNode);
                }
            }

            return result;
        }

        /// <summary>
        /// Setzt die ausgewählten Element der Profilliste an anderer Stelle im ProfilTree
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="newParentId">neuie TreeNode Parent Id</param>
        /// <returns>true bei Erfolg</returns>
        public bool MoveTreeSolderNodesToNewParent(int nTransActionId, uint newParentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", newParentId=" + newParentId);

            var newParentTreeNode = _dataWrapper.GetProfileTreeNodeById(newParentId);
            if (newParentTreeNode == null)
            {
                _logger.Error("Could not found PridanexProfileTreeNode by Id=" + newParentId);
                return false;
            }

            var result = true;
            foreach (var treeNode in this._solderNodes)
            {
                // Every tree node that shows the profile is moved. After the first failed save,
                // break leaves only the inner loop, and the && stops all later Save calls.
                var existingPridanexProfileTreeNodeList = _dataWrapper.GetProfileTreeNodeByTypeAndObjectId(treeNode.TreeNodeType, treeNode.ObjectId);
                foreach (var existingTreeNode in existingPridanexProfileTreeNodeList)
                {
                    existingTreeNode.Parent = newParentTreeNode;
                    result = result && _profileManager.Save(existingTreeNode);
                    if (!result)
                    {
                        _logger.Error("Couldn't save PridanexProfileTreeNode=" + existingTreeNode);
                        break;
                    }

                    _logger.Debug("New Parent=" + newParentTreeNode + " for PridanexProfileTreeNode=" + existingTreeNode + " saved!"); 
                }
            }
            _logger.Debug("result=" + result);
            return result;
        }

        /// <summary>
        /// Kopiert die ausgewählten Element der Profilliste an anderer Stelle im ProfilTree
        /// </summary>
        /// <param name="nTransActionId">transaction id</param>
        /// <param name="newParentId">neuie ProfilNode Parent Id</param>
        /// <returns>true bei Erfolg</returns>
        public bool CopyTreeSolderNodesToNewParent(int nTransActionId, uint newParentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", newParentId=" + newParentId);
            // An empty selection returns true before the parent is checked.
            // MoveTreeSolderNodesToNewParent has no such shortcut, so it returns false for a
            // missing parent even with nothing selected.
            if (this._solderNodes.Count == 0)
                return true;

            var newParentTreeNode = _dataWrapper.GetProfileTreeNodeById(newParentId);
            if (newParentTreeNode == null)
            {
                _logger.Error("Could not found PridanexProfileTreeNode by Id=" + newParentId);
                return false;
            }

            var result = true;
            foreach (var treeNode in this._solderNodes)
            {
                var existingPridanexProfileTreeNodeList = _dataWrapper.GetProfileTreeNodeByTypeAndObjectId(treeNode.TreeNodeType, treeNode.ObjectId);
                foreach (var existingTreeNode in existingPridanexProfileTreeNodeList)
                {
                    var clone = _profileManager.Clone(existingTreeNode);
                    clone.Parent = newParentTreeNode;
                    // The cloned profile is saved before the cloned node that refers to it. Once
                    // result is false, neither save runs again for the remaining clones.
                    result = result && _dataWrapper.SaveProfileClone(clone.Data as IPridanexProfile);
                    result = result && _profileManager.Save(clone);
                    if (!result)
                    {
                        _logger.Error("Couldn't save new clone PridanexProfileTreeNode=" + clone);
                        break;
                    }
                    _logger.Debug("New Clone with Parent=" + newParentTreeNode + " for PridanexProfileTreeNode=" + clone + " saved!");
                }
            }
            _logger.Debug("result=" + result);
            return result;
            
        }

        /// <summary>
        /// Plausibilitätsprüfungen vornehmen
        /// </summary>
        /// <returns></returns>
        public bool DoPlausibilityChecks()
        {
            _logger.Debug("Parameter: ");
            // Calibration ranges of all profiles are updated; the result is always true.
            _dataWrapper.UpdateAllProfileCalibrationRanges();
            return true;
        }

        #endregion Dll Interface Funktionen
    }
}
