/*
 * Creates, versions and upgrades the application's SQL Server database, and imports SQL script
 * files into it. A fresh database is built by CreateMissingTables in one transaction, which
 * creates every table with its indexes and then records the current schema version. Upgrades read
 * the stored version and step through a fall-through switch from that version up to version 9.
 * Each step runs in its own transaction and commits only when its statements and the new version
 * stamp both succeed. Table-specific SQL comes from the table classes as per-version alter and
 * update strings. Script imports split a file into batches and run them all in one transaction;
 * Initialize must run first, because version reads and stamps need the accessor it creates.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using Pridanex.WCF.Lib.Constants;
using Pridanex.WCF.Lib.Impl.Table;
using Pridanex.WCF.Lib.Interfaces;
using Pridanex.WCF.Lib.Services;
using GarneVo.Basic;

namespace Pridanex.WCF.Lib.Base
{
    /// <summary>
    /// Combines the transaction bookkeeping inherited from TransactionBase (transactions started
    /// and closed directly, or looked up by integer id) with the SQL execution in the shared
    /// SQLHelper held in _helper.
    /// </summary>
    public class DatabaseMangerBase : TransactionBase, IDatabaseManagerInterface
    {
        #region common
        /// <summary>
        /// Creates the version-table accessor before passing the connection string to the base
        /// class. Until this runs, GetCurrentDbVersion returns 0 and SetNewDbVersion returns false.
        /// </summary>
        protected void Initialize(string sConnectionString)
        {
            _tableVersionen = new VersionTable();
            base.Initialize(sConnectionString);
        }
        #endregion

        #region atomic functions database
        /// <summary>
        /// Reads the stored version inside the caller's transaction. Without an accessor it returns
        /// 0, and 0 matches no numbered case in DoDatabaseModifications.
        /// </summary>
        private int GetCurrentDbVersion(SqlTransaction sqlTrans)
        {
            if (_tableVersionen == null)
            {
                return 0;
            }
            return _tableVersionen.GetCurrentDbVersion(sqlTrans);
        }

        /// <summary>
        /// Writes a version row with its description inside the caller's transaction, so the stamp
        /// is committed or rolled back together with the statements of the same step. Returns false
        /// when Initialize has not run, which makes every upgrade step roll back.
        /// </summary>
        private bool SetNewDbVersion(SqlTransaction sqlTrans, string sDescription, int nNewVersion)
        {
            if (_tableVersionen == null)
            {
                return false;
            }
            return _tableVersionen.SetNewDbVersion(sqlTrans, sDescription, nNewVersion);
        }

        /// <summary>
        /// The target folder is created first so the helper can place the database files there; the
        /// result is the helper's alone.
        /// </summary>
        protected bool CreateNewSqlDatabase(string serverConnection, string sDatabaseFolder, string sDatabaseName)
        {
            FileUtil.CreateDirectory(sDatabaseFolder);
            return _helper.CreateNewSqlDatabase(serverConnection, sDatabaseFolder, sDatabaseName);
        }
        protected bool CheckDatabaseExistance(string serverConnection, string sDatabaseName)
        {
            return _helper.CheckDatabaseExistance(serverConnection, sDatabaseName);
        }
        /// <summary>
        /// Attach, detach and the existence check pass straight through to the helper and return
        /// its result unchanged.
        /// </summary>
        protected bool AttachSqlDatabase(string serverConnection, string sDatabaseFile, string sDatabaseName)
        {
            return _helper.AttachSqlDatabase(serverConnection, sDatabaseFile, sDatabaseName);
        }
        protected bool DetachSqlDatabase(string serverConnection, string sDatabaseName)
        {
            return _helper.DetachSqlDatabase(serverConnection, sDatabaseName);
        }
        /// <summary>
        /// Builds the complete schema: each application table with its indexes, then the template
        /// and calibration tables, then the stamp for DbServiceConstants.CurrentDbVersion. An id of
        /// 0 makes this method open its own transaction and commit or roll it back at the end; a
        /// nonzero id joins the caller's transaction and leaves commit or rollback to the caller.
        /// Results are combined with the non-short-circuit &amp;=, so every step still runs after a
        /// failure, but one false result makes the whole call return false.
        /// </summary>
        protected bool CreateMissingTables(int nTransActionId)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            bool bCloseTransaction = false;
            if (nTransActionId == 0)        // no transaction obj submitted
            {
                nTransActionId = GetNewTransactionId(); // get out a new transaction id
                bCloseTransaction = true;               // set indicator, to close transaction too
            }
            // An id that maps to no transaction returns false before any table is created.
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans == null)
            {
                return false;       // no transaction found
            }

            // Each table block follows the same rule: create the table from its creation string,
            // then indexes 1 through GetIndexCount inclusive. A count of 3 creates indexes 1, 2
            // and 3; a count of 0 skips the loop.
            HeaterConfigTable tableHeaterConfig = new HeaterConfigTable();
            bool bSuccess = _helper.CreateDestTable(sqlTrans, tableHeaterConfig.GetCreationString(), tableHeaterConfig.GetTableName());
            int indexAnzahl = tableHeaterConfig.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableHeaterConfig.GetIndexStringByIndex(i), tableHeaterConfig.GetIndexNameByIndex(i));
            }

            DocumentTable tableDocument = new DocumentTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableDocument.GetCreationString(), tableDocument.GetTableName());
            indexAnzahl = tableDocument.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableDocument.GetIndexStringByIndex(i), tableDocument.GetIndexNameByIndex(i));
            }

            IRSensorTable tableIRSensor = new IRSensorTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableIRSensor.GetCreationString(), tableIRSensor.GetTableName());
            indexAnzahl = tableIRSensor.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableIRSensor.GetIndexStringByIndex(i), tableIRSensor.GetIndexNameByIndex(i));
            }

            PlacerPositionTable tablePlacerPosition = new PlacerPositionTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tablePlacerPosition.GetCreationString(), tablePlacerPosition.GetTableName());
            indexAnzahl = tablePlacerPosition.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tablePlacerPosition.GetIndexStringByIndex(i), tablePlacerPosition.GetIndexNameByIndex(i));
            }

            ProfilArchivTable tableProcess = new ProfilArchivTable();        
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableProcess.GetCreationString(), tableProcess.GetTableName());
            indexAnzahl = tableProcess.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableProcess.GetIndexStringByIndex(i), tableProcess.GetIndexNameByIndex(i));
            }

            SolderProfilTable tableProfil = new SolderProfilTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableProfil.GetCreationString(), tableProfil.GetTableName());
            indexAnzahl = tableProfil.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableProfil.GetIndexStringByIndex(i), tableProfil.GetIndexNameByIndex(i));
            }

            UserTable tableUser = new UserTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableUser.GetCreationString(), tableUser.GetTableName());
            indexAnzahl = tableUser.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableUser.GetIndexStringByIndex(i), tableUser.GetIndexNameByIndex(i));
            }

            SettingsTable tableSettings = new SettingsTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableSettings.GetCreationString(), tableSettings.GetTableName());
            indexAnzahl = tableSettings.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableSettings.GetIndexStringByIndex(i), tableSettings.GetIndexNameByIndex(i));
            }

            // A separate VersionTable instance creates the version table's structure here; the
            // final stamp is still written through _tableVersionen from Initialize.
            VersionTable tableVersion = new VersionTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableVersion.GetCreationString(), tableVersion.GetTableName());
            indexAnzahl = tableVersion.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableVersion.GetIndexStringByIndex(i), tableVersion.GetIndexNameByIndex(i));
            }

            TreeContainer tableTreeTest = new TreeContainer();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableTreeTest.GetCreationString(), tableTreeTest.GetTableName());
            indexAnzahl = tableTreeTest.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableTreeTest.GetIndexStringByIndex(i), tableTreeTest.GetIndexNameByIndex(i));
            }

            TreeNodes tableTreeNode = new TreeNodes();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableTreeNode.GetCreationString(), tableTreeNode.GetTableName());
            indexAnzahl = tableTreeNode.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableTreeNode.GetIndexStringByIndex(i), tableTreeNode.GetIndexNameByIndex(i));
            }

            ProfilTree tableProfilTree = new ProfilTree();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableProfilTree.GetCreationString(), tableProfilTree.GetTableName());
            indexAnzahl = tableProfilTree.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableProfilTree.GetIndexStringByIndex(i), tableProfilTree.GetIndexNameByIndex(i));
            }

            // These are the same template and calibration tables that upgrade steps 2 and 6
            // create. A fresh database gets them directly and starts at the current version
            // without running any upgrade step.
            bSuccess &= CreateTemplateTables(sqlTrans);

            bSuccess &= CreateCalibrationTable(sqlTrans);

            // The stamp is written in the same transaction as the tables, so a rollback removes it
            // too, and the next version check still reads the old value.
            bSuccess &= SetNewDbVersion(sqlTrans, "Initial creation", DbServiceConstants.CurrentDbVersion);

            // Only a transaction this method opened itself is closed here; a transaction supplied
            // by the caller stays open.
            if (bCloseTransaction)
            {
                if (bSuccess)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            string sMsg = string.Format("Update result = {0}", bSuccess ? "True" : "False");
            LoggerService.Instance.LogMessage(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, sMsg);

            return bSuccess;
        }

        /// <summary>
        /// Uses the same id rule as CreateMissingTables. An id of 0 opens a temporary transaction
        /// that is committed right after the read. An id that maps to no transaction yields version
        /// 0.
        /// </summary>
        private int GetCurrentDbVersion(int nTransActionId)
        {
            bool bCloseTransaction = false;
            if (nTransActionId == 0)        // no transaction obj submitted
            {
                nTransActionId = GetNewTransactionId();
                bCloseTransaction = true;
            }
            int nVersion = 0;
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                nVersion = GetCurrentDbVersion(sqlTrans);
            }
            if (bCloseTransaction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }
            return nVersion;
        }
        #endregion

        #region public database functions
        /// <summary>
        /// Returns true when the installed version is below DbServiceConstants.CurrentDbVersion.
        /// When the two are equal, or the installed one is higher, no update is needed, so the
        /// automatic script imports run right away. Otherwise they wait until
        /// ProceedDatabaseUpdates finishes successfully, so scripts never run against an older
        /// schema.
        /// </summary>
        public bool CheckAvailableDatabaseUpdates()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            _logger.WriteMessage("Info", string.Format("Required version: {0}", DbServiceConstants.CurrentDbVersion));
            // Passing 0 makes the read run in its own short transaction.
            int installedDbVersion = GetCurrentDbVersion(0);
            _logger.WriteMessage("Info", string.Format("Installed version: {0}", installedDbVersion));
            bool bUpdateRequired = installedDbVersion < DbServiceConstants.CurrentDbVersion;
            if (!bUpdateRequired)
            {
                //NVMK3-3753
                HandleAutomaticScriptImports();
            }
            return bUpdateRequired;
        }
        /// <summary>
        /// Returns true without changes when the installed version is at least the required one,
        /// including a database newer than this code expects. Otherwise it runs the upgrade chain
        /// starting from the installed version, and it runs the automatic script imports only when
        /// the whole chain reports success.
        /// </summary>
        public bool ProceedDatabaseUpdates()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            int installedDbVersion = GetCurrentDbVersion(0);
            _logger.WriteMessage("Info", string.Format("Required version: {0}", DbServiceConstants.CurrentDbVersion));
            _logger.WriteMessage("Info", string.Format("Installed version: {0}", installedDbVersion));
            if (installedDbVersion >= DbServiceConstants.CurrentDbVersion)
            {
                _logger.WriteMessage("Info", string.Format("No database updates required"));
                return true;    // nothing to do    
            }
            _logger.WriteMessage("Info", string.Format("Start database update"));
            // Each step commits on its own, so steps that succeeded stay committed even when a
            // later one fails. The stored version then reflects the last step that committed.
            bool bSuccess = DoDatabaseModifications(installedDbVersion);
            if (bSuccess)
            {
                _logger.WriteMessage("Info", "Database successfully updated");
                HandleAutomaticScriptImports();
                return true;
            }
            LoggerService.Instance.LogMethodError(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, "Database update failed");
            return false;   
        }
        /// <summary>
        /// The switch enters at the case matching the installed version, and each case jumps to the
        /// next with goto, so every later step runs in order. For example, installed version 6 runs
        /// the steps to 7, 8 and 9. A failed step does not stop the chain; later steps still run in
        /// their own transactions, and the combined result is false. Version 0, 9 or any other
        /// unmatched value goes to default and returns true with nothing run.
        /// </summary>
        private bool DoDatabaseModifications(int version)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            bool bSuccess = true;
            switch (version)
            {
                case 1:
                    bSuccess &= UpdateDatabaseToVersionDbVersion2();
                    goto case 2;
                case 2:
                    bSuccess &= UpdateDatabaseToVersionDbVersion3();
                    goto case 3;
                case 3:
                    bSuccess &= UpdateDatabaseToVersionDbVersion4();
                    goto case 4;
                case 4:
                    bSuccess &= UpdateDatabaseToVersionDbVersion5();
                    goto case 5;
                case 5:
                    bSuccess &= UpdateDatabaseToVersionDbVersion6();
                    goto case 6;
                case 6:
                    bSuccess &= UpdateDatabaseToVersionDbVersion7();
                    goto case 7;
                case 7:
                    bSuccess &= UpdateDatabaseToVersionDbVersion8();
                    goto case 8;
                case 8:
                    bSuccess &= UpdateDatabaseToVersionDbVersion9();
                    goto default;
                default:
                    break;
            }
            return bSuccess;
        }
        /// <summary>
        /// Each step method follows one pattern: open a fresh transaction, run that step's
        /// statements, then commit only if all of them and the version stamp succeed, otherwise
        /// roll back. The number passed to the table helpers (here 1) is the version being left,
        /// and the table classes return the SQL for that transition. A null transaction logs the
        /// failure and returns false.
        /// </summary>
        private bool UpdateDatabaseToVersionDbVersion2()
        {
            bool bSuccess = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                // For the same table, the alter statement runs before the update statement, so the
                // update works on the altered structure within the same transaction.
                bSuccess &= ModifyPlacerPositionTable(sqlTrans, 1);
                bSuccess &= UpdatePlacerPositionTable(sqlTrans, 1);
                bSuccess &= ModifySolderProfilTable(sqlTrans, 1);
                bSuccess &= UpdateSolderProfilTable(sqlTrans, 1);
                bSuccess &= CreateTemplateTables(sqlTrans);
                // && short-circuits, so SetNewDbVersion is called only after all statements
                // succeeded, and a failed step never writes a stamp.
                if (bSuccess && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(2), 2))
                {
                    CommitAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateSuccess(2);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateFail(2);
                }
            }
            else
            {
                LoggerService.Instance.LogDatabaseUpdateFail(2);
                return false;
            }
            return bSuccess;
        }
        /// <summary>
        /// Step to version 3: only the solder-profile template table is altered, using the
        /// statements keyed by version 2.
        /// </summary>
        private bool UpdateDatabaseToVersionDbVersion3()
        {
            bool bSuccess = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                bSuccess &= ModifySolderProfilTemplateTable(sqlTrans, 2);
                if (bSuccess && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(3), 3))
                {
                    CommitAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateSuccess(3);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateFail(3);
                }
            }
            else
            {
                LoggerService.Instance.LogDatabaseUpdateFail(3);
                return false;
            }
            return bSuccess;
        }
        /// <summary>
        /// Step to version 4: the user table is altered and then its data updated, both keyed by
        /// version 3.
        /// </summary>
        private bool UpdateDatabaseToVersionDbVersion4()
        {
            bool bSuccess = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                bSuccess &= ModifyUserTable(sqlTrans, 3);
                bSuccess &= UpdateUserTable(sqlTrans, 3);
                if (bSuccess && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(4), 4))
                {
                    CommitAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateSuccess(4);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateFail(4);
                }
            }
            else
            {
                LoggerService.Instance.LogDatabaseUpdateFail(4);
                return false;
            }
            return bSuccess;
        }
        /// <summary>
        /// Step to version 5: a data update of the solder-profile table keyed by version 4, with no
        /// alter statement.
        /// </summary>
        private bool UpdateDatabaseToVersionDbVersion5()
        {
            bool bSuccess = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                bSuccess &= UpdateSolderProfilTable(sqlTrans, 4);
                if (bSuccess && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(5), 5))
                {
                    CommitAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateSuccess(5);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateFail(5);
                }
            }
            else
            {
                LoggerService.Instance.LogDatabaseUpdateFail(5);
                return false;
            }
            return bSuccess;
        }
        /// <summary>
        /// Step to version 6: creates the calibration table from its full creation string, so no
        /// version key is involved.
        /// </summary>
        private bool UpdateDatabaseToVersionDbVersion6()
        {
            bool bSuccess = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                bSuccess &= CreateCalibrationTable(sqlTrans);
                if (bSuccess && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(6), 6))
                {
                    CommitAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateSuccess(6);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateFail(6);
                }
            }
            else
            {
                LoggerService.Instance.LogDatabaseUpdateFail(6);
                return false;
            }
            return bSuccess;
        }
        /// <summary>
        /// Step to version 7: alters the solder-profile, document and solder-profile template
        /// tables. It then fills missing GUIDs in the same three tables within the same
        /// transaction, after the alters.
        /// </summary>
        private bool UpdateDatabaseToVersionDbVersion7()
        {
            bool bSuccess = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                bSuccess &= ModifySolderProfilTable(sqlTrans, 6);
                bSuccess &= ModifyDocumentTable(sqlTrans, 6);
                bSuccess &= ModifySolderProfilTemplateTable(sqlTrans, 6);
                bSuccess &= CreateMissingGuids(sqlTrans);
                if (bSuccess && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(7), 7))
                {
                    CommitAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateSuccess(7);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateFail(7);
                }
            }
            else
            {
                LoggerService.Instance.LogDatabaseUpdateFail(7);
                return false;
            }
            return bSuccess;
        }
        /// <summary>
        /// Step to version 8: the template table's column is renamed before that table's version-7
        /// alter statement runs. The placer-position table and its template each get an alter
        /// followed by an update.
        /// </summary>
        private bool UpdateDatabaseToVersionDbVersion8()
        {
            bool bSuccess = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                bSuccess &= ModifySolderProfilTable(sqlTrans, 7);
                bSuccess &= RenameSolderProfilTemplateTableColums(sqlTrans, 7);
                bSuccess &= ModifySolderProfilTemplateTable(sqlTrans, 7);
                bSuccess &= ModifyPlacerPositionTable(sqlTrans, 7);
                bSuccess &= UpdatePlacerPositionTable(sqlTrans, 7);
                bSuccess &= ModifyPlacerPositionTemplateTable(sqlTrans, 7);
                bSuccess &= UpdatePlacerPositionTemplateTable(sqlTrans, 7);
                if (bSuccess && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(8), 8))
                {
                    CommitAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateSuccess(8);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateFail(8);
                }
            }
            else
            {
                LoggerService.Instance.LogDatabaseUpdateFail(8);
                return false;
            }
            return bSuccess;
        }
        /// <summary>
        /// Step to version 9: alters both solder-profile tables, then rewrites their values through
        /// UpdateTableValuesForNewAutomation in the same transaction.
        /// </summary>
        private bool UpdateDatabaseToVersionDbVersion9()
        {
            bool bSuccess = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                bSuccess &= ModifySolderProfilTable(sqlTrans, 8);
                bSuccess &= ModifySolderProfilTemplateTable(sqlTrans, 8);
                bSuccess &= UpdateSolderProfilsForNewAutomation(sqlTrans);
                if (bSuccess && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(9), 9))
                {
                    CommitAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateSuccess(9);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                    LoggerService.Instance.LogDatabaseUpdateFail(9);
                }
            }
            else
            {
                LoggerService.Instance.LogDatabaseUpdateFail(9);
                return false;
            }
            return bSuccess;
        }
        #region Table modifications
        /// <summary>
        /// Fetches the structural change for a given version from a static method on the table
        /// class. A null or empty string means the table has no change at that version and counts
        /// as success, so a table class only supplies strings for the versions where it changes.
        /// </summary>
        private bool ModifyPlacerPositionTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = PlacerPositionTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }

        /// <summary>
        /// Same rule as the alter helpers, but for data-changing statements; an empty string is a
        /// successful no-op.
        /// </summary>
        private bool UpdatePlacerPositionTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = PlacerPositionTable.GetTableUpdateString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }
        /// <summary>
        /// The template and user-table variants below repeat the alter/update lookup against their
        /// own table classes.
        /// </summary>
        private bool ModifyPlacerPositionTemplateTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = PlacerPositionTemplateTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }
        private bool UpdatePlacerPositionTemplateTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = PlacerPositionTemplateTable.GetTableUpdateString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }
        private bool ModifyUserTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = UserTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }
        private bool UpdateUserTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = UserTable.GetTableUpdateString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }
        private bool ModifySolderProfilTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = SolderProfilTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }
        private bool UpdateSolderProfilTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = SolderProfilTable.GetTableUpdateString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }
        private bool ModifySolderProfilTemplateTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = SolderProfilTemplateTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }
        private bool ModifyDocumentTable(SqlTransaction sqlTrans, int version)
        {
            string sCommand = DocumentTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(sCommand))
            {
                return true;
            }
            return _helper.ExecuteDatabaseStatement(sqlTrans, sCommand);
        }
        /// <summary>
        /// Only version 7 has a rename. Any other version leaves bSuccess false, so the calling
        /// step would roll back.
        /// </summary>
        private bool RenameSolderProfilTemplateTableColums(SqlTransaction sqlTrans, int version)
        {
            bool bSuccess = false;
            SolderProfilTemplateTable table = new SolderProfilTemplateTable();
            switch (version)
            {
                case 7: //NVMK3-3434
                    // Renames column "C026" to "C100" on the table whose name the template table
                    // class reports.
                    bSuccess = _helper.RenameColumn(sqlTrans, table.GetTableName(), "C026", "C100");
                    break;
            }
            return bSuccess;
        }
        #endregion

        #region Databse misc contents issues
        /// <summary>
        /// Fills missing GUIDs in the solder-profile, document and solder-profile template tables
        /// inside the caller's transaction. All three calls run even if an earlier one fails, and
        /// nothing is committed here.
        /// </summary>
        private bool CreateMissingGuids(SqlTransaction sqlTrans)
        {
            SolderProfilTable profiles = new SolderProfilTable();
            DocumentTable documents = new DocumentTable();
            SolderProfilTemplateTable profilestemplate = new SolderProfilTemplateTable();
            bool bSuccess = profiles.GenerateMissingGuids(sqlTrans);
            bSuccess &= documents.GenerateMissingGuids(sqlTrans);
            bSuccess &= profilestemplate.GenerateMissingGuids(sqlTrans);
            return bSuccess;
        }
        /// <summary>
        /// Rewrites values in both solder-profile tables inside the caller's transaction. Both
        /// calls always run, and the result is false if either fails.
        /// </summary>
        private bool UpdateSolderProfilsForNewAutomation(SqlTransaction sqlTrans)
        {
            SolderProfilTable profiles = new SolderProfilTable();
            SolderProfilTemplateTable profilestemplate = new SolderProfilTemplateTable();
            bool bSuccess = profiles.UpdateTableValuesForNewAutomation(sqlTrans);
            bSuccess &= profilestemplate.UpdateTableValuesForNewAutomation(sqlTrans);
            return bSuccess;
        }
        #endregion

        /// <summary>
        /// Public entry that creates only the three template tables in its own transaction. It
        /// commits when all creations succeed and rolls back otherwise.
        /// </summary>
        public bool CreateTemplateTablesTestEntry()
        {
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans == null)
            {
                return false;
            }
            bool bSuccess = CreateTemplateTables(sqlTrans);
            if (bSuccess)
            {
                CommitAndCloseTransaction(sqlTrans);
            }
            else
            {
                RollbackAndCloseTransaction(sqlTrans);
            }
            return bSuccess;
        }
        /// <summary>
        /// Shared by CreateMissingTables and the step to version 2. It creates the heater-config,
        /// placer-position and solder-profile template tables with their indexes in the caller's
        /// transaction and neither commits nor rolls back.
        /// </summary>
        private bool CreateTemplateTables(SqlTransaction sqlTrans)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            bool bSuccess = true;
            HeaterConfigTemplateTable tableHeaterConfigTemplate = new HeaterConfigTemplateTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableHeaterConfigTemplate.GetCreationString(), tableHeaterConfigTemplate.GetTableName());
            int indexAnzahl = tableHeaterConfigTemplate.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableHeaterConfigTemplate.GetIndexStringByIndex(i), tableHeaterConfigTemplate.GetIndexNameByIndex(i));
            }

            PlacerPositionTemplateTable tablePlacerPositionTemplate = new PlacerPositionTemplateTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tablePlacerPositionTemplate.GetCreationString(), tablePlacerPositionTemplate.GetTableName());
            indexAnzahl = tablePlacerPositionTemplate.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tablePlacerPositionTemplate.GetIndexStringByIndex(i), tablePlacerPositionTemplate.GetIndexNameByIndex(i));
            }

            SolderProfilTemplateTable tableProfilTemplate = new SolderProfilTemplateTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, tableProfilTemplate.GetCreationString(), tableProfilTemplate.GetTableName());
            indexAnzahl = tableProfilTemplate.GetIndexCount();
            for (int i = 1; i <= indexAnzahl; i++)    // begin with 1 (see table class)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, tableProfilTemplate.GetIndexStringByIndex(i), tableProfilTemplate.GetIndexNameByIndex(i));
            }

            return bSuccess;
        }

        /// <summary>
        /// Creates the calibration table and its indexes 1 through GetIndexCount in the caller's
        /// transaction. It is used both for initial creation and for the step to version 6.
        /// </summary>
        private bool CreateCalibrationTable(SqlTransaction sqlTrans)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            bool bSuccess = true;
            var table = new CalibrationTable();
            bSuccess &= _helper.CreateDestTable(sqlTrans, table.GetCreationString(), table.GetTableName());
            var indexcount = table.GetIndexCount();
            for (int i = 1; i <= indexcount; i++)
            {
                bSuccess &= _helper.CreateTableIndexByStatement(sqlTrans, table.GetIndexStringByIndex(i), table.GetIndexNameByIndex(i));
            }
            return bSuccess;
        }
       
        /// <summary>
        /// Script file names imported after every successful version check or upgrade. Each file is
        /// deleted only after its import succeeds, so a failed import leaves the file in place and
        /// is tried again on the next run.
        /// </summary>
        private readonly List<string> _autoscripts = new List<string>()
            {
                "ProfilTemplates.scr"       // NVMK3-3753
            };
        /// <summary>
        /// Maps the language name passed to HandleDefaultProfilImports to a script file name.
        /// Lookup uses exact, case-sensitive string equality.
        /// </summary>
        private readonly Dictionary<string, string> _langscripts = new Dictionary<string, string>()
            {
                {"Deutsch","DefaultProfils_de.scr"},
                {"English","DefaultProfils_de.scr"},
            };
        /// <summary>
        /// Both helpers come from singleton services when the instance is constructed; field
        /// initializers run before any constructor body.
        /// </summary>
        private readonly LogWriter _logger = LoggerService.Instance.GetLogger();
        private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();
        /// <summary>
        /// Set only by Initialize; while it is null, version reads return 0 and version stamps
        /// fail.
        /// </summary>
        private VersionTable _tableVersionen;

        /// <summary>
        /// Imports default profiles only when the profile table is empty. It checks the value from
        /// GetStdMaxIncrement for column C000 of T_PRO_Profil, and any value above 0 ends the call
        /// with true. Otherwise it imports the script mapped to the language and keeps the file for
        /// later use. An unknown language imports nothing, and a failed import is only logged; both
        /// cases still return true. It returns false only when the read transaction cannot be
        /// opened.
        /// </summary>
        public bool HandleDefaultProfilImports(string language)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            _logger.WriteMessage("Info", string.Format("Language={0}", language));
            SqlTransaction sqlTrans = StartReadOnlyTransaction();
            if (sqlTrans == null)
            {
                return false;
            }
            int stdmax = _helper.GetStdMaxIncrement(sqlTrans, "T_PRO_Profil", "C000");
            // The read-only transaction is closed before the import, because StartDataImport opens
            // its own write transaction.
            CommitAndCloseTransaction(sqlTrans);
            if (stdmax > 0)     // records available, no need to import
            {
                return true;
            }
            // Dictionary keys are unique, so at most one entry matches and at most one script is
            // imported.
            foreach (var pair in _langscripts)
            {
                if (pair.Key == language)
                {
                    ProceedAutoScriptImport(pair.Value, false);     // do not delete the files
                }
            }
            return true;
        }
        /// <summary>
        /// Returns nothing; the success or failure of each script is only written to the log.
        /// </summary>
        private void HandleAutomaticScriptImports()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            foreach (var script in _autoscripts)
            {
                ProceedAutoScriptImport(script, true);      // delete the files
            }
        }
        /// <summary>
        /// A missing file is normal and only logged. The file is deleted only when deletefile is
        /// true and the import succeeded.
        /// </summary>
        private void ProceedAutoScriptImport(string script, bool deletefile)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            _logger.WriteMessage("Info", string.Format("Script name: {0}", script));
            // The path is the program-data folder, then a fixed relative folder, then the script
            // name; for "ProfilTemplates.scr" it ends in that file name under the fixed folder.
            var fullname = Path.Combine(SpecialFolder.GetProgramDataFolder(), string.Format("{0}{1}", "PRIDANEX GmbH\\HRControl\\", script));
            if (File.Exists(fullname))      // execute import
            {
                if (StartDataImport(fullname))
                {
                    if (deletefile)
                    {
                        FileUtil.DeleteFile(fullname);
                    }
                    _logger.WriteMessage("Info", string.Format("Script: {0} import successful", fullname));
                }
                else
                {
                    _logger.WriteMessage("Error", string.Format("Script: {0} import failed", fullname));
                }
            }
            else
            {
                _logger.WriteMessage("Info", string.Format("File: {0} not found, nothing to do", fullname));
            }
        }
        /// <summary>
        /// Reads the whole file and splits it into batches with Regex.Split on the pattern "GO",
        /// which cuts the text at every occurrence of those two capital letters. It removes CRLF
        /// pairs from each batch, skips blank batches and runs the rest in one transaction. Every
        /// batch runs even after one fails, and any failure rolls back the whole import. An empty
        /// or unreadable file returns false before a transaction is opened.
        /// </summary>
        public bool StartDataImport(string filename)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            _logger.WriteMessage("Info", string.Format("Start import script: {0}", filename));
            string content = FileUtil.GetFileContentAsString(filename);
            if (string.IsNullOrEmpty(content))
            {
                _logger.WriteMessage("Error", string.Format("script content is not valid"));
                _logger.WriteMessage("Error", string.Format("import canceled"));
                return false;
            }
            string[] result = System.Text.RegularExpressions.Regex.Split(content, "GO");
            if (result.Length == 0)
            {
                return false;
            }
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans == null)
            {
                return false;
            }
            bool bSuccess = true;
            foreach (string section in result)
            {
                // remove \n
                string sectionContent = section.Replace("\r\n", "");
                // A batch that is empty or only whitespace after CRLF removal, such as the text
                // after a final "GO", is skipped.
                if (sectionContent.Trim() != string.Empty)
                {
                    // An exception from the helper marks the import as failed, and the loop
                    // continues with the remaining batches in the same transaction, which is
                    // rolled back at the end.
                    try
                    {
                        bSuccess &= _helper.ExecuteDatabaseStatement(sqlTrans, sectionContent);
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                        bSuccess = false;
                    }
                }
            }
            if (bSuccess)
            {
                // GUID generation runs in the same transaction before the commit, so imported rows
                // get their GUIDs in the same commit. Its result does not change bSuccess or the
                // return value.
                CreateMissingGuids(sqlTrans);
                CommitAndCloseTransaction(sqlTrans);
                _logger.WriteMessage("Info", string.Format("Import finished with success"));
            }
            else
            {
                RollbackAndCloseTransaction(sqlTrans);
                _logger.WriteMessage("Error", "Import failed, proceed rollback");
            }
            return bSuccess;
        }
        #endregion
    }
}
