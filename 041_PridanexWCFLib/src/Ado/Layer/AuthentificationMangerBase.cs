using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Ado.Tabels;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Interfaces;

namespace Pridanex.WCF.Lib.Ado.Layer
{
    public class AuthentificationMangerBase : ProfilManagerBase, IAuthentificationInterface
    {
        #region datamember

        // table constructs
        private  UserTable _tableUser;

        #endregion

        protected void Initialize(string sSqlConnectionString)
        {
            _tableUser = new UserTable();
            base.Initialize(sSqlConnectionString);
        }

        private uint AddNewUser(System.Data.SqlClient.SqlTransaction sqlTrans, AppUser user)
        {
            return _tableUser.AddNewUser(sqlTrans, user);
        }

        private AppUser GetLastLoggedUser(System.Data.SqlClient.SqlTransaction sqlTrans)
        {
            return _tableUser.GetLastLoggedUser(sqlTrans);
        }

        private bool LoggInUser(System.Data.SqlClient.SqlTransaction sqlTrans, uint id)
        {
            return _tableUser.LoggInUser(sqlTrans, id);
        }

        private bool LoggOutUser(System.Data.SqlClient.SqlTransaction sqlTrans, uint id)
        {
            return _tableUser.LoggOutUser(sqlTrans, id);
        }

        private AppUser GetUserByCredentials(System.Data.SqlClient.SqlTransaction sqlTrans, string sName, string sPassword)
        {
            return _tableUser.GetUserByCredentials(sqlTrans, sName, sPassword);
        }

        private AppUser GetUserById(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId)
        {
            return _tableUser.GetUserById(sqlTrans, nId);
        }

        private bool EditUser(System.Data.SqlClient.SqlTransaction sqlTrans, AppUser user)
        {
            return _tableUser.EditUser(sqlTrans, user);
        }

        private bool DeleteUserById(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId)
        {
            return _tableUser.DeleteUserById(sqlTrans, nId);
        }

        private bool RemoveDeleteFlagByUserId(System.Data.SqlClient.SqlTransaction sqlTrans, uint id)
        {
            return _tableUser.RemoveDeleteFlagByUserId(sqlTrans, id);
        }

        private AppUser[] GetUserList(System.Data.SqlClient.SqlTransaction sqlTrans, string sFilter)
        {
            return _tableUser.GetUserList(sqlTrans, sFilter);
        }

        private uint GetUserCount(System.Data.SqlClient.SqlTransaction sqlTrans)
        {
            return _tableUser.GetUserCount(sqlTrans);
        }

        private AppUser GetUserByName(System.Data.SqlClient.SqlTransaction sqlTrans, string sName)
        {
            return _tableUser.GetUserByName(sqlTrans, sName);
        }

        #region public functions

        public uint AddNewUser(int nTransActionId, AppUser user)
        {
            bool newTrans = false;
            if(nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            uint newId = 0;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if(sqlTrans != null)
            {
                newId = AddNewUser(sqlTrans, user);
                if (newId > 0 && user.nUserGroup != 3u)
                {
                    // add null entry to t_profil_general
                    user.nUserId = newId;
                    if(!AddUserToProfilTable(sqlTrans, user))
                    {
                        newId = 0;
                    }
                }
            }

            // if transaction was no t provided by parameter commit and clean completly
            if(newTrans)
            {
                if(newId > 0)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return newId;
        }

        public AppUser GetLastLoggedUser(int nTransActionId)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            AppUser user = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                user = GetLastLoggedUser(sqlTrans);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                if (user != null)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return user;
        }

        public AppUser GetUserByCredentials(int nTransActionId, string sName, string sPassword)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            AppUser user = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                user = GetUserByCredentials(sqlTrans, sName, sPassword);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                if (user != null)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return user;
        }

        public AppUser GetUserById(int nTransActionId, uint nId)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            AppUser user = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                user = GetUserById(sqlTrans, nId);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                if (user != null)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return user;
        }

        public AppUser GetUserByName(int nTransActionId, string sName)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            AppUser user = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                user = GetUserByName(sqlTrans, sName);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                if (user != null)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return user;
        }

        public bool LoggInUser(int nTransActionId, uint id)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            bool bRes = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRes = LoggInUser(sqlTrans, id);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                if (bRes)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRes;
        }

        public bool LoggOutUser(int nTransActionId, uint id)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            bool bRes = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRes = LoggOutUser(sqlTrans, id);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                if (bRes)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRes;
        }

        public bool EditUser(int nTransActionId, AppUser user)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            bool bRes = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRes = EditUser(sqlTrans, user);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                if (bRes)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRes;
        }

        public bool DeleteUserById(int nTransActionId, uint nId)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            bool bRes = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRes = DeleteUserById(sqlTrans, nId);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                if (bRes)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRes;
        }

        public bool RemoveDeleteFlagByUserId(int nTransActionId, uint nId)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            bool bRes = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRes = RemoveDeleteFlagByUserId(sqlTrans, nId);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                if (bRes)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRes;
        }

        public AppUser[] GetUserList(int nTransActionId, string sFilter)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            AppUser[] users = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                users = GetUserList(sqlTrans, sFilter);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return users;
        }

        public uint GetUserCount(int nTransActionId)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            uint nUserCount = 0;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                nUserCount = GetUserCount(sqlTrans);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return nUserCount;
        }

        public bool CheckUserToProfilTreeConsistence()
        {
            LoggerService.Instance.LogMethodEnter(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);

            var sqlTrans = StartNewTransaction();
            if(sqlTrans == null)
            {
                LoggerService.Instance.LogMethodTransactionError(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                return false;
            }

            var whereStatement = string.Format("Where C007 = 0 and not (C004 = {0})",
                                               Convert.ToString(3u));
            var lUsers = GetUserList(sqlTrans, whereStatement).ToList();
            var bPassed = CheckUserToProfilTreeConsistence(sqlTrans, lUsers);

            if(bPassed)
            {
                CommitAndCloseTransaction(sqlTrans);
            }
            else
            {
                RollbackAndCloseTransaction(sqlTrans);
            }

            LoggerService.Instance.LogMethodQuit(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
            return bPassed;
        }

        public Stream GetTestStream()
        {
            var treeList = new List<LanreRia.DataObjects.TreeNode>
                    {
                        new LanreRia.DataObjects.TreeNode(1000, 2000, 3000),
                        new LanreRia.DataObjects.TreeNode(100, 200, 300),
                        new LanreRia.DataObjects.TreeNode(10, 20, 30),
                        new LanreRia.DataObjects.TreeNode(1, 2, 3)
                    };

            // convert to stream
            var stream = new MemoryStream();
            treeList.SerializeTo(stream);
            stream.Flush();
            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        #endregion
    }
}
