namespace Pridanex.Database.Client.ServiceReference {
    using System.Data;
    
    
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.IDataAccess")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IDataAccess {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IArchivManagerBase/InsertNewArchivEntry", ReplyAction="http://tempuri.org/IArchivManagerBase/InsertNewArchivEntryResponse")]
        uint InsertNewArchivEntry(int nTransActionId, LanreRia.DataObjects.ArchiveObj data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IArchivManagerBase/GetArchivEntry", ReplyAction="http://tempuri.org/IArchivManagerBase/GetArchivEntryResponse")]
        LanreRia.DataObjects.ArchiveObj GetArchivEntry(int nTransActionId, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IArchivManagerBase/GetArchivQueryResult", ReplyAction="http://tempuri.org/IArchivManagerBase/GetArchivQueryResultResponse")]
        System.Data.DataTable GetArchivQueryResult(string sWhereStatement);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IArchivManagerBase/GetUserTrackingResult", ReplyAction="http://tempuri.org/IArchivManagerBase/GetUserTrackingResultResponse")]
        System.Data.DataTable GetUserTrackingResult(string sWhereStatement);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/AddNewUser", ReplyAction="http://tempuri.org/IAuthentificationInterface/AddNewUserResponse")]
        uint AddNewUser(int nTransActionId, LanreRia.DataObjects.AppUser user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/GetLastLoggedUser", ReplyAction="http://tempuri.org/IAuthentificationInterface/GetLastLoggedUserResponse")]
        LanreRia.DataObjects.AppUser GetLastLoggedUser(int nTransActionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/GetUserByCredentials", ReplyAction="http://tempuri.org/IAuthentificationInterface/GetUserByCredentialsResponse")]
        LanreRia.DataObjects.AppUser GetUserByCredentials(int nTransActionId, string sName, string sPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/GetUserById", ReplyAction="http://tempuri.org/IAuthentificationInterface/GetUserByIdResponse")]
        LanreRia.DataObjects.AppUser GetUserById(int nTransActionId, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/GetUserByName", ReplyAction="http://tempuri.org/IAuthentificationInterface/GetUserByNameResponse")]
        LanreRia.DataObjects.AppUser GetUserByName(int nTransActionId, string sName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/LoggInUser", ReplyAction="http://tempuri.org/IAuthentificationInterface/LoggInUserResponse")]
        bool LoggInUser(int nTransActionId, uint id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/LoggOutUser", ReplyAction="http://tempuri.org/IAuthentificationInterface/LoggOutUserResponse")]
        bool LoggOutUser(int nTransActionId, uint id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/EditUser", ReplyAction="http://tempuri.org/IAuthentificationInterface/EditUserResponse")]
        bool EditUser(int nTransActionId, LanreRia.DataObjects.AppUser user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/DeleteUserById", ReplyAction="http://tempuri.org/IAuthentificationInterface/DeleteUserByIdResponse")]
        bool DeleteUserById(int nTransActionId, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/RemoveDeleteFlagByUserId", ReplyAction="http://tempuri.org/IAuthentificationInterface/RemoveDeleteFlagByUserIdResponse")]
        bool RemoveDeleteFlagByUserId(int nTransActionId, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/GetUserList", ReplyAction="http://tempuri.org/IAuthentificationInterface/GetUserListResponse")]
        LanreRia.DataObjects.AppUser[] GetUserList(int nTransActionId, string sFilter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/GetUserCount", ReplyAction="http://tempuri.org/IAuthentificationInterface/GetUserCountResponse")]
        uint GetUserCount(int nTransActionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/CheckUserToProfilTreeConsistence", ReplyAction="http://tempuri.org/IAuthentificationInterface/CheckUserToProfilTreeConsistenceResponse")]
        bool CheckUserToProfilTreeConsistence();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthentificationInterface/GetTestStream", ReplyAction="http://tempuri.org/IAuthentificationInterface/GetTestStreamResponse")]
        System.IO.Stream GetTestStream();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDatabaseManagerInterface/CheckAvailableDatabaseUpdates", ReplyAction = "http://tempuri.org/IDatabaseManagerInterface/CheckAvailableDatabaseUpdatesResponse")]
        bool CheckAvailableDatabaseUpdates();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDatabaseManagerInterface/ProceedDatabaseUpdates", ReplyAction = "http://tempuri.org/IDatabaseManagerInterface/ProceedDatabaseUpdatesResponse")]
        bool ProceedDatabaseUpdates();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDatabaseManagerInterface/StartDataImport", ReplyAction = "http://tempuri.org/IDatabaseManagerInterface/StartDataImportResponse")]
        bool StartDataImport(string filename);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDatabaseManagerInterface/HandleDefaultProfilImports", ReplyAction = "http://tempuri.org/IDatabaseManagerInterface/HandleDefaultProfilImportsResponse")]
        bool HandleDefaultProfilImports(string language);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITransactionManagerInterface/GetNewTransactionId", ReplyAction = "http://tempuri.org/ITransactionManagerInterface/GetNewTransactionIdResponse")]
        int GetNewTransactionId();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITransactionManagerInterface/CommitAndCloseTransactionId", ReplyAction = "http://tempuri.org/ITransactionManagerInterface/CommitAndCloseTransactionIdResponse")]
        bool CommitAndCloseTransactionId(int nTransActionId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITransactionManagerInterface/RollbackAndCloseTransactionId", ReplyAction = "http://tempuri.org/ITransactionManagerInterface/RollbackAndCloseTransactionIdResponse")]
        bool RollbackAndCloseTransactionId(int nTransActionId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITransactionManagerInterface/MakeErrorLogEntry", ReplyAction = "http://tempuri.org/ITransactionManagerInterface/MakeErrorLogEntryResponse")]
        void MakeErrorLogEntry(string sEntry);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagerInterface/InsertNewDocument", ReplyAction="http://tempuri.org/IDocumentManagerInterface/InsertNewDocumentResponse")]
        uint InsertNewDocument(int nTransActionId, string sDescription, string sDocPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagerInterface/InsertNewImage", ReplyAction="http://tempuri.org/IDocumentManagerInterface/InsertNewImageResponse")]
        uint InsertNewImage(int nTransActionId, string sDescription, string sImagePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagerInterface/ReplaceDocument", ReplyAction="http://tempuri.org/IDocumentManagerInterface/ReplaceDocumentResponse")]
        bool ReplaceDocument(int nTransActionId, uint nId, string sDocPath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagerInterface/ReplaceImage", ReplyAction="http://tempuri.org/IDocumentManagerInterface/ReplaceImageResponse")]
        bool ReplaceImage(int nTransActionId, uint nId, string sImagePath);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagerInterface/GetDocumentById", ReplyAction="http://tempuri.org/IDocumentManagerInterface/GetDocumentByIdResponse")]
        string GetDocumentById(int nTransActionId, string sOutputPath, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagerInterface/GetDocumentStreamById", ReplyAction="http://tempuri.org/IDocumentManagerInterface/GetDocumentStreamByIdResponse")]
        System.IO.Stream GetDocumentStreamById(int nTransActionId, uint nId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagerInterface/GetDocumentDescription", ReplyAction="http://tempuri.org/IDocumentManagerInterface/GetDocumentDescriptionResponse")]
        string GetDocumentDescription(int nTransActionId, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagerInterface/UpdateDocumentDescription", ReplyAction="http://tempuri.org/IDocumentManagerInterface/UpdateDocumentDescriptionResponse")]
        bool UpdateDocumentDescription(int nTransActionId, uint nId, string sDescription);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocumentManagerInterface/DeleteDocumentById", ReplyAction="http://tempuri.org/IDocumentManagerInterface/DeleteDocumentByIdResponse")]
        bool DeleteDocumentById(int nTransActionId, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/InsertNewProfil", ReplyAction="http://tempuri.org/IProfilManagerInterface/InsertNewProfilResponse")]
        uint InsertNewProfil(int nTransActionId, LanreRia.DataObjects.ProfilDataObj data, uint parentId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/GetProfilById", ReplyAction="http://tempuri.org/IProfilManagerInterface/GetProfilByIdResponse")]
        LanreRia.DataObjects.ProfilDataObj GetProfilById(int nTransActionId, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/UpdateProfil", ReplyAction="http://tempuri.org/IProfilManagerInterface/UpdateProfilResponse")]
        bool UpdateProfil(int nTransActionId, LanreRia.DataObjects.ProfilDataObj data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/DeleteProfil", ReplyAction="http://tempuri.org/IProfilManagerInterface/DeleteProfilResponse")]
        bool DeleteProfil(int nTransActionId, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/UpdateProfilDocId", ReplyAction="http://tempuri.org/IProfilManagerInterface/UpdateProfilDocIdResponse")]
        bool UpdateProfilDocId(int nTransActionId, uint nId, uint nDocId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/UpdateProfilImageId", ReplyAction="http://tempuri.org/IProfilManagerInterface/UpdateProfilImageIdResponse")]
        bool UpdateProfilImageId(int nTransActionId, uint nId, uint nImageId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/UpdateCalibrationValue", ReplyAction="http://tempuri.org/IProfilManagerInterface/UpdateCalibrationValueResponse")]
        bool UpdateCalibrationValue(int nTransActionId, uint nId, uint nCalValue);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/UpdatePrintPosition", ReplyAction="http://tempuri.org/IProfilManagerInterface/UpdatePrintPositionResponse")]
        bool UpdatePrintPosition(int nTransActionId, uint nId, int nPosX, int nPosY);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/UpdateTargetPosition", ReplyAction="http://tempuri.org/IProfilManagerInterface/UpdateTargetPositionResponse")]
        bool UpdateTargetPosition(int nTransActionId, uint nId, int nPosX, int nPosY);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/UpdatePlacerPosition", ReplyAction="http://tempuri.org/IProfilManagerInterface/UpdatePlacerPositionResponse")]
        bool UpdatePlacerPosition(int nTransActionId, uint nId, int nPosition);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/GetHeaterConfigById", ReplyAction="http://tempuri.org/IProfilManagerInterface/GetHeaterConfigByIdResponse")]
        LanreRia.DataObjects.HeaterConfigDataObj GetHeaterConfigById(int nTransActionId, uint nId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/GetPositionBySolderId", ReplyAction="http://tempuri.org/IProfilManagerInterface/GetPositionBySolderIdResponse")]
        LanreRia.DataObjects.PlacerDataObj GetPositionBySolderId(int nTransActionId, uint nId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/GetSolderProfilQueryFromMultipleParam", ReplyAction="http://tempuri.org/IProfilManagerInterface/GetSolderProfilQueryFromMultipleParamResponse")]
        System.Data.DataTable GetSolderProfilQueryFromMultipleParam(int nTransActionId, LanreRia.DataObjects.ProfilDataObj data, string profilIdFilter, int nSearchType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/GetSolderProfilQueryFromProfilIdToken", ReplyAction="http://tempuri.org/IProfilManagerInterface/GetSolderProfilQueryFromProfilIdTokenResponse")]
        System.Data.DataTable GetSolderProfilQueryFromProfilIdToken(int nTransActionId, string profilIdToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/GetSolderProfilQuery", ReplyAction="http://tempuri.org/IProfilManagerInterface/GetSolderProfilQueryResponse")]
        System.Data.DataTable GetSolderProfilQuery(int nTransActionId, string sWhereStatement);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/GetProfilTemplates", ReplyAction="http://tempuri.org/IProfilManagerInterface/GetProfilTemplatesResponse")]
        System.Data.DataTable GetProfilTemplates(int nTransActionId, string language);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProfilManagerInterface/GetTemplateProfilById", ReplyAction="http://tempuri.org/IProfilManagerInterface/GetTemplateProfilByIdResponse")]
        LanreRia.DataObjects.ProfilDataObj GetTemplateProfilById(int nTransActionId, uint nId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISettingsManagerBase/GetSettingsFromCode", ReplyAction = "http://tempuri.org/ISettingsManagerBase/GetSettingsFromCodeResponse")]
        LanreRia.DataObjects.SettingsObj GetSettingsFromCode(int nTransActionId, string settingcode);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISettingsManagerBase/WriteSettingsByCode", ReplyAction = "http://tempuri.org/ISettingsManagerBase/WriteSettingsByCodeResponse")]
        bool WriteSettingsByCode(int nTransActionId, LanreRia.DataObjects.SettingsObj data);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManagerBase/GetLastCalibrationSignature", ReplyAction="http://tempuri.org/ISettingsManagerBase/GetLastCalibrationSignatureResponse")]
        string GetLastCalibrationSignature();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManagerBase/GetLastCalibrationObj", ReplyAction="http://tempuri.org/ISettingsManagerBase/GetLastCalibrationObjResponse")]
        LanreRia.DataObjects.CalibrationObj GetLastCalibrationObj();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManagerBase/AddNewCalibration", ReplyAction="http://tempuri.org/ISettingsManagerBase/AddNewCalibrationResponse")]
        bool AddNewCalibration(LanreRia.DataObjects.CalibrationObj obj);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/AddTreeContainer", ReplyAction = "http://tempuri.org/ISolderManagerTree/AddTreeContainerResponse")]
        uint AddTreeContainer(int nTransActionId, string name, uint parentId);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/RemoveTreeContainer", ReplyAction = "http://tempuri.org/ISolderManagerTree/RemoveTreeContainerResponse")]
        bool RemoveTreeContainer(int nTransActionId, uint nodeId);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/RenameContainer", ReplyAction = "http://tempuri.org/ISolderManagerTree/RenameContainerResponse")]
        bool RenameContainer(int nTransActionId, uint nodeId, string newName);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/RemoveTreeSolderNode", ReplyAction = "http://tempuri.org/ISolderManagerTree/RemoveTreeSolderNodeResponse")]
        bool RemoveTreeSolderNode(int nTransActionId, uint nodeId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/MoveTreeNodeToNewParent", ReplyAction = "http://tempuri.org/ISolderManagerTree/MoveTreeNodeToNewParentResponse")]
        bool MoveTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/CopyTreeNodeToNewParent", ReplyAction = "http://tempuri.org/ISolderManagerTree/CopyTreeNodeToNewParentResponse")]
        uint CopyTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/GetSolderProfilIdFilterFromContainerNode", ReplyAction = "http://tempuri.org/ISolderManagerTree/GetSolderProfilIdFilterFromContainerNodeResponse")]
        string GetSolderProfilIdFilterFromContainerNode(int nTransActionId, uint nodeId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/GetRootUserNodesAsArray", ReplyAction = "http://tempuri.org/ISolderManagerTree/GetRootUserNodesAsArrayResponse")]
        LanreRia.DataObjects.TreeNode[] GetRootUserNodesAsArray(uint userId, bool includeTreeUser);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/GetRootUserNodesAsStream", ReplyAction = "http://tempuri.org/ISolderManagerTree/GetRootUserNodesAsStreamResponse")]
        System.IO.Stream GetRootUserNodesAsStream(uint userId, bool includeTreeUser);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/GetCompleteBranchAsArray", ReplyAction = "http://tempuri.org/ISolderManagerTree/GetCompleteBranchAsArrayResponse")]
        LanreRia.DataObjects.TreeNode[] GetCompleteBranchAsArray(LanreRia.DataObjects.TreeNode node);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/GetCompleteBranchAsStream", ReplyAction = "http://tempuri.org/ISolderManagerTree/GetCompleteBranchAsStreamResponse")]
        System.IO.Stream GetCompleteBranchAsStream(LanreRia.DataObjects.TreeNode node);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/GetContainerBranchAsArray", ReplyAction = "http://tempuri.org/ISolderManagerTree/GetContainerBranchAsArrayResponse")]
        LanreRia.DataObjects.TreeNode[] GetContainerBranchAsArray(LanreRia.DataObjects.TreeNode node);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/GetContainerBranchAsStream", ReplyAction = "http://tempuri.org/ISolderManagerTree/GetContainerBranchAsStreamResponse")]
        System.IO.Stream GetContainerBranchAsStream(LanreRia.DataObjects.TreeNode node);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/RemoveTreeSolderNodes", ReplyAction = "http://tempuri.org/ISolderManagerTree/RemoveTreeSolderNodesResponse")]
        bool RemoveTreeSolderNodes(int nTransActionId, LanreRia.DataObjects.TreeNode[] nodes);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/MoveTreeSolderNodesToNewParent", ReplyAction = "http://tempuri.org/ISolderManagerTree/MoveTreeSolderNodesToNewParentResponse")]
        bool MoveTreeSolderNodesToNewParent(int nTransActionId, LanreRia.DataObjects.TreeNode[] nodes, uint newParentId);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/CopyTreeSolderNodesToNewParent", ReplyAction = "http://tempuri.org/ISolderManagerTree/CopyTreeSolderNodesToNewParentResponse")]
        bool CopyTreeSolderNodesToNewParent(int nTransActionId, LanreRia.DataObjects.TreeNode[] nodes, uint newParentId);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/GetUserSolderProfilFilter", ReplyAction = "http://tempuri.org/ISolderManagerTree/GetUserSolderProfilFilterResponse")]
        string GetUserSolderProfilFilter(uint userId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISolderManagerTree/GetSolderProfilBranchAsArray", ReplyAction = "http://tempuri.org/ISolderManagerTree/GetSolderProfilBranchAsArrayResponse")]
        LanreRia.DataObjects.TreeNode[] GetSolderProfilBranchAsArray(uint userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/SetDatabaseConnection", ReplyAction="http://tempuri.org/IDataAccess/SetDatabaseConnectionResponse")]
        void SetDatabaseConnection(string sSqlConnection);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/GetDatabaseConnection", ReplyAction="http://tempuri.org/IDataAccess/GetDatabaseConnectionResponse")]
        string GetDatabaseConnection();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/Initialize", ReplyAction="http://tempuri.org/IDataAccess/InitializeResponse")]
        void Initialize(string sSqlConnection);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/InitializeConnectionEx", ReplyAction="http://tempuri.org/IDataAccess/InitializeConnectionExResponse")]
        void InitializeConnectionEx(string server, string database, string user, string password, bool trusted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/CheckDatabaseExist", ReplyAction="http://tempuri.org/IDataAccess/CheckDatabaseExistResponse")]
        bool CheckDatabaseExist();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/CreateNewSqlDatabase", ReplyAction="http://tempuri.org/IDataAccess/CreateNewSqlDatabaseResponse")]
        bool CreateNewSqlDatabase(string databaseFolder);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/CreateMissingTables", ReplyAction="http://tempuri.org/IDataAccess/CreateMissingTablesResponse")]
        bool CreateMissingTables();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/AttachSqlDatabase", ReplyAction="http://tempuri.org/IDataAccess/AttachSqlDatabaseResponse")]
        bool AttachSqlDatabase(string sDatabaseFile);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/DetachSqlDatabase", ReplyAction="http://tempuri.org/IDataAccess/DetachSqlDatabaseResponse")]
        bool DetachSqlDatabase();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataAccess/DoPlausibilityChecks", ReplyAction="http://tempuri.org/IDataAccess/DoPlausibilityChecksResponse")]
        bool DoPlausibilityChecks();
    }
}
