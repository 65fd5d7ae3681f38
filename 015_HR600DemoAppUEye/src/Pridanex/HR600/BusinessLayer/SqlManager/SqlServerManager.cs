/*
 * Wraps SQL Server administration for the rest of the application in one process-wide object that
 * holds a single SqlServerAdmin for whichever server instance was chosen last. Callers first pick
 * a server, either by listing the discovered sources or by probing the local machine with a
 * trusted connection, or they call InitializeServerInstance directly with credentials. Every later
 * database, backup and server-property method then acts on that one shared admin. Those methods
 * return an empty string, zero or false when no admin exists yet, and most also log and return
 * that value on an exception. Progress and completion events from the current admin are re-raised
 * from the manager, so subscribers never attach to the admin itself.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Pridanex.HR600.BusinessLayer.Service;
using GarneVo.Basic;

using Microsoft.SqlServer.Management.Smo;

namespace Pridanex.HR600.BusinessLayer.SqlManager
{
    public class SqlServerManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the instance once, even when several threads
        /// ask at the same time, but the fields below are then shared by every caller without any
        /// locking.
        /// </summary>
        private static readonly Lazy<SqlServerManager> MySingleton =
            new Lazy<SqlServerManager>(() => new SqlServerManager());

        public static SqlServerManager Instance
        {
            get { return MySingleton.Value; }
        }

        #region event & delegate

        /// <summary>
        /// Subscribers attach here rather than to the admin. Each new admin created in
        /// InitializeServerInstance is wired to the relay handlers, so a subscription survives a
        /// change of server.
        /// </summary>
        public delegate void ProgressHandler(object sender, Microsoft.SqlServer.Management.Smo.PercentCompleteEventArgs e);

        public event ProgressHandler ProgressEvent;

        /// <summary>
        /// Raised with the SuccessEventArgs the current admin supplies, passed on unchanged.
        /// </summary>
        public delegate void ProcessFinishedHandler(object sender, SuccessEventArgs successEventArgs);

        public event ProcessFinishedHandler ProcessFinishedEvent;

        #endregion

        #region properties

        /// <summary>
        /// Result of the last source enumeration. It is replaced on every call to
        /// GetSqlServerSources and read right after by the method that made that call.
        /// </summary>
        private DataTable _sources;

        /// <summary>
        /// Null until InitializeServerInstance first succeeds. Every public operation below checks
        /// it before use.
        /// </summary>
        private SqlServerAdmin _serveradmin;

        #endregion

        #region private functions

        /// <summary>
        /// Enumerates the sources again on each call, so a list held by a caller can be out of
        /// date. The cast to uint cannot go negative, because a row count is never below zero.
        /// </summary>
        private uint GetSqlServerSources()
        {
            _sources = SqlServerAdmin.GetAllSqlDataSources();

            return (uint)_sources.Rows.Count;
        }

        #endregion

        #region interface functions

        /// <summary>
        /// Builds one flat list with two entries per discovered source, server then instance. For
        /// example, rows (PC01, SQLEXPRESS) and (PC02, a default instance) give PC01, SQLEXPRESS,
        /// PC02 and an empty string. The result is packed into one string by
        /// InterfaceFunctions.GetParameterArray.
        /// </summary>
        public string GetAvailableServerInstancesToken()
        {
            if (GetSqlServerSources() == 0)
            {
                //返回空字符串        
                return String.Empty;
            }
            // Pairs must stay aligned, so a row is never skipped here, even when its instance name
            // is blank.
            List<string> availableServerInstances = new List<string>();

            foreach (DataRow dataRow in _sources.Rows)
            {
                availableServerInstances.Add(dataRow["ServerName"].ToString());
                // A DBNull cell gives an empty string through ToString, so a default instance
                // still adds an entry and the next server lands in the right slot.
                availableServerInstances.Add(dataRow["InstanceName"].ToString());
            }

            return InterfaceFunctions.GetParameterArray(availableServerInstances);
        }

        /// <summary>
        /// Returns the name of the first instance that passes TryTrustedConnection, or an empty
        /// string when none does. As a side effect it leaves _serveradmin pointing at the last host
        /// probed.
        /// </summary>
        public string TryDefaultLocalTrustedConnection()
        {
            LoggerService.Instance.LogMethodEnter(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name);
            // When enumeration lists no source, only localhost\SQLEXPRESS is tried. Otherwise the
            // listed entries on this machine are tried.
            if (GetSqlServerSources() == 0)
            {
                //检查远程localhost\SQLEXPRESS才可以
                if (TryTrustedConnection("localhost\\SQLEXPRESS"))
                {
                    LoggerService.Instance.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name,"localhost\\SQLEXPRESS");
                    // The probe has already replaced _serveradmin with an admin for this host, so
                    // later calls act on it at once.
                    return "localhost\\SQLEXPRESS";
                }
                else
                {
                    LoggerService.Instance.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, "No SQL instances found");
                    return String.Empty;
                }
            }
            else
            {
                try
                {
                    LoggerService.Instance.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                       "Try to found SQL instances on this machine");
                    // Only rows whose ServerName equals this value are probed. The comparison is
                    // ordinal and case-sensitive, so a listing that spells the machine name in
                    // other casing is skipped.
                    string local = Environment.MachineName;

                    string serverName;
                    string instanceName;
                    string instance;

                    foreach (DataRow dataRow in _sources.Rows)
                    {
                        serverName = dataRow["ServerName"].ToString();
                        instanceName = dataRow["InstanceName"].ToString();
                        // Rows with a blank instance name are skipped, so a default instance on
                        // this machine is never probed here.
                        if (!string.IsNullOrWhiteSpace(serverName) && !string.IsNullOrWhiteSpace(instanceName) &&
                            serverName.Equals(local))
                        {
                            // Builds the usual server\instance form, for example PC01 and
                            // SQLEXPRESS give PC01\SQLEXPRESS.
                            instance = string.Format(@"{0}\{1}", serverName, instanceName);
                            // Each failed probe still swaps the shared admin, so after a full miss
                            // the manager points at the last local instance tried.
                            if (TryTrustedConnection(instance))
                            {
                                // Later rows are not probed once one instance succeeds.
                                return instance;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                    // An exception from any row ends the whole search, and rows not yet tried are
                    // skipped.
                    return String.Empty;
                }
            }


            // Reached when no local row passes the probe.
            return string.Empty;
        }

        /// <summary>
        /// Probing has side effects. It replaces the shared admin with one for this host even when
        /// the probe then fails, and it creates PridanexHrData when that database is missing. Every
        /// later call on the manager acts on the last host tried.
        /// </summary>
        private bool TryTrustedConnection(string host)
        {
            try
            {
                // Empty login and password with trustedConnection true ask the admin for Windows
                // authentication. If construction fails, the method falls through to the final
                // return false.
                if (InitializeServerInstance(host, string.Empty, string.Empty, true))
                {
                    // This is the first call that talks to the server, so an instance that is
                    // offline fails here and lands in the catch.
                    ServerLoginMode mode = _serveradmin.GetServerLoginMode();
                    string error;
                    // Only Integrated or Mixed login mode lets the probe go on; any other mode returns
                    // false. A server that cannot be reached throws here and is caught below as
                    // false.
                    if (mode != ServerLoginMode.Integrated && mode != ServerLoginMode.Mixed)
                    {
                        error = string.Format("No trusted connection available on instance {0}", host);
                        LoggerService.Instance.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, error);
                        return false;
                    }
                    // The probe only counts as a success once the application database exists on
                    // the instance, whether it was there already or is created by the next lines.
                    List<string> dbnames = _serveradmin.GetSqlServerInstanceDataBases();
                    if (!dbnames.Contains("PridanexHrData"))
                    {
                        // Whatever CreateDatabase returns becomes the probe result, so an instance
                        // where creation fails is treated as unusable.
                        return (CreateDatabase("PridanexHrData"));
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                   System.Reflection.MethodBase.GetCurrentMethod().Name,e);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Always builds a new admin, even for the same instance, and replaces the shared one. If
        /// the constructor throws, the assignment never happens, the previous admin stays current
        /// and false is returned.
        /// </summary>
        public bool InitializeServerInstance(string instance, string login, string password, bool trustedConnection)
        {
            LoggerService.Instance.LogMethodEnter(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                _serveradmin = new SqlServerAdmin(instance, login, password, trustedConnection);
                // Wires the new admin to the relay handlers, so events reach manager subscribers
                // whichever admin is current.
                _serveradmin.ProgressEvent += ProgressEventHandler;
                _serveradmin.ProcessFinishedEvent += ProcessFinishedEventHandler;
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty string covers three cases: no admin yet, a failure while listing, and a server
        /// with no databases. Callers cannot tell these apart.
        /// </summary>
        public string GetAvailableDatabasesToken()
        {
            if (_serveradmin == null)
            {
                return string.Empty;
            }
            List<string> dbnames;
            try
            {
                dbnames = _serveradmin.GetSqlServerInstanceDataBases();
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            if (dbnames == null || dbnames.Count == 0)
            {
                return string.Empty;
            }

            return InterfaceFunctions.GetParameterArray(dbnames);
        }

        /// <summary>
        /// Refuses a null or empty name before touching the server. Any failure in the admin is
        /// logged and reported as false, never thrown.
        /// </summary>
        public bool CreateDatabase(string database)
        {
            if (_serveradmin == null || string.IsNullOrEmpty(database))
            {
                return false;
            }

            try
            {
                _serveradmin.CreateDatabase(database);
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike its neighbours, this has no try/catch. An exception from the admin reaches the
        /// caller, and otherwise the admin's own boolean is returned.
        /// </summary>
        public bool DropDatabase(string database)
        {
            if (_serveradmin == null || string.IsNullOrEmpty(database))
            {
                return false;
            }
            return _serveradmin.DropDatabase(database);
        }

        /// <summary>
        /// The number is formatted with the current culture, so 12.5 becomes "12,5" under a culture
        /// that uses a decimal comma. Callers that parse it back must use the same culture.
        /// </summary>
        public string GetDatabaseSpaceUsage(string database)
        {
            if (_serveradmin == null || string.IsNullOrEmpty(database))
            {
                return string.Empty;
            }

            double spaceUsage;
            try
            {
                spaceUsage = _serveradmin.GetDatabaseSpaceUsage(database);
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return Convert.ToString(spaceUsage);
        }

        /// <summary>
        /// Follows the same pattern and culture-dependent formatting as GetDatabaseSpaceUsage.
        /// </summary>
        public string GetDatabaseFileSize(string database)
        {
            if (_serveradmin == null || string.IsNullOrEmpty(database))
            {
                return string.Empty;
            }

            double fileSize;
            try
            {
                fileSize = _serveradmin.GetDatabaseFileSize(database);
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return Convert.ToString(fileSize);
        }

        /// <summary>
        /// ToLongDateString drops the time of day and uses the current culture's long date pattern.
        /// </summary>
        public string GetLastBackupDate(string database)
        {
            if (_serveradmin == null || string.IsNullOrEmpty(database))
            {
                return string.Empty;
            }

            DateTime lastbackup;
            try
            {
                lastbackup = _serveradmin.GetLastBackupDate(database);
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return lastbackup.ToLongDateString();
        }

        /// <summary>
        /// Success only means the admin call did not throw, since no result from it is examined.
        /// </summary>
        public bool ShrinkDatabaseDefault(string database)
        {
            if (_serveradmin == null || string.IsNullOrEmpty(database))
            {
                return false;
            }

            try
            {
                _serveradmin.ShrinkDatabaseDefault(database);
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same guard and error handling as ShrinkDatabaseDefault. Only the admin operation it
        /// invokes differs.
        /// </summary>
        public bool ShrinkDatabaseTruncate(string database)
        {
            if (_serveradmin == null || string.IsNullOrEmpty(database))
            {
                return false;
            }

            try
            {
                _serveradmin.ShrinkDatabaseTruncate(database);
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same guard and error handling as the other two shrink methods.
        /// </summary>
        public bool ShrinkDatabaseNoTruncate(string database)
        {
            if (_serveradmin == null || string.IsNullOrEmpty(database))
            {
                return false;
            }

            try
            {
                _serveradmin.ShrinkDatabaseNoTruncate(database);
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Zero is returned for a missing admin, an empty name and an exception, so it cannot be
        /// told apart from a database with no connections.
        /// </summary>
        public int GetActiveDatabaseConnections(string database)
        {
            if (_serveradmin == null || string.IsNullOrEmpty(database))
            {
                return 0;
            }

            int connectionCount;
            try
            {
                connectionCount = _serveradmin.GetActiveDatabaseConnections(database);
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return 0;
            }

            return connectionCount;
        }

        /// <summary>
        /// This and the property getters that follow share one pattern: an empty string when no
        /// admin exists or the call throws, with the exception logged.
        /// </summary>
        public string GetBackupDir()
        {
            if (_serveradmin == null)
            {
                return string.Empty;
            }

            string backupDir;
            try
            {
                backupDir = _serveradmin.GetBackupDir();
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return backupDir;
        }

        public string GetDefaultDataDir()
        {
            if (_serveradmin == null)
            {
                return string.Empty;
            }

            string datadir;
            try
            {
                datadir = _serveradmin.GetDefaultDataDir();
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return datadir;
        }

        /// <summary>
        /// Passes the admin's product string through unchanged.
        /// </summary>
        public string GetProduct()
        {
            if (_serveradmin == null)
            {
                return string.Empty;
            }

            string product;
            try
            {
                product = _serveradmin.GetProduct();
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return product;
        }

        public string GetProductLevel()
        {
            if (_serveradmin == null)
            {
                return string.Empty;
            }

            string productlevel;
            try
            {
                productlevel = _serveradmin.GetProductLevel();
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return productlevel;
        }

        public string GetEdition()
        {
            if (_serveradmin == null)
            {
                return string.Empty;
            }

            string edition;
            try
            {
                edition = _serveradmin.GetEdition();
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return edition;
        }

        public string GetResourceVersion()
        {
            if (_serveradmin == null)
            {
                return string.Empty;
            }

            string version;
            try
            {
                version = _serveradmin.GetResourceVersion();
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return version;
        }

        /// <summary>
        /// Asks the current admin, so the result describes the server last initialised, not
        /// necessarily this machine.
        /// </summary>
        public string GetHostName()
        {
            if (_serveradmin == null)
            {
                return string.Empty;
            }

            string hostname;
            try
            {
                hostname = _serveradmin.GetHostName();
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return string.Empty;
            }

            return hostname;
        }

        /// <summary>
        /// Zero stands for no admin, an error or a server with no logins alike.
        /// </summary>
        public int GetServerLoginCount()
        {
            if (_serveradmin == null)
            {
                return 0;
            }

            int logincount;
            try
            {
                logincount = _serveradmin.GetServerLoginCount();
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return 0;
            }

            return logincount;
        }

        /// <summary>
        /// Integer codes come from MapServerLoginMode. With no admin the result is 0, the same code
        /// as Normal mode, while an exception gives 10.
        /// </summary>
        public int GetServerLoginMode()
        {
            if (_serveradmin == null)
            {
                return 0;
            }

            try
            {
                ServerLoginMode mode = _serveradmin.GetServerLoginMode();
                return MapServerLoginMode(mode);
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                       System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return 10;
            }
        }

        /// <summary>
        /// Fixed codes: Normal 0, Integrated 1, Mixed 2. Every other enum value collapses to 10,
        /// the same value an exception yields in GetServerLoginMode.
        /// </summary>
        private int MapServerLoginMode(ServerLoginMode mode)
        {
            if (mode == ServerLoginMode.Normal)
            {
                return 0;
            }

            if (mode == ServerLoginMode.Integrated)
            {
                return 1;
            }

            if (mode == ServerLoginMode.Mixed)
            {
                return 2;
            }

            return 10;
        }

        /// <summary>
        /// The database and file names go to the admin unchecked. Success means the admin call
        /// returned without throwing.
        /// </summary>
        public bool DoDatabaseRestore(string database, string filename)
        {
            if (_serveradmin == null)
            {
                return false;
            }

            try
            {
                _serveradmin.DoDatabaseRestore(database, filename);
            }
            catch (SmoException exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                   System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                   System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same contract as DoDatabaseRestore. Progress and completion events the admin raises
        /// during the operation reach subscribers through the relay handlers.
        /// </summary>
        public bool DoDatabaseBackup(string database, string filename)
        {
            if (_serveradmin == null)
            {
                return false;
            }

            try
            {
                _serveradmin.DoDatabaseBackup(database, filename);
            }
            catch (SmoException exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                   System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                   System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike backup and restore, the result is the admin's own boolean, so a completed check
        /// can still report false.
        /// </summary>
        public bool DoDatabaseVerify(string database, string filename)
        {
            if (_serveradmin == null)
            {
                return false;
            }

            bool success;

            try
            {
                // Both catch blocks below turn any exception into false after logging it.
                success = _serveradmin.DoDatabaseVerify(database, filename);
            }
            catch (SmoException exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                   System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }
            catch (Exception exception)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                                   System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }

            return success;
        }

        #endregion

        #region private funtions/events

        /// <summary>
        /// relay the progress event to UI
        /// </summary>
        private void ProgressEventHandler(object sender, PercentCompleteEventArgs e)
        {
            // The null check skips raising when nothing is subscribed. The manager passes itself
            // as sender, so subscribers never see the admin object.
            if (ProgressEvent != null)
            {
                ProgressEvent(this, e);
            }
        }

        /// <summary>
        /// relay the process event to ui
        /// </summary>
        private void ProcessFinishedEventHandler(object sender, SuccessEventArgs e)
        {
            // Same relay pattern as ProgressEventHandler: this manager becomes the sender and the
            // event arguments pass through untouched.
            if (ProcessFinishedEvent != null)
            {
                ProcessFinishedEvent(this, e);
            }
        }

        #endregion
    }
}
