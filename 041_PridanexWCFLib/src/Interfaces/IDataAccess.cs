/*
 * Combines eight inherited service contracts into one WCF contract, so a single endpoint exposes
 * all their operations together with the connection and database lifecycle operations declared
 * here.
 */
using System.ServiceModel;

namespace Pridanex.WCF.Lib.Interfaces
{
    [ServiceContract]
    public interface IDataAccess : IArchivManagerBase, IAuthentificationInterface, 
                                   IDatabaseManagerInterface, ITransactionManagerInterface,
                                   IDocumentManagerInterface, IProfilManagerInterface, 
                                   ISettingsManagerBase, ISolderManagerTree
    {
        /// <summary>
        /// The connection can be given as a full connection string here or in Initialize, or as
        /// separate server, database and credential values with a trusted flag in
        /// InitializeConnectionEx.
        /// </summary>
        [OperationContract]
        void SetDatabaseConnection(string sSqlConnection);

        [OperationContract]
        string GetDatabaseConnection();

		[OperationContract]
		void Initialize(string sSqlConnection);

		[OperationContract]
		void InitializeConnectionEx(string server, string database, string user, string password, bool trusted);

        [OperationContract]
        bool CheckDatabaseExist();

        [OperationContract]
        bool CreateNewSqlDatabase(string databaseFolder);

        [OperationContract]
        bool CreateMissingTables();

        [OperationContract]
        bool AttachSqlDatabase(string sDatabaseFile);

        [OperationContract]
        bool DetachSqlDatabase();

        [OperationContract]
        bool DoPlausibilityChecks();

        [OperationContract]
        bool DefinePasswordLogin();

        [OperationContract]
        bool ChangeToPasswordLogin();

        [OperationContract]
        bool DbAuthorization();
    }
}
