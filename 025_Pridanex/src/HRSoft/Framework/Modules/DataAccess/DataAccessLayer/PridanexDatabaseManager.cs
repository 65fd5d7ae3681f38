/*
 * Holds the SQL Server connection details for the application: they are loaded from the "HRSoft2"
 * settings entry when the object is built, and written back through the same setting manager when
 * saved. Callers can test a set of details by building a connection string and trying to open it,
 * list the SQL Server instances that answer a network browse, or save new details. The UnitOfWork
 * property is the path that needs a working connection. On first access it reloads the settings
 * and checks that the server answers. If the check fails it shows the database view through the
 * dialog service and tries again until it succeeds, then creates one unit of work and reuses it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.IxveFen;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer
{
    internal class PridanexDatabaseManager : IPridanexDatabaseManager
    {
        #region Fields

        private const string HrSoft2SettingsKey = "HRSoft2";

        private readonly IDialogService _dialogService;

        private readonly IPridanexSettingManager _settingManager;

        /// <summary>
        /// Replaced with a new object each time LoadSqlConnectionData finds a usable settings
        /// entry. If the entry is missing, it keeps its previous value.
        /// </summary>
        private IDatabaseConnectionData _dbConnectionData;

        /// <summary>
        /// Created lazily by the UnitOfWork getter and never reset, so later changes to the
        /// connection data do not reach an existing unit of work.
        /// </summary>
        private UnitOfWork _unitOfWork;

        #endregion

        #region Constructor

        public PridanexDatabaseManager(IDialogService dialogService, IPridanexSettingManager settingManager)
        {
            _dialogService = dialogService;
            _settingManager = settingManager;

            // Starts with an empty object so that the property setters, which dereference this
            // field without a null check, still work when the settings have no Common section.
            _dbConnectionData = new DatabaseConnectionData();

            LoadSqlConnectionData();
        }
	    #endregion


	    #region Properties

        /// <summary>
        /// Changes made through this and the other setters stay in memory only. PrepareDatabase
        /// reloads from the settings before building the unit of work, so unsaved changes are
        /// replaced at that point.
        /// </summary>
        public string Database
        {
            get => _dbConnectionData?.Database;
            set => _dbConnectionData.Database = value;
        }

        /// <summary>
        /// Returns an empty string rather than a partial connection string when the data fails
        /// IsValid.
        /// </summary>
        public string DatabaseConnectionString => _dbConnectionData?.IsValid() == true
            ? _dbConnectionData.GetDbConnectionString()
            : string.Empty;

        public string DatabaseServerInstance
        {
            get => _dbConnectionData?.DatabaseServerInstance;
            set => _dbConnectionData.DatabaseServerInstance = value;
        }

        /// <summary>
        /// The first access can block for a long time, because PrepareDatabase keeps prompting
        /// until a connection succeeds.
        /// </summary>
        public IUnitOfWork UnitOfWork
        {
            get
            {
                if (_unitOfWork == null)
                {
                    var connectionString = PrepareDatabase();
                    _unitOfWork = new UnitOfWork(connectionString);
                }

                return _unitOfWork;
            }
        }

        public string Username
        {
            get => _dbConnectionData?.Username;
            set => _dbConnectionData.Username = value;
        }

        /// <summary>
        /// Reads and writes the same value as Username.
        /// </summary>
        public string UserName
        {
            get => _dbConnectionData?.Username;
            set => _dbConnectionData.Username = value;
        }

        #endregion

        #region Loggers

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        #region Public Methods


        public bool CheckDatabaseConnection()
        {
            return CheckDatabaseConnection(_dbConnectionData);
        }

        public bool CheckDatabaseConnection(IDatabaseConnectionData connectionData)
        {
            // A null argument throws. Incomplete data throws PridanexInvalidDataException. An
            // unreachable server or a rejected login returns false.
            if (connectionData == null)
                throw new ArgumentNullException(nameof(connectionData), "Database connection data must not be null!");

            if (!connectionData.IsValid())
                throw new PridanexInvalidDataException("Database connection data contains invalid data");

            return CheckConnection(connectionData.GetDbConnectionString());
        }

        public bool CheckDatabaseConnection(string databaseServerInstance, string username, string databaseName,
            string password)
        {
            var dbConnectionData = new DatabaseConnectionData(databaseServerInstance, databaseName, username, password);

            // Validity is checked here so that incomplete arguments return false, instead of
            // reaching the overload that throws PridanexInvalidDataException.
            return !dbConnectionData.IsValid()
                ? false
                : CheckDatabaseConnection(dbConnectionData);
        }

        public IList<string> GetAvailableDatabaseServerInstances()
        {
            var availableInstances = new List<string>();

            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting all available databaseServerInstances");

            // Each readable row becomes "ServerName\InstanceName", or just "ServerName" for a
            // default instance with no instance name. Rows whose columns cannot be
            // read are skipped. The list may be empty when no instance answers the network browse.
            foreach (DataRow server in SqlDataSourceEnumerator.Instance.GetDataSources().Rows)
                try
                {
                    var instanceName = server["InstanceName"].ToString();
                    availableInstances.Add(string.IsNullOrEmpty(instanceName)
                        ? server["ServerName"].ToString()
                        : server["ServerName"] + "\\" + instanceName);
                }
                catch (Exception ex) when (
                    ex is DeletedRowInaccessibleException ||
                    ex is IndexOutOfRangeException ||
                    ex is InvalidCastException
                )
                {
                }

            if (Logger.IsDebugEnabled)
            {
                // Built only when debug logging is on. For example, two instances give "'SRV'
                // 'SRV\SQLEXPRESS'  ".
                var instances = string.Empty;
                foreach (var instance in availableInstances)
                    instances += "'" + instance + "'  ";

                Logger.Debug("Available Instances are: " + instances);
            }

            return availableInstances;
        }

        public bool SaveConnectionData(IDatabaseConnectionData connectionData)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug(
                    $"Saving connectionData in Settings with Database: '{connectionData.Database}' Username: '{connectionData.Username}' DatabaseServerInstance: '{connectionData.DatabaseServerInstance}'");

            var databaseConnectionData = new DatabaseConnection
            {
                Database = connectionData.Database,
                Password = connectionData.Password,
                Username = connectionData.Username,
                DatabaseServerInstance = connectionData.DatabaseServerInstance
            };

            // Returns false and writes nothing when the entry is not an HRSoft2 object or has no
            // Common section. A successful save does not update _dbConnectionData; the new values
            // are only picked up at the next LoadSqlConnectionData.
            var hrSoft2Settings = _settingManager.GetSetting(HrSoft2SettingsKey) as HRSoft2;
            if (hrSoft2Settings?.Common == null)
                return false;

            hrSoft2Settings.Common.DatabaseConnection = databaseConnectionData;

            _settingManager.SaveSetting(HrSoft2SettingsKey, hrSoft2Settings, true);
            return true;
        }

        public bool SaveConnectionData(string databaseServerInstance, string username, string databaseName,
            string password)
        {
            var dbConnectionData = new DatabaseConnectionData(databaseServerInstance, databaseName, username, password);
            if (!dbConnectionData.IsValid())
            {
                if (Logger.IsWarnEnabled)
                    Logger.Warn("The DatabaseConnection isnt valid");
                return false;
            }

            return SaveConnectionData(dbConnectionData);
        }

        #endregion

        #region Private Methods

        private bool CheckConnection(string connectionString)
        {
            // A copy with the password blanked is used for the log messages, so that the logged
            // connection strings do not contain it; the real string is still used to connect.
            var loggableConnectionString = new SqlConnectionStringBuilder(connectionString) { Password = string.Empty }.ToString();

            if (Logger.IsDebugEnabled)
                Logger.Debug("Checking the connection with the connectionString '" + loggableConnectionString + "'");

            using (var dbConnection = new SqlConnection(connectionString))
            {
                try
                {
                    // The using block disposes the connection after a successful open, so the test
                    // leaves no connection open. Only SqlException is turned into false; any other
                    // exception from Open propagates to the caller.
                    dbConnection.Open();
                    return true;
                }
                catch (SqlException)
                {
                    if (Logger.IsWarnEnabled)
                        Logger.Warn("The tested connectionString didnt work '" + loggableConnectionString + "'");
                    return false;
                }
            }
        }

        private bool CheckSqlServerConnection(IDatabaseConnectionData connectionData)
        {
            // Clears the database on a clone, so the test checks only the server and the login,
            // not whether the named database exists; the caller's data is left unchanged.
            var connectionDataCopy = connectionData.Clone();
            connectionDataCopy.Database = string.Empty;

            return CheckConnection(connectionDataCopy.GetDbConnectionString());
        }

        private void LoadSqlConnectionData()
        {
            var hrSoft2Settings = _settingManager.GetSetting(HrSoft2SettingsKey) as HRSoft2;
            // No settings or no Common section leaves the current data in place, including the
            // empty object set by the constructor.
            if (hrSoft2Settings?.Common == null)
                return;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Loading databaseServerInstance '" +
                             hrSoft2Settings.Common.DatabaseConnection.DatabaseServerInstance + "' from settings");
                Logger.Debug("Loading database '" + hrSoft2Settings.Common.DatabaseConnection.Database +
                             "' from settings");
                Logger.Debug("Loading username '" + hrSoft2Settings.Common.DatabaseConnection.Username +
                             "' from settings");
            }

            _dbConnectionData = new DatabaseConnectionData(
                hrSoft2Settings.Common.DatabaseConnection.DatabaseServerInstance,
                hrSoft2Settings.Common.DatabaseConnection.Database,
                hrSoft2Settings.Common.DatabaseConnection.Username,
                hrSoft2Settings.Common.DatabaseConnection.Password
            );
        }

        private string PrepareDatabase()
        {
            // Reloads on every attempt, so the only way for a retry to use different values is for
            // the shown dialog to have saved them to the settings.
            LoadSqlConnectionData();

            //Check if it can connect
            if (!_dbConnectionData.IsValid() || !CheckSqlServerConnection(_dbConnectionData))
            {
                _dialogService.ShowDatabaseInformationViewModel();

                //Use this function recursively until we are connected to the db
                PrepareDatabase();
            }

            return _dbConnectionData.GetDbConnectionString();
        }

        #endregion
    }
}
