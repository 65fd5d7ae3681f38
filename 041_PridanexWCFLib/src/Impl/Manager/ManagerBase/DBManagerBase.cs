/*
 * Holds the connection string that derived managers use to open connections. It stays empty until
 * Initialize is called.
 */
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Impl.Manager.ManagerBase
{
    public class DBManagerBase
    {
        protected string SqlConnectionString = string.Empty;

        protected DBManagerBase()
        {
        }

        protected void Initialize(string sConnectionString)
        {
            SqlConnectionString = sConnectionString;
        }

        protected string GetConnectionString()
        {
            return SqlConnectionString;
        }
    }
}
