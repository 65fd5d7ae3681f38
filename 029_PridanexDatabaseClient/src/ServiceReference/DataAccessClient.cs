namespace Pridanex.Database.Client.ServiceReference {
    using System.Data;
    using System.IO;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DataAccessClient : System.ServiceModel.ClientBase<Pridanex.Database.Client.ServiceReference.IDataAccess>, Pridanex.Database.Client.ServiceReference.IDataAccess {
        
        public DataAccessClient() {
        }
        
        public DataAccessClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DataAccessClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DataAccessClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DataAccessClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public uint InsertNewArchivEntry(int nTransActionId, LanreRia.DataObjects.ArchiveObj data) {
            return this.Channel.InsertNewArchivEntry(nTransActionId, data);
        }
        
        public LanreRia.DataObjects.ArchiveObj GetArchivEntry(int nTransActionId, uint nId) {
            return this.Channel.GetArchivEntry(nTransActionId, nId);
        }
        
        public System.Data.DataTable GetArchivQueryResult(string sWhereStatement) {
            return this.Channel.GetArchivQueryResult(sWhereStatement);
        }
        
        public System.Data.DataTable GetUserTrackingResult(string sWhereStatement) {
            return this.Channel.GetUserTrackingResult(sWhereStatement);
        }
        
        public uint AddNewUser(int nTransActionId, LanreRia.DataObjects.AppUser user) {
            return this.Channel.AddNewUser(nTransActionId, user);
        }
        
        public LanreRia.DataObjects.AppUser GetLastLoggedUser(int nTransActionId) {
            return this.Channel.GetLastLoggedUser(nTransActionId);
        }
        
        public LanreRia.DataObjects.AppUser GetUserByCredentials(int nTransActionId, string sName, string sPassword) {
            return this.Channel.GetUserByCredentials(nTransActionId, sName, sPassword);
        }
        
        public LanreRia.DataObjects.AppUser GetUserById(int nTransActionId, uint nId) {
            return this.Channel.GetUserById(nTransActionId, nId);
        }
        
        public LanreRia.DataObjects.AppUser GetUserByName(int nTransActionId, string sName) {
            return this.Channel.GetUserByName(nTransActionId, sName);
        }
        
        public bool LoggInUser(int nTransActionId, uint id) {
            return this.Channel.LoggInUser(nTransActionId, id);
        }
        
        public bool LoggOutUser(int nTransActionId, uint id) {
            return this.Channel.LoggOutUser(nTransActionId, id);
        }
        
        public bool EditUser(int nTransActionId, LanreRia.DataObjects.AppUser user) {
            return this.Channel.EditUser(nTransActionId, user);
        }
        
        public bool DeleteUserById(int nTransActionId, uint nId) {
            return this.Channel.DeleteUserById(nTransActionId, nId);
        }

        public bool RemoveDeleteFlagByUserId(int nTransActionId, uint nId)
        {
            return this.Channel.RemoveDeleteFlagByUserId(nTransActionId, nId);
        }

        public LanreRia.DataObjects.AppUser[] GetUserList(int nTransActionId, string sFilter) {
            return this.Channel.GetUserList(nTransActionId, sFilter);
        }
        
        public uint GetUserCount(int nTransActionId) {
            return this.Channel.GetUserCount(nTransActionId);
        }

        public bool CheckUserToProfilTreeConsistence()
        {
            return this.Channel.CheckUserToProfilTreeConsistence();
        }
        
        public System.IO.Stream GetTestStream() {
            return this.Channel.GetTestStream();
        }
        
        public bool CheckAvailableDatabaseUpdates() {
            return this.Channel.CheckAvailableDatabaseUpdates();
        }
        
        public bool ProceedDatabaseUpdates() {
            return this.Channel.ProceedDatabaseUpdates();
        }
        
        public bool StartDataImport(string filename) {
            return this.Channel.StartDataImport(filename);
        }
        
        public bool HandleDefaultProfilImports(string language) {
            return this.Channel.HandleDefaultProfilImports(language);
        }
        
        public int GetNewTransactionId() {
            return this.Channel.GetNewTransactionId();
        }
        
        public bool CommitAndCloseTransactionId(int nTransActionId) {
            return this.Channel.CommitAndCloseTransactionId(nTransActionId);
        }
        
        public bool RollbackAndCloseTransactionId(int nTransActionId) {
            return this.Channel.RollbackAndCloseTransactionId(nTransActionId);
        }
        
        public void MakeErrorLogEntry(string sEntry) {
            this.Channel.MakeErrorLogEntry(sEntry);
        }
        
        public uint InsertNewDocument(int nTransActionId, string sDescription, string sDocPath) {
            return this.Channel.InsertNewDocument(nTransActionId, sDescription, sDocPath);
        }
        
        public uint InsertNewImage(int nTransActionId, string sDescription, string sImagePath) {
            return this.Channel.InsertNewImage(nTransActionId, sDescription, sImagePath);
        }
        
        public bool ReplaceDocument(int nTransActionId, uint nId, string sDocPath) {
            return this.Channel.ReplaceDocument(nTransActionId, nId, sDocPath);
        }
        
        public bool ReplaceImage(int nTransActionId, uint nId, string sImagePath) {
            return this.Channel.ReplaceImage(nTransActionId, nId, sImagePath);
        }
        
        public string GetDocumentById(int nTransActionId, string sOutputPath, uint nId) {
            return this.Channel.GetDocumentById(nTransActionId, sOutputPath, nId);
        }
        
        public System.IO.Stream GetDocumentStreamById(int nTransActionId, uint nId) {
            return this.Channel.GetDocumentStreamById(nTransActionId, nId);
        }
        
        public string GetDocumentDescription(int nTransActionId, uint nId) {
            return this.Channel.GetDocumentDescription(nTransActionId, nId);
        }

        public bool UpdateDocumentDescription(int nTransActionId, uint nId, string sDescription) {
            return this.Channel.UpdateDocumentDescription(nTransActionId, nId, sDescription);
        }

        public bool DeleteDocumentById(int nTransActionId, uint nId) {
            return this.Channel.DeleteDocumentById(nTransActionId, nId);
        }

        public uint InsertNewProfil(int nTransActionId, LanreRia.DataObjects.ProfilDataObj data, uint parentId)
        {
            return this.Channel.InsertNewProfil(nTransActionId, data, parentId);
        }

        public LanreRia.DataObjects.ProfilDataObj GetProfilById(int nTransActionId, uint nId)
        {
            return this.Channel.GetProfilById(nTransActionId, nId);
        }

        public bool UpdateProfil(int nTransActionId, LanreRia.DataObjects.ProfilDataObj data)
        {
            return this.Channel.UpdateProfil(nTransActionId, data);
        }

        public bool DeleteProfil(int nTransActionId, uint nId)
        {
            return this.Channel.DeleteProfil(nTransActionId, nId);
        }

        public bool UpdateProfilDocId(int nTransActionId, uint nId, uint nDocId)
        {
            return this.Channel.UpdateProfilDocId(nTransActionId, nId, nDocId);
        }

        public bool UpdateProfilImageId(int nTransActionId, uint nId, uint nImageId)
        {
            return this.Channel.UpdateProfilImageId(nTransActionId, nId, nImageId);
        }

        public bool UpdateCalibrationValue(int nTransActionId, uint nId, uint nCalValue)
        {
            return this.Channel.UpdateCalibrationValue(nTransActionId, nId, nCalValue);
        }

        public bool UpdatePrintPosition(int nTransActionId, uint nId, int nPosX, int nPosY)
        {
            return this.Channel.UpdatePrintPosition(nTransActionId, nId, nPosX, nPosY);
        }

        public bool UpdateTargetPosition(int nTransActionId, uint nId, int nPosX, int nPosY)
        {
            return this.Channel.UpdateTargetPosition(nTransActionId, nId, nPosX, nPosY);
        }

        public bool UpdatePlacerPosition(int nTransActionId, uint nId, int nPosition)
        {
            return this.Channel.UpdatePlacerPosition(nTransActionId, nId, nPosition);
        }

        public LanreRia.DataObjects.HeaterConfigDataObj GetHeaterConfigById(int nTransActionId, uint nId)
        {
            return this.Channel.GetHeaterConfigById(nTransActionId, nId);
        }

        public LanreRia.DataObjects.PlacerDataObj GetPositionBySolderId(int nTransActionId, uint nId)
        {
            return this.Channel.GetPositionBySolderId(nTransActionId, nId);
        }

        public DataTable GetSolderProfilQueryFromMultipleParam(int nTransActionId, LanreRia.DataObjects.ProfilDataObj data, string profilIdFilter, int nSearchType)
        {
            return this.Channel.GetSolderProfilQueryFromMultipleParam(nTransActionId, data, profilIdFilter, nSearchType);
        }

        public DataTable GetSolderProfilQueryFromProfilIdToken(int nTransActionId, string profilIdToken)
        {
            return this.Channel.GetSolderProfilQueryFromProfilIdToken(nTransActionId, profilIdToken);
        }

        public DataTable GetSolderProfilQuery(int nTransActionId, string sWhereStatement)
        {
            return this.Channel.GetSolderProfilQuery(nTransActionId, sWhereStatement);
        }

        public DataTable GetProfilTemplates(int nTransActionId, string language)
        {
            return this.Channel.GetProfilTemplates(nTransActionId, language);
        }

        public LanreRia.DataObjects.ProfilDataObj GetTemplateProfilById(int nTransActionId, uint nId)
        {
            return this.Channel.GetTemplateProfilById(nTransActionId, nId);
        }

        public LanreRia.DataObjects.SettingsObj GetSettingsFromCode(int nTransActionId, string settingcode)
        {
            return this.Channel.GetSettingsFromCode(nTransActionId, settingcode);
        }

        public bool WriteSettingsByCode(int nTransActionId, LanreRia.DataObjects.SettingsObj data)
        {
            return this.Channel.WriteSettingsByCode(nTransActionId, data);
        }

        public string GetLastCalibrationSignature()
        {
            return this.Channel.GetLastCalibrationSignature();
        }

        public LanreRia.DataObjects.CalibrationObj GetLastCalibrationObj()
        {
            return this.Channel.GetLastCalibrationObj();
        }

        public bool AddNewCalibration(LanreRia.DataObjects.CalibrationObj obj)
        {
            return this.Channel.AddNewCalibration(obj);
        }


        public uint AddTreeContainer(int nTransActionId, string name, uint parentId)
        {
            return this.Channel.AddTreeContainer(nTransActionId, name, parentId);
        }

        public bool RemoveTreeContainer(int nTransActionId, uint nodeId)
        {
            return this.Channel.RemoveTreeContainer(nTransActionId, nodeId);
        }

        public bool RenameContainer(int nTransActionId, uint nodeId, string newName)
        {
            return this.Channel.RenameContainer(nTransActionId, nodeId, newName);
        }

        public bool RemoveTreeSolderNode(int nTransActionId, uint nodeId)
        {
            return this.Channel.RemoveTreeSolderNode(nTransActionId, nodeId);
        }

        public bool MoveTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId)
        {
            return this.Channel.MoveTreeNodeToNewParent(nTransActionId, nodeId, newParentId);
        }

        public uint CopyTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId)
        {
            return this.Channel.CopyTreeNodeToNewParent(nTransActionId, nodeId, newParentId);
        }

        public string GetSolderProfilIdFilterFromContainerNode(int nTransActionId, uint nodeId)
        {
            return this.Channel.GetSolderProfilIdFilterFromContainerNode(nTransActionId, nodeId);
        }

        public LanreRia.DataObjects.TreeNode[] GetRootUserNodesAsArray(uint userId, bool includeTreeUser)
        {
            return this.Channel.GetRootUserNodesAsArray(userId, includeTreeUser);
        }

        public System.IO.Stream GetRootUserNodesAsStream(uint userId, bool includeTreeUser)
        {
            return this.Channel.GetRootUserNodesAsStream(userId, includeTreeUser);
        }

        public LanreRia.DataObjects.TreeNode[] GetCompleteBranchAsArray(LanreRia.DataObjects.TreeNode node)
        {
            return this.Channel.GetCompleteBranchAsArray(node);
        }

        public System.IO.Stream GetCompleteBranchAsStream(LanreRia.DataObjects.TreeNode node)
        {
            return this.Channel.GetCompleteBranchAsStream(node);
        }

        public LanreRia.DataObjects.TreeNode[] GetContainerBranchAsArray(LanreRia.DataObjects.TreeNode node)
        {
            return this.Channel.GetContainerBranchAsArray(node);
        }

        public System.IO.Stream GetContainerBranchAsStream(LanreRia.DataObjects.TreeNode node)
        {
            return this.Channel.GetContainerBranchAsStream(node);
        }

        public bool RemoveTreeSolderNodes(int nTransActionId, LanreRia.DataObjects.TreeNode[] nodes)
        {
            return this.Channel.RemoveTreeSolderNodes(nTransActionId, nodes);
        }

        public bool MoveTreeSolderNodesToNewParent(int nTransActionId, LanreRia.DataObjects.TreeNode[] nodes, uint newParentId)
        {
            return this.Channel.MoveTreeSolderNodesToNewParent(nTransActionId, nodes, newParentId);
        }

        public bool CopyTreeSolderNodesToNewParent(int nTransActionId, LanreRia.DataObjects.TreeNode[] nodes, uint newParentId)
        {
            return this.Channel.CopyTreeSolderNodesToNewParent(nTransActionId, nodes, newParentId);
        }

        public string GetUserSolderProfilFilter(uint userId)
        {
            return this.Channel.GetUserSolderProfilFilter(userId);
        }

        public LanreRia.DataObjects.TreeNode[] GetSolderProfilBranchAsArray(uint userId)
        {
            return this.Channel.GetSolderProfilBranchAsArray(userId);
        }

        public void SetDatabaseConnection(string sSqlConnection) {
            this.Channel.SetDatabaseConnection(sSqlConnection);
        }
        
        public string GetDatabaseConnection() {
            return this.Channel.GetDatabaseConnection();
        }
        
        public void Initialize(string sSqlConnection) {
            this.Channel.Initialize(sSqlConnection);
        }
        
        public void InitializeConnectionEx(string server, string database, string user, string password, bool trusted) {
            this.Channel.InitializeConnectionEx(server, database, user, password, trusted);
        }
        
        public bool CheckDatabaseExist() {
            return this.Channel.CheckDatabaseExist();
        }
        
        public bool CreateNewSqlDatabase(string databaseFolder) {
            return this.Channel.CreateNewSqlDatabase(databaseFolder);
        }
        
        public bool CreateMissingTables() {
            return this.Channel.CreateMissingTables();
        }
        
        public bool AttachSqlDatabase(string sDatabaseFile) {
            return this.Channel.AttachSqlDatabase(sDatabaseFile);
        }
        
        public bool DetachSqlDatabase() {
            return this.Channel.DetachSqlDatabase();
        }
        
        public bool DoPlausibilityChecks() {
            return this.Channel.DoPlausibilityChecks();
        }
    }
}
