/*
 * Reads and writes settings and calibration records through two table objects, running each
 * database call inside a SQL transaction obtained from the base class. Initialize must run first:
 * until it does, both table fields are null and every private helper returns null, false or an
 * empty string without touching the database. Settings methods take a transaction id from the
 * caller, and zero means a local transaction is opened and finished inside the call. The
 * calibration methods shown here open and close their own transaction. Writes commit on success
 * and roll back on failure, while reads commit.
 */
using System.Data.SqlClient;
using Pridanex.WCF.Lib.Ado.Tabels;
using LanreRia;
using LanreRia.DataObjects;

#pragma warning disable 1591

namespace Pridanex.WCF.Lib.Ado.Layer
{
    public class SettingsManagerBase : DatabaseMangerBase,Pridanex.WCF.Lib.Interfaces.ISettingsManagerBase
    {
        // *** TABLE *** //
        private SettingsTable _tablesettings = null;
        private CalibrationTable _tablecalibartion = null;
        #region ***   POSTER  ***
        /// <summary>
        /// Tables are created only when their field is still null, so repeated calls keep the
        /// existing instances. The connection string is then handed to the base class.
        /// </summary>
        protected void Initialize(string sConnectionString)
        {
            if (_tablesettings == null)
            {
                _tablesettings = new SettingsTable();
            }
            if (_tablecalibartion == null)
            {
                _tablecalibartion = new CalibrationTable();
            }
           
            base.Initialize(sConnectionString);
        }
        #endregion
        #region ***   SETTINGS  ***
        /// <summary>
        /// The private overloads need an already open transaction. The public overloads with the
        /// same names first turn an id into that transaction.
        /// </summary>
        private SettingsObj GetSettingsFromCode(SqlTransaction sqlTrans, string settingcode)
        {
            if(_tablesettings == null)
            {
                return null;
            }
            return _tablesettings.GetSettingsFromCode(sqlTrans, settingcode);
        }
        private bool WriteSettingsByCode(SqlTransaction sqlTrans, SettingsObj data)
        {
            if (_tablesettings == null)
            {
                return false;
            }
            return _tablesettings.WriteSettingsByCode(sqlTrans, data);
        }
        /// <summary>
        /// An id of 0 means there is no outer transaction, so a new one is opened here and
        /// committed after the read. A nonzero id is looked up and left open for its owner to
        /// finish. If no transaction is found for the id, the result is null.
        /// </summary>
        public SettingsObj GetSettingsFromCode(int nTransActionId, string settingcode)
        {
            bool bIsLocalTransAction = false;

            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIsLocalTransAction = true;
            }

            SettingsObj retVal = null;
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);

            if (sqlTrans != null)
            {
                retVal = GetSettingsFromCode(sqlTrans, settingcode);
            }

            if (bIsLocalTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return retVal;
        }
        public bool WriteSettingsByCode(int nTransActionId, SettingsObj data)
        {
            bool bIsLocalTransAction = false;

            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIsLocalTransAction = true;
            }

            bool retVal = false;
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);

            if (sqlTrans != null)
            {
                retVal = WriteSettingsByCode(sqlTrans, data);
            }

            if (bIsLocalTransAction)
            {
                // Only a transaction opened by this call is ended here. It is rolled back when the
                // write returns false, so a failed write is not committed. For an id supplied by
                // the caller, the caller decides whether to commit.
                if(retVal)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return retVal;
        }
        #endregion
        #region ***   CALIBRTATION  ***
        private string GetLastCalibrationSignature(SqlTransaction sqlTrans)
        {
            if (_tablecalibartion == null)
            {
                return string.Empty;
            }
            return _tablecalibartion.GetLastCalibrationSignature(sqlTrans);
        }
        private CalibrationObj GetLastCalibrationObj(SqlTransaction sqlTrans)
        {
            if (_tablecalibartion == null)
            {
                return null;
            }
            return _tablecalibartion.GetLastCalibrationObj(sqlTrans);
        }
        private bool AddNewCalibration(SqlTransaction sqlTrans, CalibrationObj obj)
        {
            if(_tablecalibartion == null)
            {
                return false;
            }
            return _tablecalibartion.AddNewCalibration(sqlTrans, obj);
        }
        /// <summary>
        /// Uses a read-only transaction. If none can be started, no query runs and the empty string
        /// is returned.
        /// </summary>
        public string GetLastCalibrationSignature()
        {
            string retVal = string.Empty;

            SqlTransaction sqlTrans = StartReadOnlyTransaction();

            if (sqlTrans != null)
            {
                retVal = GetLastCalibrationSignature(sqlTrans);

                CommitAndCloseTransaction(sqlTrans);
            }

            return retVal;
        }
        /// <summary>
        /// Returns null when no transaction can be started or the table is not yet initialized.
        /// </summary>
        public CalibrationObj GetLastCalibrationObj()
        {
            CalibrationObj retVal = null;

            SqlTransaction sqlTrans = StartReadOnlyTransaction();

            if (sqlTrans != null)
            {
                retVal = GetLastCalibrationObj(sqlTrans);

                CommitAndCloseTransaction(sqlTrans);
            }

            return retVal;
        }
        /// <summary>
        /// Always opens its own transaction. It commits only when the table reports success and
        /// rolls back otherwise. It returns false if no transaction could be started.
        /// </summary>
        public bool AddNewCalibration(CalibrationObj obj)
        {
            bool retVal = false;

            SqlTransaction sqlTrans = StartNewTransaction();

            if (sqlTrans != null)
            {
                retVal = AddNewCalibration(sqlTrans, obj);

                if (retVal)
                {
                    CommitAndCloseTransaction(sqlTrans);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                }
            }

            return retVal;
        }
        #endregion
    }

}
#pragma warning restore 1591
