/*
 * Bridges the application's data objects (AppUser, ProfilDataObj, ArchiveObj and related classes)
 * and the manager-based SQL data layer reached through ManagerFactory. The lazily created Instance
 * initialises the user, configuration and profile managers once. Callers then use InitDataLayer,
 * CheckIfDatabaseVersionIsDifferent and ProceedDatabaseUpdates to bring the schema to
 * DATABASE_VERSION_NUMBER, or CreateNewDataBase, StartDataImport and HandleDefaultProfilImports to
 * build and seed a database. The two families of Create... overloads convert objects in both
 * directions and resolve linked objects through Id-based scans of the managers' in-memory lists.
 * ConvertToStringToken overloads flatten objects into '|'-separated strings, and the import/export
 * region moves one profile with its document and image through an XML file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Pridanex.Database.Client.ExIm;
using GarneVo.Basic;
using LanreRia.DataObjects;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan;
using EvdeNo.SelreVan.Interfaces;
using EvdeNo.HRSoftControl;
using EvdeNo.HRSoftControl.Interfaces;
using log4net;
using AppUser = LanreRia.DataObjects.AppUser;

namespace Pridanex.HR600.BusinessLayer.Wrapper
{
    /// <summary>
    /// Impeemntiert die Wrapper-Seite in der Datenbankschicht
    /// </summary>
    internal class DataLayerToFramework
    {
        #region Datenmember

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Singleton
        /// </summary>
        private static DataLayerToFramework _instance;

        /// <summary>
        /// The three managers are static readonly, so they are fetched from ManagerFactory.Instance
        /// once, when the type is first touched and before the constructor runs. Every caller of
        /// the UserManager, ConfigurationManager and ProfileManager properties shares these same
        /// objects.
        /// </summary>
        private static readonly IUserManager _userManager = ManagerFactory.Instance.UserManager;
        private static readonly IConfigurationManager _configurationManager = ManagerFactory.Instance.ConfigurationManager;
        private static readonly IProfileManager _profileManager = ManagerFactory.Instance.ProfileManager;

        private readonly List<IPridanexArchive> _allArchives = new List<IPridanexArchive>();

        /// <summary>
        /// Definiert das Datenbankversion.
        /// </summary>
        private const int DATABASE_VERSION_NUMBER = 10;

        /// <summary>
        /// Separator placed between fields by GetParameterArray and
        /// ConvertToStringToken(List&lt;string&gt;). Field values are appended as they are, with no
        /// escaping, so a value that itself contains '|' becomes indistinguishable from a field
        /// boundary for anyone splitting the result.
        /// </summary>
        private const char WRAPPER_DELIMITER = '|';

        /// <summary>
        /// Definiert alle zur Verfügung stehenden Sprachen und deren Scriptsnamen.
        /// </summary>
        private readonly Dictionary<string,string> _langscripts = new Dictionary<string, string>
            {
                { "Deutsch", "DefaultProfils_de.scr" },
                { "English", "DefaultProfils_de.scr" },
            };

        /// <summary>
        /// aktuell angemeldeter User
        /// </summary>
        private IPridanexUser _actualUser;

        #endregion

        /// <summary>
        /// The constructor is private, so the only way to create the object is the Instance getter.
        /// It initialises the managers and wires their error events to the logger.
        /// </summary>
        private DataLayerToFramework()
        {
            _logger.Debug("Try to init manager.");

            // The && chain stops at the first failed Init. If the user manager fails, the
            // configuration and profile managers are not initialised at all, and bResult stays
            // false so no handlers are attached. The result is only logged; the constructor still
            // completes and Instance returns the object.
            var bResult = _userManager.Init();
            bResult = bResult && _configurationManager.Init();
            bResult = bResult && _profileManager.Init();

            if (bResult)
            {
                // Handlers are attached only when all three Init calls succeeded. Only the
                // configuration and profile managers are subscribed here; the user manager's
                // errors are not routed to this class.
                _configurationManager.ErrorOccurred += ManagerErrorOccurred;
                _profileManager.ErrorOccurred += ManagerErrorOccurred;
            }

            _logger.Debug("result=" + bResult);
        }

        /// <summary>
        /// Receives ErrorOccurred from the configuration and profile managers and only writes them
        /// to the log; nothing is rethrown or passed back to the manager.
        /// </summary>
        private void ManagerErrorOccurred(object sender, PridanexErrorEventArgs e)
        {
            try
            {
                // A null sender is logged as "<null>" instead of dereferenced. The surrounding try
                // keeps a failure while formatting e, for example in its ToString, from escaping
                // back into the manager that raised the event.
                _logger.Error("sender=" + ((sender != null) ? sender.GetType().ToString() : "<null>") + "  PridanexErrorEventArgs=" + e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        #region Eigenschaften

        /// <summary>
        /// Gibt die einzige Instanz der Klasse zurück.
        /// </summary>
        public static DataLayerToFramework Instance
        {
            get
            {
                // Lazy creation on first access: the first caller pays for the manager Init calls
                // in the constructor, and every later call returns the same object. There is no
                // locking around the null check.
                if (_instance == null)
                {
                    _logger.Debug("Create new instance.");
                    _instance = new DataLayerToFramework();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gibt den aktuell verwendeten Usermanager zurück
        /// </summary>
        public IUserManager UserManager { get { return _userManager; } }

        /// <summary>
        /// Gibt den aktuell verwendeten ConfigurationManager zurück
        /// </summary>
        public IConfigurationManager ConfigurationManager { get { return _configurationManager; } }

        /// <summary>
        /// Gibt den aktuell verwendeten Profilemanager zurück
        /// </summary>
        public IProfileManager ProfileManager { get { return _profileManager; } }

        #endregion
        
        #region Initialisierung der Datenschicht
        /// <summary>
        /// Initialisiert die Datenschicht.
        /// </summary>
        /// <returns>true = ok; false=fehler (Siehe Logdatei)</returns>
        public bool InitDataLayer()
        {
            // The data layer is usable here only when ManagerFactory supplies a SqlDataManager.
            // Any other kind of DataManager makes the cast yield null, and the method reports
            // failure.
            var sqlDataManager = ManagerFactory.Instance.DataManager as SqlDataManager;
            if (sqlDataManager == null)
            {
                _logger.Error("Could not get a SQL-DataManager!");
                return false;
            }

            // Repeated calls are cheap: once the manager reports IsInitialized, Init is not called
            // again and true is returned directly.
            if (sqlDataManager.IsInitialized)
            {
                return true;
            }

            return sqlDataManager.Init();
        }

        /// <summary>
        /// Prüft ob die aktuelle Datenbankversion abweicht. Dies ist der Fall wenn die Version 0 (neu, noch nicht mit Versionsinfo), oder die Versionsnummer nicht der implementierten entspricht.
        /// </summary>
        /// <returns></returns>
        public bool CheckIfDatabaseVersionIsDifferent()
        {
            // Starts at -1 so that a missing SqlDataManager can never match
            // DATABASE_VERSION_NUMBER. The final expression returns false in that case anyway.
            var sqlDataManager = ManagerFactory.Instance.DataManager as SqlDataManager;
            var actualDatabaseVersion = -1;
            if (sqlDataManager != null)
            {
                actualDatabaseVersion = sqlDataManager.DatabaseVersion;
                // A negative DatabaseVersion is treated as a freshly created database. A
                // T_PRO_Version row is written with C001 set to DATABASE_VERSION_NUMBER, and the
                // version is read again. The second argument is false here, while every update
                // step in ProceedDatabaseUpdates passes true and ends with an explicit commit or
                // rollback.
                if (actualDatabaseVersion < 0)
                {
                    // Neu implementierte Datenbank. Version auf 0->PRIDANEX, 1->interner Zähler initialisieren
                    sqlDataManager.ExecuteSqlCommand("Insert Into T_PRO_Version (C000, C001, C002, C003) Values (0," + DATABASE_VERSION_NUMBER + ",'Initial creation',GETDATE())", false);
                    actualDatabaseVersion = sqlDataManager.DatabaseVersion;
                }
            }

            // Worked cases: no SqlDataManager gives false; a read version of 9 gives true, which
            // leads the caller to run updates; a version of 10 gives false. After the insert for a
            // new database, the result depends on what DatabaseVersion reports for the newly
            // written row.
            return (sqlDataManager != null) && actualDatabaseVersion != DATABASE_VERSION_NUMBER;
        }

        /// <summary>
        /// Startet ein Update der Datenbank
        /// </summary>
        /// <returns></returns>
        public bool ProceedDatabaseUpdates()
        {
            // Without a SqlDataManager there is nothing to upgrade, so the method reports success
            // (true). InitDataLayer and CreateNewDataBase report false for the same situation.
            var sqlDataManager = ManagerFactory.Instance.DataManager as SqlDataManager;
            if (sqlDataManager == null)
            {
                return true;
            }
            
            var actualDatabaseVersion = sqlDataManager.DatabaseVersion;
            var bResult = true;
            // All schema changes and the final commit or rollback run while holding the lock on
            // the shared SqlDataManager instance. Other code that locks the same object cannot
            // interleave with them.
            lock (sqlDataManager)
            {
                // A negative version is logged as an error, but the steps below still run because
                // every block tests only an upper bound.
                if (actualDatabaseVersion < 0)
                {
                    _logger.Error("Keine gültige Datenbankversion gefunden! actualDatabaseVersion=" + actualDatabaseVersion);
                    bResult = false;
                }

                // Datenbankversion von alter 1.x.x.x PLST zu 2.x.x.x PLST aktualisieren
                if (actualDatabaseVersion <= 1)
                {
                    // The version blocks are cumulative and run in ascending order. Each tests
                    // "version <= n" without an else, so an older database passes through every
                    // later block in one call. Example: a database at version 3 runs the blocks
                    // for 4, 5, 7, 8, 9 and 10, and skips those for 2 and 3. From this block on,
                    // each step is chained with &&, so after the first failing statement the
                    // remaining statements are not executed.
                    _logger.Debug("Try to update to Version 2");
                    // Update PlacerData Table
                    bResult = sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_PlacerPosition add C009 bigint", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_PlacerPosition Set C007=0, C008=0, C009=0", true);

                    // Update Profil Table
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_Profil add C024 varchar(20), C025 varchar(20)", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_Profil Set C017=0, C022=0, C023=0, C024='±0', C025='±0'", true);

                    // Update ProfilTemplate Table
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_ProfilTemplate add C026 varchar(20)", true);

                    _logger.Debug("Update to Version 2 = " + bResult);
                }

                // Datenbankversion von altem Implementierung auf 3.x.x.x aktualisieren
                if (actualDatabaseVersion <= 2)
                {
                    // C026 is added only when COL_LENGTH reports it missing. A version-1 database
                    // runs this block right after the previous one has already added C026 in the
                    // same call, and the guard stops a second ALTER from failing there. A
                    // version-2 database reaches this block directly and gets the column here.
                    _logger.Debug("Try to update to Version 3");

                    // Update ProfilTemplate Table
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("IF COL_LENGTH('T_PRO_ProfilTemplate', 'C026') IS NULL ALTER table T_PRO_ProfilTemplate add C026 varchar(20)", true);

                    _logger.Debug("Update to Version 3 = " + bResult);
                }

                // Datenbankversion von Implementierung auf 4.x.x.x aktualisieren
                if (actualDatabaseVersion <= 3)
                {
                    // The new bit column C013 starts as NULL on existing rows, so the following
                    // UPDATE gives every existing user the value 1.
                    _logger.Debug("Try to update to Version 4");

                    // Update User Table
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_User add C013 bit", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_User Set C013=1", true);

                    _logger.Debug("Update to Version 4 = " + bResult);
                }

                // Datenbankversion von Implementierung auf 5.x.x.x aktualisieren
                if (actualDatabaseVersion <= 4)
                {
                    // This overwrites C004 in every existing profile row with 100000, not only in
                    // rows where it is empty.
                    _logger.Debug("Try to update to Version 5");

                    // Update Profile Table
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_Profil Set C004=100000", true);

                    _logger.Debug("Update to Version 5 = " + bResult);
                }


                // Datenbankversion von Implementierung auf 7.x.x.x aktualisieren
                if (actualDatabaseVersion <= 6)
                {
                    // There is no block for "version <= 5", so a version-5 or version-6 database
                    // enters the cascade here. Each table first gets a GUID column, and the column
                    // is then filled with NEWID() for rows that have none.
                    _logger.Debug("Try to update to Version 7");

                    // Neue Spalte anlegen
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_Profil add GUID varchar(36)", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_ProfilTemplate add GUID varchar(36)", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_Documents add GUID varchar(36)", true);

                    // fehlende GUID's generieren
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_Documents SET GUID=NEWID() WHERE GUID IS NULL", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_Profil SET GUID=NEWID() WHERE GUID IS NULL", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_ProfilTemplate SET GUID=NEWID() WHERE GUID IS NULL", true);

                    _logger.Debug("Update to Version 7 = " + bResult);
                }

                // Datenbankversion zu 8.x.x.x aktualisieren
                if (actualDatabaseVersion <= 7)
                {
                    // The sp_rename must run before C026 is added again as bigint, since the
                    // template table already has a C026 column from the version-2 or version-3
                    // step. The old text column's data survives under the name C100.
                    _logger.Debug("Try to update to Version 8");

                    // Neue Spalte anlegen
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_PlacerPosition add  C010 bigint", true);

                    // Standardwert setzen
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_PlacerPosition Set C010=0", true);

                    // Neue spalten ähnlich wie verstärtrte Ansteuerung
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_Profil add C026 bigint, C027 bigint, C028 bigint", true);
                    // Die Spalte musste verschoben werden. Hier wird sie nach C100 wieder umbenannt
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("exec sys.sp_rename 'T_PRO_ProfilTemplate.C026', 'C100', 'COLUMN'", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_ProfilTemplate add C026 bigint, C027 bigint, C028 bigint", true);

                    // Neue Spalte für digitale BusyTime Abfrage
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_ProfilTemplate add C010 bigint", true);

                    // Standardwert setzen
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_ProfilTemplate SET C010=0", true);

                    _logger.Debug("Update to Version 8 = " + bResult);
                }

                // Datenbankversion zu 9.x.x.x aktualisieren
                if (actualDatabaseVersion <= 8)
                {
                    // C029 is set to 256 only where C018 is 0; other rows keep NULL. C026, C027
                    // and C028 are copied from C012, C013 and C008 only where they are still NULL,
                    // so values already present are kept. These statements depend on the columns
                    // added by the version-8 block existing.
                    _logger.Debug("Try to update to Version 9");

                    // Neue Spalten anlegen
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_Profil add C029 bigint", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("ALTER table T_PRO_ProfilTemplate add C029 bigint", true);

                    // Werte für das Profil setzen
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_Profil SET C029=256 WHERE C018=0", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_Profil SET C026=C012 WHERE C026 IS NULL", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_Profil SET C027=C013 WHERE C027 IS NULL", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_Profil SET C028=C008 WHERE C028 IS NULL", true);

                    // Werte für das Template setzen
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_ProfilTemplate SET C029=256 WHERE C018=0", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_ProfilTemplate SET C026=C012 WHERE C026 IS NULL", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_ProfilTemplate SET C027=C013 WHERE C027 IS NULL", true);
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("UPDATE T_PRO_ProfilTemplate SET C028=C008 WHERE C028 IS NULL", true);

                    _logger.Debug("Update to Version 9 = " + bResult);
                }

                // Datenbankversion zu 10.x.x.x aktualisieren (Code für neue Datenschicht anpassen)
                if (actualDatabaseVersion <= 9)
                {
                    // This writes a T_PRO_Version row with C000 = 1000 and C001 =
                    // DATABASE_VERSION_NUMBER. The next CheckIfDatabaseVersionIsDifferent call can
                    // then find the database at the current version.
                    _logger.Debug("Try to update to Version 10");
                    bResult = bResult && sqlDataManager.ExecuteSqlCommand("Insert Into T_PRO_Version (C000, C001, C002, C003) Values (1000," + DATABASE_VERSION_NUMBER + ",'Update for new data layer',GETDATE())", true);
                    _logger.Debug("Update to Version 10 = " + bResult);
                }

                // Änderungen bestätigen
                if (bResult)
                {
                    // bResult alone decides the outcome. If every chained step succeeded, the work
                    // is committed; otherwise RollBackTransaction is called. The return value
                    // mirrors the same flag.
                    sqlDataManager.CommitTransaction();
                }
                else
                {
                    sqlDataManager.RollBackTransaction();
                }
            }

            return bResult;
        }

        #endregion

        #region Datenbank erstellen

        /// <summary>
        /// Erstellt eine neue Datenbank.
        /// </summary>
        /// <param name="databaseFolder">Pfad für die neue Datenbanken</param>
        /// <returns>true=Erstellung war erfolgreich; false=Fehler</returns>
        public bool CreateNewDataBase(string databaseFolder)
        {
            // Unlike the other database methods, the manager instance is only checked here. The
            // creation itself goes through the static SqlDataManager.CreateNewSqlDatabase.
            var sqlDataManager = ManagerFactory.Instance.DataManager as SqlDataManager;
            if (sqlDataManager == null)
            {
                _logger.Error("Could not get a SQL-DataManager!");
                return false;
            }

            // This targets the local default SQL Server instance with Windows authentication. The
            // builder produces a connection string such as "Data Source=localhost;Integrated
            // Security=True", with no initial catalog, because the database does not exist yet.
            var builder = new SqlConnectionStringBuilder
                { 
                    DataSource = "localhost", 
                    IntegratedSecurity = true
                };

            _logger.Debug("Try to create new Databese:" + databaseFolder + ", name=PridanexHrData");
            // The database name is fixed as PridanexHrData, and databaseFolder is passed through
            // as the location for the new database. The builder's connection string is logged
            // along with the result.
            var bResult = SqlDataManager.CreateNewSqlDatabase(builder.ConnectionString, databaseFolder, "PridanexHrData");
            _logger.Debug("result="+ bResult + ", builder.ConnectionString="+ builder.ConnectionString);
            return bResult;
        }

        /// <summary>
        /// Reads the entire file as UTF-8 text. Closing the StreamReader also closes the FileStream
        /// beneath it. A missing or unreadable file throws out of this method, and StartDataImport
        /// does not catch that call.
        /// </summary>
        private static string GetFileContentAsString(string fileName)
        {
            StreamReader reader = null;

            try
            {
                var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                reader = new StreamReader((Stream)stream, Encoding.UTF8);
                return reader.ReadToEnd();
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Startet den Datenimports aus der angegebenen Datei.
        /// </summary>
        /// <param name="filename">Gültiger Dateiname</param>
        /// <returns>true = Importohrozess erfolgreich; false = Importprozess gescheitert</returns>
        public bool StartDataImport(string filename)
        {
            _logger.Info(string.Format("Start import script: {0}", filename));
            // An empty file yields an empty string and the import stops with false before any
            // transaction is opened.
            string fileContent = GetFileContentAsString(filename);

            if (string.IsNullOrEmpty(fileContent))
            {
                _logger.Error(string.Format("Script content is not valid. Import canceled!"));
                return false;
            }

            // Splits the script into batches at lines that hold only "GO", with optional
            // surrounding whitespace. RegexOptions.Multiline makes ^ and $ match at each line. The
            // match is case-sensitive, so a line reading "go" stays inside its batch. Example:
            // "A\r\nGO\r\nB" yields the parts "A\r\n" and "\r\nB".
            var sqlStatements = Regex.Split(fileContent, @"^\s*GO\s*$", RegexOptions.Multiline);
            if (sqlStatements.Length == 0)
            {
                return false;
            }

            var bResult = true;
            // One transaction covers every batch plus the GUID generation that follows, so a
            // failure anywhere can be rolled back as a unit.
            var sqlTrans = StartNewTransaction();

            foreach (var statement in sqlStatements)
            {
                // Every CRLF pair is removed, which joins the lines of a batch into a single line;
                // bare LF characters are left as they are. Batches that are empty or
                // whitespace-only after this, such as the text after a trailing GO, are skipped.
                var commonSqlStatement = statement.Replace("\r\n", "");
                if (commonSqlStatement.Trim() == string.Empty)
                {
                    continue;
                }
                try
                {
                    _logger.Debug("Try to execute statement " + commonSqlStatement);
                    // ExecuteDatabaseStatement turns SQL errors into false. The first false stops
                    // the loop with break, which later leads to the rollback. If
                    // StartNewTransaction returned null, reading sqlTrans.Connection fails inside
                    // ExecuteDatabaseStatement's own try, so the first batch already yields false.
                    bResult = ExecuteDatabaseStatement(sqlTrans, commonSqlStatement);

                    if (!bResult)
                    {
                        _logger.Error("Could not execute statement: " + commonSqlStatement);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    return false;
                }
            }

            if (bResult)
            {
                _logger.Debug("Try to generate missing GUID's.");
                // This runs only after all batches succeeded, inside the same transaction, so rows
                // inserted by the script receive GUIDs before the commit. The && chain stops at
                // the first table that fails, and the later tables are not processed.
                bResult = GenerateMissingGuids(sqlTrans, "T_PRO_Profil") &&
                          GenerateMissingGuids(sqlTrans, "T_PRO_Documents") &&
                          GenerateMissingGuids(sqlTrans, "T_PRO_ProfilTemplate");
            }
            
            if (bResult)
            {
                // Both helpers return immediately on a null transaction. Otherwise they end the
                // transaction and close the connection opened in StartNewTransaction.
                CommitAndCloseTransaction(sqlTrans);
                _logger.Info("Import finished with success");
            }
            else
            {
                RollbackAndCloseTransaction(sqlTrans);
                _logger.Error("Import failed, proceed rollback");
            }

            return bResult;
        }

        /// <summary>
        /// Generiert bisher fehlende GUIDs in der angegebenen Tabelle.
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool GenerateMissingGuids(IDbTransaction sqlTrans, string tableName)
        {
            // QuoteIdentifier wraps the table name in brackets, for example "T_PRO_Profil" becomes
            // "[T_PRO_Profil]", so the name is treated as an identifier. A null name becomes an
            // empty identifier and the query fails inside the try below.
            var selectCommand = string.Format("SELECT * From {0} Where GUID is null", new SqlCommandBuilder().QuoteIdentifier(tableName ?? string.Empty));

            try
            {
                // The select runs on the caller's connection and transaction. Any exception,
                // including one from a null sqlTrans or from the update, is logged and turned into
                // false.
                var selectSqlCommand = new SqlCommand(selectCommand, sqlTrans.Connection as SqlConnection, sqlTrans as SqlTransaction);
                var da = new SqlDataAdapter(selectSqlCommand);
                var cb = new SqlCommandBuilder();
                var tab = new DataTable(tableName);
                da.Fill(tab);
                foreach (DataRow row in tab.Rows)
                {
                    row.BeginEdit();
                    // Each row still lacking a GUID gets a new random Guid in its default string
                    // form, 36 characters, which matches the varchar(36) columns added in the
                    // version-7 update. A table with no such rows leaves tab empty, and Update
                    // writes nothing.
                    row["GUID"] = Guid.NewGuid().ToString();
                    row.EndEdit();
                }
                // Attaching the SqlCommandBuilder to the adapter lets it derive the UPDATE command
                // from the select command. This requires the selected table to expose a primary
                // key; without one, da.Update throws and the method returns false.
                cb.DataAdapter = da;
                da.Update(tab);
            }
            catch(Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Führt das angegebene Statement aus.
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="sSqlStatement"></param>
        /// <returns></returns>
        private bool ExecuteDatabaseStatement(IDbTransaction sqlTrans, string sSqlStatement)
        {
            // The statement is executed with the given transaction's connection. No result set is
            // read; any exception is logged and returned as false.
            try
            {
                var cmd = new SqlCommand(sSqlStatement, sqlTrans.Connection as SqlConnection, sqlTrans as SqlTransaction);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the connection returned by SqlDataManager.Connection and starts a transaction on
        /// it. The connection stays open until CommitAndCloseTransaction or
        /// RollbackAndCloseTransaction closes it. Failure to open or begin is logged and yields
        /// null.
        /// </summary>
        private IDbTransaction StartNewTransaction()
        {
            try
            {
                var connection = SqlDataManager.Connection;
                connection.Open();
                return connection.BeginTransaction();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// The connection is read before Commit because the transaction's Connection property no
        /// longer returns it once the transaction has completed. Without this order there would be
        /// no reference left to close.
        /// </summary>
        private void CommitAndCloseTransaction(IDbTransaction sqlTrans)
        {
            if (sqlTrans == null)
            {
                return;
            }

            try
            {
                var connection = sqlTrans.Connection;
                sqlTrans.Commit();
                connection.Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Same order as the commit path: the connection is saved first and closed after Rollback.
        /// Errors are only logged.
        /// </summary>
        private void RollbackAndCloseTransaction(IDbTransaction sqlTrans)
        {
            if (sqlTrans == null)
            {
                return;
            }

            try
            {
                var connection = sqlTrans.Connection;
                sqlTrans.Rollback();
                connection.Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Setzt die Datenbankverbindung
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool SetNewDataBaseConnection(string connection)
        {
            // Verifies a caller-supplied connection string before storing it. The manager instance
            // only serves as a presence check; TryToConnect and SaveConnectionString are static.
            _logger.Debug("Try to set new database connection.");
            var sqlDataManager = ManagerFactory.Instance.DataManager as SqlDataManager;
            if (sqlDataManager == null)
            {
                return false;
            }
            
            _logger.Debug("Try to connect with new connection string.");
            // A string is saved only if a test connection with it succeeds. The result is false
            // when there is no SqlDataManager, when the test connection fails, or when saving
            // fails.
            var success = SqlDataManager.TryToConnect(connection);
            if (success)
            {
                // generate encrypted connection string
                success = SqlDataManager.SaveConnectionString(connection);
                _logger.Debug("sqlDataManger.SaveConnectionString(newConnectionString)=" + success);
            }

            return success;
        }

        /// <summary>
        /// Prüfung ob Import-Default-Profile-Import-Script vorhanden ist und in diesem Fall Import ausführen
        /// </summary>
        public bool HandleDefaultProfilImports(string language)
        {
            // The template script is handled on every call, before and independent of the user
            // check. Because it is deleted after a successful import, later calls normally find no
            // file. The method returns true in every path.
            _logger.Info(string.Format("Language={0}", language));
            // ProceedAutoScriptImport reports success or failure only in the log, so an import
            // failure here does not change the return value.
            ProceedAutoScriptImport("ProfilTemplates.scr", true);
           
            // import user-data
            if (_userManager.AllPridanexUsers.Count > 0)
            {
                // Any existing user counts as an already seeded database, and the
                // language-specific default profile script is then skipped.
                _logger.Debug("Already Users found. No import necassery!");
                return true;
            }
            // A script runs only for a key that equals language exactly; an unknown language
            // imports nothing. In the map, "Deutsch" and "English" both name the same script file,
            // and that script is kept after import because deletefile is false.
            foreach (var lang in _langscripts)
            {
                if(lang.Key == language)
                {
                    _logger.Debug("Try to proceed script " + lang.Value);
                    ProceedAutoScriptImport(lang.Value, false);
                    break;
                }
            }
            return true;
        }

        private void ProceedAutoScriptImport(string script, bool deletefile)
        {
            _logger.Info(string.Format("Script name: {0}", script));
            // Script names are resolved in a fixed subfolder under the folder returned by
            // SpecialFolder.GetProgramDataFolder. A missing file is logged at Info level and
            // treated as nothing to do.
            string path = Path.Combine(SpecialFolder.GetProgramDataFolder(), string.Concat("PRIDANEX GmbH\\HRControl\\", script));

            if (!File.Exists(path))
            {
                _logger.Info(string.Format("File: {0} not found, nothing to do", path));
                return;
            }
            
            // The file is deleted only after a successful import and only when deletefile is set.
            // A failed import leaves the file in place, so the next call tries again.
            if (StartDataImport(path))
            {
                if (deletefile)
                {
                    FileUtil.DeleteFile(path);
                }

                _logger.Info(string.Format("Script: {0} import successful", path));  
            }
            else
            {
                _logger.Error(string.Format("Script: {0} import failed", path));
            }
        }

        /// <summary>
        /// Holt die aktuelle Datenbankverbindung.
        /// </summary>
        /// <returns></returns>
        public string GetDatabaseConnection()
        {
            // Returns null when there is no SqlDataManager or when SqlDataManager.Connection is
            // null. Otherwise it returns that connection's ConnectionString.
            var sqlDataManager = ManagerFactory.Instance.DataManager as SqlDataManager;
            if (sqlDataManager == null)
            {
                return null;
            }

            var connection = SqlDataManager.Connection;

            return connection != null ? connection.ConnectionString : null;
        }

        /// <summary>
        /// Setzt eine neue Datenbankverbindung
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <param name="trusted"></param>
        /// <returns></returns>
        public bool SetNewDataBaseConnection(string server, string database, string user, string password, bool trusted)
        {
            // Only server and database are written to the log; user, password and trusted are
            // passed on without being logged.
            _logger.Debug("Parameter: server=" + server + ", database=" + database);
            var sqlDataManager = ManagerFactory.Instance.DataManager as SqlDataManager;
            if (sqlDataManager == null)
            {
                return false;
            }

            // generate encrypted connection string
            var newConnectionString = SqlDataManager.CreateConnectionString(server, database, user, password, trusted);

            _logger.Debug("New connection string created.");
            // This follows the same test-then-save order as the single-string overload. The string
            // from CreateConnectionString is stored only after a test connection with it succeeds.
            var success = SqlDataManager.TryToConnect(newConnectionString);
            if (success)
            {
                // generate encrypted connection string
                success = SqlDataManager.SaveConnectionString(newConnectionString);
                _logger.Debug("sqlDataManger.SaveConnectionString(newConnectionString)=" + success);
            }

            return success;
        }

        /// <summary>
        /// Gibt einen on Datenmodell bekannten User anhand von UserName, Passwort und UserGruppe zurück
        /// </summary>
        /// <param name="appUser"></param>
        /// <returns></returns>
        public IPridanexUser GetUserByAppUserData(AppUser appUser)
        {
            // A missing user object or an empty user name yields null. In that case _actualUser is
            // left as it was.
            if (appUser == null || string.IsNullOrEmpty(appUser.sUserName))
            {
                _logger.Error("appUser or appUser.UserName was null!");
                return null;
            }

            // _actualUser is fetched again only when the requested name differs from the cached
            // one. Repeated calls for the same name reuse the object. If GetUserByName finds
            // nothing, the cache becomes null and the next call looks the user up again.
            if (_actualUser == null || _actualUser.Name != appUser.sUserName)
            {
                _actualUser = _userManager.GetUserByName(appUser.sUserName);
            }

            if (_actualUser != null)
            {
                // The manager's user object is changed in memory with the incoming name, password,
                // description, group and flags. Nothing here saves it, so whoever holds the same
                // object sees the new values.
                UpdatePridanexUserData(_actualUser, appUser);
            }
            return _actualUser;
        }

        public List<IPridanexProfileTreeNode> GetProfileTreeNodeByTypeAndObjectId(uint typeId, long objectId)
        {
            // Only ProfileNode is handled; any other type returns null, not an empty list. A
            // ProfileNode request with no matching node returns an empty list.
            if (typeId != (uint) PridanexProfileTreeNodeType.ProfileNode)
            {
                _logger.Error("No implemation for another type as ProfileNode. typeId=" + typeId);
                return null;
            }

            var results = new List<IPridanexProfileTreeNode>();

            foreach (var pridanexProfileTreeNode in _profileManager.AllProfileTreeNodes)
            {
                var pridanexProfile = pridanexProfileTreeNode.Data as IPridanexProfile;
                if (pridanexProfile != null)
                {
                    // Nodes whose Data is not an IPridanexProfile are skipped. GetId returns 0 for
                    // a profile that is not an ISqlPridanexProfile, so an objectId of 0 matches
                    // such profiles as well.
                    var id = GetId(pridanexProfile);
                    if (id == objectId)
                    {
                        results.Add(pridanexProfileTreeNode);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Speicherung eines neuen oder geänderten Profils (Clonen)
        /// </summary>
        /// <param name="cloneProfile"></param>
        internal bool SaveProfileClone(IPridanexProfile cloneProfile)
        {
            var bResult = false;
            // A profile that is not an ISqlPridanexProfile is not saved, and the method returns
            // false.
            var csProfile = cloneProfile as ISqlPridanexProfile;

            if (csProfile != null)
            {
                // The Id is overwritten with -1 on the passed object itself before Save is called,
                // so the caller's clone keeps -1 unless Save assigns a new value.
                csProfile.Id = -1;
                bResult = _profileManager.Save(csProfile);
            }

            return bResult;
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Obsolete("Einen Benutzer anhand der Id zu suchen ist nicht gewünscht. Hier sollte wenn nötig nach eindeutigem Schlüssel (PrimaryKey-->Name) gesucht werden.")]
        internal IPridanexUser GetUserById(long id)
        {
            _logger.Debug("Try to get user by Id=" + id);
            // Linear scan over AllPridanexUsers: users that are not ISqlPridanexUser are ignored,
            // the first Id match is returned, and null means no match. The following Get...ById
            // methods use the same pattern over their respective manager lists.
            return (from pridanexUser in _userManager.AllPridanexUsers select new { pridanexUser, sqlPridanexUser = pridanexUser as ISqlPridanexUser } into b where b.sqlPridanexUser != null && b.sqlPridanexUser.Id == id select b.pridanexUser).FirstOrDefault();
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Obsolete("Einen Object anhand der Id zu suchen ist nicht gewünscht. Hier sollte wenn nötig nach eindeutigem Schlüssel (z.B. PrimaryKey-->Name) gesucht werden.")]
        internal IPridanexDocument GetDocumentById(long id)
        {
            return (from pridanexDocument in _profileManager.AllDocuments select new { pridanexDocument, sqlPridanexDocument = pridanexDocument as ISqlPridanexDocument } into b where b.sqlPridanexDocument != null && b.sqlPridanexDocument.Id == id select b.pridanexDocument).FirstOrDefault();
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Obsolete("Einen Object anhand der Id zu suchen ist nicht gewünscht. Hier sollte wenn nötig nach eindeutigem Schlüssel (z.B. PrimaryKey-->Name) gesucht werden.")]
        internal IPridanexProfile GetProfileById(long id)
        {
            _logger.Debug("Parameter id=" + id);
            IPridanexProfile pridanexResult = null;

            // Current profiles are searched first. The archive profiles are consulted only when
            // none of them matches, so a live profile wins over an archived one with the same Id.
            foreach (var pridanexProfile in _profileManager.AllProfiles)
            {
                var sqlPridanexProfile = pridanexProfile as ISqlPridanexProfile;
                if (sqlPridanexProfile != null && sqlPridanexProfile.Id == id)
                {
                    pridanexResult = pridanexProfile;
                    break;
                }
            }

            if (pridanexResult == null)
            {
                // Archive entries must implement ISqlPridanexArchiveProfile to be compared; the
                // profile returned is still typed as IPridanexProfile.
                foreach (var pridanexProfile in _profileManager.AllArchiveProfiles)
                {
                    var sqlPridanexProfile = pridanexProfile as ISqlPridanexArchiveProfile;
                    if (sqlPridanexProfile != null && sqlPridanexProfile.Id == id)
                    {
                        pridanexResult = pridanexProfile;
                        break;
                    }
                }
            }
            return pridanexResult;
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Obsolete("Einen Object anhand der Id zu suchen ist nicht gewünscht. Hier sollte wenn nötig nach eindeutigem Schlüssel (z.B. PrimaryKey-->Name) gesucht werden.")]
        internal IPridanexProfile GetProfileTemplateById(long id)
        {
            return (from pridanexProfile in _profileManager.AllProfileTemplates select new { pridanexProfile, sqlPridanexProfile = pridanexProfile as ISqlPridanexProfile } into b where b.sqlPridanexProfile != null && b.sqlPridanexProfile.Id == id select b.pridanexProfile).FirstOrDefault();
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Obsolete("Einen Object anhand der Id zu suchen ist nicht gewünscht. Hier sollte wenn nötig nach eindeutigem Schlüssel (z.B. PrimaryKey-->Name) gesucht werden.")]
        internal IPridanexHeaterConfig GetHeaterConfigById(long id)
        {
            return (from pridanexHeaterConfig in _profileManager.AllHeaterConfigs select new { pridanexHeaterConfig, sqlPridanexHeaterConfig = pridanexHeaterConfig as ISqlPridanexHeaterConfig } into b where b.sqlPridanexHeaterConfig != null && b.sqlPridanexHeaterConfig.Id == id select b.pridanexHeaterConfig).FirstOrDefault();
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Obsolete("Einen Object anhand der Id zu suchen ist nicht gewünscht. Hier sollte wenn nötig nach eindeutigem Schlüssel (z.B. PrimaryKey-->Name) gesucht werden.")]
        internal IPridanexProfileTreeNode GetProfileTreeNodeById(long id)
        {
            return (from pridanexProfileTreeNode in _profileManager.AllProfileTreeNodes select new { pridanexProfileTreeNode, sqlPridanexProfileTreeNode = pridanexProfileTreeNode as ISqlPridanexProfileTreeNode } into b where b.sqlPridanexProfileTreeNode != null && b.sqlPridanexProfileTreeNode.Id == id select b.pridanexProfileTreeNode).FirstOrDefault();
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Obsolete("Einen Object anhand der Id zu suchen ist nicht gewünscht. Hier sollte wenn nötig nach eindeutigem Schlüssel (z.B. PrimaryKey-->Name) gesucht werden.")]
        internal IPridanexArchive GetArchiveById(long id)
        {
            IPridanexArchive pridanexResult = null;
           // This asks the archive store with a where clause built from the Id, for example id 15
           // gives "T_PRO_TrackingArchiv.C000=15". The first row found is returned, or null when
           // the list is empty.
           var allArchives = SqlDataManager.GetArchivesByWhereStatement("T_PRO_TrackingArchiv.C000=" + id);
           if(allArchives.Count > 0)
           {
               pridanexResult = allArchives[0];
           }
           return pridanexResult;
        }

        /// <summary>
        /// Speichern eines neuen Archiveintrags. Es wird die komplette Archivliste aktualisiert.
        /// </summary>
        /// <param name="pridanexArchive"></param>
        /// <returns></returns>
        internal bool SaveNewArchive(IPridanexArchive pridanexArchive)
        {
            // The local archive list is emptied before saving. Callers receive true whatever Save
            // reports; Save's own result appears only in the debug log.
            _allArchives.Clear();
            bool bResult = _profileManager.Save(pridanexArchive);
            _logger.Debug("result=" + bResult + "!!!!! ALWAYS RETURN TRUE  !!!!");
            return true;
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [Obsolete("Einen TreeNode anhand der Id zu suchen ist nicht gewünscht. Auf diese Methode sollte besser verzichtet werden!")]
        internal bool CheckTreeNodeId(IPridanexProfileTreeNode treeNode, long id)
        {
            // A node that is not an ISqlPridanexProfileTreeNode never matches and yields false.
            var sqlPridanexProfileTreeNode = treeNode as ISqlPridanexProfileTreeNode;

            return (sqlPridanexProfileTreeNode != null && sqlPridanexProfileTreeNode.Id == id);
        }

        #region Zugriff nach ausserhalb des DataLayers

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="pridanexDocument"></param>
        /// <returns></returns>
        [Obsolete("Einen Id sollte ausserhalb des Data-Layers nicht verwendet werden. Besser gleich das Objekt als solches verwenden.")]
        internal long GetId(IPridanexDocument pridanexDocument)
        {
            // A null document or one without an SQL Id yields 0, because "as" produces null in
            // both cases. The profile and tree-node overloads below behave the same way.
            var sqlPridanexDocument = pridanexDocument as ISqlPridanexDocument;
            if (sqlPridanexDocument == null)
            {
                return 0;
            }

            return sqlPridanexDocument.Id;
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="pridanexProfile"></param>
        /// <returns></returns>
        [Obsolete("Einen Id sollte ausserhalb des Data-Layers nicht verwendet werden. Besser gleich das Objekt als solches verwenden.")]
        internal long GetId(IPridanexProfile pridanexProfile)
        {
            var sqlPridanexProfile = pridanexProfile as ISqlPridanexProfile;
            if (sqlPridanexProfile == null)
            {
                return 0;
            }

            return sqlPridanexProfile.Id;
        }

        /// <summary>
        /// (Eigentlich nicht verwendet. Interner Gebrauch nur zum DataLayer)
        /// </summary>
        /// <param name="pridanexProfileTreeNode"></param>
        /// <returns></returns>
        [Obsolete("Einen Id sollte ausserhalb des Data-Layers nicht verwendet werden. Besser gleich das Objekt als solches verwenden.")]
        internal long GetId(IPridanexProfileTreeNode pridanexProfileTreeNode)
        {
            var sqlPridanexProfileTreeNode = pridanexProfileTreeNode as ISqlPridanexProfileTreeNode;
            if (sqlPridanexProfileTreeNode == null)
            {
                return 0;
            }

            return sqlPridanexProfileTreeNode.Id;
        }
        #endregion
        #endregion

        #region Interne Gebrauch

        #region IPridanexObject
        /// <summary>
        /// Erstellt eine neue Instanz von einem Framework-Objekt anhand vom entsprechenden Datenschema-Objekt
        /// </summary>
        /// <param name="appUser"></param>
        /// <returns></returns>
        public IPridanexUser CreateEvdeNoObjectByCommonDataObject(AppUser appUser)
        {
            _logger.Debug("Try to convert AppUser to IPridanexUser ...");
            if (appUser == null)
            {
                _logger.Debug("appUser is null");
                return null;
            }

            // A new user comes from the user manager and must be an ISqlPridanexUser, because the
            // Id and login bookkeeping fields are set through that interface. Any other type
            // returns null.
            var pridanexUser = _userManager.GetNewUser() as ISqlPridanexUser;
            if (pridanexUser == null)
            {
                _logger.Error("Wrong Data-Layer!!!! New user was not from type ISqlPridanexUser!");
                return null;
            }

            // Id, login state, dates, login count, app name and the deprecated flag are copied
            // only here. The fields the application can edit are then copied by
            // UpdatePridanexUserData, the same helper used by GetUserByAppUserData.
            pridanexUser.Id = appUser.nUserId;
            pridanexUser.LoggedIn = appUser.bUserLoggedIn;
            pridanexUser.DateCreate = appUser.dateCreate;
            pridanexUser.DateLastLock = appUser.dateLastLock;
            pridanexUser.LogginCount = appUser.nLogginCount;
            pridanexUser.AppName = appUser.sAppName;
            pridanexUser.Deprecated = appUser.bUserDeprecated;
            UpdatePridanexUserData(pridanexUser, appUser);

            _logger.Debug("result=" + pridanexUser);
            return pridanexUser;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Framework-Objekt anhand vom entsprechenden Datenschema-Objekt
        /// </summary>
        /// <param name="settingsObj"></param>
        /// <returns></returns>
        public IPridanexSettings CreateEvdeNoObjectByCommonDataObject(SettingsObj settingsObj)
        {
            _logger.Debug("Try to convert SettingsObj to IPridanexSettings ...");
            if (settingsObj == null)
            {
                _logger.Debug("settingsObj is null");
                return null;
            }

            // The SQL interface is needed because Id is set below. ProfilId from the data object
            // becomes the settings Id.
            var sqlPridanexSettings = _configurationManager.GetNewSettings() as ISqlPridanexSettings;
            if (sqlPridanexSettings == null)
            {
                _logger.Error("Wrong Data-Layer!!!! New object was not from type ISqlPridanexSettings!");
                return null;
            }

            sqlPridanexSettings.Id = settingsObj.ProfilId;
            sqlPridanexSettings.Code = settingsObj.SettingCode;
            // The numbering is shifted by one: Setting0 fills Value01, and so on up to Setting11
            // filling Value12. For example, Setting4 lands in Value05. The reverse conversion
            // applies the same shift.
            sqlPridanexSettings.Value01 = settingsObj.Setting0;
            sqlPridanexSettings.Value02 = settingsObj.Setting1;
            sqlPridanexSettings.Value03 = settingsObj.Setting2;
            sqlPridanexSettings.Value04 = settingsObj.Setting3;
            sqlPridanexSettings.Value05 = settingsObj.Setting4;
            sqlPridanexSettings.Value06 = settingsObj.Setting5;
            sqlPridanexSettings.Value07 = settingsObj.Setting6;
            sqlPridanexSettings.Value08 = settingsObj.Setting7;
            sqlPridanexSettings.Value09 = settingsObj.Setting8;
            sqlPridanexSettings.Value10 = settingsObj.Setting9;
            sqlPridanexSettings.Value11 = settingsObj.Setting10;
            sqlPridanexSettings.Value12 = settingsObj.Setting11;

            _logger.Debug("result=" + sqlPridanexSettings);
            return sqlPridanexSettings;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Framework-Objekt anhand vom entsprechenden Datenschema-Objekt
        /// </summary>
        /// <param name="calibrationObj"></param>
        /// <returns></returns>
        public IPridanexCalibration CreateEvdeNoObjectByCommonDataObject(CalibrationObj calibrationObj)
        {
            _logger.Debug("Try to convert CalibrationObj to IPridanexCalibration ...");
            if (calibrationObj == null)
            {
                _logger.Debug("calibrationObj is null");
                return null;
            }

            // The calibration object is used as returned by the manager, without an SQL cast,
            // since no Id is copied. CalDate becomes TimeStamp and User becomes UserName.
            var pridanexCalibration = _configurationManager.GetNewCalibration();
            pridanexCalibration.GainTe1 = calibrationObj.GainTe1;
            pridanexCalibration.GainTe2 = calibrationObj.GainTe2;
            pridanexCalibration.TimeStamp = calibrationObj.CalDate;
            pridanexCalibration.OffsetTe1 = calibrationObj.OffsetTe1;
            pridanexCalibration.OffsetTe2 = calibrationObj.OffsetTe2;
            pridanexCalibration.UserName = calibrationObj.User;

            _logger.Debug("result=" + pridanexCalibration);
            return pridanexCalibration;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Framework-Objekt anhand vom entsprechenden Datenschema-Objekt
        /// </summary>
        /// <returns></returns>
        public IPridanexProfile CreateEvdeNoObjectByCommonDataObject(ProfilDataObj profilDataObj)
        {
            _logger.Debug("Try to convert ProfilDataObj to IPridanexProfile ...");
            if (profilDataObj == null)
            {
                _logger.Debug("profilDataObj is null");
                return null;
            }

            var pridanexProfile = _profileManager.GetNewProfile() as ISqlPridanexProfile;
            if (pridanexProfile == null)
            {
                _logger.Error("Wrong Data-Layer!!!! New object was not from type ISqlPridanexProfile!");
                return null;
            }

            // A positive Id with a blank Guid means the profile already exists. Its Guid is then
            // fetched from the in-memory lists through GetProfileById, which also searches archive
            // profiles. The fetched value is written back into profilDataObj, so the caller's
            // object changes as well.
            pridanexProfile.Id = profilDataObj.nProfilID;
            if (pridanexProfile.Id > 0)
            {
                if (string.IsNullOrWhiteSpace(profilDataObj.Guid))
                {
                    // GUID für bestehende Profile aus DB holen, wenn kein GUID gesetzt ist.
                    IPridanexProfile profile = GetProfileById(pridanexProfile.Id);
                    if (profile != null)
                    {
                        profilDataObj.Guid = profile.Guid;
                    }
                }
            }
            // The Guid is copied even when it is still blank, for example for a new profile with
            // Id 0 or an Id that was not found.
            pridanexProfile.Guid = profilDataObj.Guid;
            pridanexProfile.CalibrationValue = profilDataObj.nCalibrationValue;
            pridanexProfile.ImageID = profilDataObj.nImageID;
            pridanexProfile.DocID = profilDataObj.nDocID;
            pridanexProfile.DeviceType = profilDataObj.nDeviceType;
            pridanexProfile.Synchronisation = profilDataObj.nSynchronisation;
            pridanexProfile.Time1 = profilDataObj.nTime1;
            pridanexProfile.Time2 = profilDataObj.nTime2;
            pridanexProfile.Time3 = profilDataObj.nTime3;
            pridanexProfile.Time4 = profilDataObj.nTime4;
            pridanexProfile.Time4Desolder = profilDataObj.nTime4Desolder;
            pridanexProfile.TempInit = profilDataObj.nTempInit;
            pridanexProfile.Temp1 = profilDataObj.nTemp1;
            pridanexProfile.Temp2 = profilDataObj.nTemp2;
            pridanexProfile.Temp3 = profilDataObj.nTemp3;
            pridanexProfile.Temp3Desolder = profilDataObj.nTemp3Desolder;
            pridanexProfile.TempLiquid = profilDataObj.nTempLiquid;
            pridanexProfile.TempPipette = profilDataObj.nTempPipette;
            pridanexProfile.Automation = profilDataObj.nAutomation;
            pridanexProfile.Name = profilDataObj.sProfilName;
            pridanexProfile.BoardName = profilDataObj.sBoardName;
            pridanexProfile.Component = profilDataObj.sComponent;
            pridanexProfile.PrintPosX = profilDataObj.sPrintPosX;
            pridanexProfile.PrintPosY = profilDataObj.sPrintPosY;
            pridanexProfile.OrientationResID = profilDataObj.nOrientationResID;
            // Sensor, AdapterResID and HeadPos are cast to int here. The reverse conversion casts
            // them back to uint.
            pridanexProfile.Sensor = (int)profilDataObj.nSensor;
            pridanexProfile.AdapterResID = (int)profilDataObj.nAdapterResID;
            pridanexProfile.HeadPos = (int)profilDataObj.nHeadPos;
            pridanexProfile.ProfilType = profilDataObj.nProfilType;

            // Each heater config is converted by its own overload. A null config on the data
            // object stays null on the framework profile.
            pridanexProfile.HeatertConfig1 = CreateEvdeNoObjectByCommonDataObject(profilDataObj.HeatertConfig1);
            pridanexProfile.HeatertConfig2 = CreateEvdeNoObjectByCommonDataObject(profilDataObj.HeatertConfig2);
            pridanexProfile.HeatertConfig3 = CreateEvdeNoObjectByCommonDataObject(profilDataObj.HeatertConfig3);
            pridanexProfile.HeatertConfig4 = CreateEvdeNoObjectByCommonDataObject(profilDataObj.HeatertConfig4);

            // The new profile is passed as the owner so the placer data can point back to it and,
            // when needed, take its Id.
            pridanexProfile.PlacerData = CreateEvdeNoObjectByCommonDataObject((IPridanexProfile)pridanexProfile, profilDataObj.PlacerData);

            _logger.Debug("result=" + pridanexProfile);
            return pridanexProfile;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Framework-Objekt anhand vom entsprechenden Datenschema-Objekt
        /// </summary>
        /// <param name="heaterConfigDataObj"></param>
        /// <returns></returns>
        public IPridanexHeaterConfig CreateEvdeNoObjectByCommonDataObject(HeaterConfigDataObj heaterConfigDataObj)
        {
            _logger.Debug("Try to convert HeaterConfigDataObj to IPridanexHeaterConfig ...");
            if (heaterConfigDataObj == null)
            {
                _logger.Debug("heaterConfigDataObj is null");
                return null;
            }

            // A null result from GetNewHeaterConfig, or one that is not an
            // ISqlPridanexHeaterConfig, returns null. The caller stores that null as the profile's
            // heater config.
            var pridanexHeaterConfig = _profileManager.GetNewHeaterConfig() as ISqlPridanexHeaterConfig;
            if (pridanexHeaterConfig == null)
            {
                _logger.Error("Wrong Data-Layer!!!! New object was not from type ISqlPridanexHeaterConfig!");
                return null;
            }

            pridanexHeaterConfig.Id = heaterConfigDataObj.nConfigID;

            pridanexHeaterConfig.Zone = heaterConfigDataObj.nZone;
            pridanexHeaterConfig.TopHeater1Enable = heaterConfigDataObj.bTopHeater1Enable;
            pridanexHeaterConfig.TopHeater2Enable = heaterConfigDataObj.bTopHeater2Enable;
            pridanexHeaterConfig.BotHeater1Enable = heaterConfigDataObj.bBotHeater1Enable;
            pridanexHeaterConfig.BotHeater2Enable = heaterConfigDataObj.bBotHeater2Enable;
            pridanexHeaterConfig.BotHeater3Enable = heaterConfigDataObj.bBotHeater3Enable;
            pridanexHeaterConfig.BoostBotHeater1 = heaterConfigDataObj.nBoostBotHeater1;
            pridanexHeaterConfig.BoostBotHeater2 = heaterConfigDataObj.nBoostBotHeater2;
            pridanexHeaterConfig.BoostBotHeater3 = heaterConfigDataObj.nBoostBotHeater3;

            pridanexHeaterConfig.ControlMode = heaterConfigDataObj.nControlMode;
            pridanexHeaterConfig.FanSpeed = heaterConfigDataObj.nFanSpeed;
            pridanexHeaterConfig.Balance = heaterConfigDataObj.nBalance;
            
            _logger.Debug("result=" + pridanexHeaterConfig);
            return pridanexHeaterConfig;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Framework-Objekt anhand vom entsprechenden Datenschema-Objekt
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="placerDataObj"></param>
        /// <returns></returns>
        public IPridanexPlacerData CreateEvdeNoObjectByCommonDataObject(IPridanexProfile profile, PlacerDataObj placerDataObj)
        {
            _logger.Debug("Try to convert PlacerDataObj to IPridanexPlacerData ...");
            if (placerDataObj == null)
            {
                _logger.Debug("placerDataObj is null");
                return null;
            }

            var pridanexPlacerData = _profileManager.GetNewPlacerData() as ISqlPridanexPlacerData;
            if (pridanexPlacerData == null)
            {
                _logger.Error("Wrong Data-Layer!!!! New object was not from type ISqlPridanexPlacerData!");
                return null;
            }

            // The back-reference is set before the Id decision because the Id fallback reads it.
            pridanexPlacerData.Profile = profile;
            // dont use placer id from datalayer. Its a copy of profile datalayer, sometimes it could be 0
            if (placerDataObj.nPlacerID <= 0)
            {
                // When the data object carries no positive placer Id, the profile's Id is used
                // instead, or 0 for a profile that is not an SQL profile. Example: profile Id 42
                // with nPlacerID 0 gives placer Id 42; nPlacerID 7 gives Id 7.
                var sqlPridanexProfile = pridanexPlacerData.Profile as ISqlPridanexProfile;
                pridanexPlacerData.Id = ((sqlPridanexProfile != null) ? sqlPridanexProfile.Id : 0);
            }
            else
            {
                pridanexPlacerData.Id = placerDataObj.nPlacerID;
            }

            pridanexPlacerData.FilterValue = placerDataObj.nFilterValue;
            pridanexPlacerData.Automation = placerDataObj.nAutomation;
            pridanexPlacerData.TargetPosX = placerDataObj.nTargetPosX;
            pridanexPlacerData.TargetPosY = placerDataObj.nTargetPosY;
            pridanexPlacerData.PlacerPosZ = placerDataObj.nPlacerPosZ;
            pridanexPlacerData.PlaceMode = placerDataObj.nPlaceMode;
            pridanexPlacerData.ScaleX = placerDataObj.nScaleX;
            pridanexPlacerData.ScaleY = placerDataObj.nScaleY;
            pridanexPlacerData.InvertTargetImageOperator = placerDataObj.nInvertTargetImageOperator;
            pridanexPlacerData.InvertComponentImageOperator = placerDataObj.nInvertComponentImageOperator;

            _logger.Debug("result=" + pridanexPlacerData);
            return pridanexPlacerData;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Framework-Objekt anhand vom entsprechenden Datenschema-Objekt
        /// </summary>
        /// <param name="archiveObj"></param>
        /// <returns></returns>
        public IPridanexArchive CreateEvdeNoObjectByCommonDataObject(ArchiveObj archiveObj)
        {
            _logger.Debug("Try to convert ArchiveObj to IPridanexArchive ...");
            if (archiveObj == null)
            {
                _logger.Debug("archiveObj is null");
                return null;
            }

            var pridanexArchive = _profileManager.GetNewArchive() as ISqlPridanexArchive;
            if (pridanexArchive == null)
            {
                _logger.Error("Wrong Data-Layer!!!! New object was not from type ISqlPridanexArchive!");
                return null;
            }

            // A CSV file name combined with a missing CSV Id (<= 0) creates a new document from
            // that file. In every other case the CSV document is looked up by Id. A CsvId of 0
            // without a file name therefore finds a document only if one has Id 0.
            if (!string.IsNullOrWhiteSpace(archiveObj.ProfilCsvFile) && archiveObj.CsvId <= 0)
            {
                _logger.Debug("Try to create a new IPridanexDocument from existing CSV-Document.");
                var csvDocument = _profileManager.CreateNewPridanexDocument("", archiveObj.ProfilCsvFile, true);
                _logger.Debug("csvDocument=" + csvDocument);
                pridanexArchive.CsvDocument = csvDocument;
            }
            else
            {
                _logger.Debug("Try to load existing IPridanexDocument by Id.");
                pridanexArchive.CsvDocument = GetDocumentById(archiveObj.CsvId);
                _logger.Debug("result.CsvDocument=" + pridanexArchive.CsvDocument);
            }

            pridanexArchive.Id = archiveObj.ArchivId;
            // Dates before 1 January 1900, such as the DateTime default value, are replaced by the
            // current local time. Later dates are kept.
            pridanexArchive.ArchivDate = (archiveObj.ArchivDate < new DateTime(1900,1,1)) ? DateTime.Now : archiveObj.ArchivDate;
            pridanexArchive.Description = archiveObj.Description;
            pridanexArchive.DocSetting = CreateEvdeNoObjectByCommonDataObject(archiveObj.DocSetting);
            pridanexArchive.ImageFileName = archiveObj.ImageFileName;
            pridanexArchive.ImageDocument = GetDocumentById(archiveObj.ImageId);
            pridanexArchive.IsSaved = archiveObj.IsSaved;
            pridanexArchive.ProfilCsvFile = archiveObj.ProfilCsvFile;
            // Linked profile, image document and user are resolved through the in-memory Id
            // lookups. An unknown Id leaves the link null without an error.
            pridanexArchive.Profile = GetProfileById(archiveObj.ProfilId);
            pridanexArchive.TimeSpan = archiveObj.TimeSpan;
            pridanexArchive.TrackingCode = archiveObj.TrackingCode;
            pridanexArchive.User = GetUserById(archiveObj.UserId);

            _logger.Debug("result=" + pridanexArchive);
            return pridanexArchive;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Framework-Objekt anhand vom entsprechenden Datenschema-Objekt
        /// </summary>
        /// <param name="docSettings"></param>
        /// <returns></returns>
        public IPridanexDocumentSettings CreateEvdeNoObjectByCommonDataObject(DocSettings docSettings)
        {
            _logger.Debug("Try to convert DocSettings to IPridanexDocumentSettings ...");
            if (docSettings == null)
            {
                _logger.Debug("docSettings is null");
                return null;
            }

            // The document settings object is used as returned by the manager, without an SQL cast
            // and without an Id. It is filled field by field.
            var documentSettigs = _profileManager.GetNewPridanexDocumentSettings();


            documentSettigs.AutoRecordStart = docSettings.AutoRecordStart;
            documentSettigs.AutoRecordStop = docSettings.AutoRecordStop;
            documentSettigs.BotCoolingType = docSettings.BotCoolingType;
            documentSettigs.DeviceId = docSettings.DeviceId;
            documentSettigs.DocName = docSettings.DocName;
            documentSettigs.FirmwareVersion = docSettings.FirmwareVersion;
            documentSettigs.InteriorTemp = docSettings.InteriorTemp;
            documentSettigs.IrBusyTime = docSettings.IrBusyTime;
            documentSettigs.OstrBusyTime = docSettings.OstrBusyTime;
            documentSettigs.RecordDate = docSettings.RecordDate;
            documentSettigs.SerialNumber = docSettings.SerialNumber;
            documentSettigs.TopCoolingType = docSettings.TopCoolingType;
            documentSettigs.TrackingId = docSettings.TrackingId;

            _logger.Debug("result=" + documentSettigs);
            return documentSettigs;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Datenschema-Objekt anhand vom entsprechenden Framework-Objekt
        /// </summary>
        /// <returns></returns>
        public LanreRia.DataObjects.AppUser CreateCommonDataObjectByEvdeNoObject(IPridanexUser pridanexUser)
        {
            _logger.Debug("Try to convert IPridanexUser to AppUser ...");
            if (pridanexUser == null)
            {
                _logger.Error("Parameter pridanexUser was null!");
                return null;
            }

            var appUser = new LanreRia.DataObjects.AppUser();
            
            // The user must be an ISqlPridanexUser because its Id is needed; a user without that
            // interface yields null. The AppUser created just before is discarded in that case.
            var sqlPridanexUser = pridanexUser as ISqlPridanexUser;
            if (sqlPridanexUser == null)
            {
                _logger.Error("pridanexUser was not from Type ISqlPridanexUser!");
                return null;
            }
            // The casts to uint run in the default unchecked context, so a negative Id such as -1
            // becomes 4294967295 instead of throwing. The same applies to UserGroup and
            // LogginCount.
            appUser.nUserId = (uint)sqlPridanexUser.Id;
            appUser.sUserName = pridanexUser.Name;
            appUser.sPassword = pridanexUser.Password;
            appUser.sDescription = pridanexUser.Description;
            appUser.nUserGroup = (uint)pridanexUser.UserGroup;
            appUser.bUserBlocked = pridanexUser.Blocked;
            appUser.bUserShowDocs = pridanexUser.ShowDocs;
            appUser.bAutoArchiv = pridanexUser.AutoArchiv;

            appUser.bUserLoggedIn = pridanexUser.LoggedIn;
            appUser.dateCreate = pridanexUser.DateCreate;
            appUser.dateLastLock = pridanexUser.DateLastLock;
            appUser.nLogginCount = (uint)pridanexUser.LogginCount;
            appUser.sAppName = pridanexUser.AppName;
            appUser.bUserDeprecated = pridanexUser.Deprecated;

            _logger.Debug("return AppUser.sUserName='" + appUser.sUserName + "', AppUser.nUserId=" + appUser.nUserId);
            return appUser;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Datenschema-Objekt anhand vom entsprechenden Framework-Objekt
        /// </summary>
        /// <returns></returns>
        public SettingsObj CreateCommonDataObjectByEvdeNoObject(IPridanexSettings pridanexSettings)
        {
            _logger.Debug("Try to convert IPridanexSettings to SettingsObj ...");
            if (pridanexSettings == null)
            {
                _logger.Error("Parameter pridanexSettings was null!");
                return null;
            }

            var settingsObj = new SettingsObj();

            var sqlPridanexSettings = pridanexSettings as ISqlPridanexSettings;
            if (sqlPridanexSettings == null)
            {
                _logger.Error("sqlPridanexSettings was not from Type ISqlPridanexSettings!");
                return null;
            }
            // Value01 to Value12 go back to Setting0 to Setting11, the inverse of the shift in the
            // other direction. The settings Id becomes ProfilId.
            settingsObj.ProfilId = (uint)sqlPridanexSettings.Id;
            settingsObj.SettingCode = pridanexSettings.Code;
            settingsObj.Setting0 = pridanexSettings.Value01;
            settingsObj.Setting1 = pridanexSettings.Value02;
            settingsObj.Setting2 = pridanexSettings.Value03;
            settingsObj.Setting3 = pridanexSettings.Value04;
            settingsObj.Setting4 = pridanexSettings.Value05;
            settingsObj. Setting5 = pridanexSettings.Value06;
            settingsObj. Setting6 = pridanexSettings.Value07;
            settingsObj.Setting7 = pridanexSettings.Value08;
            settingsObj.Setting8 = pridanexSettings.Value09;
            settingsObj.Setting9 = pridanexSettings.Value10;
            settingsObj.Setting10 = pridanexSettings.Value11;
            settingsObj.Setting11 = pridanexSettings.Value12;

            return settingsObj;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Datenschema-Objekt anhand vom entsprechenden Framework-Objekt
        /// </summary>
        /// <returns></returns>
        public CalibrationObj CreateCommonDataObjectByEvdeNoObject(IPridanexCalibration pridanexCalibration)
        {
            _logger.Debug("Try to convert IPridanexCalibration to CalibrationObj ...");
            if (pridanexCalibration == null)
            {
                _logger.Error("Parameter pridanexCalibration was null!");
                return null;
            }

            // Only the user name and the two gain and offset pairs are carried over to the
            // CalibrationObj.
            var calibrationObj = new CalibrationObj
                {
                    User = pridanexCalibration.UserName,
                    GainTe1 = pridanexCalibration.GainTe1,
                    OffsetTe1 = pridanexCalibration.OffsetTe1,
                    GainTe2 = pridanexCalibration.GainTe2,
                    OffsetTe2 = pridanexCalibration.OffsetTe2
                };

            return calibrationObj;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Datenschema-Objekt anhand vom entsprechenden Framework-Objekt
        /// </summary>
        /// <returns></returns>
        public TreeNode CreateCommonDataObjectByEvdeNoObject(IPridanexProfileTreeNode pridanexProfileTreeNode)
        {
            _logger.Debug("Try to convert IPridanexProfileTreeNode to TreeNode ...");

            if (pridanexProfileTreeNode == null)
            {
                _logger.Error("Parameter pridanexProfileTreeNode was null!");
                return null;
            }

            // Profile nodes are not converted and yield null. ConvertToStringToken turns that null
            // into an empty string, so profile nodes produce "" as their token.
            if (pridanexProfileTreeNode.NodeType == PridanexProfileTreeNodeType.ProfileNode)
            {
                return null;
            }

            var sqlPridanexProfileTreeNode = pridanexProfileTreeNode as ISqlPridanexProfileTreeNode;
            if (sqlPridanexProfileTreeNode == null)
            {
                _logger.Error("Parameter pridanexProfileTreeNode was not from type ISqlPridanexProfileTreeNode!");
                return null;
            }

            // A node without an SQL parent, such as a root, reports parent Id 0.
            uint parentId = 0;
            var parent = sqlPridanexProfileTreeNode.Parent as ISqlPridanexProfileTreeNode;
            if (parent != null)
            {
                parentId = (uint)parent.Id;
            }

            // The node's Data becomes the name only when it is a string. For other data the name
            // is null, and ConvertTreeNodeToStringToken later writes a single space for it.
            return new LanreRia.DataObjects.TreeNode((uint)sqlPridanexProfileTreeNode.Id, (uint)pridanexProfileTreeNode.NodeType, (uint)sqlPridanexProfileTreeNode.DataId, parentId, pridanexProfileTreeNode.Data as string);
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Datenschema-Objekt anhand vom entsprechenden Framework-Objekt
        /// </summary>
        /// <param name="pridanexProfile"></param>
        /// <returns></returns>
        public LanreRia.DataObjects.ProfilDataObj CreateCommonDataObjectByEvdeNoObject(IPridanexProfile pridanexProfile)
        {
            _logger.Debug("Try to convert IPridanexProfile to ProfilDataObj ...");

            if (pridanexProfile == null)
            {
                _logger.Error("Parameter pridanexProfile was null!");
                return null;
            }

            var sqlPridanexProfile = pridanexProfile as ISqlPridanexProfile;
            if (sqlPridanexProfile == null)
            {
                _logger.Error("Parameter pridanexProfile is not from Type ISqlPridanexProfile!");
                return null;
            }

            // Every numeric field is cast to uint. Negative values therefore wrap: an Id of -1
            // becomes 4294967295. The heater configs and placer data are converted recursively,
            // and missing ones stay null.
            var profilDataObj = new LanreRia.DataObjects.ProfilDataObj
            {
                Guid = pridanexProfile.Guid,
                nProfilID = (uint)sqlPridanexProfile.Id,
                nCalibrationValue = (uint)pridanexProfile.CalibrationValue,
                nImageID = (uint)pridanexProfile.ImageID,
                nDocID = (uint)pridanexProfile.DocID,
                nDeviceType = (uint)pridanexProfile.DeviceType,
                nSynchronisation = (uint)pridanexProfile.Synchronisation,
                nTime1 = (uint)pridanexProfile.Time1,
                nTime2 = (uint)pridanexProfile.Time2,
                nTime3 = (uint)pridanexProfile.Time3,
                nTime4 = (uint)pridanexProfile.Time4,
                nTime4Desolder = (uint)pridanexProfile.Time4Desolder,
                nTempInit = (uint)pridanexProfile.TempInit,
                nTemp1 = (uint)pridanexProfile.Temp1,
                nTemp2 = (uint)pridanexProfile.Temp2,
                nTemp3 = (uint)pridanexProfile.Temp3,
                nTemp3Desolder = (uint)pridanexProfile.Temp3Desolder,
                nTempLiquid = (uint)pridanexProfile.TempLiquid,
                nTempPipette = (uint)pridanexProfile.TempPipette,
                nAutomation = (uint)pridanexProfile.Automation,
                sProfilName = pridanexProfile.Name,
                sBoardName = pridanexProfile.BoardName,
                sComponent = pridanexProfile.Component,
                sPrintPosX = pridanexProfile.PrintPosX,
                sPrintPosY = pridanexProfile.PrintPosY,
                nOrientationResID = (uint)pridanexProfile.OrientationResID,
                nSensor = (uint)pridanexProfile.Sensor,
                nAdapterResID = (uint)pridanexProfile.AdapterResID,
                nHeadPos = (uint)pridanexProfile.HeadPos,
                nProfilType = (uint)pridanexProfile.ProfilType,

                HeatertConfig1 = CreateCommonDataObjectByEvdeNoObject(pridanexProfile.HeatertConfig1),
                HeatertConfig2 = CreateCommonDataObjectByEvdeNoObject(pridanexProfile.HeatertConfig2),
                HeatertConfig3 = CreateCommonDataObjectByEvdeNoObject(pridanexProfile.HeatertConfig3),
                HeatertConfig4 = CreateCommonDataObjectByEvdeNoObject(pridanexProfile.HeatertConfig4),

                PlacerData = CreateCommonDataObjectByEvdeNoObject(pridanexProfile.PlacerData)
            };

            return profilDataObj;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Datenschema-Objekt anhand vom entsprechenden Framework-Objekt
        /// </summary>
        /// <param name="pridanexHeaterConfig"></param>
        /// <returns></returns>
        public HeaterConfigDataObj CreateCommonDataObjectByEvdeNoObject(IPridanexHeaterConfig pridanexHeaterConfig)
        {
            _logger.Debug("Try to convert IPridanexHeaterConfig to HeaterConfigDataObj ...");

            if (pridanexHeaterConfig == null)
            {
                _logger.Error("Parameter pridanexHeaterConfig was null!");
                return null;
            }

            var sqlPridanexHeaterConfig = pridanexHeaterConfig as ISqlPridanexHeaterConfig;
            if (sqlPridanexHeaterConfig == null)
            {
                _logger.Error("Parameter pridanexHeaterConfig is not from Type ISqlPridanexHeaterConfig!");
                return null;
            }

           
            // A plain field copy into HeaderConfigDataObj with uint casts. The configuration must
            // be an ISqlPridanexHeaterConfig so that its Id can be carried over.
            var pridanexConfig = new HeaterConfigDataObj
            {
                nConfigID = (uint)sqlPridanexHeaterConfig.Id,
                nZone = (uint)pridanexHeaterConfig.Zone,
                bTopHeater1Enable = pridanexHeaterConfig.TopHeater1Enable,
                bTopHeater2Enable = pridanexHeaterConfig.TopHeater2Enable,
                bBotHeater1Enable = pridanexHeaterConfig.BotHeater1Enable,
                bBotHeater2Enable = pridanexHeaterConfig.BotHeater2Enable,
                bBotHeater3Enable = pridanexHeaterConfig.BotHeater3Enable,
                nBoostBotHeater1 = (uint)pridanexHeaterConfig.BoostBotHeater1,
                nBoostBotHeater2 = (uint)pridanexHeaterConfig.BoostBotHeater2,
                nBoostBotHeater3 = (uint)pridanexHeaterConfig.BoostBotHeater3,
                nControlMode = (uint)pridanexHeaterConfig.ControlMode,
                nFanSpeed = (uint)pridanexHeaterConfig.FanSpeed,
                nBalance = (uint)pridanexHeaterConfig.Balance
            };

            return pridanexConfig;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Datenschema-Objekt anhand vom entsprechenden Framework-Objekt
        /// </summary>
        /// <param name="pridanexPlacerData"></param>
        /// <returns></returns>
        public PlacerDataObj CreateCommonDataObjectByEvdeNoObject(IPridanexPlacerData pridanexPlacerData)
        {
            _logger.Debug("Try to convert IPridanexPlacerData to PlacerDataObj ...");

            if (pridanexPlacerData == null)
            {
                _logger.Error("Parameter pridanexPlacerData was null!");
                return null;
            }

            var sqlPridanexPlacerData = pridanexPlacerData as ISqlPridanexPlacerData;
            if (sqlPridanexPlacerData == null)
            {
                _logger.Error("Parameter pridanexPlacerData is not from Type ISqlPridanexPlacerData!");
                return null;
            }

            // The placer Id and FilterValue are cast to uint; the position, scale and mode values
            // are cast to int.
            var pridanexData = new PlacerDataObj
            {
                nPlacerID = (uint)sqlPridanexPlacerData.Id,
                nFilterValue = (uint)pridanexPlacerData.FilterValue,
                nAutomation = (int)pridanexPlacerData.Automation,
                nTargetPosX = (int)pridanexPlacerData.TargetPosX,
                nTargetPosY = (int)pridanexPlacerData.TargetPosY,
                nPlacerPosZ = (int)pridanexPlacerData.PlacerPosZ,
                nPlaceMode = (int)pridanexPlacerData.PlaceMode,
                nScaleX = (int)pridanexPlacerData.ScaleX,
                nScaleY = (int)pridanexPlacerData.ScaleY,
                nInvertTargetImageOperator = pridanexPlacerData.InvertTargetImageOperator,
                nInvertComponentImageOperator = pridanexPlacerData.InvertComponentImageOperator
            };

            return pridanexData;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Datenschema-Objekt anhand vom entsprechenden Framework-Objekt
        /// </summary>
        /// <returns></returns>
        public ArchiveObj CreateCommonDataObjectByEvdeNoObject(IPridanexArchive pridanexArchive)
        {
            _logger.Debug("Try to convert IPridanexArchive to ArchiveObj ...");

            if (pridanexArchive == null)
            {
                _logger.Error("Parameter pridanexArchive was null!");
                return null;
            }

            var sqlPridanexArchive = pridanexArchive as ISqlPridanexArchive;
            if (sqlPridanexArchive == null)
            {
                _logger.Error("Parameter pridanexArchive is not from Type ISqlPridanexArchive!");
                return null;
            }

            // Linked objects that are missing or lack an SQL interface produce Id 0 in the result,
            // so a missing link is represented by 0 rather than an error.
            var csvDocument = sqlPridanexArchive.CsvDocument as ISqlPridanexDocument;
            var imgDocument = sqlPridanexArchive.ImageDocument as ISqlPridanexDocument;
            var profile = sqlPridanexArchive.Profile as ISqlPridanexProfile;
            var user = sqlPridanexArchive.User as ISqlPridanexUser;

            // DocSetting is converted through its own overload, so a null DocSetting becomes a
            // null DocSettings.
            var archiveData = new ArchiveObj
            {
                ArchivId = (uint)sqlPridanexArchive.Id,
                ArchivDate = sqlPridanexArchive.ArchivDate,
                CsvId = (uint)(csvDocument != null ? csvDocument.Id : 0),
                Description = sqlPridanexArchive.Description,
                DocSetting = CreateCommonDataObjectByEvdeNoObject(sqlPridanexArchive.DocSetting),
                ImageFileName = sqlPridanexArchive.ImageFileName,
                ImageId = (uint)(imgDocument != null ? imgDocument.Id : 0),
                IsSaved = sqlPridanexArchive.IsSaved,
                ProfilCsvFile = sqlPridanexArchive.ProfilCsvFile,
                ProfilId = (uint)(profile != null ? profile.Id : 0),
                TimeSpan = (uint)sqlPridanexArchive.TimeSpan,
                TrackingCode = sqlPridanexArchive.TrackingCode,
                UserId = (uint)(user != null ? user.Id : 0)
            };

            return archiveData;
        }

        /// <summary>
        /// Erstellt eine neue Instanz von einem Datenschema-Objekt anhand vom entsprechenden Framework-Objekt
        /// </summary>
        /// <param name="pridanexDocumentSettings"></param>
        /// <returns></returns>
        public DocSettings CreateCommonDataObjectByEvdeNoObject(IPridanexDocumentSettings pridanexDocumentSettings)
        {
            _logger.Debug("Try to convert IPridanexDocumentSettings to DocSettings ...");

            if (pridanexDocumentSettings == null)
            {
                _logger.Error("Parameter pridanexDocumentSettings was null!");
                return null;
            }

            // Copies the fields unchanged; there is no Id or type check on this object.
            var docSettings = new DocSettings
            {
                AutoRecordStart = pridanexDocumentSettings.AutoRecordStart,
                AutoRecordStop = pridanexDocumentSettings.AutoRecordStop,
                BotCoolingType = pridanexDocumentSettings.BotCoolingType,
                DeviceId = pridanexDocumentSettings.DeviceId,
                DocName = pridanexDocumentSettings.DocName,
                FirmwareVersion = pridanexDocumentSettings.FirmwareVersion,
                InteriorTemp = pridanexDocumentSettings.InteriorTemp,
                IrBusyTime = pridanexDocumentSettings.IrBusyTime,
                OstrBusyTime = pridanexDocumentSettings.OstrBusyTime,
                RecordDate = pridanexDocumentSettings.RecordDate,
                SerialNumber = pridanexDocumentSettings.SerialNumber,
                TopCoolingType = pridanexDocumentSettings.TopCoolingType,
                TrackingId = pridanexDocumentSettings.TrackingId
            };

            return docSettings;
        }

        /// <summary>
        /// These are the fields shared by creating a new user and refreshing the cached user in
        /// GetUserByAppUserData. Id and login bookkeeping are not touched here.
        /// </summary>
        private void UpdatePridanexUserData(IPridanexUser pridanexUser, AppUser appUser)
        {
            pridanexUser.Name = appUser.sUserName;
            pridanexUser.Password = appUser.sPassword;
            pridanexUser.Description = appUser.sDescription;
            pridanexUser.UserGroup = GetUserGroupById(appUser.nUserGroup);
            pridanexUser.Blocked = appUser.bUserBlocked;
            pridanexUser.ShowDocs = appUser.bUserShowDocs;
            pridanexUser.AutoArchiv = appUser.bAutoArchiv;
        }

        private PridanexUserGroupType GetUserGroupById(uint id)
        {
            // Any uint is accepted by the enum cast, including values without a named member. Only
            // a value equal to Undefined is logged as an error, and it is still returned.
            var result = (PridanexUserGroupType)id;
            if (result == PridanexUserGroupType.Undefined)
            {
                _logger.Error("PridanexUserGroupType for Id:" + id + " was unknown!");
            }
            return result;
        }

        /// <summary>
        /// Konvertiert das IPridanexProfileTreeNode in eine String zum übergeben als messageContent zum InterClient
        /// </summary>
        /// <param name="pridanexProfileTreeNode"></param>
        /// <returns></returns>
        public string ConvertToStringToken(IPridanexProfileTreeNode pridanexProfileTreeNode)
        {
            if (pridanexProfileTreeNode == null)
            {
                return null;
            }

            // The tree node goes through the data-object conversion first. A profile node becomes
            // null there, and ConvertTreeNodeToStringToken returns an empty string for it.
            var treeNode = CreateCommonDataObjectByEvdeNoObject(pridanexProfileTreeNode);

            // treeNodeId|treeNodeType|ObjectId|ParentId|Name
            return ConvertTreeNodeToStringToken(treeNode);
        }

        /// <summary>
        /// Konvertiert das IPridanexArchive in eine String zum übergeben als messageContent zum InterClient
        /// </summary>
        /// <param name="pridanexArchive"></param>
        /// <returns></returns>
        public string ConvertToStringToken(IPridanexArchive pridanexArchive)
        {
            if (pridanexArchive == null)
            {
                return null;
            }

            // The data-object conversion supplies the Ids. Profile and user are passed separately
            // so their names and profile fields can be added to the token. A non-SQL archive
            // yields a null archiveObj, which the private overload does not check.
            var archiveObj = CreateCommonDataObjectByEvdeNoObject(pridanexArchive);

            // archivId|userId|profilId|csvId|imgId|timeSpan|trackingCode|date|time|profilName|boardName|Component|ProfilType|ImageID|DocID|username
            return ConvertToStringToken(archiveObj, pridanexArchive.Profile, pridanexArchive.User);
        }

        /// <summary>
        /// Konvertiert das IPridanexDocumentSettings in eine String zum übergeben als messageContent zum InterClient
        /// </summary>
        /// <param name="documentSettings"></param>
        /// <returns></returns>
        public string ConvertToStringToken(IPridanexDocumentSettings documentSettings)
        {
            if (documentSettings == null)
            {
                return null;
            }

            // SerialNumber|FirmwareVersion|OstrBusyTime|IrBusyTime|InteriorTemp|DeviceId|TrackingId|AutoRecordStart|AutoRecordStop|TopCoolingType|BotCoolingType|DocName|RecordDate
            var list = new List<string>
                {
                    documentSettings.SerialNumber,
                    documentSettings.FirmwareVersion,
                    documentSettings.OstrBusyTime,
                    documentSettings.IrBusyTime,
                    documentSettings.InteriorTemp,
                    documentSettings.DeviceId,
                    documentSettings.TrackingId,
                    Convert.ToString(documentSettings.AutoRecordStart),
                    Convert.ToString(documentSettings.AutoRecordStop),
                    Convert.ToString(documentSettings.TopCoolingType),
                    Convert.ToString(documentSettings.BotCoolingType),
                    documentSettings.DocName,
                    documentSettings.RecordDate
                };

            // A null or empty field becomes a single space in GetParameterArray, so the token
            // always has thirteen fields separated by twelve '|'.
            return GetParameterArray(list);
        }

        /// <summary>
        /// Verbindet die Parameter mit dem Trennzeichen zu einem String.
        /// </summary>
        /// <param name="lstParams"></param>
        /// <returns></returns>
        public string ConvertToStringToken(List<string> lstParams)
        {
            // This public overload uses IsNullOrWhiteSpace, while GetParameterArray uses
            // IsNullOrEmpty. For the list "a", "", "  ", this method returns "a| | " and
            // GetParameterArray returns "a| |  ", keeping the two spaces. An empty list gives "".
            var wrapper = new StringBuilder();
            var addDelimiter = false;
            foreach (var param in lstParams)
            {
                if (addDelimiter)
                {
                    wrapper.Append(WRAPPER_DELIMITER);
                }
                wrapper.Append(!string.IsNullOrWhiteSpace(param) ? param : " ");
                addDelimiter = true;
            }

            return wrapper.ToString();
        }

        /// <summary>
        /// Konvertiert alle Parameter in eine String zum übergeben als messageContent zum InterClient
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        public string ConvertToStringToken(DateTime dateTime, int counter)
        {
            // Year|Month|Day|Counter
            var list = new List<string>
            {
                Convert.ToString(dateTime.Year),
                Convert.ToString(dateTime.Month),
                Convert.ToString(dateTime.Day),
                Convert.ToString(counter)
            };

            // The fields are unpadded numbers. A month of 3 becomes "3", and a counter of 7 ends
            // the token with "|7".
            return GetParameterArray(list);
        }

        #region Private Methoden
        /// <summary>
        /// Konvertiert das LanreRia.DataObjects.TreeNode in eine String zum übergeben als messageContent zum InterClient
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private string ConvertTreeNodeToStringToken(LanreRia.DataObjects.TreeNode node)
        {
            // A null node gives an empty string, not a string of placeholder fields.
            if (node == null)
            {
                return string.Empty;
            }

            // TreeNodeId|TreeNodeType|ObjectId|ParentId|Name
            var list = new List<string>
                {
                    (node.TreeNodeId > 0) ? Convert.ToString(node.TreeNodeId) : "0",
                    (node.TreeNodeType > 0) ? Convert.ToString(node.TreeNodeType) : "0",
                    (node.ObjectId > 0) ? Convert.ToString(node.ObjectId) : "0",
                    (node.ParentId > 0) ? Convert.ToString(node.ParentId) : "0",
                    !string.IsNullOrEmpty(node.Name) ? node.Name : " "
                };

            return GetParameterArray(list);
        }

        /// <summary>
        /// Konvertiert das LanreRia.DataObjects.ArchiveObj in eine String zum übergeben als messageContent zum InterClient
        /// </summary>
        /// <param name="archiveObj"></param>
        /// <param name="pridanexProfile"></param>
        /// <param name="pridanexUser"></param>
        /// <returns></returns>
        private string ConvertToStringToken(LanreRia.DataObjects.ArchiveObj archiveObj, IPridanexProfile pridanexProfile, IPridanexUser pridanexUser)
        {
            // Convert.ToDateTime returns the archive date unchanged. It is then split into a date
            // field of the form "d.M.yyyy", with no leading zeros on day and month, and a 24-hour
            // "HH:mm" time field.
            var dateStr = Convert.ToDateTime(archiveObj.ArchivDate);

            // archivId|userId|profilId|csvId|imgId|timeSpan|trackingCode|date|time|profilName|boardName|Component|ProfilType|ImageID|DocID|username
            var list = new List<string>
                {
                    Convert.ToString(archiveObj.ArchivId),
                    Convert.ToString(archiveObj.UserId),
                    Convert.ToString(archiveObj.ProfilId),
                    Convert.ToString(archiveObj.CsvId),
                    Convert.ToString(archiveObj.ImageId),
                    Convert.ToString(archiveObj.TimeSpan),
                    Convert.ToString(archiveObj.TrackingCode),
                    string.Format("{0:d.M.yyyy}", dateStr), 
                    string.Format("{0:HH:mm}", dateStr),
                    Convert.ToString(pridanexProfile == null ? "" : pridanexProfile.Name), 
                    Convert.ToString(pridanexProfile == null ? "" : pridanexProfile.BoardName), 
                    Convert.ToString(pridanexProfile == null ? "" : pridanexProfile.Component),
                    Convert.ToString(pridanexProfile == null ? -1 : pridanexProfile.ProfilType), 
                    Convert.ToString(pridanexProfile == null ? 0 : pridanexProfile.ImageID), 
                    Convert.ToString(pridanexProfile == null ? 0 : pridanexProfile.DocID),
                    Convert.ToString(pridanexUser == null ? "" : pridanexUser.Name)
                };

            return GetParameterArray(list);
        }

        /// <summary>
        /// Shared joiner for the token builders. The first value is written without a delimiter,
        /// and each later value is preceded by '|'. Null or empty values become one space so that
        /// no field is zero-length. A missing profile contributes three spaces, ProfilType -1, and
        /// 0 for ImageID and DocID.
        /// </summary>
        internal static string GetParameterArray(List<string> lstParams)
        {
            var wrapper = new StringBuilder();
            var addDelimiter = false;
            foreach (var param in lstParams)
            {
                if (addDelimiter)
                {
                    wrapper.Append(WRAPPER_DELIMITER);
                }
                wrapper.Append(!string.IsNullOrEmpty(param) ? param : " ");
                addDelimiter = true;
            }

            return wrapper.ToString();
        } 
        #endregion

        #endregion

        #endregion

        #region Profile Import/ Export

        /// <summary>
        /// Liest ein Profil aus der angegebenen XML-Datei und erstellt daraus ein Framework-Profil
        /// </summary>
        /// <param name="importFilePathAndName"></param>
        /// <returns></returns>
        public IPridanexProfile ImportPridanexProfile(string importFilePathAndName)
        {
            IPridanexProfile pridanexProfile = null;

            // Exceptions from opening or deserialising the file are not caught here and reach the
            // caller. A successfully read file whose ProfilData is null yields null through the
            // conversion.
            var importObj = LoadExImpObjFromXmlFile(importFilePathAndName);
            if (importObj != null)
            {
                pridanexProfile = CreateEvdeNoObjectByCommonDataObject(importObj.ProfilData);
            }

            return pridanexProfile;
        }

        /// <summary>
        /// Liest das angegebene Profil mit allen dazugehörigen Daten und dem Prüfprogramm als XML String codiert aus der Datenbank und exportiert diese in die angegebene Datei 
        /// </summary>
        /// <param name="pridanexProfile"></param>
        /// <param name="exportFilePathAndName"></param>
        /// <returns></returns>
        public bool ExportPridanexProfile(IPridanexProfile pridanexProfile, string exportFilePathAndName)
        {
            // Returns false for a missing profile or a blank target path, or when a temporary file
            // cannot be written. Otherwise it returns true after writing the XML. Exceptions from
            // the XML write propagate.
            _logger.Debug("Parameter: pridanexProfile=" + pridanexProfile + ", exportFilePathAndName=" + exportFilePathAndName);
            if (pridanexProfile == null)
            {
                _logger.Error("pridanexProfile was null.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(exportFilePathAndName))
            {
                _logger.Error("exportFilePathAndName was null or empty.");
                return false;
            }

            var exProfile = new ExImpObj
                {
                    ProfilData = CreateCommonDataObjectByEvdeNoObject(pridanexProfile),
                };

            // The linked document is embedded only when DocID is positive. The image block below
            // repeats the same steps for ImageID.
            if (pridanexProfile.DocID > 0)
            {
                var profilDocument = GetDocumentById(pridanexProfile.DocID);
                // The temporary folder comes from the TEMP environment variable, with C:\Temp as
                // the fallback, and it is created if missing.
                var folder = Environment.GetEnvironmentVariable("TEMP");
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = @"C:\Temp";
                }
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                // Only the file-name part of the stored DocName is used, so directory parts in
                // DocName are dropped, and an existing file of that name in the temporary folder
                // is overwritten.
                var tempFilePathAndName = Path.Combine(folder, Path.GetFileName(profilDocument.DocName));
                // A document without content is written as a zero-byte file and still gets
                // exported.
                var docbytes = profilDocument.Document != null ? ((MemoryStream)profilDocument.Document).ToArray() : new byte[0];
                FileStream wrileStream = null;
                try
                {
                    wrileStream = new FileStream(tempFilePathAndName, FileMode.Create, FileAccess.Write);
                    wrileStream.Write(docbytes, 0, docbytes.Length);
                    wrileStream.Flush();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    return false;
                }
                finally
                {
                    if (wrileStream != null)
                    {
                        wrileStream.Close();
                    }
                }

                var tempFile = new FileInfo(tempFilePathAndName);
                exProfile.DocumentDescription = profilDocument.Description;
                exProfile.DocumentName = tempFile.Name;
                // The bytes are read back from the temporary file and stored as Base64 together
                // with the description and file name.
                exProfile.DocumentBase = Base64Util.FileToBase64(tempFilePathAndName);
            }

            if (pridanexProfile.ImageID > 0)
            {
                var profilDocument = GetDocumentById(pridanexProfile.ImageID);
                var folder = Environment.GetEnvironmentVariable("TEMP");
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = @"C:\Temp";
                }
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                var tempFilePathAndName = Path.Combine(folder, Path.GetFileName(profilDocument.DocName));
                var docbytes = profilDocument.Document != null ? ((MemoryStream) profilDocument.Document).ToArray() : new byte[0];
                FileStream wrileStream = null;
                try
                {
                    wrileStream = new FileStream(tempFilePathAndName, FileMode.Create, FileAccess.Write);
                    wrileStream.Write(docbytes, 0, docbytes.Length);
                    wrileStream.Flush();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    return false;
                }
                finally
                {
                    if (wrileStream != null)
                    {
                        wrileStream.Close();
                    }
                }

                var tempFile = new FileInfo(tempFilePathAndName);
                exProfile.ImageDescription = profilDocument.Description;
                exProfile.ImageName = tempFile.Name;
                exProfile.ImageBase = Base64Util.FileToBase64(tempFilePathAndName);
            }

            // The XML file is written after both optional attachments have been collected; an
            // existing file at the target path is overwritten.
            SaveExImpObjAsXmlFile(exportFilePathAndName, exProfile);

            return true;
        }

        private static ExImpObj LoadExImpObjFromXmlFile(string file)
        {
            ExImpObj me;
            var binFormatter = new System.Xml.Serialization.XmlSerializer(typeof(ExImpObj));
            // The file is opened read-only and others may still read it. DTD processing is
            // prohibited and no resolver is set, so a file containing a DTD makes deserialisation
            // throw instead of having the DTD processed.
            using (Stream reader = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                me = (ExImpObj)binFormatter.Deserialize(xmlReader);
            }
            return me;
        }

        private static void SaveExImpObjAsXmlFile(string file, ExImpObj export)
        {
            var binFormatter = new System.Xml.Serialization.XmlSerializer(typeof(ExImpObj));
            // FileMode.Create truncates an existing file, and FileShare.None keeps others from
            // opening it while it is being written.
            using (Stream writer = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                binFormatter.Serialize(writer, export);
            }
        }

        #endregion

        #region CalibrationRanges

        /// <summary>
        /// Aktualisiert die Kalibrierungswerte
        /// </summary>
        public void UpdateAllProfileCalibrationRanges()
        {
            // Delegates entirely to the static SqlDataManager method; this wrapper adds no checks
            // of its own.
            SqlDataManager.UpdateAllProfileCalibrationRanges();
        }

        /// <summary>
        /// Holt die gemäß Suchkriterium gefundenen Archive.
        /// </summary>
        /// <param name="whereStatementContent">Suchkriterium</param>
        /// <returns>Liste gefundener Archive</returns>
        public List<IPridanexArchive> GetArchivesByWhereStatement(string whereStatementContent)
        {
            // Column references in the old T_PRO_Profil form are rewritten to the ArchiveProfile
            // names before the query runs. Example: "T_PRO_Profil.C001 LIKE 'A%'" becomes
            // "ArchiveProfile.ProfileName LIKE 'A%'". Columns not in this list pass through
            // unchanged, and a null argument throws at the first Replace.
            var result = new List<IPridanexArchive>();

            // where Bedingung für das verwendete Framework SQL Statement einstellen
            whereStatementContent = whereStatementContent.Replace("T_PRO_Profil.C001", "ArchiveProfile.ProfileName");
            whereStatementContent = whereStatementContent.Replace("T_PRO_Profil.C002", "ArchiveProfile.BoardName");
            whereStatementContent = whereStatementContent.Replace("T_PRO_Profil.C003", "ArchiveProfile.ComponentName");
            whereStatementContent = whereStatementContent.Replace("T_PRO_Profil.C018", "ArchiveProfile.ProfilType");
            whereStatementContent = whereStatementContent.Replace("T_PRO_Profil.C019", "ArchiveProfile.ImageID");
            whereStatementContent = whereStatementContent.Replace("T_PRO_Profil.C020", "ArchiveProfile.DocID");

            // aus Archiv-Datenbank holen 
            result.AddRange(SqlDataManager.GetArchivesByWhereStatement(whereStatementContent));

            return result;
        }
        #endregion
    }
}
