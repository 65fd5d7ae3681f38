/*
 * Opens, commits or rolls back transactions by int id. Without IsOneWay, MakeErrorLogEntry still
 * waits for a reply despite returning void.
 */
using System.ServiceModel;

namespace Pridanex.WCF.Lib.Interfaces 
{
    [ServiceContract]
    public interface ITransactionManagerInterface
    {
        [OperationContract]
        int GetNewTransactionId();
        [OperationContract]
        bool CommitAndCloseTransactionId(int nTransActionId);
        [OperationContract]
        bool RollbackAndCloseTransactionId(int nTransActionId);
        [OperationContract]
        void MakeErrorLogEntry(string sEntry);
    }
}
