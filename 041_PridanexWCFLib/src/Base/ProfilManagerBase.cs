/*
 * Manages solder profiles stored across a profile table, a heater configuration table and a placer
 * position table, plus read-only template versions of all three. The class builds on the document
 * manager and the solder tree. Every public method handles transactions the same way: id 0 opens
 * an internal transaction that commits on success or rolls back on failure (reads always commit),
 * and a nonzero id works inside the caller's transaction. Inserts write the profile, four heater
 * configs and the placer position, then link the profile into the tree. Reads put the same object
 * back together, and the query methods build SQL where clauses from escaped text and digit-only id
 * lists.
 */
namespace Pridanex.WCF.Lib.Base
{
    using Pridanex.WCF.Lib.Impl.Table;
    using Pridanex.WCF.Lib.Interfaces;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;

    using LanreRia.DataObjects;

    public class ProfilManagerBase : DocumentManagerBase, IProfilManagerInterface
    {
        /// <summary>
        /// All table objects are created by Initialize and stay null until then, so every public
        /// method depends on Initialize having run.
        /// </summary>
        private IRSensorTable _tableSensor;
        private SolderProfilTable _tableProfil;
        private HeaterConfigTable _tableHeaterConf;
        private PlacerPositionTable _tablePlacer;
        /// <summary>
        /// The template tables follow the layout of the profile, heater and placer tables and are
        /// only read in this class.
        /// </summary>
        private SolderProfilTemplateTable _templateTableProfil;
        private HeaterConfigTemplateTable _templateTableHeaterConfig;
        private PlacerPositionTemplateTable _templateTablePlacerPosition;

        /// <summary>
        /// Creates all seven table objects, then chains to the document manager's Initialize, which
        /// creates the document table and continues on to the tree manager. Both Initialize methods
        /// are non-virtual with the same signature, so a call through a DocumentManagerBase
        /// reference runs only the base version and leaves these tables null.
        /// </summary>
        protected void Initialize(string sConnectionString)
        {
            _tableSensor = new IRSensorTable();
            _tableProfil = new SolderProfilTable();
            _tableHeaterConf = new HeaterConfigTable();
            _tablePlacer = new PlacerPositionTable();

            _templateTableProfil = new SolderProfilTemplateTable();
            _templateTableHeaterConfig = new HeaterConfigTemplateTable();
            _templateTablePlacerPosition = new PlacerPositionTemplateTable();

            base.Initialize(sConnectionString);
        }

        /// <summary>
        /// The private SqlTransaction overloads each forward one table call and leave commit and
        /// rollback to the public method that owns the transaction.
        /// </summary>
        private DataTable GetAvailableIRSParameter(SqlTransaction sqlTrans, uint nDeviceTyp)
        {
            return _tableSensor.GetAvailableIRSParameter(sqlTrans, nDeviceTyp);
        }

        private uint InsertNewProfil(SqlTransaction sqlTrans, ProfilDataObj data)
        {
            return _tableProfil.InsertNewProfil(sqlTrans, data);
        }

        private uint InsertNewConfig(SqlTransaction sqlTrans, uint nSolderProfilId, HeaterConfigDataObj data)
        {
            return _tableHeaterConf.InsertNewConfig(sqlTrans, nSolderProfilId, data);
        }

        private bool InsertUpdatePosition(SqlTransaction sqlTrans, uint nSolderProfilId, PlacerDataObj data)
        {
            return _tablePlacer.InsertUpdatePosition(sqlTrans, nSolderProfilId, data);
        }

        private bool GetProfilById(SqlTransaction sqlTrans, uint nSolderProfilId, ref ProfilDataObj data)
        {
            return _tableProfil.GetProfilById(sqlTrans, nSolderProfilId, ref data);
        }

        private List<HeaterConfigDataObj> GetHeaterConfigBySolderProfilId(SqlTransaction sqlTrans, uint nSolderProfilId)
        {
            return _tableHeaterConf.GetHeaterConfigBySolderProfilId(sqlTrans, nSolderProfilId);
        }

        private HeaterConfigDataObj GetHeaterConfigById(SqlTransaction sqlTrans, uint nId)
        {
            return _tableHeaterConf.GetHeaterConfigById(sqlTrans, nId);
        }

        private bool GetPositionById(SqlTransaction sqlTrans, uint nSolderProfilId, ref PlacerDataObj data)
        {
            return _tablePlacer.GetPositionById(sqlTrans, nSolderProfilId, ref data);
        }

        private bool UpdateProfilById(SqlTransaction sqlTrans, ProfilDataObj data)
        {
            return _tableProfil.UpdateProfilById(sqlTrans, data);
        }

        private bool UpdateConfigById(SqlTransaction sqlTrans, uint nSolderProfilId, HeaterConfigDataObj data)
        {
            return _tableHeaterConf.UpdateConfigById(sqlTrans, nSolderProfilId, data);
        }

        private bool DeleteSolderProfilBySolderId(SqlTransaction sqlTrans, uint nId)
        {
            return _tableProfil.DeleteById(sqlTrans, nId);
        }

        private bool DeleteConfigBySolderId(SqlTransaction sqlTrans, uint nId)
        {
            return _tableHeaterConf.DeleteConfigBySolderId(sqlTrans, nId);
        }

        private bool DeletePositionBySolderId(SqlTransaction sqlTrans, uint nId)
        {
            return _tablePlacer.DeleteById(sqlTrans, nId);
        }

        private bool UpdateProfilDocID(SqlTransaction sqlTrans, uint nId, uint nDocId)
        {
            return _tableProfil.UpdateProfilDocID(sqlTrans, nId, nDocId);
        }

        private bool UpdateProfilImageID(SqlTransaction sqlTrans, uint nId, uint nImageId)
        {
            return _tableProfil.UpdateProfilImageID(sqlTrans, nId, nImageId);
        }

        private bool UpdatePrintPosition(SqlTransaction sqlTrans, uint nId, int nPosX, int nPosY)
        {
            return _tableProfil.UpdatePrintPosition(sqlTrans, nId, nPosX, nPosY);
        }

        private bool UpdateCalibrationValue(SqlTransaction sqlTrans, uint nId, uint nCalValue)
        {
            return _tableProfil.UpdateCalibrationValue(sqlTrans, nId, nCalValue);
        }

        /// <summary>
        /// Protected so that derived managers can run a profile query inside a transaction they
        /// already hold.
        /// </summary>
        protected DataTable GetSolderProfilQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
        {
            return _tableProfil.GetQueryResult(sqlTrans, sWhereStatement);
        }

        private bool UpdateTargetPosition(SqlTransaction sqlTrans, uint nSolderProfilId, int nPosX, int nPosY)
        {
            return _tablePlacer.UpdateTargetPosition(sqlTrans, nSolderProfilId, nPosX, nPosY);
        }

        private bool UpdatePlacerPosition(SqlTransaction sqlTrans, uint nSolderProfilId, int nPosition)
        {
            return _tablePlacer.UpdatePlacerPosition(sqlTrans, nSolderProfilId, nPosition);
        }

        private DataTable GetProfilTemplates(SqlTransaction sqlTrans, string language)
        {
            return _templateTableProfil.GetProfilTemplates(sqlTrans, language);
        }

        private bool GetTemplateProfilById(SqlTransaction sqlTrans, uint nSolderProfilId, ref ProfilDataObj data)
        {
            return _templateTableProfil.GetProfilById(sqlTrans,nSolderProfilId, ref data);
        }

        private List<HeaterConfigDataObj> GetTemplateHeaterConfigBySolderProfilId(SqlTransaction sqlTrans, uint nSolderProfilId)
        {
            return _templateTableHeaterConfig.GetHeaterConfigBySolderProfilId(sqlTrans, nSolderProfilId);
        }

        private bool GetTemplatePositionById(SqlTransaction sqlTrans, uint nSolderProfilId, ref PlacerDataObj data)
        {
            return _templateTablePlacerPosition.GetPositionById(sqlTrans, nSolderProfilId, ref data);
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for
        /// example, it's becomes it''s. A null input stays null.
        /// </summary>
        private static string EscapeSqlText(string sValue)
        {
            return sValue == null ? null : sValue.Replace("'", "''");
        }

        /// <summary>
        /// Keeps only digits, commas and spaces and drops every other character without inserting a
        /// separator. For example, "1, 2;x3" becomes "1, 23" and "abc" becomes an empty string.
        /// Null or empty input is returned unchanged.
        /// </summary>
        private static string SanitizeIdList(string sIdList)
        {
            if (string.IsNullOrEmpty(sIdList))
            {
                return sIdList;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char c in sIdList)
            {
                if (char.IsDigit(c) || c == ',' || c == ' ')
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        #region IProfilManagerInterface

        [Obsolete]
        public DataTable GetAvailableIrsParameter(int nTransActionId, uint nDeviceTyp)
        {
            // Marked Obsolete but still working; a read-only call, so an internal transaction is
            // committed whatever the result, and null is returned when no transaction matches the
            // id.
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            DataTable dtRetValue = null;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                dtRetValue = GetAvailableIRSParameter(transaction, nDeviceTyp);
            }

            if (bIntern)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return dtRetValue;
        }

        /// <summary>
        /// Writes the profile row first, because its new id is the key used for the four heater
        /// configs and the placer position. The profile is then linked into the tree below
        /// parentId.
        /// </summary>
        public uint InsertNewProfil(int nTransActionId, ProfilDataObj data, uint parentId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            uint nRetValue = 0;
            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                nRetValue = InsertNewProfil(transaction, data);
                if (nRetValue > 0)
                {
                    // The &= operator does not short-circuit, so every heater config and the
                    // position are written even after an earlier step fails; any single failure
                    // still turns bRetValue false. A heater config counts as failed when its
                    // insert returns id 0.
                    bRetValue &= InsertNewConfig(transaction, nRetValue, data.HeatertConfig1) != 0;
                    bRetValue &= InsertNewConfig(transaction, nRetValue, data.HeatertConfig2) != 0;
                    bRetValue &= InsertNewConfig(transaction, nRetValue, data.HeatertConfig3) != 0;
                    bRetValue &= InsertNewConfig(transaction, nRetValue, data.HeatertConfig4) != 0;
                    bRetValue &= InsertUpdatePosition(transaction, nRetValue, data.PlacerData);
                }

                //add to tree now
                if (bRetValue)
                {
                    // The tree link is attempted only when none of the config or position steps
                    // failed.
                    bRetValue &= this.AddSolderProfilNode(transaction, nRetValue, parentId);
                }
            }

            if (bIntern)
            {
                // A commit needs both a profile id above 0 and success of every later step; for
                // example, id 17 with one failed heater config rolls back.
                if (nRetValue > 0 && bRetValue != false)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            // The return value is the profile id alone; the config, position and tree outcomes
            // show only in the commit or rollback of an internal transaction.
            return nRetValue;
        }

        public ProfilDataObj GetProfilById(int nTransActionId, uint nId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            // A new object is returned even when the profile is missing or no transaction matches
            // the id, so callers get default field values rather than null.
            ProfilDataObj profilData = new ProfilDataObj();
            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                bRetValue &= GetProfilById(transaction, nId, ref profilData);
                if (bRetValue)
                {
                    // Heater configs are placed by their nZone value, so zone 0 goes to
                    // HeatertConfig1 and a row with nZone 2 goes to HeatertConfig3. Zones outside
                    // 0 to 3 are ignored, and when two rows share a zone the later one in the list
                    // wins.
                    List<HeaterConfigDataObj> configs = GetHeaterConfigBySolderProfilId(transaction, nId);
                    if (configs != null && configs.Count > 0)
                    {
                        foreach (HeaterConfigDataObj config in configs)
                        {
                            switch (config.nZone)
                            {
                                case 0:
                                    profilData.HeatertConfig1 = config;
                                    break;
                                case 1:
                                    profilData.HeatertConfig2 = config;
                                    break;
                                case 2:
                                    profilData.HeatertConfig3 = config;
                                    break;
                                case 3:
                                    profilData.HeatertConfig4 = config;
                                    break;
                            }
                        }
                    }

                    // PlacerData is filled in place through ref; its lookup result is not checked,
                    // so a missing position leaves that member as GetProfilById set it.
                    GetPositionById(transaction, nId, ref profilData.PlacerData);
                }
            }

            if (bIntern)
            {
                // Always committed, because only reads ran.
                CommitAndCloseTransactionId(nTransActionId);
            }

            return profilData;
        }

        public bool UpdateProfil(int nTransActionId, ProfilDataObj data)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            // Starts as true, so when no transaction matches the id nothing is updated and true is
            // returned.
            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // The heater configs and position are updated only after the profile row update
                // succeeds, and all of them use data.nProfilID as the profile key; &= again runs
                // every step even after one fails.
                bRetValue = UpdateProfilById(transaction, data);
                if (bRetValue)
                {
                    bRetValue &= UpdateConfigById(transaction, data.nProfilID, data.HeatertConfig1);
                    bRetValue &= UpdateConfigById(transaction, data.nProfilID, data.HeatertConfig2);
                    bRetValue &= UpdateConfigById(transaction, data.nProfilID, data.HeatertConfig3);
                    bRetValue &= UpdateConfigById(transaction, data.nProfilID, data.HeatertConfig4);
                    bRetValue &= InsertUpdatePosition(transaction, data.nProfilID, data.PlacerData);
                }
            }

            if (bIntern)
            {
                // One failed heater config or position write rolls back the profile row update as
                // well, within an internal transaction.
                if (bRetValue)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRetValue;
        }

        public bool DeleteProfil(int nTransActionId, uint nId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                //remove from tree
                bRetValue &= RemoveSolderProfilNode(transaction, nId);
            }

            if (bIntern)
            {
                if (bRetValue)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRetValue;
        }

        /// <summary>
        /// This method and the four updates after it share one pattern: a single table call whose
        /// bool decides whether an internal transaction commits or rolls back. When no transaction
        /// matches, the starting value true is returned.
        /// </summary>
        public bool UpdateProfilDocId(int nTransActionId, uint nId, uint nDocId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // Sets the profile's document id; nDocId is passed as given, without checking here
                // that a matching document row exists.
                bRetValue = UpdateProfilDocID(transaction, nId, nDocId);
            }

            if (bIntern)
            {
                if (bRetValue)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRetValue;
        }

        public bool UpdateProfilImageId(int nTransActionId, uint nId, uint nImageId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // Sets the profile's image id in the same way, for an id such as the one returned
                // by InsertNewImage.
                bRetValue = UpdateProfilImageID(transaction, nId, nImageId);
            }

            if (bIntern)
            {
                if (bRetValue)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRetValue;
        }

        public bool UpdateCalibrationValue(int nTransActionId, uint nId, uint nCalValue)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                bRetValue = UpdateCalibrationValue(transaction, nId, nCalValue);
            }

            if (bIntern)
            {
                if (bRetValue)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRetValue;
        }

        public bool UpdatePrintPosition(int nTransActionId, uint nId, int nPosX, int nPosY)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // The print position goes to the profile table, whereas the target and placer
                // positions below go to the placer table.
                bRetValue = UpdatePrintPosition(transaction, nId, nPosX, nPosY);
            }

            if (bIntern)
            {
                if (bRetValue)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRetValue;
        }

        public bool UpdateTargetPosition(int nTransActionId, uint nId, int nPosX, int nPosY)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // nId is passed to the placer table as the solder profile id, the same key used
                // when the position was inserted.
                bRetValue = UpdateTargetPosition(transaction, nId, nPosX, nPosY);
            }

            if (bIntern)
            {
                if (bRetValue)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRetValue;
        }

        public bool UpdatePlacerPosition(int nTransActionId, uint nId, int nPosition)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // Same key as UpdateTargetPosition; nPosition is passed through unchanged.
                bRetValue = UpdatePlacerPosition(transaction, nId, nPosition);
            }

            if (bIntern)
            {
                if (bRetValue)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRetValue;
        }

        public HeaterConfigDataObj GetHeaterConfigById(int nTransActionId, uint nId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            // Stays null when no transaction matches the id, unlike GetPositionBySolderId, which
            // always returns an object.
            HeaterConfigDataObj retValue = null;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                retValue = GetHeaterConfigById(transaction, nId);
            }

            if (bIntern)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return retValue;
        }

        public PlacerDataObj GetPositionBySolderId(int nTransActionId, uint nId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            // Starts from a new PlacerDataObj filled through ref, so callers never get null; the
            // lookup's bool is not passed back to the caller.
            PlacerDataObj retValue = new PlacerDataObj();
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                GetPositionById(transaction, nId, ref retValue);
            }

            if (bIntern)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return retValue;
        }

        public DataTable GetSolderProfilQueryFromMultipleParam(int nTransActionId, ProfilDataObj data, string profilIdFilter, int nSearchType)
        {
            // Builds an OR of three LIKE matches on C001, C002 and C003 using the escaped profile
            // name, board name and component. For example, the name A'B gives C001 like '%A''B%',
            // and a null field gives like '%%'.
            string sWhereStatement = "(C001 like '%" + EscapeSqlText(data.sProfilName) + "%' or C002 like '%" + EscapeSqlText(data.sBoardName) + "%' or C003 like '%" + EscapeSqlText(data.sComponent) + "%')";
            // An id filter that sanitizes to empty adds no restriction, while "4, 9" appends and
            // (C000 in (4, 9)).
            profilIdFilter = SanitizeIdList(profilIdFilter);
            if (!string.IsNullOrEmpty(profilIdFilter))
            {
                sWhereStatement += " and (C000 in (" + profilIdFilter + "))";
            }

            return this.StartProfilQuery(nTransActionId, sWhereStatement);
        }

        public DataTable GetSolderProfilQueryFromProfilIdToken(int nTransActionId, string profilIdToken)
        {
            // A token that is empty, or becomes empty after stripping, is replaced by 0, giving
            // C000 in (0); for example, "12,15" gives C000 in (12,15).
            profilIdToken = SanitizeIdList(profilIdToken);
            if (string.IsNullOrEmpty(profilIdToken))
            {
                profilIdToken = "0";
            }

            string sWhereStatement = "C000 in (" + profilIdToken + ")";
            return this.StartProfilQuery(nTransActionId, sWhereStatement);
        }

        public DataTable GetSolderProfilQuery(int nTransActionId, string sWhereStatement)
        {
            // Passes the where clause to the table unchanged, without the escaping or id filtering
            // that the two methods above apply.
            return this.StartProfilQuery(nTransActionId, sWhereStatement);
        }

        /// <summary>
        /// Shared runner for the three query methods. It only reads, so an internal transaction is
        /// always committed, and null is returned when no transaction matches the id.
        /// </summary>
        private DataTable StartProfilQuery(int nTransActionId, string sWhereStatement)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            DataTable retValue = null;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // Calls the table directly rather than through GetSolderProfilQueryResult, which
                // makes the same call.
                retValue = _tableProfil.GetQueryResult(transaction, sWhereStatement);
            }

            if (bIntern)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return retValue;
        }

        public DataTable GetProfilTemplates(int nTransActionId, string language)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            DataTable dtRetValue = null;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // The language value is handed to the template table exactly as given.
                dtRetValue = GetProfilTemplates(transaction, language);
            }

            if (bIntern)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return dtRetValue;
        }

        /// <summary>
        /// Builds the result the same way as GetProfilById, but every read goes to the template
        /// tables: zones 0 to 3 map to HeatertConfig1 to HeatertConfig4, and the placer data is
        /// filled through ref. A new object is returned even when the template is missing.
        /// </summary>
        public ProfilDataObj GetTemplateProfilById(int nTransActionId, uint nId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            ProfilDataObj profilData = new ProfilDataObj();
            bool bRetValue = true;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                bRetValue &= GetTemplateProfilById(transaction, nId, ref profilData);
                if (bRetValue)
                {
                    List<HeaterConfigDataObj> configs = GetTemplateHeaterConfigBySolderProfilId(transaction, nId);
                    if (configs != null && configs.Count > 0)
                    {
                        foreach (HeaterConfigDataObj config in configs)
                        {
                            switch (config.nZone)
                            {
                                case 0:
                                    profilData.HeatertConfig1 = config;
                                    break;
                                case 1:
                                    profilData.HeatertConfig2 = config;
                                    break;
                                case 2:
                                    profilData.HeatertConfig3 = config;
                                    break;
                                case 3:
                                    profilData.HeatertConfig4 = config;
                                    break;
                            }
                        }
                    }

                    // The result of the template position lookup is not checked, just as in
                    // GetProfilById.
                    GetTemplatePositionById(transaction, nId, ref profilData.PlacerData);
                }
            }

            if (bIntern)
            {
                // Committed unconditionally, because only template reads ran.
                CommitAndCloseTransactionId(nTransActionId);
            }

            return profilData;
        }

        #endregion


    }
}
