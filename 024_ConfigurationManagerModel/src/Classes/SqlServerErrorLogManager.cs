/*
 * Finds the folder holding SQL Server's error log files by connecting through SMO to the local
 * SQLEXPRESS named instance with Windows authentication and reading Server.ErrorLogPath.
 */
using Microsoft.Data.SqlClient;
using ConfigurationManagerModel.Interfaces;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace ConfigurationManagerModel.Classes
{
    public class SqlServerErrorLogManager : ISqlServerErrorLogManager
    {
        #region ISqlServerErrorLogManager Members

        public string GetSqlSeverLogPath()
        {
            string errorLogPath;
            // The connection is disposed on leaving the block; an unreachable instance makes the
            // property read throw to the caller.
            using (var conn = new SqlConnection(@"Integrated Security=SSPI; Data Source=(local)\SQLEXPRESS"))
            {
                var connection = new ServerConnection(conn);
                var server = new Server(connection);
                errorLogPath = server.ErrorLogPath;
                    // get erro log information , location stored in ERRORLOG file
            }
            return errorLogPath;
        }

        #endregion
    }
}
