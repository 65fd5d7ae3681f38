/*
 * Reads and writes settings and calibration records through two table objects, each call running
 * inside a database transaction. The settings methods take a transaction id: 0 makes the method
 * open, own and close its own transaction, while any other id reuses the caller's open transaction
 * and leaves it open. The calibration methods always open and close their own transaction.
 * Initialize must run first, because until it does both tables are null and the private helpers
 * return null, false or an empty string without touching the database.
 */
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Impl.Table;
using System.Data.SqlClient;

namespace Pridanex.WCF.Lib.Base
{
    public class SettingsManagerBase : DatabaseMangerBase, Interfaces.ISettingsManagerBase
    {
        /// <summary>
        /// Null until Initialize creates it, and the private helpers test for that null.
        /// </summary>
        private SettingsTable _tablesettings = null;
        private CalibrationTable _tablecalibartion = null;

        /// <summary>
        /// Creates each table only when it is still null, so calling this again keeps the same
        /// instances, then hands the connection string to the base class.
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

        private SettingsObj GetSettingsFromCode(SqlTransaction sqlTrans, string settingcode)
        {
            if (_tablesettings == null)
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
            if (_tablecalibartion == null)
            {
                return false;
            }
            return _tablecalibartion.AddNewCalibration(sqlTrans, obj);
        }

        #region Interface

        /// <summary>
        /// Interface for the GetSettingsFromCode Method to manage transaction mode
        /// </summary>
        public SettingsObj GetSettingsFromCode(int nTransActionId, string settingcode)
        {
            bool result = false;
            // An id of 0 means the caller has no transaction, so one is opened here and result
            // records that this method owns it and must close it.
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                result = true;
            }

            SettingsObj res = null;
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            // When no transaction is found for the id, nothing is read and res stays null.
            if (sqlTrans != null)
            {
                res = GetSettingsFromCode(sqlTrans, settingcode);
            }

            // The owned transaction is committed whether or not a row was found, since this path
            // only reads; a caller's transaction is left open.
            if (result)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }
            return res;
        }

        /// <summary>
        /// Interface for the WriteSettingsByCode Method to manage transaction mode
        /// </summary>
        public bool WriteSettingsByCode(int nTransActionId, SettingsObj data)
        {
            bool result = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                result = true;
            }

            bool res = false;
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            // When no transaction is found for the id, nothing is written and res stays false.
            if (sqlTrans != null)
            {
                res = WriteSettingsByCode(sqlTrans, data);
            }

            // Only a transaction this method opened is finished here: for example, id 0 with a
            // write that returns false is rolled back, while a caller-supplied id is left open for
            // the caller to commit or roll back.
            if (result)
            {
                if (res)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }
            return res;
        }

        public string GetLastCalibrationSignature()
        {
            string result = string.Empty;

            // If no read-only transaction can be started, nothing is read and the empty string is
            // returned.
            SqlTransaction sqlTrans = StartReadOnlyTransaction();
            if (sqlTrans != null)
            {
                result = GetLastCalibrationSignature(sqlTrans);
                CommitAndCloseTransaction(sqlTrans);
            }
            return result;
        }

        public CalibrationObj GetLastCalibrationObj()
        {
            CalibrationObj result = null;

            // If no read-only transaction can be started, this returns null, the same value as
            // when no calibration is found.
            SqlTransaction sqlTrans = StartReadOnlyTransaction();
            if (sqlTrans != null)
            {
                result = GetLastCalibrationObj(sqlTrans);
                CommitAndCloseTransaction(sqlTrans);
            }
            return result;
        }

        public bool AddNewCalibration(CalibrationObj obj)
        {
            bool result = false;
            // The insert always gets its own transaction and is committed only when the table
            // reports success; otherwise it is rolled back.
            SqlTransaction sqlTrans = StartNewTransaction();
            if (sqlTrans != null)
            {
                result = AddNewCalibration(sqlTrans, obj);
                if (result)
                {
                    CommitAndCloseTransaction(sqlTrans);
                }
                else
                {
                    RollbackAndCloseTransaction(sqlTrans);
                }
            }
            return result;
        }
        
        #endregion


    }
}
