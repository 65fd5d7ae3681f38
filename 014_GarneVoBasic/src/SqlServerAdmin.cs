/*
 * Manages a SQL Server instance through SQL Server Management Objects: it lists the instances
 * visible on the network, creates, drops, detaches and shrinks databases, reads server and
 * database properties, and runs backup, restore and verify. Each static method takes the server
 * name and credentials on every call and builds a new Server through GetServer. The instance
 * methods instead use one Server built in the constructor and keep the credentials in fields.
 * Backup and restore run on a BackgroundWorker that builds its own Server from those copied
 * credentials, forwards progress through ProgressEvent and reports a bool through
 * ProcessFinishedEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Sql;
using System.Linq;
using System.Reflection;
using log4net;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace GarneVo.Basic
{
    public class SqlServerAdmin
    {
        /// <summary>
        /// One logger named after this class, shared by all instances; the background workers log
        /// their failures here too.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        ///////////////////
        /// STATIC Methodes
        ///////////////////
        public static DataTable GetAllSqlDataSources()
        {
            // Queries the network for SQL Server instances and returns one row per instance found,
            // so the result depends on which instances answer at that moment.
            return SqlDataSourceEnumerator.Instance.GetDataSources();
        }

        /// <summary>
        /// Only configures a ServerConnection and wraps it in a Server; nothing in this method
        /// opens a connection, so a wrong instance name or bad credentials fail later, at the first
        /// call that needs the server.
        /// </summary>
        public static Server GetServer(string instance, string login, string password, bool trustedConnection)
        {
            ServerConnection serverConnection = new ServerConnection();
            serverConnection.ServerInstance = instance;
            serverConnection.LoginSecure = trustedConnection;
            // With a trusted connection the Windows identity is used, and login and password are
            // never set, so they may be null in that case.
            if (!trustedConnection)
            {
                serverConnection.Login = login;
                serverConnection.Password = password;
            }
            return new Server(serverConnection);
        }

        public static void CreateDatabase(string servername, string database, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);
            // The database is created with the server's default file settings. SetOwner then makes
            // sa the owner, with true allowing the change even if that login is already a user of
            // the database, and Refresh reloads the object's properties after these changes.
            var d = new Database(server, database);
            d.Create();
            d.SetOwner("sa", true);
            d.Refresh();
        }

        /// <summary>
        /// Unlike the instance DropDatabase, this neither calls KillAllProcesses first nor catches
        /// SmoException, so any failure reaches the caller.
        /// </summary>
        public static void DropDatabase(string servername, string database, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);
            server.KillDatabase(database);
        }

        public static List<string> GetSqlServerInstanceDataBases(string servername, string login, string password, bool trustedConnection)
        {
            var result = new List<string>();
            var server = GetServer(servername, login, password, trustedConnection);
            // Databases is a non-generic SMO collection, hence the Cast before projecting each
            // database to its name.
            result.AddRange(server.Databases.Cast<Database>().Select(database => database.Name));
            return result;
        }

        public static void ShrinkDatabaseDefault(string servername, string database, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            // The indexer looks the database up by name; for an unknown name it yields null and
            // the Shrink call below then throws.
            var d = server.Databases[database];

            // 20 is the percentage of free space to leave in the files; Default moves data and
            // releases the unused space to the operating system.
            d.Shrink(20, ShrinkMethod.Default);
        }

        public static void ShrinkDatabaseTruncate(string servername, string database, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            var d = server.Databases[database];

            // TruncateOnly releases only the free space at the end of the files without moving
            // data.
            d.Shrink(20, ShrinkMethod.TruncateOnly);
        }

        public static void ShrinkDatabaseNoTruncate(string servername, string database, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            var d = server.Databases[database];
                // NoTruncate moves data toward the front of the files but keeps the freed space
                // allocated.
                d.Shrink(20, ShrinkMethod.NoTruncate);
        }

        /// <summary>
        /// Gibt es noch offene Connections zu der Datenbank
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="database"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="trustedConnection"></param>
        /// <returns>Anzahl der offenen Connections</returns>
        public static int GetActiveDatabaseConnections(string servername, string database, string login, string password,
                                                        bool trustedConnection)
        {
            // Every static call builds its own Server, so consecutive calls share no connection or
            // cached state.
            var server = GetServer(servername, login, password, trustedConnection);

            var d = server.Databases[database];
            return d.ActiveConnections;
        }

        public static string GetBackupDir(string servername, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            return server.BackupDirectory;
        }

        public static string GetDefaultDataDir(string servername, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            return server.DefaultFile;
        }

        public static string GetProduct(string servername, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            return server.Product;
        }

        public static string GetProductLevel(string servername, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            return server.ProductLevel;
        }

        public static string GetEdition(string servername, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            return server.Edition;
        }

        public static string GetHostName(string servername, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            return server.NetName;
        }

        public static int GetServerLoginCount(string servername, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            return server.Logins.Count;
        }

        public static ServerLoginMode GetServerLoginMode(string servername, string login, string password, bool trustedConnection)
        {
            var server = GetServer(servername, login, password, trustedConnection);

            return server.LoginMode;
        }

        /////////////////////
        /// EVENT HANDLER
        /////////////////////
        #region event handler

        #region Events
        public event ProgressHandler ProgressEvent;
        public delegate void ProgressHandler(object sender, PercentCompleteEventArgs e);
        public event ProcessFinishedHandler ProcessFinishedEvent;
        /// <summary>
        /// SuccessEventArgs carries the bool outcome of a background backup or restore.
        /// </summary>
        public delegate void ProcessFinishedHandler(object sender, SuccessEventArgs e);
        #endregion

        #endregion

        ///////////////////////////
        /// Private Felder und Properties
        ///////////////////////////
        #region car,props

        private Server _server;
        /// <summary>
        /// The connection settings are kept alongside _server so that the backup and restore
        /// workers can build a separate Server instead of using this one from another thread.
        /// </summary>
        private string _instance;
        private string _login;
        private string _password;
        private bool _trustedConnection = false;

        #endregion

        ///////////////////
        /// Konstruktoren
        ///////////////////
        #region constructors

        public SqlServerAdmin(string instance, string login, string password, bool trustedConnection)
        {
            InitializeSqlServerManager(instance, login, password, trustedConnection);
        }

        #endregion

        /// <summary>
        /// Public, so an existing object can be pointed at another instance: all four fields and
        /// _server are replaced, and no connection is tested here.
        /// </summary>
        public void InitializeSqlServerManager(string instance, string login, string password, bool trustedConnection)
        {
            _instance = instance;
            _login = login;
            _password = password;
            _trustedConnection = trustedConnection;
            _server = GetServer(instance, login, password, trustedConnection);
        }

        public void CreateDatabase(string database)
        {
            // Same steps as the static CreateDatabase, but on the shared _server.
            var d = new Database(_server, database);
            d.Create();
            d.SetOwner("sa", true);
            d.Refresh();
        }

        public bool DropDatabase(string database)
        {
            try
            {
                // Ending every session on the database first keeps open connections from blocking
                // the drop; only SmoException is turned into false, and any other exception
                // reaches the caller.
                _server.KillAllProcesses(database);
                _server.KillDatabase(database);
                return true;
            }
            catch (SmoException ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }

        public bool DetacheDatabase(string database)
        {
            try
            {
                _server.KillAllProcesses(database);
                // The false argument skips updating statistics before the detach; sessions are
                // ended first for the same reason as in DropDatabase.
                _server.DetachDatabase(database, false);
                return true;
            }
            catch (SmoException ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }

        public bool KillAllDatabaseProcesses(string database)
        {
            try
            {
                _server.KillAllProcesses(database);
                return true;
            }
            catch (SmoException ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }

        public List<string> GetSqlServerInstanceDataBases()
        {
            var result = new List<string>();
            result.AddRange(_server.Databases.Cast<Database>().Select(database => database.Name));
            return result;
        }

        public double GetDatabaseSpaceUsage(string database)
        {
            var d = _server.Databases[database];
            // DataSpaceUsage is reported by SMO in kilobytes, while Size below is in megabytes, so
            // the two results cannot be compared directly.
            return d.DataSpaceUsage;
        }

        public double GetDatabaseFileSize(string database)
        {
            var d = _server.Databases[database];
            return d.Size;
        }

        public DateTime GetLastBackupDate(string database)
        {
            var d = _server.Databases[database];
            return d.LastBackupDate;
        }

        public void ShrinkDatabaseDefault(string database)
        {
            var d = _server.Databases[database];

            d.Shrink(20, ShrinkMethod.Default);
        }

        public void ShrinkDatabaseTruncate(string database)
        {
            var d = _server.Databases[database];

            d.Shrink(20, ShrinkMethod.TruncateOnly);
        }

        public void ShrinkDatabaseNoTruncate(string database)
        {
            var d = _server.Databases[database];

            d.Shrink(20, ShrinkMethod.NoTruncate);
        }

        /// <summary>
        /// Gibt es noch offene Connections zu der Datenbank
        /// </summary>
        /// <param name="database"></param>
        /// <returns>Anzahl der offenen Connections</returns>
        public int GetActiveDatabaseConnections(string database)
        {
            var d = _server.Databases[database];
            return d.ActiveConnections;
        }

        public string GetBackupDir()
        {
            return _server.BackupDirectory;
        }

        public string GetDefaultDataDir()
        {
            return _server.DefaultFile;
        }

        public string GetProduct()
        {
            return _server.Product;
        }

        public string GetProductLevel()
        {
            return _server.ProductLevel;
        }

        /// <summary>
        /// Has no static counterpart; it is available only through an instance.
        /// </summary>
        public string GetResourceVersion()
        {
            return _server.ResourceVersionString;
        }

        public string GetEdition()
        {
            return _server.Edition;
        }

        public string GetHostName()
        {
            return _server.NetName;
        }

        public int GetServerLoginCount()
        {
            return _server.Logins.Count;
        }

        public ServerLoginMode GetServerLoginMode()
        {
            return _server.LoginMode;
        }

        /// <summary>
        /// Backup (async)
        /// </summary>
        /// <param name="database"></param>
        /// <param name="filename"></param>
        public void DoDatabaseBackup(string database, string filename)
        {
            // DoWorkBackup reads this list by position, so the order database, filename, instance,
            // login, password, trusted must stay the same in both places.
            var args = new List<object>
            {
                database,
                filename,
                _instance,
                _login,
                _password,
                _trustedConnection
            };
            // A new worker is created on each call, so several backups can run at once, and the
            // method returns right away; listeners should subscribe to the events before calling.
            var backgroundWorkerBackup = new BackgroundWorker();
            backgroundWorkerBackup.DoWork += DoWorkBackup;
            // Backup and restore share this completion handler, so ProcessFinishedEvent does not
            // say which operation finished.
            backgroundWorkerBackup.RunWorkerCompleted += CompleteWorkerThread;
            backgroundWorkerBackup.RunWorkerAsync(args);
        }

        private void DoWorkBackup(object sender, DoWorkEventArgs args)
        {
            // The as-casts make a missing or wrongly typed argument end as null, and the result
            // then stays false.
            var workerArgs = args.Argument as List<object>;
            var result = false;

            if (workerArgs != null)
            {
                var database = workerArgs[0] as string;
                var filename = workerArgs[1] as string;
                var instance = workerArgs[2] as string;
                var login = workerArgs[3] as string;
                var password = workerArgs[4] as string;
                var trusted = workerArgs[5] is bool && ((bool)workerArgs[5]);

                // A fresh Server built from the copied settings is used rather than _server, so
                // the worker shares no connection with the calling thread.
                var server = GetServer(instance, login, password, trusted);

                // GetServer always returns a new object, so this test in effect rejects only an
                // empty database name or file name; such input yields false without any log entry.
                if (server != null && !String.IsNullOrEmpty(database) && !String.IsNullOrEmpty(filename))
                {
                    var bkp = new Backup
                    {
                        Action = BackupActionType.Database,
                        Database = database
                    };

                    // The path is opened by the SQL Server service, so it must be valid and
                    // writable on the server's machine, not on the caller's.
                    bkp.Devices.AddDevice(filename, DeviceType.File);
                    // A full backup, not a differential one.
                    bkp.Incremental = false;

                    // Progress is reported in 10 percent steps (10, 20, up to 100), and each
                    // report is passed on by ProgressEventHandler while SqlBackup runs inside
                    // DoWork.
                    bkp.PercentCompleteNotification = 10;
                    bkp.PercentComplete += ProgressEventHandler;
                    try
                    {
                        bkp.SqlBackup(server);
                        result = true;
                    }
                    catch (SmoException ex)
                    {
                        _logger.Error(ex.Message, ex);
                        result = false;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        result = false;
                    }
                }
            }
            // CompleteWorkerThread reads this value; the worker raises RunWorkerCompleted on the
            // synchronization context it captured in RunWorkerAsync.
            args.Result = result;
        }

        private void CompleteWorkerThread(object sender, RunWorkerCompletedEventArgs args)
        {
            // A Result that is missing or not a bool counts as failure.
            var result = args.Result is bool && ((bool)args.Result);

            // Without subscribers the outcome is discarded.
            if (ProcessFinishedEvent != null)
            {
                ProcessFinishedEvent(this, new SuccessEventArgs(result));
            }
        }

        /// <summary>
        /// Restore (async)
        /// </summary>
        /// <param name="database"></param>
        /// <param name="filename"></param>
        public void DoDatabaseRestore(string database, string filename)
        {
            var args = new List<object>
            {
                database,
                filename,
                _instance,
                _login,
                _password,
                _trustedConnection
            };
            var backgroundWorkerRestore = new BackgroundWorker();
            backgroundWorkerRestore.DoWork += DoWorkRestore;
            backgroundWorkerRestore.RunWorkerCompleted += CompleteWorkerThread;
            backgroundWorkerRestore.RunWorkerAsync(args);
        }

        private void DoWorkRestore(object sender, DoWorkEventArgs args)
        {
            var workerArgs = args.Argument as List<object>;
            var result = false;

            if (workerArgs != null)
            {
                var database = workerArgs[0] as string;
                var filename = workerArgs[1] as string;
                var instance = workerArgs[2] as string;
                var login = workerArgs[3] as string;
                var password = workerArgs[4] as string;
                var trusted = workerArgs[5] is bool && ((bool)workerArgs[5]);

                var server = GetServer(instance, login, password, trusted);

                if (server != null && !String.IsNullOrEmpty(database) && !String.IsNullOrEmpty(filename))
                {
                    // ReplaceDatabase lets the restore overwrite an existing database of the same
                    // name instead of failing.
                    var restore = new Restore
                    {
                        Action = RestoreActionType.Database,
                        Database = database,
                                  ReplaceDatabase =  true
                    };

                    restore.Devices.AddDevice(filename, DeviceType.File);
                    restore.PercentCompleteNotification = 10;
                    restore.PercentComplete += ProgressEventHandler;
                    try
                    {
                        // Sessions on the target database are ended just before the restore so
                        // they cannot keep it in use. This runs inside the try, so a failure here
                        // is logged and reported as false like a failed restore.
                        server.KillAllProcesses(database);
                        restore.SqlRestore(server);
                        result = true;
                    }
                    catch (SmoException ex)
                    {
                        _logger.Error(ex.Message, ex);
                        result = false;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        result = false;
                    }
                }
            }
            args.Result = result;
        }

        /// <summary>
        /// Runs synchronously on the shared _server and checks that the backup file can be read
        /// without restoring it. Errors are logged and also return false, so false does not tell an
        /// unreadable backup apart from a failed call.
        /// </summary>
        public bool DoDatabaseVerify(string database, string filename)
        {
            var restore = new Restore
            {
                Action = RestoreActionType.Database,
                Database = database
            };
            try
            {
                restore.Devices.AddDevice(filename, DeviceType.File);
                return restore.SqlVerify(_server);
            }
            catch (SmoException ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }

        private void ProgressEventHandler(object sender, PercentCompleteEventArgs e)
        {
            if (ProgressEvent != null)
            {
                // Passes this object as sender and forwards the SMO event arguments unchanged.
                ProgressEvent(this, e);
            }
        }
    }
}
