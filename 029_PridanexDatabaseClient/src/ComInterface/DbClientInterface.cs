using System;
using System.IO;
using LanreRia.DataObjects;

namespace Pridanex.Database.Client.ComInterface
{
    /// --------------------------------------------------------------------- ///
    #region -- DbClientBase --
    /// <summary> PRIDANEX database client base operations.</summary>
    public interface IClientArchivManagerBase
    {
        /// <summary>
        /// Returns zero when no entry was inserted.
        /// </summary>
        uint InsertNewArchivEntry(int nTransActionId, ArchiveObj data);
        /// <summary>
        /// Keeps the result table for later row reads. The returned count is the upper bound for
        /// GetArchivRowToToken.
        /// </summary>
        int GetArchivQueryResult(string sWhereStatement);
        /// <summary>
        /// Caches the fetched entry for the per-archive getters.
        /// </summary>
        bool GetArchivEntry(int nTransActionId, uint nId);
        /// <summary>
        /// Returns an empty string before a query has run or past the last row.
        /// </summary>
        string GetArchivRowToToken(int rowIndex);
        /// <summary>
        /// Fetches the entry only when it is not already cached.
        /// </summary>
        string GetArchivDescription(uint archivId);
        /// <summary>
        /// Returns an empty string when the entry or its device settings are missing.
        /// </summary>
        string GetArchivModelToken(uint archivId);
        /// <summary>
        /// Must be called before GetArchivCsvRow. Returns the number of rows read.
        /// </summary>
        int ReadArchivCsv(string delimater, uint archivId);
        string GetArchivCsvRow(int rowIndex);
        /// <summary>
        /// Returns an empty string when either the entry or its user is not found.
        /// </summary>
        string GetArchivUserName(uint archivId);

        /// <summary>
        /// Reads from the result of the last GetUserTrackingResult call.
        /// </summary>
        string GetTrackingRowToToken(int rowIndex);
        /// <summary>
        /// The returned count is the upper bound for GetTrackingRowToToken.
        /// </summary>
        int GetUserTrackingResult(string sWhereStatement);
    }
    #endregion

    /// --------------------------------------------------------------------- ///
    #region -- DbClientBase --
    /// <summary> PRIDANEX database authentification component operations</summary>
    public interface IDbClientAuthentificationInterface
    {
        /// <summary>
        /// Returns zero when the user was not added.
        /// </summary>
        uint AddNewUser(int nTransActionId, AppUser user);
        /// <summary>
        /// Returns null when no user is found.
        /// </summary>
        AppUser GetLastLoggedUser(int nTransActionId);
        AppUser GetUserByCredentials(int nTransActionId, String sName, String sPassword);
        AppUser GetUserById(int nTransActionId, uint nId);
        AppUser GetUserByName(int nTransActionId, String sName);
        bool LoggInUser(int nTransActionId, uint nId);
        bool LoggOutUser(int nTransActionId, uint nId);
        bool EditUser(int nTransActionId, AppUser user);
        bool DeleteUserById(int nTransActionId, uint nId);
        /// <summary>
        /// The shown implementation returns null, not an empty array, when the host is unavailable.
        /// </summary>
        AppUser[] GetUserList(int nTransActionId, String sFilter);
        /// <summary>
        /// Zero is also returned when the host is unavailable.
        /// </summary>
        uint GetUserCount(int nTransActionId);
        bool CheckUserToProfilTreeConsistence();
    }
    #endregion

    /// --------------------------------------------------------------------- ///
    #region -- DbClientBase --
    /// <summary> PRIDANEX database client base operations.</summary>
    public interface IDbClientBaseInterface
    {
        bool CreateConnectionAutomatic();
        bool CreateDefaultConnection();
        /// <summary> Create connection to server database</summary>
        void InitializeConnection(string sSqlConnection);
        /// <summary> Check if database specified in actual connection string exists.</summary>
        bool CheckDatabaseExist();
        /// <summary> Create new database with tables in specified folder.</summary>
        bool CreateNewSqlDatabase(string databaseFolder);
        /// <summary> Create missing tables.</summary>
        bool CreateMissingTables();
        /// <summary> Change to database login with credentials specified in config file.</summary>
        bool ChangeToPasswordLogin();
        /// <summary> Define credentials to be used at database login.</summary>
        bool DefinePasswordLogin();
        /// <summary> Returns whether database authorization to database access has happened before.</summary>
        bool DbAuthorization();
        /// <summary> Attach an existing database to connected server.</summary>
        bool AttachSqlDatabase(string sDatabaseFile);
        /// <summary> Detach database from database management system.</summary>
        bool DetachSqlDatabase();
        /// <summary> Is database connection established.</summary>
        bool IsHostConnected();
        bool IsHostConnectionClosed();
        bool IsHostConnectionCreated();
        bool IsHostConnectionFaulted();
        /// <summary> Close database connection.</summary>
        bool CloseConnection();
        /// <summary> Does some plausibility checks (login credentials, missing tables).</summary>
        bool DoPlausibilityChecks();
    }
    #endregion

    /// --------------------------------------------------------------------- ///
    #region -- DbClientDataManager --
    /// <summary> PRIDANEX database client data operations.</summary>
    public interface IDbClientDataManagerInterface
    {
        /// <summary> Set new database connection.</summary>
        void SetDatabaseConnection(string sSqlConnection);
        /// <summary> Get current database connection.</summary>
        string GetDatabaseConnection();
        /// <summary> Check if any updates are available.</summary>
        bool CheckAvailableDatabaseUpdates();
        /// <summary> Proceed any available database updates.</summary>
        bool ProceedDatabaseUpdates();
        /// <summary> Start special data import.</summary>
        bool StartDataImport(string filename);
        /// <summary> Handle default profil imports based on language setting.</summary>
        bool HandleDefaultProfilImports(string language);
    }
    #endregion

    /// --------------------------------------------------------------------- ///
    #region -- DbClientDocument --
    /// <summary> PRIDANEX database client document operations.</summary>
    public interface IDbClientDocumentInterface
    {
        /// <summary> Insert new document.</summary>
        uint InsertNewDocument(int nTransActionId, String sDescription, String sDocPath);
        /// <summary> Insert new image.</summary>
        uint InsertNewImage(int nTransActionId, String sDescription, String sImagePath);
        /// <summary> Replace document by id with new content.</summary>
        bool ReplaceDocument(int nTransActionId, uint nId, String sDocPath);
        /// <summary> Replace image by id with new content.</summary>
        bool ReplaceImage(int nTransActionId, uint nId, String sImagePath);
        /// <summary> Read document by unique identifier into sOutputPath.</summary>
        String GetDocumentById(int nTransActionId, String sOutputPath, uint nId);
        /// <summary> Read document or image content by unique identifier into a stream.</summary>
        Stream GetDocumentStreamById(int nTransActionId, uint nId);
        /// <summary> Read document description by unique identifier.</summary>
        String GetDocumentDescription(int nTransActionId, uint nId);
        /// <summary> Update document description by unique identifier.</summary>
        bool UpdateDocumentDescription(int nTransActionId, uint nId, String sDescription);
        /// <summary> Delete document or image by unique identifier and remove content.</summary>
        bool DeleteDocumentById(int nTransActionId, uint nId);
    }
    #endregion
}
