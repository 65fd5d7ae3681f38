/*
 * Creates ADO.NET connections and commands, returning them only as System.Data interfaces.
 */
using System.Data;

namespace EvdeNo.SelreVan.Interfaces
{
    interface IDataManagerFactory
    {
        IDbConnection GetNewConnection(string connectionString);
        IDbCommand GetNewCommand(string sqlString, IDbConnection connection);
    }
}
