/*
 * Holds the four values needed to reach a SQL Server database with a SQL login, checks that all of
 * them are filled in and turns them into a connection string. Clone gives callers an independent
 * copy they can change without touching the original.
 */
using System.Data.SqlClient;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer
{
    internal class DatabaseConnectionData : IDatabaseConnectionData
    {
        #region Loggers

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructor

        public DatabaseConnectionData(string databaseServerInstance, string database, string username, string password)
        {
            DatabaseServerInstance = databaseServerInstance;
            Database = database;
            Username = username;
            Password = password;
        }

        /// <summary>
        /// Leaves all four values null, so IsValid returns false until they are set.
        /// </summary>
        public DatabaseConnectionData()
        {
        }

        #endregion

        #region Properties

        public string Database { get; set; }
        public string DatabaseServerInstance { get; set; }
        public string Password { get; set; }
        public string Username { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a new instance from the current values, so a change to the copy, such as clearing
        /// Database, leaves this instance as it was.
        /// </summary>
        public IDatabaseConnectionData Clone()
        {
            return new DatabaseConnectionData(DatabaseServerInstance, Database, Username, Password);
        }

        public string GetDbConnectionString()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug(
                    $"Building connectionString with Username: '{Username}' DataSource: '{DatabaseServerInstance}' and InitialCatalog: '{Database}'");

            // IntegratedSecurity false makes the server use the User ID and Password given here
            // instead of the Windows identity; the debug message above leaves the password out.
            var connectionString = new SqlConnectionStringBuilder
            {
                Password = Password,
                UserID = Username,
                DataSource = DatabaseServerInstance,
                InitialCatalog = Database,
                IntegratedSecurity = false
            };

            return connectionString.ToString();
        }

        public bool IsValid()
        {
            // All four values must contain non-whitespace text; a single null, empty or blank
            // value, e.g. Password = "  ", makes the whole data invalid.
            return !(
                string.IsNullOrWhiteSpace(DatabaseServerInstance) ||
                string.IsNullOrWhiteSpace(Database) ||
                string.IsNullOrWhiteSpace(Username) ||
                string.IsNullOrWhiteSpace(Password)
                );
        }

        #endregion
    }
}
