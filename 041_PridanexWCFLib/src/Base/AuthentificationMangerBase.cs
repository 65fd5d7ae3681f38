using System;
using System.Data.SqlClient;
using System.IO;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Interfaces;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;
using System.Linq;
using Pridanex.WCF.Lib.Impl.Table;

namespace Pridanex.WCF.Lib.Base
{
    public class AuthentificationMangerBase : ProfilManagerBase, IAuthentificationInterface
    {
        #region members
        private UserTable _tableUser;
        #endregion

        #region constructor (private default constructor)

        /// <summary>
        /// Initializes the user table and the base manager
        /// </summary>
        protected void Initialize(string sSqlConnectionString)
        {
            _tableUser = new UserTable();
            base.Initialize(sSqlConnectionString);
        }
        #endregion

        #region table methods

        #region private member methods

        /// <summary>
        /// adds a new user and returns the user id
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="user">the appuser object</param>
        /// <returns>the id of the new inserted user</returns>
        private uint AddNewUser(SqlTransaction sqlTrans, AppUser user)
        {
            return _tableUser.AddNewUser(sqlTrans, user);
        }

        /// <summary>
        /// Returns the last user that has loggedin
        /// </summary>
        /// <param name="sqlTrans">sqlTransaction</param>
        /// <returns>the last user that has loggedin</returns>
        private AppUser GetLastLoggedUser(SqlTransaction sqlTrans)
        {
            return _tableUser.GetLastLoggedUser(sqlTrans);
        }

        /// <summary>
        /// Logs in the user with the given id
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="id">the user id to login</param>
        /// <returns>true if succesfull</returns>
        private bool LoggInUser(SqlTransaction sqlTrans, uint id)
        {
            return _tableUser.LoggInUser(sqlTrans, id);
        }

        /// <summary>
        /// Logs out the user with the given id
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="id">the user id to logout</param>
        /// <returns>true if successfull</returns>
        private bool LoggOutUser(SqlTransaction sqlTrans, uint id)
        {
            return _tableUser.LoggOutUser(sqlTrans, id);
        }

        /// <summary>
        /// Retrieves the user using the given name, pasword 
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="sName">name of the user</param>
        /// <param name="sPassword">password of the user</param>
        /// <returns>the user with the given name or null if the user is not found</returns>
        private AppUser GetUserByCredentials(SqlTransaction sqlTrans, string sName, string sPassword)
        {
            return _tableUser.GetUserByCredentials(sqlTrans, sName, sPassword);
        }

        /// <summary>
        /// Retrieves the user using the given id
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="nId">the user id to search for</param>
        /// <returns>the user with the given id or null if the user is not found</returns>
        private AppUser GetUserById(SqlTransaction sqlTrans, uint nId)
        {
            return _tableUser.GetUserById(sqlTrans, nId);
        }


        /// <summary>
        /// Edits an existing user
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="user">the user to edit</param>
        /// <returns>true on success</returns>
        private bool EditUser(SqlTransaction sqlTrans, AppUser user)
        {
            return _tableUser.EditUser(sqlTrans, user);
        }

        /// <summary>
        /// Deletes the user with the given id
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="nId">the id of the user to delete</param>
        /// <returns>true on success</returns>
        private bool DeleteUserById(SqlTransaction sqlTrans, uint nId)
        {
            return _tableUser.DeleteUserById(sqlTrans, nId);
        }

        /// <summary>
        /// Removes the "deleted" flag from a user
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="id">the id of the user to remove the flag from</param>
        /// <returns>true on success</returns>
        private bool RemoveDeleteFlagByUserId(SqlTransaction sqlTrans, uint id)
        {
            return _tableUser.RemoveDeleteFlagByUserId(sqlTrans, id);
        }

        /// <summary>
        /// Retrieves a list of users using the given filter (standard sql statement) 
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="sFilter">where statement including the where keyword</param>
        /// <returns>a list of users</returns>
        private AppUser[] GetUserList(SqlTransaction sqlTrans, string sFilter)
        {
            return _tableUser.GetUserList(sqlTrans, sFilter);
        }

        /// <summary>
        /// retrieves the amount of all users
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <returns>number of users</returns>
        private uint GetUserCount(SqlTransaction sqlTrans)
        {
            return _tableUser.GetUserCount(sqlTrans);
        }

        /// <summary>
        /// Retrieves a user with the given user name
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="sName">the user name of the corresponding user</param>
        /// <returns>the user account with the given name (null = not found)</returns>
        private AppUser GetUserByName(SqlTransaction sqlTrans, string sName)
        {
            return _tableUser.GetUserByName(sqlTrans, sName);
        }
        #endregion

        #region public member methods

        /// <summary>
        /// adds a new user and returns the user id
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="user">the appuser object</param>
        /// <returns>the id of the new inserted user</returns>
        public uint AddNewUser(int nTransActionId, AppUser user)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            var userId = (uint)0;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                userId = AddNewUser(sqlTrans, user);
                if (userId > 0 && user.nUserGroup != (uint)ProfilGroup.Admins)
                {
                    user.nUserId = userId;
                    //if it is not an admin add the user to the corresponding profil
                    if (!AddUserToProfilTable(sqlTrans, user))
                    {
                        userId = 0;
                    }
                }
            }
            if (bManageTransaction)
            {
                if (userId > 0)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }
            return userId;
        }

        /// <summary>
        /// Returns the last user that has loggedin
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <returns>the last user that has loggedin</returns>
        public AppUser GetLastLoggedUser(int nTransActionId)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            AppUser user = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                user = GetLastLoggedUser(sqlTrans);
            }
            if (bManageTransaction)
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

        /// <summary>
        /// Retrieves the user using the given name, pasword 
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="sName">name of the user</param>
        /// <param name="sPassword">password of the user</param>
        /// <returns>the user with the given name or null if the user is not found</returns>
        public AppUser GetUserByCredentials(int nTransActionId, string sName, string sPassword)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            AppUser user = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                user = GetUserByCredentials(sqlTrans, sName, sPassword);
            }
            if (bManageTransaction)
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


        /// <summary>
        /// Retrieves the user using the given id
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="nId">the user id to search for</param>
        /// <returns>the user with the given id or null if the user is not found</returns>
        public AppUser GetUserById(int nTransActionId, uint nId)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            AppUser user = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                user = GetUserById(sqlTrans, nId);
            }
            if (bManageTransaction)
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

        /// <summary>
        /// Retrieves a user with the given user name
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="sName">the user name of the corresponding user</param>
        /// <returns>the user account with the given name (null = not found)</returns>
        public AppUser GetUserByName(int nTransActionId, string sName)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            AppUser user = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                user = GetUserByName(sqlTrans, sName);
            }
            if (bManageTransaction)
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

        /// <summary>
        /// Logs in the user with the given id
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="id">the user id to login</param>
        /// <returns>true if succesfull</returns>
        public bool LoggInUser(int nTransActionId, uint id)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            var bSuccess = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bSuccess = LoggInUser(sqlTrans, id);
            }
            if (bManageTransaction)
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
            return bSuccess;
        }

        /// <summary>
        /// Logs out the user with the given id
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="id">the user id to logout</param>
        /// <returns>true if successfull</returns>
        public bool LoggOutUser(int nTransActionId, uint id)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            var bSuccess = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bSuccess = LoggOutUser(sqlTrans, id);
            }
            if (bManageTransaction)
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
            return bSuccess;
        }

        /// <summary>
        /// Edits an existing user
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="user">the user to edit</param>
        /// <returns>true on success</returns>
        public bool EditUser(int nTransActionId, AppUser user)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            var bSuccess = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bSuccess = EditUser(sqlTrans, user);
            }
            if (bManageTransaction)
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
            return bSuccess;
        }

        /// <summary>
        /// Deletes the user with the given id
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="nId">the id of the user to delete</param>
        /// <returns>true on success</returns>
        public bool DeleteUserById(int nTransActionId, uint nId)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            var bSuccess = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bSuccess = DeleteUserById(sqlTrans, nId);
            }
            if (bManageTransaction)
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
            return bSuccess;
        }

        /// <summary>
        /// Removes the "deleted" flag from a user
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="nId">the id of the user to remove the flag from</param>
        /// <returns>true on success</returns>
        public bool RemoveDeleteFlagByUserId(int nTransActionId, uint nId)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            var bSuccess = false;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bSuccess = RemoveDeleteFlagByUserId(sqlTrans, nId);
            }
            if (bManageTransaction)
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
            return bSuccess;
        }

        /// <summary>
        /// Retrieves a list of users using the given filter (standard sql statement) 
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="sFilter">where statement including the where keyword</param>
        /// <returns>a list of users</returns>
        public AppUser[] GetUserList(int nTransActionId, string sFilter)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            AppUser[] userArray = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                userArray = GetUserList(sqlTrans, sFilter);
            }
            if (bManageTransaction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }
            return userArray;
        }

        /// <summary>
        /// retrieves the amount of all users
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <returns>number of users</returns>
        public uint GetUserCount(int nTransActionId)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            var bSuccess = (uint)0;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bSuccess = GetUserCount(sqlTrans);
            }
            if (bManageTransaction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }
            return bSuccess;
        }

        /// <summary>
        /// Checks the inconsistences between users and tables in profile tree
        /// </summary>
        /// <returns>returns a boolean indicating a consistent tree = true</returns>
        public bool CheckUserToProfilTreeConsistence()
        {
            LoggerService.Instance.LogMethodEnter(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType,
                System.Reflection.MethodInfo.GetCurrentMethod().Name);
            //start transaction
            var sqlTrans = StartNewTransaction();
            if (sqlTrans == null)
            {
                LoggerService.Instance.LogMethodTransactionError(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name);
                return false;
            }
            //retrieve all active users that are not admins
            var sWhere = string.Format("Where C007 = 0 and not (C004 = {0})", Convert.ToString((uint)ProfilGroup.Admins));
            var userActiveList = GetUserList(sqlTrans, sWhere).ToList();

            var bSuccess = CheckUserToProfilTreeConsistence(sqlTrans, userActiveList);

            if (bSuccess)
            {
                CommitAndCloseTransaction(sqlTrans);
            }
            else
            {
                RollbackAndCloseTransaction(sqlTrans);
            }
            LoggerService.Instance.LogMethodQuit(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType,
                System.Reflection.MethodInfo.GetCurrentMethod().Name);
            return bSuccess;
        }

        /// <summary>
        /// Get a stream with a serialized list of test tree nodes
        /// </summary>
        /// <returns>the stream positioned at its beginning</returns>
        public Stream GetTestStream()
        {
            var list = new System.Collections.Generic.List<TreeNode>
            {
                new TreeNode(1000,2000,3000),
                new TreeNode(100, 200, 300),
                new TreeNode(10, 20, 30),
                new TreeNode(1, 2, 3)
            };
            var str = new MemoryStream();
            list.SerializeTo(str);
            str.Flush();
            str.Seek(0, SeekOrigin.Begin);
            return str;
        }
        #endregion
        #endregion
    }
}
