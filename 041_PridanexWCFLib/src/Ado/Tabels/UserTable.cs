/*
 * Stores application users in T_PRO_User and covers the table's whole life: creation and version
 * upgrades, adding and editing through a DataAdapter, lookups by id, name, credentials or latest
 * login, login bookkeeping and deletion by flag. All single-user reads go through
 * GetUserBySqlStatement and GetUserFromReader, so the column-to-field mapping for reading lives in
 * one place, while AddNewUser and EditUser each map fields back to columns. Every method uses the
 * caller's transaction and turns errors into null, 0 or false after logging them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Ado.Tabels
{
    public class UserTable : PridanexTableBase
    {
        public UserTable()
            : base("T_PRO_User")
        { }

    	#region String library

        /// <summary>
        /// Fourteen columns, C000 to C013. The five bit flags C007, C010, C011, C012 and C013 are
        /// NOT NULL, so every insert has to supply them, which AddNewUser does.
        /// </summary>
        public string GetCreationString()
        {
            string str = "CREATE TABLE " + TableName + " (";
            str += "C000 bigint PRIMARY KEY,";		// -> id
            str += "C001 varchar(20) NULL,";	// -> Name
            str += "C002 varchar(10) NULL,";	// -> Password
            str += "C003 varchar(255) NULL,";	// -> Description
            str += "C004 integer NULL,";	// -> Usergroup
            str += "C005 datetime NULL,";	// -> date created
            str += "C006 varchar(50) NULL,";	// -> app name
            str += "C007 bit NOT NULL,";	// -> user blocked
            str += "C008 integer NULL,";	// -> logg in counting
            str += "C009 datetime NULL,";	// -> last logg in
            str += "C010 bit NOT NULL,";	// -> user logged in
            str += "C011 bit NOT NULL,";	// -> show docs
            str += "C012 bit NOT NULL,";        // -> user deleted and deprecated
            str += "C013 bit NOT NULL";         // -> automatic archiv active
            str += ")";
            return str;
        }

        /// <summary>
        /// Returns the schema change needed to reach a version, or an empty string when that
        /// version has none; only version 3 has one, giving "ALTER table T_PRO_User add C013 bit".
        /// </summary>
        public static string GetTableAlterString(int version)
        {
            string columns = string.Empty;

            switch (version)
            {
                case 3:
                    columns = "C013 bit";
                    break;
            }

            if (string.IsNullOrEmpty(columns))
                return string.Empty;

            return string.Format("ALTER table T_PRO_User add {0}", columns);
        }

        /// <summary>
        /// Companion to GetTableAlterString for the same version, and it must run after it, since
        /// it writes the column that statement adds. Version 3 gives "UPDATE T_PRO_User Set C013 =
        /// 1", filling the new column for every existing row. Without it those rows hold no value
        /// in C013, and GetUserFromReader fails on them because Convert.ToBoolean throws for
        /// DBNull.
        /// </summary>
        public static string GetTableUpdateString(int version)
        {
            string value = string.Empty;

            switch (version)
            {
                case 3:
                    value = "C013 = 1";
                    break;
            }

            if (string.IsNullOrEmpty(value))
                return string.Empty;

            return string.Format("UPDATE T_PRO_User Set {0}", value);
        }

        #endregion

        #region Login and Changing User Passwords ways

        public uint AddNewUser(SqlTransaction sqlTrans, AppUser user)
        {
            if (user == null)
            {
                LoggerService.Instance.LogMethodError(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, "No valid user object");
                return 0;
            }
            // The condition only serves to load the column schema into the DataTable. The
            // SqlCommandBuilder derives the INSERT from this SELECT, and any row it fetches is
            // left unchanged and not written back.
            string sqlstatement = string.Format("SELECT * From {0} Where C000 = 0", TableName);
            uint nId;
            try
            {
                SqlCommand sqlCmd = new SqlCommand(sqlstatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter sqlDa = new SqlDataAdapter(sqlCmd);
                // The builder is never used by name, but creating it attaches it to the adapter,
                // which is what lets sqlDa.Update generate the INSERT.
                SqlCommandBuilder builder = new SqlCommandBuilder(sqlDa);
                DataTable dt = new DataTable(TableName);
                sqlDa.Fill(dt);
                nId = GetNextPrimaryId(sqlTrans);
                DataRow drToInsert = dt.NewRow();
                drToInsert["C000"] = nId;
                drToInsert["C001"] = user.sUserName;
                drToInsert["C002"] = user.sPassword;
                drToInsert["C003"] = user.sDescription;
                drToInsert["C004"] = user.nUserGroup;
                drToInsert["C005"] = user.dateCreate;
                drToInsert["C006"] = user.sAppName;
                drToInsert["C007"] = user.bUserBlocked;
                drToInsert["C008"] = user.nLogginCount;
                drToInsert["C009"] = user.dateLastLock;
                drToInsert["C010"] = user.bUserLoggedIn;
                drToInsert["C011"] = user.bUserShowDocs;
                drToInsert["C012"] = user.bUserDeprecated;
                drToInsert["C013"] = user.bAutoArchiv;
                dt.Rows.Add(drToInsert);
                // Sends one INSERT for the single added row; a failure here ends in the catch and
                // returns 0.
                sqlDa.Update(dt);
        	}
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
            return nId;
        }
        public AppUser GetLastLoggedUser(SqlTransaction sqlTrans)
        {
            // Picks the row with the newest C009. If several rows share it, the first one read
            // wins; if C009 is NULL everywhere, Max gives NULL and nothing matches.
            string sqlstatement = string.Format("Select * From {0} Where C009 = (Select Max(C009) From {0})", TableName);
            AppUser user = GetUserBySqlStatement(sqlTrans, sqlstatement);
            // A blocked or deleted latest user yields null rather than the next most recent one.
            if ((user == null) || (user.bUserDeprecated) || (user.bUserBlocked))
                return null;
            return user;
        }
        public AppUser GetUserByCredentials(SqlTransaction sqlTrans, string sName, string sPassword)
        {
            // Name and password are both compared in SQL as parameters; the blocked and deleted
            // flags are not checked here, unlike in GetLastLoggedUser.
            string sqlstatement = "Select * From " + TableName +
                            " Where C001 = @user_name and C002 = @user_password";
            return GetUserBySqlStatement(sqlTrans, sqlstatement,
                                         new SqlParameter("@user_name", sName ?? string.Empty),
                                         new SqlParameter("@user_password", sPassword ?? string.Empty));
        }
        public AppUser GetUserById(SqlTransaction sqlTrans, uint nId)
        {
            string sqlstatement = "Select * From " + TableName +
                                    " Where C000 = " + Convert.ToString(nId);
            return GetUserBySqlStatement(sqlTrans, sqlstatement);
        }
        public AppUser GetUserByName(SqlTransaction sqlTrans, string sName)
        {
            string sqlstatement = "Select * From " + TableName +
                                    " Where C001 = @user_name";
            return GetUserBySqlStatement(sqlTrans, sqlstatement,
                                         new SqlParameter("@user_name", sName ?? string.Empty));
        }
        /// <summary>
        /// Shared reader for single users: it reads only the first row, and gives null for an empty
        /// statement, no match or an error, so callers cannot tell these apart. The SqlParameter
        /// objects are added to this command's collection, which is why each caller creates new
        /// ones per call; one instance cannot sit in two commands.
        /// </summary>
        private AppUser GetUserBySqlStatement(SqlTransaction sqlTrans, string sSqlStatement, params SqlParameter[] parameters)
        {
            if (string.IsNullOrEmpty(sSqlStatement))
                return null;
            SqlDataReader dr = null;
            AppUser userToGet = null;
            try
            {
                SqlCommand sqlCmd = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                if (parameters != null)
                    sqlCmd.Parameters.AddRange(parameters);
                dr = sqlCmd.ExecuteReader();
                if ((dr.HasRows)&&(dr.Read()))
                {
                    userToGet = GetUserFromReader(dr);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            finally
            {
                if ((dr != null) && (!dr.IsClosed))
                    dr.Close();
            }
            return userToGet;
        }
        public AppUser[] GetUserList(SqlTransaction sqlTrans, string sFilter)
        {
            List<AppUser> list = new List<AppUser>();
            SqlDataReader dr = null;
            try
            {
                // sFilter sits right after the table name and is followed by " and C012 = 0", so
                // it must be a WHERE clause with at least one condition. "Where C004 = 2" gives
                // "... Where C004 = 2 and C012 = 0 Order By C001". Deleted users are left out and
                // the list is sorted by name.
                string sqlStatement = "SELECT * From " + TableName +
                                    " " + sFilter + " and C012 = 0 Order By C001";
                SqlCommand sqlCmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                dr = sqlCmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        list.Add(GetUserFromReader(dr));
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            finally
            {
                if ((dr != null) && (!dr.IsClosed))
                    dr.Close();
            }
            // No rows gives an empty array; only an error gives null.
            return list.ToArray();
        }
        /// <summary>
        /// Convert.ToString turns a NULL in C001, C002, C003 or C006 into an empty string.
        /// Convert.ToUInt32 and Convert.ToDateTime throw on DBNull, so a NULL in C004, C005, C008
        /// or C009 makes the whole read fail, and a negative C004 or C008 throws an
        /// OverflowException.
        /// </summary>
        private AppUser GetUserFromReader(SqlDataReader dr)
        {
            return new AppUser
                                {
                                    nUserId = Convert.ToUInt32(dr["C000"]),
                                    sUserName = Convert.ToString(dr["C001"]),
                                    sPassword = Convert.ToString(dr["C002"]),
                                    sDescription = Convert.ToString(dr["C003"]),
                                    nUserGroup = Convert.ToUInt32(dr["C004"]),
                                    dateCreate = Convert.ToDateTime(dr["C005"]),
                                    sAppName = Convert.ToString(dr["C006"]),
                                    bUserBlocked = Convert.ToBoolean(dr["C007"]),
                                    nLogginCount = Convert.ToUInt32(dr["C008"]),
                                    dateLastLock = Convert.ToDateTime(dr["C009"]),
                                    bUserLoggedIn = Convert.ToBoolean(dr["C010"]),
                                    bUserShowDocs = Convert.ToBoolean(dr["C011"]),
                                    bUserDeprecated = Convert.ToBoolean(dr["C012"]),
                                    bAutoArchiv = Convert.ToBoolean(dr["C013"])
                                };
        }
        public bool LoggInUser(SqlTransaction sqlTrans, uint id)
        {
            try
            {
                string sqlstatement = "Update " + TableName;
                // Counts the login in SQL itself; if C008 is NULL the sum stays NULL. C009 gets
                // the server's clock, not the caller's.
                sqlstatement += " Set C008 = C008 + 1, ";
                sqlstatement += " C009 = GETDATE(), ";
                sqlstatement += " C010 = 1 ";
                sqlstatement += " Where C000 = " + Convert.ToString(id);
                if (!ExecuteDatabaseStatement(sqlTrans, sqlstatement)) return false;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // Alles ok
            return true;
        }
        public bool LoggOutUser(SqlTransaction sqlTrans, uint id)
        {
            try
            {
                string sqlstatement = "Update " + TableName;
                // Only the logged-in flag is cleared; login count and last login time stay as they
                // were.
                sqlstatement += " Set C010 = 0 ";
                sqlstatement += " Where C000 = " + Convert.ToString(id);
                if (!ExecuteDatabaseStatement(sqlTrans, sqlstatement)) return false;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // Alles ok
            return true;
        }
        /// <summary>
        /// user must not be null: it is dereferenced before the try block, so a null argument
        /// throws instead of returning false. An unknown id loads no row, Update has nothing to
        /// write, and the result is still true.
        /// </summary>
        public bool EditUser(SqlTransaction sqlTrans, AppUser user)
        {
            string sqlStatement = "SELECT * From " + TableName + " Where C000 = " +
                                    Convert.ToString(user.nUserId);
            try
            {
                SqlCommand sqlCmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter sqlDa = new SqlDataAdapter(sqlCmd);
                SqlCommandBuilder builder = new SqlCommandBuilder(sqlDa);
                DataTable dt = new DataTable(TableName);
                sqlDa.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    if (dr != null)
                    {
                        dr.BeginEdit();
                        dr["C001"] = user.sUserName;
                        dr["C002"] = user.sPassword;
                        dr["C003"] = user.sDescription;
                        dr["C004"] = user.nUserGroup;
                        dr["C005"] = user.dateCreate;
                        dr["C006"] = user.sAppName;
                        dr["C007"] = user.bUserBlocked;
                        dr["C008"] = user.nLogginCount;
                        dr["C009"] = user.dateLastLock;
                        dr["C010"] = user.bUserLoggedIn;
                        dr["C011"] = user.bUserShowDocs;
                        // C000 and C012 are not written, so editing keeps the id and never changes
                        // the deletion flag; only DeleteUserById and RemoveDeleteFlagByUserId in
                        // this class set it.
                        dr["C013"] = user.bAutoArchiv;
                        dr.EndEdit();
                    }
                }
                // The builder generates the UPDATE for the edited row.
                sqlDa.Update(dt);
        	}
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }

        #endregion

        #region Delete User ways

        /// <summary>
        /// Counts users whose deletion flag is clear; a 0 returned on error cannot be told apart
        /// from an empty table.
        /// </summary>
        public uint GetUserCount(SqlTransaction sqlTrans)
        {
            try
            {
                string sqlStatement = "Select Count(C000) from " + TableName +
                                    " Where C012 = 0";
                return GetUIntScalar(sqlTrans, sqlStatement);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
        }
        public bool DeleteUserById(SqlTransaction sqlTrans, uint id)
        {
            try
            {
                string sqlstatement = "Update " + TableName;
                // The row is kept and only flagged, so GetUserById still finds it while
                // GetUserList and GetUserCount skip it; RemoveDeleteFlagByUserId undoes this.
                sqlstatement += " Set C012 = 1 ";
                sqlstatement += " Where C000 = " + Convert.ToString(id);
                if (!ExecuteDatabaseStatement(sqlTrans, sqlstatement)) return false;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // Alles ok
            return true;
        }
        public bool RemoveDeleteFlagByUserId(SqlTransaction sqlTrans, uint id)
        {
            try
            {
                string sqlstatement = "Update " + TableName;
                sqlstatement += " Set C012 = 0 ";
                sqlstatement += " Where C000 = " + Convert.ToString(id);
                if (!ExecuteDatabaseStatement(sqlTrans, sqlstatement)) return false;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // Alles ok
            return true;
        }

        #endregion
    }
}
