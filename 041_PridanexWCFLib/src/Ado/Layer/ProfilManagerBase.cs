using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Pridanex.WCF.Lib.Ado.Tabels;
using Pridanex.WCF.Lib.Services;
using Pridanex.WCF.Lib.Interfaces;
using GarneVo.Basic;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Ado.Layer
{
    public class ProfilManagerBase : DocumentManagerBase, IProfilManagerInterface
    {
        #region private members
        private SolderProfilTable _tableProfil;
        private HeaterConfigTable _tableHeaterConf;
        private PlacerPositionTable _tablePlacer;
        private SolderProfilTemplateTable _templateTableProfil;
        private HeaterConfigTemplateTable _templateTableHeaterConfig;
        private PlacerPositionTemplateTable _templateTablePlacerPosition;
        private Impl.Table.IRSensorTable _tableSensor;
        #endregion

        #region initialize
        protected void Initialize(string sConnectionString)
        {
            _tableProfil = new SolderProfilTable();
            _tableHeaterConf = new HeaterConfigTable();
            _tablePlacer = new PlacerPositionTable();
            _templateTableProfil = new SolderProfilTemplateTable();
            _templateTableHeaterConfig = new HeaterConfigTemplateTable();
            _templateTablePlacerPosition = new PlacerPositionTemplateTable();
            _tableSensor = new Impl.Table.IRSensorTable();

            base.Initialize(sConnectionString);
        }
        #endregion

        #region StoredProcedures
        uint InsertNewProfil(System.Data.SqlClient.SqlTransaction sqlTrans, ProfilDataObj data)
        {
            return _tableProfil.InsertNewProfil(sqlTrans,data);
        }

        uint InsertNewConfig(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId, HeaterConfigDataObj data)
        {
            return _tableHeaterConf.InsertNewConfig(sqlTrans,nSolderProfilId, data);
        }
        
        bool InsertUpdatePosition(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId, PlacerDataObj data)
        {
            return _tablePlacer.InsertUpdatePosition(sqlTrans,nSolderProfilId,data);
        }

        bool GetProfilById(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId, ref ProfilDataObj data)
        {
            return _tableProfil.GetProfilById(sqlTrans, nSolderProfilId, ref data);
        }

        List<HeaterConfigDataObj> GetHeaterConfigBySolderProfilId(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId)
        {
            return _tableHeaterConf.GetHeaterConfigBySolderProfilId(sqlTrans, nSolderProfilId);
        }

        HeaterConfigDataObj GetHeaterConfigById(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId)
        {
            return _tableHeaterConf.GetHeaterConfigById(sqlTrans,nId);
        }

        bool GetPositionById(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId, ref PlacerDataObj data)
        {
            return _tablePlacer.GetPositionById(sqlTrans, nSolderProfilId, ref data);
        }

        bool UpdateProfilById(System.Data.SqlClient.SqlTransaction sqlTrans, ProfilDataObj data)
        {
            return _tableProfil.UpdateProfilById(sqlTrans,data);
        }

        bool UpdateConfigById(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId, HeaterConfigDataObj data)
        {
            return _tableHeaterConf.UpdateConfigById(sqlTrans,nSolderProfilId,data);
        }

        bool DeleteSolderProfilBySolderId(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId)
        {
            return _tableProfil.DeleteById(sqlTrans, nId);
        }

        bool DeleteConfigBySolderId(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId)
        {
            return _tableHeaterConf.DeleteConfigBySolderId(sqlTrans, nId);
        }

        bool DeletePositionBySolderId(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId)
        {
            return _tablePlacer.DeleteById(sqlTrans, nId);
        }

        bool UpdateProfilDocID(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId, uint nDocId)
        {
            return _tableProfil.UpdateProfilDocID(sqlTrans, nId, nDocId);
        }


        bool UpdateProfilImageID(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId, uint nImageId)
        {
            return _tableProfil.UpdateProfilImageID(sqlTrans, nId, nImageId);
        }

        bool UpdatePrintPosition(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId, int nPosX, int nPosY)
        {
            return _tableProfil.UpdatePrintPosition(sqlTrans, nId, nPosX, nPosY);
        }

        bool UpdateCalibrationValue(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId, uint nCalValue)
        {
            return _tableProfil.UpdateCalibrationValue(sqlTrans, nId, nCalValue);
        }

        protected System.Data.DataTable GetSolderProfilQueryResult(System.Data.SqlClient.SqlTransaction sqlTrans
                                                                                    , string sWhereStatement)
        {
            return _tableProfil.GetQueryResult(sqlTrans, sWhereStatement);
        }
        bool UpdateTargetPosition(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId, int nPosX, int nPosY)
        {
            return _tablePlacer.UpdateTargetPosition(sqlTrans, nSolderProfilId, nPosX, nPosY);
        }

        bool UpdatePlacerPosition(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId, int nPosition)
        {
            return _tablePlacer.UpdatePlacerPosition(sqlTrans, nSolderProfilId, nPosition);
        }

        DataTable GetProfilTemplates(System.Data.SqlClient.SqlTransaction sqlTrans, string language)
        {
            return _templateTableProfil.GetProfilTemplates(sqlTrans, language);
        }

        bool GetTemplateProfilById(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId, ref ProfilDataObj data)
        {
            return _templateTableProfil.GetProfilById(sqlTrans, nSolderProfilId, ref data);
        }

        List<HeaterConfigDataObj> GetTemplateHeaterConfigBySolderProfilId(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId)
        {
            return _templateTableHeaterConfig.GetHeaterConfigBySolderProfilId(sqlTrans, nSolderProfilId);
        }

        bool GetTemplatePositionById(System.Data.SqlClient.SqlTransaction sqlTrans, uint nSolderProfilId, ref PlacerDataObj data)
        {
            return _templateTablePlacerPosition.GetPositionById(sqlTrans, nSolderProfilId, ref data);
        }


        #endregion

        #region ProfilAccess
        #region IProfilManagerInterface members

        [Obsolete]
        public DataTable GetAvailableIrsParameter(int nTransActionId, uint nDeviceTyp)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            DataTable queryDataTable = null;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                queryDataTable = _tableSensor.GetAvailableIRSParameter(sqlTrans, nDeviceTyp);
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return queryDataTable;
        }

        /// <summary>
        /// Insert a new profil to database.This is used when you open a new connection to the service. 
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="data">The ProfilDataObj which is tops define for the new Profil to be inserted.</param>
        /// <returns>return the id of the new inserted profil on success.Error value is 0</returns> 
        public uint InsertNewProfil(int nTransActionId, LanreRia.DataObjects.ProfilDataObj data, uint parentId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            uint nNewProfilId = 0;
            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                nNewProfilId = InsertNewProfil(sqlTrans, data);
                if (nNewProfilId > 0)
                {
                    bRet &= InsertNewConfig(sqlTrans, nNewProfilId, data.HeatertConfig1) > 0;
                    bRet &= InsertNewConfig(sqlTrans, nNewProfilId, data.HeatertConfig2) > 0;
                    bRet &= InsertNewConfig(sqlTrans, nNewProfilId, data.HeatertConfig3) > 0;
                    bRet &= InsertNewConfig(sqlTrans, nNewProfilId, data.HeatertConfig4) > 0;
                    bRet &= InsertUpdatePosition(sqlTrans, nNewProfilId, data.PlacerData);
                }
                if (bRet)
                {
                    bRet = bRet && AddSolderProfilNode(sqlTrans, nNewProfilId, parentId);
                }
            }

            if (bCreateOwnTransAction)
            {
                if (nNewProfilId > 0 && bRet != false)
                    CommitAndCloseTransactionId(nTransActionId);
                else
                    RollbackAndCloseTransactionId(nTransActionId);
            }

            return bRet ? nNewProfilId : 0;
        }

        /// <summary>
        /// Get a profil by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The profil id.</param>
        /// <returns>Return the ProfilDataObj by database Id. A ProfilDataObj with member field "nProfilID" = 0 if fail below is an example
        /// for attributes of the ProfilDataObj 
        //            "nProfilID",
        //            "sProfilName",
        //            "sBoardName",
        //            "sComponent",
        //            "sAuthor",
        //            "nDocumentId",
        //            "nImageId",
        //            "nPrintPostionX",
        //            "nPrintPostionY",
        //            "hc1_nZone",
        //            "hc1_nEnableHeating",
        //            "hc1_nHeatingTemp",
        //            "hc1_nTempPreHeat",
        //            "hc1_nTurnOffSec",
        //            "hc1_nTempTop",
        //            "hc1_nTurnOffTime",
        //            "hc1_nPreHeatTime",
        //           " hc2_nZone",
        //            "hc2_nEnableHeating",
        //            "hc2_nHeatingTemp",
        //            "hc2_nTempPreHeat",
        //            "hc2_nTurnOffSec",
        //            "hc2_nTempTop",
        //            "hc2_nTurnOffTime",
        //            "hc2_nPreHeatTime",
        //            "hc3_nZone",
        //            "hc3_nEnableHeating",
        //            "hc3_nHeatingTemp",
        //            "hc3_nTempPreHeat",
        //            "hc3_nTurnOffSec",
        //            "hc3_nTempTop",
        //            "hc3_nTurnOffTime",
        //            "hc3_nPreHeatTime",
        //            "hc4_nZone",
        //            "hc4_nEnableHeating",
        //            "hc4_nHeatingTemp",
        //            "hc4_nTempPreHeat",
        //            "hc4_nTurnOffSec",
        //            "hc4_nTempTop",
        //            "hc4_nTurnOffTime",
        //            "hc4_nPreHeatTime",
        //            "pm_nTargetX",
        //            "pm_nTargetY",
        //            "pm_nPosition"
        /// </returns>
        public LanreRia.DataObjects.ProfilDataObj GetProfilById(int nTransActionId, uint nId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            ProfilDataObj data = new ProfilDataObj();
            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet &= GetProfilById(sqlTrans, nId, ref data);
                if (bRet)
                {
                    List<HeaterConfigDataObj> list = GetHeaterConfigBySolderProfilId(sqlTrans, nId);
                    if (list != null && list.Count > 0)
                    {
                        foreach (HeaterConfigDataObj heaterConfig in list)
                        {
                            switch (heaterConfig.nZone)
                            {
                                case 0:
                                    {
                                        data.HeatertConfig1 = heaterConfig;
                                    }
                                    break;
                                case 1:
                                    {
                                        data.HeatertConfig2 = heaterConfig;
                                    }
                                    break;
                                case 2:
                                    {
                                        data.HeatertConfig3 = heaterConfig;
                                    }
                                    break;
                                case 3:
                                    {
                                        data.HeatertConfig4 = heaterConfig;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }   
                    GetPositionById(sqlTrans, nId, ref data.PlacerData);
                }
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return data;
        }


        /// <summary>
        /// Update a profil by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="data">The ProfilDataObj to be updated. The Id in ProfilDataObj "nProfilID" must not be 0</param>
        /// <returns>Return true=> ok , false => fail</returns>
        public bool UpdateProfil(int nTransActionId, LanreRia.DataObjects.ProfilDataObj data)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = UpdateProfilById(sqlTrans, data);
                if (bRet)
                {
                    bRet &= UpdateConfigById(sqlTrans, data.nProfilID, data.HeatertConfig1);
                    bRet &= UpdateConfigById(sqlTrans, data.nProfilID, data.HeatertConfig2);
                    bRet &= UpdateConfigById(sqlTrans, data.nProfilID, data.HeatertConfig3);
                    bRet &= UpdateConfigById(sqlTrans, data.nProfilID, data.HeatertConfig4);

                    bRet &= InsertUpdatePosition(sqlTrans, data.nProfilID, data.PlacerData);
                }
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;
        }

        
        /// <summary>
        /// Delete a profil by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The profil id to be deleted.</param>
        /// <returns>Return true=> ok , false => fail</returns>
        public bool DeleteProfil(int nTransActionId, uint nId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet &= RemoveSolderProfilNode(sqlTrans, nId);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Update the document id inside a profil by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The profil id to be updated.</param>
        /// <param name="nDocId">The new document id</param>
        /// <returns>Return true=> ok , false => fail</returns>
        public bool UpdateProfilDocId(int nTransActionId, uint nId, uint nDocId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = UpdateProfilDocID(sqlTrans, nId, nDocId);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Update the image id inside a profil by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The profil id to be updated.</param>
        /// <param name="nImageId">The new image id</param>
        /// <returns>Return true=> ok , false => fail</returns>
        public bool UpdateProfilImageId(int nTransActionId, uint nId, uint nImageId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = UpdateProfilImageID(sqlTrans, nId, nImageId);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;


        }

        /// <summary>
        /// Update the calibration value inside a profil by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The profil id to be updated.</param>
        /// <param name="nCalValue">The new nCalValue value</param>
        /// <returns>Return true=> ok , false => fail</returns>
        public bool UpdateCalibrationValue(int nTransActionId, uint nId, uint nCalValue)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = UpdateCalibrationValue(sqlTrans, nId, nCalValue);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;

        }

        /// <summary>
        /// Update the print position value inside a profil by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The profil id to be updated.</param>
        /// <param name="nPosX">The new print x pos value</param>
        /// <param name="nPosY">The new print y pos value</param>
        /// <returns>Return true=> ok , false => fail</returns>
        public bool UpdatePrintPosition(int nTransActionId, uint nId, int nPosX, int nPosY)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = UpdatePrintPosition(sqlTrans, nId, nPosX, nPosY);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;

        }

        /// <summary>
        /// Update the target position values inside a profil by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The profil id to be updated.</param>
        /// <param name="nPosX">The new target x pos value</param>
        /// <param name="nPosY">The new target y pos value</param>
        /// <returns>Return true=> ok , false => fail</returns>
        public bool UpdateTargetPosition(int nTransActionId, uint nId, int nPosX, int nPosY)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = UpdateTargetPosition(sqlTrans, nId, nPosX, nPosY);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;

        }

        /// <summary>
        /// Update the placer position values inside a profil by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The profil id to be updated.</param>
        /// <param name="nPosition">The new placer postion value</param>
        /// <returns>Return true=> ok , false => fail</returns>
        public bool UpdatePlacerPosition(int nTransActionId, uint nId, int nPosition)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = UpdatePlacerPosition(sqlTrans, nId, nPosition);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Get a heater config by database Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The config id.</param>
        /// <returns>
        /// Return the HeaterConfigDataObj by database Id or null if no transaction is available. Below is an example
        /// for attributes of the HeaterConfigDataObj 
        /// "nHeaterConfigId",
        /// "nSolderProfilId",
        /// "nZone",
        /// "nEnableHeating",
        /// "nHeatingTemp",
        /// "nTempPreHeat",
        /// "nTurnOffSec",
        /// "nTempTop",
        /// "nTurnOffTime",
        /// "nPreHeatTime",
        /// </returns>
        public HeaterConfigDataObj GetHeaterConfigById(int nTransActionId, uint nId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            HeaterConfigDataObj data = null;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                data = GetHeaterConfigById(sqlTrans,nId);
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return data;
        }

        /// <summary>
        /// Get a placer configuration by solder profile Id. The placer configuration was defined by profil.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The solder profile id.</param>
        /// <returns>
        /// Return the PlacerDataObj by database Id. Below is an example
        /// for attributes of the PlacerDataObj 
        /// "nSolderProfilId",
        /// "nTargetX",
        /// "nTargetY",
        /// "nPosition",
        /// </returns>
        public PlacerDataObj GetPositionBySolderId(int nTransActionId, uint nId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            PlacerDataObj data = new PlacerDataObj();

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                GetPositionById(sqlTrans, nId,ref data);
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return data;
        }

        /// <summary>
        /// Get a  DataTable uses for displaying a List of solder profils. See the definitions in MssqlTable_SolderProfil for
        /// the fields of the DataTable. A string is fetched which contains the filter definitions. This filter is based on a string
        /// which comes from the client and contains a list of competences.<br></br>
        /// Labguage(For user with language setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// PGM :
        /// Labguage(For user with program setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// FIX_LDR :
        /// Labguage(For user with fixture setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="data">The profil data to search in db.</param>
        /// <param name="profilIdFilter">A filter string build from the list of competences. This string is generated uses for 
        /// compare if user is able to modifify a profil.In sql format e.g. "1,2,3,4"</param>
        /// <param name="nSearchType">The search type. With 5 only profils with exactly the given board and component are searched.
        /// </param>
        /// <returns>DataTable with the profil rows which are defined by metods parameter</returns>
        public System.Data.DataTable GetSolderProfilQueryFromMultipleParam(int nTransActionId, ProfilDataObj data, 
                                                            string profilIdFilter,int nSearchType)
        {
            string sWhereStatement;
            if (nSearchType == 5)
            {
                sWhereStatement = string.Format("(C002 = '{0}' and C003 = '{1}')"
                        , EscapeSqlLiteral(data.sBoardName), EscapeSqlLiteral(data.sComponent));
                return StartProfilQuery(nTransActionId, sWhereStatement);
            }

            sWhereStatement = "(C001 like '%" + EscapeSqlLiteral(data.sProfilName) + "%' or C002 like '%" + EscapeSqlLiteral(data.sBoardName)
                                                           + "%' or C003 like '%" + EscapeSqlLiteral(data.sComponent) + "%')";

            profilIdFilter = SanitizeIdList(profilIdFilter);
            if (!string.IsNullOrEmpty(profilIdFilter))
            {
                sWhereStatement = sWhereStatement + " and " + "(C000 in (" + profilIdFilter + "))";
            }
            
            return StartProfilQuery(nTransActionId, sWhereStatement);
        }

        /// <summary>
        /// Get a  DataTable uses for displaying a List of solder profils. See the definitions in MssqlTable_SolderProfil for
        /// the fields of the DataTable. A string is fetched which contains the filter profilf id definitions. 
        /// Labguage(For user with language setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// PGM :
        /// Labguage(For user with program setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// FIX_LDR :
        /// Labguage(For user with fixture setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="profilIdToken">A comma separated string with a list of profil Id e.g "1,2,3".
        /// </param>
        /// <returns>DataTable with the profil rows which are defined by metods parameter</returns>
        public System.Data.DataTable GetSolderProfilQueryFromProfilIdToken(int nTransActionId, string profilIdToken)
        {
            profilIdToken = SanitizeIdList(profilIdToken);
            if (string.IsNullOrEmpty(profilIdToken))
            {
                profilIdToken = "0";
            }

            string sWhereStatement = "C000 in (" + profilIdToken + ")";
            return StartProfilQuery(nTransActionId, sWhereStatement);
        }



        /// <summary>
        /// Get a  DataTable uses for displaying a List of solder profils. See the definitions in MssqlTable_SolderProfil for
        /// the fields of the DataTable.This methods need the sWhereStatement as a string. mainly uses for a simple query.
        /// Labguage(For user with language setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// PGM :
        /// Labguage(For user with program setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// FIX_LDR :
        /// Labguage(For user with fixture setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="sWhereStatement">The where Statement. It depends on which type of release the user is using now.
        /// For language version the where statement uses is 'DRF_PROTECT_BIT & sWhereStatement'. For program version<br></br>
        /// 'DRF_PROTECT_BIT&1' => 'DRF_PROTECT_BIT & sWhereStatement' and for fixture version 'DRF_PROTECT_BIT&2'=>'DRF_PROTECT_BIT & sWhereStatement'.<br></br>
        /// The parameter sWhereStatement is in sql form e.g. ' DRF_ID like "12345%"'
        /// </param>
        /// <returns>queryDataTable with the profil rows which are defined by metods parameter</returns>
        public System.Data.DataTable GetSolderProfilQuery(int nTransActionId, string sWhereStatement)
        {
            return StartProfilQuery(nTransActionId, sWhereStatement);
        }

        private System.Data.DataTable StartProfilQuery(int nTransActionId, string sWhereStatement)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            DataTable queryDataTable = null;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                queryDataTable = _tableProfil.GetQueryResult(sqlTrans, sWhereStatement);
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return queryDataTable;
        }

        private static string EscapeSqlLiteral(string sValue)
        {
            return sValue == null ? string.Empty : sValue.Replace("'", "''");
        }

        private static string SanitizeIdList(string sIdList)
        {
            if (sIdList == null)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            foreach (char c in sIdList)
            {
                if (char.IsDigit(c) || c == ',')
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Get a  DataTable uses for displaying a List of solder profils. See the definitions in MssqlTable_SolderProfil for
        /// the fields of the DataTable.A SolderProfileTemplate: A Profile template must not be deleted, modifed and could not be added to the solder profile database.
        /// The solder profile templates uses for help a user to define a broad variety of boards or components.
        /// It defines the upper profile of a board( C002 = "*") or Component(C003 = "*"). A profile of "* - *" would be the default profile.
        /// Labguage(For user with language setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// PGM :
        /// Labguage(For user with program setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// FIX_LDR :
        /// Labguage(For user with fixture setting)
        /// C000 => Profil id(Primary key)
        /// C001 => Profil name
        /// C002 => Board name
        /// C003 => Component
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="language">The language. This can be of type "de", "en", "fr", "it", "nl", "zh". This will retrieve the attribute C001- ProfilNames + Language <br></br>
        ///                        from solderProfilTemplate .For example the value of C001 with language = "de" wll be  C001dut .  
        /// </param>
        /// <returns>queryDataTable with the profil rows which are defined by metods parameter</returns>
        public System.Data.DataTable GetProfilTemplates(int nTransActionId, string language)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            System.Data.DataTable queryDataTable = null;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                queryDataTable = GetProfilTemplates(sqlTrans, language);
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return queryDataTable;

        }

        /// <summary>
        /// Get a SolderProfileTemplate by database Id.
        /// A SolderProfileTemplate: A Profile template must not be deleted, modifed and could not be added to the solder profile database.
        /// The solder profile templates uses for help a user to define a broad variety of boards or components.
        /// It defines the upper profile of a board( C002 = "*") or Component(C003 = "*"). A profile of "* - *" would be the default profile.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The profil id.</param>
        /// <returns>Return the ProfilDataObj by database Id. A ProfilDataObj with member field "nProfilID" = 0 if fail below is an example
        /// for attributes of the ProfilDataObj 
        //            "nProfilID",
        //            "sProfilName",
        //            "sBoardName",
        //            "sComponent",
        //            "sAuthor",
        //            "nDocumentId",
        //            "nImageId",
        //            "nPrintPostionX",
        //            "nPrintPostionY",
        //            "hc1_nZone",
        //            "hc1_nEnableHeating",
        //            "hc1_nHeatingTemp",
        //            "hc1_nTempPreHeat",
        //            "hc1_nTurnOffSec",
        //            "hc1_nTempTop",
        //            "hc1_nTurnOffTime",
        //            "hc1_nPreHeatTime",
        //           " hc2_nZone",
        //            "hc2_nEnableHeating",
        //            "hc2_nHeatingTemp",
        //            "hc2_nTempPreHeat",
        //            "hc2_nTurnOffSec",
        //            "hc2_nTempTop",
        //            "hc2_nTurnOffTime",
        //            "hc2_nPreHeatTime",
        //            "hc3_nZone",
        //            "hc3_nEnableHeating",
        //            "hc3_nHeatingTemp",
        //            "hc3_nTempPreHeat",
        //            "hc3_nTurnOffSec",
        //            "hc3_nTempTop",
        //            "hc3_nTurnOffTime",
        //            "hc3_nPreHeatTime",
        //            "hc4_nZone",
        //            "hc4_nEnableHeating",
        //            "hc4_nHeatingTemp",
        //            "hc4_nTempPreHeat",
        //            "hc4_nTurnOffSec",
        //            "hc4_nTempTop",
        //            "hc4_nTurnOffTime",
        //            "hc4_nPreHeatTime",
        //            "pm_nTargetX",
        //            "pm_nTargetY",
        //            "pm_nPosition"
        /// </returns>
        public LanreRia.DataObjects.ProfilDataObj GetTemplateProfilById(int nTransActionId, uint nId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            ProfilDataObj data = new ProfilDataObj();
            bool bRet = true;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet &= GetTemplateProfilById(sqlTrans, nId, ref data);
                if (bRet)
                {
                    List<HeaterConfigDataObj> list = GetTemplateHeaterConfigBySolderProfilId(sqlTrans, nId);
                    if (list != null && list.Count > 0)
                    {
                        foreach (HeaterConfigDataObj heaterConfig in list)
                        {
                            switch (heaterConfig.nZone)
                            {
                                case 0:
                                    {
                                        data.HeatertConfig1 = heaterConfig;
                                    }
                                    break;
                                case 1:
                                    {
                                        data.HeatertConfig2 = heaterConfig;
                                    }
                                    break;
                                case 2:
                                    {
                                        data.HeatertConfig3 = heaterConfig;
                                    }
                                    break;
                                case 3:
                                    {
                                        data.HeatertConfig4 = heaterConfig;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    GetTemplatePositionById(sqlTrans, nId, ref data.PlacerData);
                }
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return data;
        }
        #endregion
        #endregion
  
    }
}
