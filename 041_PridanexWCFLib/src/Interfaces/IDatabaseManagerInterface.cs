/*
 * Declares WCF operations for checking and applying database updates and for starting data and
 * profile imports, each reporting success as a bool.
 */
using System.ServiceModel;

namespace Pridanex.WCF.Lib.Interfaces
{
    [ServiceContract]
    public interface IDatabaseManagerInterface
    {
        [OperationContract]
        bool CheckAvailableDatabaseUpdates();

        [OperationContract]
        bool ProceedDatabaseUpdates();

        [OperationContract]
        bool StartDataImport(string filename);

        [OperationContract]
        bool HandleDefaultProfilImports(string language);
    }
}
