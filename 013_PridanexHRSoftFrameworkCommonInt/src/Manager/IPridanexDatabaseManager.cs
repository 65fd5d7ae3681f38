/*
 * Contract for database connection handling. It reports the current connection details and unit of
 * work, and tests a connection using stored data, a data object or explicit credentials. It also
 * lists the available server instances and saves connection data, returning success as a bool.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using DataAccess;
    using Others;
    using System.Collections.Generic;

    public interface IPridanexDatabaseManager
    {
        string Database { get; }

        string DatabaseConnectionString { get; }

        string DatabaseServerInstance { get; }

        IUnitOfWork UnitOfWork { get; }

        string UserName { get; }

        bool CheckDatabaseConnection();

        bool CheckDatabaseConnection(IDatabaseConnectionData connectionData);

        /// <summary>
        /// Arguments run instance, username, database name, then password; the explicit
        /// SaveConnectionData overload takes the same order.
        /// </summary>
        bool CheckDatabaseConnection(string databaseServerInstance, string username, string databaseName, string password);

        IList<string> GetAvailableDatabaseServerInstances();

        bool SaveConnectionData(IDatabaseConnectionData connectionData);

        bool SaveConnectionData(string databaseServerInstance, string username, string databaseName, string password);
    }
}
