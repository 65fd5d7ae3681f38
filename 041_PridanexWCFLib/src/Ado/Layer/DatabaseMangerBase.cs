namespace Pridanex.WCF.Lib.Ado.Layer
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using GarneVo.Basic;
    using Pridanex.WCF.Lib.Ado.Tabels;
    using Pridanex.WCF.Lib.Constants;
    using Pridanex.WCF.Lib.Services;
    using Pridanex.WCF.Lib.Interfaces;

    /// <summary>
    /// Creates the schema, raises it one version per transaction and imports profile scripts. Each
    /// update step writes its version row inside its own transaction, so a step that rolls back
    /// leaves the version row it found.
    /// </summary>
    public class DatabaseMangerBase : TransactionBase, IDatabaseManagerInterface
    {
        /// <summary>
        /// Scripts imported on every version check that finds the schema current. Each file is
        /// deleted after a successful import, so it runs once. A missing file is skipped.
        /// </summary>
        private readonly List<string> _autoscripts = new List<string>{"ProfilTemplates.scr"};
        /// <summary>
        /// Default profile scripts, chosen by exact, case-sensitive match of the caller's language
        /// string. No match imports nothing.
        /// </summary>
        private readonly Dictionary<string, string> _langscripts = new Dictionary<string, string>()
            {
                {"Deutsch", "DefaultProfils_de.scr"},
                {"English", "DefaultProfils_de.scr"}
            };

        /// <summary>
        /// Database table version
        /// </summary>
        private VersionTable _tableVersionen = null;

        /// <summary>
        /// "new" hides the base Initialize rather than overriding it. Only a call made through this
        /// type creates the version table. Without it, version reads give 0 and version writes give
        /// false.
        /// </summary>
        protected new void Initialize(string sConnectionString)
        {
            // version
                _tableVersionen = new VersionTable();

            // call parent
            base.Initialize(sConnectionString);
        }

        /// <summary>
        /// Returns the current database version
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <returns></returns>
        private int GetCurrentDbVersion(SqlTransaction sqlTrans)
        {
            // Without a version table the database counts as version 0, which
            // DoDatabaseModifications maps to no update step.
            if (_tableVersionen == null)
                return 0;

            return _tableVersionen.GetCurrentDbVersion(sqlTrans);
        }

        /// <summary>
        /// Set the new database version in Version table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="sDescription">Description for version</param>
        /// <param name="nNewVersion">New database version</param>
        /// <returns>True if no errors</returns>
        private bool SetNewDbVersion(SqlTransaction sqlTrans, string sDescription, int nNewVersion)
        {
            // Returning false makes every update step roll back, because each step commits only
            // after its version write succeeds.
            if (_tableVersionen == null)
                return false;

            return _tableVersionen.SetNewDbVersion(sqlTrans, sDescription, nNewVersion);
        }
        
        /// <summary>
        /// Delivers a flag if all tables were created  or not 
        /// </summary>
        /// <param name="nTransActionId">Transaction Id to use</param>
        /// <returns>True if all tables are created</returns>
        protected bool CreateMissingTables(int nTransActionId)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            bool bMustCommitlocal = false;
            // An id of 0 means the caller has no transaction. A new one is opened and this method
            // commits or rolls it back. With a nonzero id the caller owns commit and rollback, and
            // only the result is reported.
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bMustCommitlocal = true;
            }

            // get transaction
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans == null)
                return false;

            // HeaterConfig
            HeaterConfigTable tableHeaterConfig = new HeaterConfigTable();
            // Results are combined with &=, so every remaining table and index is still attempted
            // after a failure, and the total is false if any one failed. Index numbers run from 1
            // to GetIndexCount(), and a count of 0 creates no index.
            bool bSuccess = CreateDestTable(sqlTrans, tableHeaterConfig.GetCreationString(), tableHeaterConfig.GetTableName());
            int nCount = tableHeaterConfig.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableHeaterConfig.GetIndexStringByIndex(i), tableHeaterConfig.GetIndexNameByIndex(i));

            // Documents
            DocumentTable tableDocument = new DocumentTable();
            bSuccess &= CreateDestTable(sqlTrans, tableDocument.GetCreationString(), tableDocument.GetTableName());
            nCount = tableDocument.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableDocument.GetIndexStringByIndex(i), tableDocument.GetIndexNameByIndex(i));

            // Placerposition
            PlacerPositionTable tablePlacerPosition = new PlacerPositionTable();
            bSuccess &= CreateDestTable(sqlTrans, tablePlacerPosition.GetCreationString(), tablePlacerPosition.GetTableName());
            nCount = tablePlacerPosition.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tablePlacerPosition.GetIndexStringByIndex(i), tablePlacerPosition.GetIndexNameByIndex(i));
            
            // Profile archive
            ProfilArchivTable tableProfilArchiv = new ProfilArchivTable();
            bSuccess &= CreateDestTable(sqlTrans, tableProfilArchiv.GetCreationString(), tableProfilArchiv.GetTableName());
            // The profile archive table and its indexes follow the same pattern as the other
            // tables.
            nCount = tableProfilArchiv.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableProfilArchiv.GetIndexStringByIndex(i), tableProfilArchiv.GetIndexNameByIndex(i));

            // Solder Profil
            SolderProfilTable tableProfil = new SolderProfilTable();
            bSuccess &= CreateDestTable(sqlTrans, tableProfil.GetCreationString(), tableProfil.GetTableName());
            nCount = tableProfil.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableProfil.GetIndexStringByIndex(i), tableProfil.GetIndexNameByIndex(i));

            // User
            UserTable tableUser = new UserTable();
            bSuccess &= CreateDestTable(sqlTrans, tableUser.GetCreationString(), tableUser.GetTableName());
            nCount = tableUser.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableUser.GetIndexStringByIndex(i), tableUser.GetIndexNameByIndex(i));

            // Settings
            SettingsTable tableSettings = new SettingsTable();
            bSuccess &= CreateDestTable(sqlTrans, tableSettings.GetCreationString(), tableSettings.GetTableName());
            nCount = tableSettings.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableSettings.GetIndexStringByIndex(i), tableSettings.GetIndexNameByIndex(i));
            
            // Versions
            VersionTable tableVersion = new VersionTable();
            // The version table is created in the same transaction as the version row written at
            // the end, so both commit or roll back together.
            bSuccess &= CreateDestTable(sqlTrans, tableVersion.GetCreationString(), tableVersion.GetTableName());
            nCount = tableVersion.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableVersion.GetIndexStringByIndex(i), tableVersion.GetIndexNameByIndex(i));

            // Tree Container
            TreeContainer tableTreeContainer = new TreeContainer();
            bSuccess &= CreateDestTable(sqlTrans, tableTreeContainer.GetCreationString(), tableTreeContainer.GetTableName());
            nCount = tableTreeContainer.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableTreeContainer.GetIndexStringByIndex(i), tableTreeContainer.GetIndexNameByIndex(i));

            // Tree Node
            TreeNodes tableTreeNodes = new TreeNodes();
            bSuccess &= CreateDestTable(sqlTrans, tableTreeNodes.GetCreationString(), tableTreeNodes.GetTableName());
            nCount = tableTreeNodes.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableTreeNodes.GetIndexStringByIndex(i), tableTreeNodes.GetIndexNameByIndex(i));
            
            // Trees
            ProfilTree tableTrees = new ProfilTree();
            // The profile tree table and its indexes follow the same pattern as the other tables.
            bSuccess &= CreateDestTable(sqlTrans, tableTrees.GetCreationString(), tableTrees.GetTableName());
            nCount = tableTrees.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableTrees.GetIndexStringByIndex(i), tableTrees.GetIndexNameByIndex(i));

            // create templates
            bSuccess &= CreateTemplateTables(sqlTrans);

            // calibration values
            bSuccess &= CreateCalibrationTable(sqlTrans);

            // set current version
            bSuccess &= SetNewDbVersion(sqlTrans, "Initial creation", DbServiceConstants.CurrentDbVersion);

            // The version row is written as CurrentDbVersion, so a database created here never
            // runs an update step. The creation strings and the template and calibration tables
            // must therefore already match the latest schema.
            if (bMustCommitlocal)
            {
                if (bSuccess)
                    CommitAndCloseTransactionId(nTransActionId);
                else
                    RollbackAndCloseTransactionId(nTransActionId);
            }

            // Logs the combined result, whether or not this method owned the transaction.
            string stempMessage = string.Format(@"Update result = {0}", bSuccess ? "True" : "False");
            LoggerService.Instance.LogMessage(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, stempMessage);

            return bSuccess;
        }

        /// <summary>
        /// Returns the current database version
        /// </summary>
        /// <param name="nTransActionId">Transaction Id to use</param>
        /// <returns></returns>
        private int GetCurrentDbVersion(int nTransActionId)
        {
            // An id of 0 opens a private transaction that is committed right after the read. The
            // result is 0 when no transaction is found for the id.
            bool bMustCommitlocal = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bMustCommitlocal = true;
            }

            int nCurrentVersion = 0;

            // get transaction
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
                nCurrentVersion = GetCurrentDbVersion(sqlTrans);
                
            if (bMustCommitlocal)
                CommitAndCloseTransactionId(nTransActionId);

            return nCurrentVersion;
        }

        /// <summary>
        /// Checks if a database update is necessary
        /// </summary>
        /// <returns>True if a database update is necessary</returns>
        public bool CheckAvailableDatabaseUpdates()
        {
            // The result is true when an update is pending. When the schema is already current,
            // the automatic imports also run here.
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            // required version
            LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Required version: {0}", DbServiceConstants.CurrentDbVersion));

            // current version
            int nCurrentVersion = GetCurrentDbVersion(0);
            LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Installed version: {0}", nCurrentVersion));

            // works only if version is identical
            bool bModificationRequired = nCurrentVersion < DbServiceConstants.CurrentDbVersion;
            // A database at or above the required version counts as current, and the automatic
            // scripts are imported at once. While an update is pending, imports wait until
            // ProceedDatabaseUpdates has applied the steps.
            if (!bModificationRequired)
                HandleAutomaticScriptImports();

            return bModificationRequired;
        }

        /// <summary>
        /// Proceeds the database updates
        /// </summary>
        /// <returns>True if a database update is successful</returns>
        public bool ProceedDatabaseUpdates()
        {
            // Reads the installed version and applies the pending steps. The result is true
            // without changes when nothing is pending.
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            // current version
            int nCurrentVersion = GetCurrentDbVersion(0);
			
            // required version
            LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Required version: {0}", DbServiceConstants.CurrentDbVersion));

            // current version
            LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Installed version: {0}", nCurrentVersion));

            // Equal or higher means nothing to do, so a database already written at a newer
            // version is left untouched.
            if (nCurrentVersion >= DbServiceConstants.CurrentDbVersion)
            {
                LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("No database updates required"));
                return true;
            }

            LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Start database update"));

            // do the modifications
            if (DoDatabaseModifications(nCurrentVersion))
            {
                // works only if version is identical
                LoggerService.Instance.GetLogger().WriteMessage("Info", "Database successfully updated");

                // Automatic imports run only after all steps succeeded, so scripts never meet an
                // older schema through this path.
                HandleAutomaticScriptImports();

                return true;
            }

            // Steps committed before the failure are not undone here.
            LoggerService.Instance.LogMethodError(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, "Database update failed");

            return false;
        }

        /// <summary>
        /// does all the database modifications based on the current database version
        /// </summary>
        /// <param name="version">Current database version</param>
        /// <returns>True if a database update is successful</returns>
        private bool DoDatabaseModifications(int version)
        {
            // The switch falls through with goto case, so entering at the installed version runs
            // every later step in ascending order. Example: version 5 runs the steps to 6, 7, 8
            // and 9, in that order. Version 0, version 9 and any higher version match no case and
            // return true without changes. A new step needs a new case, and case 8 must then chain
            // to it instead of breaking.
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            bool returnvalue = true;

            // collect the different modifications
            switch (version)
            {
                case 1:
                    // Results are combined with &=, so a failed step does not stop the later ones.
                    // Each step still opens, commits or rolls back its own transaction.
                    returnvalue &= UpdateDatabaseToVersionDbVersion2();
                    goto case 2;

                case 2:
                    returnvalue &= UpdateDatabaseToVersionDbVersion3();
                    goto case 3;

                case 3:
                    returnvalue &= UpdateDatabaseToVersionDbVersion4();
                    goto case 4;

                case 4:
                    returnvalue &= UpdateDatabaseToVersionDbVersion5();
                    goto case 5;

                case 5:
                    returnvalue &= UpdateDatabaseToVersionDbVersion6();
                    goto case 6;

                case 6:
                    returnvalue &= UpdateDatabaseToVersionDbVersion7();
                    goto case 7;

                case 7:
                    returnvalue &= UpdateDatabaseToVersionDbVersion8();
                    goto case 8;

                case 8:
                    returnvalue &= UpdateDatabaseToVersionDbVersion9();
                    break;

                default:
                    break;
            }

            return returnvalue;
        }

        /// <summary>
        /// One transaction holds the schema changes, data updates and version row together. A
        /// failure rolls all of them back and leaves the version at 1. The table helpers receive
        /// the version being left (1 here), not the target.
        /// </summary>
        private bool UpdateDatabaseToVersionDbVersion2()
        {
            // start transaction since we need at least one modification
            
            bool returnvalue = true;
            // Without a transaction nothing is written, the step is logged as failed and false is
            // returned.
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                returnvalue &= ModifyPlacerPositionTable(sqlTrans, 1);
                returnvalue &= UpdatePlacerPositionTable(sqlTrans, 1);
                returnvalue &= ModifySolderProfilTable(sqlTrans, 1);
                returnvalue &= UpdateSolderProfilTable(sqlTrans, 1);

                // create templates (new in version 2)
                returnvalue &= CreateTemplateTables(sqlTrans);

                // update database
                if (returnvalue && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(2), 2))
                {
                    // The commit happens only when every statement and the version write
                    // succeeded.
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
            
            return returnvalue;
        }


        /// <summary>
        /// Does the modification to the description in the solder profil template table
        /// </summary>
        /// <returns>True if a database update is successful</returns>
        private bool UpdateDatabaseToVersionDbVersion3()
        {
            // start transaction since we need at least one modification
            bool returnvalue = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                // The helpers receive the version being left (2 here).
                returnvalue &= ModifySolderProfilTemplateTable(sqlTrans, 2);

                // update database
                if (returnvalue && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(3), 3))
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
            return returnvalue;
        }


        /// <summary>
        /// Does the modification and data update of the user table
        /// </summary>
        /// <returns>True if a database update is successful</returns>
        private bool UpdateDatabaseToVersionDbVersion4()
        {
            // start transaction since we need at least one modification
            bool returnvalue = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                // The alter and the data update of the user table run in this order, inside one
                // transaction, with 3 as the version being left.
                returnvalue &= ModifyUserTable(sqlTrans, 3);
                returnvalue &= UpdateUserTable(sqlTrans, 3);

                // update database
                if (returnvalue && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(4), 4))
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
            return returnvalue;
        }


        /// <summary>
        /// Does the data update in the solder profil table
        /// </summary>
        /// <returns>True if a database update is successful</returns>
        private bool UpdateDatabaseToVersionDbVersion5()
        {
            // start transaction since we need at least one modification
            bool returnvalue = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                returnvalue &= UpdateSolderProfilTable(sqlTrans, 4);

                // update database
                if (returnvalue && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(5), 5))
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

            return returnvalue;
        }

        /// <summary>
        /// Creates the calibration table
        /// </summary>
        /// <returns>True if a database update is successful</returns>
        private bool UpdateDatabaseToVersionDbVersion6()
        {
            // start transaction since we need at least one modification
            bool returnvalue = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                // Creates the calibration table and its indexes in this step's transaction. New
                // databases get it at initial creation instead.
                returnvalue &= CreateCalibrationTable(sqlTrans);
                
                // update database
                if (returnvalue && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(6), 6))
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

            return returnvalue;
        }
        
        /// <summary>
        /// Does the modifications for the GUID to the solder profil table
        /// </summary>
        /// <returns>True if a database update is successful</returns>
        private bool UpdateDatabaseToVersionDbVersion7()
        {
            // start transaction since we need at least one modification
            bool returnvalue = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                // The helpers receive the version being left (6 here).
                returnvalue &= ModifySolderProfilTable(sqlTrans, 6);
                returnvalue &= ModifyDocumentTable(sqlTrans, 6);
                // template table added because it is used to copy values from the original table
                returnvalue &= ModifySolderProfilTemplateTable(sqlTrans, 6);
                                
                // update dictionary with missing guids
                returnvalue &= CreateMissingGuids(sqlTrans);
                                
                // update database
                if (returnvalue && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(7), 7))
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

            return returnvalue;
        }

        private bool UpdateDatabaseToVersionDbVersion8()
        {
            // start transaction since we need at least one modification
            bool returnvalue = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                // Alters, the rename and the data updates all run in one transaction with 7 as the
                // version being left. Any failure leaves the version at 7.
                returnvalue &= ModifySolderProfilTable(sqlTrans, 7);           // new columns
                returnvalue &= RenameSolderProfilTemplateTableColums(sqlTrans, 7); // change position of column         
                returnvalue &= ModifySolderProfilTemplateTable(sqlTrans, 7);   // new columns
                returnvalue &= ModifyPlacerPositionTable(sqlTrans, 7);
                returnvalue &= UpdatePlacerPositionTable(sqlTrans, 7);
                returnvalue &= ModifyPlacerPositionTemplateTable(sqlTrans, 7);
                returnvalue &= UpdatePlacerPositionTemplateTable(sqlTrans, 7);

                // update database
                if (returnvalue && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(8), 8))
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

            return returnvalue;
        }


        private bool UpdateDatabaseToVersionDbVersion9()
        {
            // start transaction since we need at least one modification
            bool returnvalue = true;
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                // Both alters run before the value update in the same transaction, so the update
                // sees the uncommitted columns.
                returnvalue &= ModifySolderProfilTable(sqlTrans, 8);           // new columns 
                returnvalue &= ModifySolderProfilTemplateTable(sqlTrans, 8);           // new columns 
                returnvalue &= UpdateSolderProfilsForNewAutomation(sqlTrans); // update for C33

                // update database
                if (returnvalue && SetNewDbVersion(sqlTrans, DbServiceConstants.GetVersionDescription(9), 9))
                {
                    CommitAndCloseTransaction(sqlTrans);
                    // The success is logged only after the commit.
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

            return returnvalue;
        }

        /// <summary>
        /// Does the modification to the placerpositions table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool ModifyPlacerPositionTable(SqlTransaction sqlTrans, int version)
        {
            // A null or empty alter string means this table has no change for that version, and
            // the step counts as a success.
            string stablealter = PlacerPositionTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(stablealter))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stablealter);
        }

        /// <summary>
        /// Does the modification to the placerpositions table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool UpdatePlacerPositionTable(SqlTransaction sqlTrans, int version)
        {
            // A null or empty update string means no data change for that version, and the step
            // counts as a success.
            string stableupdate = PlacerPositionTable.GetTableUpdateString(version);
            if (string.IsNullOrEmpty(stableupdate))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stableupdate);
        }

        /// <summary>
        /// Does the modification to the placerpositions table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool ModifyPlacerPositionTemplateTable(SqlTransaction sqlTrans, int version)
        {
            string stablealter = PlacerPositionTemplateTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(stablealter))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stablealter);
        }

        /// <summary>
        /// Does the modification to the placerpositions table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool UpdatePlacerPositionTemplateTable(SqlTransaction sqlTrans, int version)
        {
            string stableupdate = PlacerPositionTemplateTable.GetTableUpdateString(version);
            if (string.IsNullOrEmpty(stableupdate))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stableupdate);
        }

        /// <summary>
        /// Does the modification to the user table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool ModifyUserTable(SqlTransaction sqlTrans, int version)
        {
            string stablealter = UserTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(stablealter))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stablealter);
        }

        /// <summary>
        /// Does the data update for the user table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool UpdateUserTable(SqlTransaction sqlTrans, int version)
        {
            string stableupdate = UserTable.GetTableUpdateString(version);
            if (string.IsNullOrEmpty(stableupdate))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stableupdate);
        }

        /// <summary>
        /// Does the modification to the solderprofile table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool ModifySolderProfilTable(SqlTransaction sqlTrans, int version)
        {
            string stablealter = SolderProfilTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(stablealter))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stablealter);
        }

        /// <summary>
        /// Does the data update for the solderprofile table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool UpdateSolderProfilTable(SqlTransaction sqlTrans, int version)
        {
            string stableupdate = SolderProfilTable.GetTableUpdateString(version);
            if (string.IsNullOrEmpty(stableupdate))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stableupdate);
        }

        /// <summary>
        /// Does the modification to the solderprofiletemplate table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool ModifySolderProfilTemplateTable(SqlTransaction sqlTrans, int version)
        {
            string stablealter = SolderProfilTemplateTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(stablealter))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stablealter);
        }

        /// <summary>
        /// Does the modification to the document table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <param name="version">Start version for modification</param>
        /// <returns>True if a database update is successful</returns>
        private bool ModifyDocumentTable(SqlTransaction sqlTrans, int version)
        {
            string stablealter = DocumentTable.GetTableAlterString(version);
            if (string.IsNullOrEmpty(stablealter))
                return true;

            return ExecuteDatabaseStatement(sqlTrans, stablealter);
        }

        /// <summary>
        /// Only version 7 has a rename. Any other version returns false, which rolls back the
        /// calling step.
        /// </summary>
        private bool RenameSolderProfilTemplateTableColums(SqlTransaction sqlTrans, int version)
        {
            bool bReturnValue = false;
            SolderProfilTemplateTable tableSolderProfile = new SolderProfilTemplateTable();
            switch (version)
            {
                case 7:
                    // Renames C026 to C100 in the solder profile template table.
                    bReturnValue = RenameColumn(sqlTrans, tableSolderProfile.GetTableName(), "C026", "C100");
                    break;
            }

            return bReturnValue;
        }

        /// <summary>
        /// Does the modification for missing GUIDs in the table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <returns>True if a database update is successful</returns>
        private bool CreateMissingGuids(SqlTransaction sqlTrans)
        {
            // All three tables are processed even when an earlier one fails. The result is false
            // if any failed.
            SolderProfilTable tableSolderProfile = new SolderProfilTable();
            DocumentTable tableDocument = new DocumentTable();
            SolderProfilTemplateTable tableSolderProfileTemplate = new SolderProfilTemplateTable();

            bool bSuccess = tableSolderProfile.GenerateMissingGuids(sqlTrans);
            bSuccess &= tableDocument.GenerateMissingGuids(sqlTrans);
            bSuccess &= tableSolderProfileTemplate.GenerateMissingGuids(sqlTrans);

            return bSuccess;
        }

        /// <summary>
        /// Updates the values of the solder profil tables for the new automation
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <returns>True if a database update is successful</returns>
        private bool UpdateSolderProfilsForNewAutomation(SqlTransaction sqlTrans)
        {
            // Both tables are processed even when the first fails. The result is false if either
            // failed.
            SolderProfilTable tableSolderProfile = new SolderProfilTable();
            SolderProfilTemplateTable tableSolderProfileTemplate = new SolderProfilTemplateTable();

            bool bSuccess = tableSolderProfile.UpdateTableValuesForNewAutomation(sqlTrans);
            bSuccess &= tableSolderProfileTemplate.UpdateTableValuesForNewAutomation(sqlTrans);

            return bSuccess;
        }

        /// <summary>
        /// Creates the templates tables for testing
        /// </summary>
        /// <returns>True if all tables are created</returns>
        public bool CreateTemplateTablesTestEntry()
        {
            // Uses its own transaction and does not touch the version row.
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans == null)
                return false;

            bool bSuccess = CreateTemplateTables(sqlTrans);

            if (bSuccess)
                CommitAndCloseTransaction(sqlTrans);
            else
                RollbackAndCloseTransaction(sqlTrans);

            return bSuccess;
        }

        /// <summary>
        /// Creates the templates tables
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <returns>True if all tables are created</returns>
        private bool CreateTemplateTables(SqlTransaction sqlTrans)
        {
            // Also called by initial creation and the version 2 step. The result is false if any
            // table or index failed, but every one is still attempted.
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            bool bSuccess = true;

            // HeaterConfigTemplate
            HeaterConfigTemplateTable tableHeaterConfigTemplate = new HeaterConfigTemplateTable();
            bSuccess &= CreateDestTable(sqlTrans, tableHeaterConfigTemplate.GetCreationString(), tableHeaterConfigTemplate.GetTableName());
            int nCount = tableHeaterConfigTemplate.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableHeaterConfigTemplate.GetIndexStringByIndex(i), tableHeaterConfigTemplate.GetIndexNameByIndex(i));
            
            // Placerposition template
            PlacerPositionTemplateTable tablePlacerPositionTemplate = new PlacerPositionTemplateTable();
            bSuccess &= CreateDestTable(sqlTrans, tablePlacerPositionTemplate.GetCreationString(), tablePlacerPositionTemplate.GetTableName());
            nCount = tablePlacerPositionTemplate.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tablePlacerPositionTemplate.GetIndexStringByIndex(i), tablePlacerPositionTemplate.GetIndexNameByIndex(i));

            // Solder Profil template
            SolderProfilTemplateTable tableProfilTemplate = new SolderProfilTemplateTable();
            bSuccess &= CreateDestTable(sqlTrans, tableProfilTemplate.GetCreationString(), tableProfilTemplate.GetTableName());
            nCount = tableProfilTemplate.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableProfilTemplate.GetIndexStringByIndex(i), tableProfilTemplate.GetIndexNameByIndex(i));

            return bSuccess;
        }

        /// <summary>
        /// Creates the calibration table
        /// </summary>
        /// <param name="sqlTrans">sql Transaction to use</param>
        /// <returns>True if all tables are created</returns>
        private bool CreateCalibrationTable(SqlTransaction sqlTrans)
        {
            // Shared by initial creation and the version 6 step.
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            bool bSuccess = true;

            // Calibration
            CalibrationTable tableCalibration = new CalibrationTable();
            bSuccess &= CreateDestTable(sqlTrans, tableCalibration.GetCreationString(), tableCalibration.GetTableName());

            int nCount = tableCalibration.GetIndexCount();
            for (int i = 1; i <= nCount; i++)
                bSuccess &= CreateTableIndexByStatement(sqlTrans, tableCalibration.GetIndexStringByIndex(i), tableCalibration.GetIndexNameByIndex(i));

            return bSuccess;
        }

        /// <summary>
        /// Creates the profil templates if profil table is empty, since version 1.4.0
        /// </summary>
        /// <param name="language">language string</param>
        /// <returns>True if no errors</returns>
        public bool HandleDefaultProfilImports(string language)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Language={0}", language));

            SqlTransaction sqlTrans = StartReadOnlyTransaction();
            if (sqlTrans == null)
                return false;

            // A maximum above 0 in C000 counts as existing profiles, and the defaults are then
            // skipped. The read transaction is closed before any import opens its own.
            int nMaxIncrement = GetStdMaxIncrement(sqlTrans, "T_PRO_Profil", "C000");

            CommitAndCloseTransaction(sqlTrans);

            // A positive maximum means profiles already exist, and nothing is imported.
            if (nMaxIncrement > 0)
                return true;

            foreach (KeyValuePair<string, string> keyValuePair in _langscripts)
            {
                if (keyValuePair.Key == language)
                {
                    // Passing false keeps the default script on disk, so it runs again whenever
                    // the profile table is found empty. Import failures are only logged, and this
                    // method still returns true.
                    ProceedAutoScriptImport(keyValuePair.Value, false);
                }
            }

            return true;
        }

        private void HandleAutomaticScriptImports()
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            // Each script is handled on its own, so one failure does not block the others.
            foreach (string script in _autoscripts)
            {
                ProceedAutoScriptImport(script, true);
            }
        }

        /// <summary>
        /// The file path combines the program data folder with a fixed subfolder and the script
        /// name. On failure the file stays, so the next call tries it again.
        /// </summary>
        private void ProceedAutoScriptImport(string script, bool deletefile)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Script name: {0}", script));
            string scriptPath = Path.Combine(SpecialFolder.GetProgramDataFolder(), @"PRIDANEX GmbH\HRControl\" + script);
            if (!File.Exists(scriptPath))
            {
                LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("File: {0} not found, nothing to do", scriptPath));
                return;
            }

            if (StartDataImport(scriptPath))
            {
                // The file is deleted only after the import committed.
                if (deletefile)
                    FileUtil.DeleteFile(scriptPath);

                LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Script: {0} import successful", scriptPath));
            }
            else
            {
                LoggerService.Instance.GetLogger().WriteMessage("Error", string.Format("Script: {0} import failed", scriptPath));
            }
        }

        /// <summary>
        /// Deliveres a flag if the data import was successful or not
        /// </summary>
        /// <param name="filename">script filename</param>
        /// <returns>True if the import succeded</returns>
        public bool StartDataImport(string filename)
        {
            LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Start import script: {0}", filename));

            // Missing or empty content returns false before any transaction is opened.
            string stext = FileUtil.GetFileContentAsString(filename);
            if (string.IsNullOrEmpty(stext))
            {
                LoggerService.Instance.GetLogger().WriteMessage("Error", string.Format("script content is not valid"));
                LoggerService.Instance.GetLogger().WriteMessage("Error", string.Format("import canceled"));
                return false;
            }

            // Each piece between separators is executed as its own statement.
            string[] astatements = Regex.Split(stext, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (astatements.Length == 0)
                return false;

            // start the import transaction
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans == null)
                return false;

            bool success = true;
            foreach (string statement in astatements)
            {
                // Line breaks are removed before execution. Pieces left with only whitespace, as
                // after a trailing separator, are skipped.
                string scleanedstatement = statement.Replace("\r\n", "");
                if (scleanedstatement.Trim() == string.Empty)
                    continue;
                
                // Exceptions are caught, so the remaining statements are still attempted, while
                // the failure still forces the rollback.
                try
                {
                    success &= ExecuteDatabaseStatement(sqlTrans, scleanedstatement);
                }
                catch (Exception ex)
                {
                    LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                    success = false;
                }
            }

            // Commit or rollback covers every statement of the file at once.
            if (success)
            {
                // GUIDs are filled for the imported rows inside the same transaction, before the
                // commit.
                CreateMissingGuids(sqlTrans);
                CommitAndCloseTransaction(sqlTrans);
                LoggerService.Instance.GetLogger().WriteMessage("Info", string.Format("Import finished with success"));
            }
            else
            {
                // The rollback also discards any GUIDs filled so far.
                RollbackAndCloseTransaction(sqlTrans);
                LoggerService.Instance.GetLogger().WriteMessage("Error", "Import failed, proceed rollback");
            }

            // The result is true only when every statement ran and the transaction was committed.
            return success;
        }
    }
}
