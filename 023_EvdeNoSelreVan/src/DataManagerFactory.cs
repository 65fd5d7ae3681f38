using System.Data;
using System.Data.SqlClient;
using EvdeNo.SelreVan.Interfaces;

namespace EvdeNo.SelreVan
{
    /// <summary>
    /// Provider for the data layer: connections and commands of SQL Server (SqlClient), as the
    /// SqlParameter objects of the Sql* classes need.
    /// </summary>
    internal class DataManagerFactory : IDataManagerFactory
    {
        public IDbConnection GetNewConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        public IDbCommand GetNewCommand(string sqlString, IDbConnection connection)
        {
            return new SqlCommand(sqlString, (SqlConnection)connection);
        }
    }
}
