/*
 * A single WCF service object that exposes database setup, login configuration and plausibility
 * checks on top of ArchivManagerBase. The server, database name and login are kept in fields,
 * first from the host's AppSettings and later possibly replaced by InitializeConnectionEx.
 * Server-wide operations build a connection string without a database from these fields and pass
 * the database name separately, whereas table work uses the connection string handed to
 * Initialize. Because one instance serves all calls, a change made through InitializeConnectionEx
 * affects every later call from any client.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.ServiceModel;
using System.Data.SqlClient;
using Pridanex.WCF.Lib.Ado.Layer;
using Pridanex.WCF.Lib.Ado.Tabels;
using Pridanex.WCF.Lib.Interfaces;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.Service.WCFLib
{
    /// <summary>
    /// InstanceContextMode.Single makes every call use this one object, so the connection fields
    /// are shared; IncludeExceptionDetailInFaults sends exception details to the client in faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class PridanexWCFLib :
                    ArchivManagerBase,
                    IDataAccess, IArchivManagerBase, IAuthentificationInterface,
                    IDatabaseManagerInterface, ITransactionManagerInterface,
                    IProfilManagerInterface, IDocumentManagerInterface,
                    ISettingsManagerBase,ISolderManagerTree
    {
        #region member variables
        private const string PridanexDbName = "PridanexHrData";
        private const string DefaultServer = @"localhost\sqlexpress2008";

        private string _server;
        private string _dbname;
        private string _user;
        private string _password;
        private bool _trusted;
        #endregion

        public PridanexWCFLib()
        {
            // server and login from the AppSettings of the host; without them the local instance with Windows login
            _server = ConfigurationManager.AppSettings["sql_server"] ?? DefaultServer;
            _dbname = PridanexDbName;
            _user = ConfigurationManager.AppSettings["sql_user"];
            _password = ConfigurationManager.AppSettings["sql_password"];
            // Windows login is used exactly when no sql_user is configured; an empty value counts
            // as none.
            _trusted = string.IsNullOrEmpty(_user);
        }
        public void Initialize(string sSqlConnection)
        {
            // Without a connection string, one is built from the fields: with the defaults and no
            // sql_user this gives "Data Source=localhost\sqlexpress2008;Integrated Security=True;
            // DATABASE=PridanexHrData".
            if(string.IsNullOrEmpty(sSqlConnection))
            {
                sSqlConnection = GetServerConnection() +
                                 "; DATABASE=" + _dbname;
            }
            base.Initialize(sSqlConnection);
        }

        #region external methods
        public void InitializeConnectionEx(string server, string database, string user, string password, bool trusted)
        {
            // The fields are stored first so that later server-wide calls through
            // GetServerConnection use the same server and login as the database connection built
            // below.
            this._server = server;
            this._dbname = database;
            this._user = user;
            this._password = password;
            this._trusted = trusted;

            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            var sqlcb = new SqlConnectionStringBuilder();

            sqlcb.DataSource = server;
            sqlcb.InitialCatalog = database;
            // With trusted set, user and password stay out of the connection string but are still
            // stored, and DefinePasswordLogin later uses the stored password.
            if(trusted)
            {
                sqlcb.IntegratedSecurity = true;
            } else
            {
                sqlcb.IntegratedSecurity = false;
                sqlcb.UserID = user;
                sqlcb.Password = password;
            }
            Initialize(sqlcb.ConnectionString);
        }
        /// <summary>
        /// No Initial Catalog is set, so the connection opens on the login's default database;
        /// callers pass _dbname separately to the base method.
        /// </summary>
        private string GetServerConnection()
        {
            var sqlcb = new SqlConnectionStringBuilder();
            sqlcb.DataSource = this._server;
            if (this._trusted)
            {
                sqlcb.IntegratedSecurity = true;
            }
            else
            {
                sqlcb.IntegratedSecurity = false;
                sqlcb.UserID = this._user;
                sqlcb.Password = this._password;
            }
            return sqlcb.ConnectionString;
        }
        public bool CheckDatabaseExist()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            var sqlcb = GetServerConnection();
            return CheckDatabaseExistance(sqlcb, this._dbname);
        }
        public bool CreateNewSqlDatabase(String databaseFolder)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            var sqlcb = GetServerConnection();
            return CreateNewSqlDatabase(sqlcb, databaseFolder, this._dbname);
        }
        public bool AttachSqlDatabase(string sDatabaseFile)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            var sqlcb = GetServerConnection();
            return AttachSqlDatabase(sqlcb, sDatabaseFile, this._dbname);
        }
        public bool DetachSqlDatabase()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            var sqlcb = GetServerConnection();
            return DetachSqlDatabase(sqlcb, this._dbname);
        }

        public bool CreateMissingTables()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            
            var sqlcb = GetDatabaseConnection();
            // If no database connection was set yet, Initialize(null) builds it from the fields so
            // the base method has a target.
            if (String.IsNullOrEmpty(sqlcb))
                Initialize(null);

            return CreateMissingTables(0);
        }

        public bool DefinePasswordLogin()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            // sa gets the password of the configured login (sql_password or the one given to InitializeConnectionEx)
            var sqlcb = GetServerConnection();
            // If sql_password is absent from AppSettings and InitializeConnectionEx has not been
            // called, _password is null here and is passed on as such.
            return DefinePasswordLogin(sqlcb, this._password); 
        }

        public bool ChangeToPasswordLogin()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            var sqlcb = GetServerConnection();
            return ChangeToPasswordLogin(sqlcb); 
        }

        public bool DbAuthorization()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            
            var sqlcb = GetServerConnection();
            return DbAuthorization(sqlcb, this._dbname);
        }

        /// <summary>
        /// Same as Initialize: a null or empty string falls back to the string built from the
        /// fields.
        /// </summary>
        public void SetDatabaseConnection(string sqlConnection)
        {
            Initialize(sqlConnection);
        }

        public string GetDatabaseConnection()
        {
            // CreateMissingTables treats an empty value here as not initialized.
            return SqlConnectionString;
        }
        #endregion

        #region plausibility checks

        public bool DoPlausibilityChecks()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            
            // Both checks share one transaction, so they are committed or rolled back together.
            var trans = StartNewTransaction();
            if (trans == null)
            {
                LoggerService.Instance.LogMethodTransactionError(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return false;
            }

            var stResult = true;
            var sqlStatement = SolderProfilTable.GetCheckCalibrationRangesStatement();
            if (!String.IsNullOrEmpty(sqlStatement))
            {
                // &= keeps going after a failure, so the second check still runs, and the result
                // is false if either failed; an empty statement is skipped and counts as success.
                stResult &= ExecuteDatabaseStatement(trans, sqlStatement);
            }

            sqlStatement = SolderProfilTemplateTable.GetCheckCalibrationRangesStatement();
            if (!String.IsNullOrEmpty(sqlStatement))
            {
                stResult &= ExecuteDatabaseStatement(trans, sqlStatement);
            }

            if(stResult)
                CommitAndCloseTransaction(trans);
            else
                RollbackAndCloseTransaction(trans);

            // Only reached after a transaction was started; the early return above skips this log
            // entry.
            LoggerService.Instance.LogMethodQuit(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            return stResult;

        }
        #endregion
    }

}
