/*
 * Declares WCF operations for archive entries: insert and fetch take an int transaction id, while
 * the two query operations take a where-clause string and return a DataTable.
 */
using System.Data;
using System.ServiceModel;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Interfaces
{
    [ServiceContract]
    public interface IArchivManagerBase
    {
        [OperationContract]
        uint InsertNewArchivEntry(int nTransActionId, ArchiveObj data);

        [OperationContract]
        ArchiveObj GetArchivEntry(int nTransActionId, uint nId);

        [OperationContract]
        DataTable GetArchivQueryResult(string sWhereStatement);

        [OperationContract]
        DataTable GetUserTrackingResult(string sWhereStatement);
    }
}
