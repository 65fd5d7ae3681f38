/*
 * Maps application users onto one table whose fourteen columns, C000 to C013, hold the key and the
 * AppUser fields. It covers table creation, schema upgrade, insert, lookup, edit, login state and
 * soft deletion. The single-user lookups share GetUserBySqlStatement, which maps one row into an
 * AppUser, and GetUserList reads many rows with the same column mapping. Inserts and edits go
 * through a DataSet and a SqlDataAdapter whose SqlCommandBuilder generates the write statement.
 * Deletion only sets C012: GetUserList and GetUserCount skip such rows, but lookups by id, name or
 * credentials do not.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class UserTable : PridanexTableBase
    {
        #region Members

        /// <summary>
        /// Read by the static upgrade methods, which have no instance and so cannot use TableName.
        /// </summary>
        private const string _tableName = "T_PRO_User";
        
        LogWriter _logger = LoggerService.Instance.GetLogger();
        SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

        #endregion
        #region	Constructors and Initialization

        public UserTable() : base("T_PRO_User")
        {

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns SQl Statement to create Table
        /// </summary>
        /// <returns></returns>
        public string GetCreationString()
        {
            // This column list must stay in step with the reads in GetUserBySqlStatement and
            // GetUserList and the writes in AddNewUser and EditUser, which all address columns by
            // the names C000 to C013.
            string sSqlString = "CREATE TABLE " + TableName + " (";
            sSqlString += "C000 bigint PRIMARY KEY,";
            sSqlString += "C001 varchar(20) NULL,";
            sSqlString += "C002 varchar(10) NULL,";
            sSqlString += "C003 varchar(255) NULL,";
            sSqlString += "C004 integer NULL,";
            sSqlString += "C005 datetime NULL,";
            sSqlString += "C006 varchar(50) NULL,";
            sSqlString += "C007 bit NOT NULL,";
            sSqlString += "C008 integer NULL,";
            sSqlString += "C009 datetime NULL,";
            sSqlString += "C010 bit NOT NULL,";
            sSqlString += "C011 bit NOT NULL,";
            sSqlString += "C012 bit NOT NULL,";
            sSqlString += "C013 bit NOT NULL";
            sSqlString += ")";

            return sSqlString;
        }

        /// <summary>
        /// Yields an ALTER TABLE that adds C013 when version is 3, and an empty string for every
        /// other version, so callers can skip versions with no schema change. The column is added
        /// without NOT NULL, and GetTableUpdateString for the same version then fills it.
        /// </summary>
        public static string GetTableAlterString(int version)
        {
            string columnInfo = string.Empty;

            switch (version)
            {
                case 3:
                    columnInfo = "C013 bit";
                    break;
            }

            if (string.IsNullOrEmpty(columnInfo))
            {
                return string.Empty;
            }

            return string.Format("ALTER table {0} add {1}", _tableName, columnInfo);
        }

        /// <summary>
        /// Empty for every version but 3. For version 3 it yields an UPDATE with no WHERE that sets
        /// C013 to 1 on every row. It must run after the matching GetTableAlterString statement,
        /// because the column has to exist first.
        /// </summary>
        public static string GetTableUpdateString(int version)
        {
            string columnInfo = string.Empty;

            switch (version)
            {
                case 3:
                    columnInfo = "C013 = 1";
                    break;
            }

            if (string.IsNullOrEmpty(columnInfo))
            {
                return string.Empty;
            }

            return string.Format("UPDATE {0} Set {1}", _tableName, columnInfo);
        }

        /// <summary>
        /// Returns the new key, or 0 when user is null or any step throws.
        /// </summary>
        public uint AddNewUser(SqlTransaction sqlTrans, AppUser user)
        {
            if (user == null)
            {
                LoggerService.Instance.LogMethodError(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, "No valid user object");
                return 0;
            }

            // This select only gives the adapter and command builder the table's columns and key.
            // It asks for key 0, so normally no row is loaded and the DataTable starts empty.
            string sSql = string.Format("SELECT * From {0} Where C000 = 0", TableName);

            // The unique name labels both the DataSet and its DataTable, so the later lookups by
            // that name find the filled table.
            string sUniqueTmpTableName = _helper.GetUniqueTempTableName();
            uint uiId = 0;

            try
            {
                // Get the data from the database table:
                var dbCommand = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                // The SqlCommandBuilder created just below is not kept in a variable, but it
                // attaches to this adapter and generates the INSERT that Update runs. That
                // generation needs the primary key C000 in the select.
                var adapter = new SqlDataAdapter(dbCommand);

                // Initialize the required command builder for the updates:
                new SqlCommandBuilder(adapter);

                // Create a table which will contain the data from the table:
                var dataSet = new DataSet(sUniqueTmpTableName);
                // Fill creates the DataTable's columns from the select's schema, and the new row
                // below relies on those column names.
                adapter.Fill(dataSet, sUniqueTmpTableName);

				// ID incrementieren.
				_helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref uiId);
				// The key is one above the helper's value, so 12 gives 13. It is read after Fill
				// and written by Update in the same transaction.
				uiId = uiId + 1;

				// Create a new row:
				DataRow dataRow = dataSet.Tables[sUniqueTmpTableName].NewRow();
				// Every column from C000 to C013 is set from the AppUser, so the insert writes the
				// full record, including the blocked, logged-in and deleted flags, exactly as the
				// caller supplies them.
				dataRow["C000"] = uiId;
				dataRow["C001"] = user.sUserName;
                dataRow["C002"] = user.sPassword;
                dataRow["C003"] = user.sDescription;
                dataRow["C004"] = user.nUserGroup;
                dataRow["C005"] = user.dateCreate;
                dataRow["C006"] = user.sAppName;
                dataRow["C007"] = user.bUserBlocked;
                dataRow["C008"] = user.nLogginCount;
                dataRow["C009"] = user.dateLastLock;
                dataRow["C010"] = user.bUserLoggedIn;
                dataRow["C011"] = user.bUserShowDocs;
                dataRow["C012"] = user.bUserDeprecated;
                dataRow["C013"] = user.bAutoArchiv;

                // Make the datarow known to the table:
                dataSet.Tables[sUniqueTmpTableName].Rows.Add(dataRow);

                // Write the update back to the database:
                adapter.Update(dataSet, sUniqueTmpTableName);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }

            return uiId;
        }

        public AppUser GetLastLoggedUser(SqlTransaction sqlTrans)
        {
            // Picks the row with the greatest C009, which LoggInUser stamps with the server time,
            // so this is the user who logged in most recently. On a tie, the first row the reader
            // returns wins. Rows with NULL C009 are never chosen by MAX.
            string sSql = string.Format("Select * From {0} Where C009 = (Select Max(C009) From {0})", TableName);
            var user = GetUserBySqlStatement(sqlTrans, sSql);

            // A null user means the read failed. A user flagged deleted (C012) or blocked (C007)
            // is withheld and also reported as null, but when no row matches, the default AppUser
            // from GetUserBySqlStatement passes through.
            if (user == null || user.bUserDeprecated || user.bUserBlocked)
            {
                return null;
            }

            return user;
        }

        public AppUser GetUserByCredentials(SqlTransaction sqlTrans, string sName, string sPassword)
        {
            // Name and password are compared for equality through parameters, and null arguments
            // become empty strings.
            string sSql = "Select * From " + TableName + " Where C001 = @name and C002 = @password";

            return GetUserBySqlStatement(sqlTrans, sSql,
                new SqlParameter("@name", sName ?? string.Empty),
                new SqlParameter("@password", sPassword ?? string.Empty));
        }

        /// <summary>
        /// Does not filter on C012, so a soft-deleted user is still returned by id.
        /// </summary>
        public AppUser GetUserById(SqlTransaction sqlTrans, uint nId)
        {
            string sSql = "Select * From " + TableName + " Where C000 = " + Convert.ToString(nId);
            return GetUserBySqlStatement(sqlTrans, sSql);
        }

        public AppUser GetUserByName(SqlTransaction sqlTrans, string sName)
        {
            string sSql = "Select * From " + TableName + " Where C001 = @name";
            return GetUserBySqlStatement(sqlTrans, sSql, new SqlParameter("@name", sName ?? string.Empty));
        }


        /// <summary>
        /// Shared by every single-user lookup: it runs the statement with any parameters and maps
        /// the first row. When nothing matches, the result is a default AppUser rather than null,
        /// so callers must inspect its fields to detect a missing user. Null comes back only for an
        /// empty statement or an exception.
        /// </summary>
        private AppUser GetUserBySqlStatement(SqlTransaction sqlTrans, string sSqlStatement, params SqlParameter[] parameters)
        {
            if (string.IsNullOrEmpty(sSqlStatement))
            {
                return null;
            }

            SqlDataReader sqlReader = null;
            AppUser recordObject = new AppUser();

            try
            {
                var dbCommand = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                // A params array is always supplied, even an empty one when the caller passes no
                // parameters, so this check only matters when null is passed explicitly.
                if (parameters != null) dbCommand.Parameters.AddRange(parameters);
                sqlReader = dbCommand.ExecuteReader();

                // A NULL in any column converted to a date, number or bool makes Convert throw on
                // DBNull, and the catch turns that into a null result. NULL text columns become
                // empty strings.
                if (sqlReader.HasRows && sqlReader.Read())
                {
                    recordObject.nUserId = Convert.ToUInt32(sqlReader["C000"]);
                    recordObject.sUserName = Convert.ToString(sqlReader["C001"]);
                    recordObject.sPassword = Convert.ToString(sqlReader["C002"]);
                    recordObject.sDescription = Convert.ToString(sqlReader["C003"]);
                    recordObject.nUserGroup = Convert.ToUInt32(sqlReader["C004"]);
                    recordObject.dateCreate = Convert.ToDateTime(sqlReader["C005"]);
                    recordObject.sAppName = Convert.ToString(sqlReader["C006"]);
                    recordObject.bUserBlocked = Convert.ToBoolean(sqlReader["C007"]);
                    recordObject.nLogginCount = Convert.ToUInt32(sqlReader["C008"]);
                    recordObject.dateLastLock = Convert.ToDateTime(sqlReader["C009"]);
                    recordObject.bUserLoggedIn = Convert.ToBoolean(sqlReader["C010"]);
                    recordObject.bUserShowDocs = Convert.ToBoolean(sqlReader["C011"]);
                    recordObject.bUserDeprecated = Convert.ToBoolean(sqlReader["C012"]);
                    recordObject.bAutoArchiv = Convert.ToBoolean(sqlReader["C013"]);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            finally
            {
                // Closed in finally because the reader is not in a using block, which frees the
                // connection for the next command in the transaction.
                if (sqlReader != null && !sqlReader.IsClosed) sqlReader.Close();
            }

            return recordObject;
        }

        /// <summary>
        /// Returns the users that are not soft-deleted, sorted by C001. An empty array means no
        /// match; null means failure.
        /// </summary>
        public AppUser[] GetUserList(SqlTransaction sqlTrans, string sFilter)
        {
            List<AppUser> listUsers = new List<AppUser>();

            SqlDataReader sqlReader = null;

            try
            {
                // sFilter must supply the WHERE clause itself, for example "Where C004 = 2",
                // because " and C012 = 0" is appended directly after it.
                string sSql = "SELECT * From " + TableName + " " + sFilter + " and C012 = 0 Order By C001";
                var request = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);

                sqlReader = request.ExecuteReader();

                if (sqlReader.HasRows)
                {
                    while (sqlReader.Read())
                    {
                        // Uses the same column-to-field mapping as GetUserBySqlStatement, so a
                        // NULL in a non-text column of any row aborts the whole list with a null
                        // result.
                        var user = new AppUser()
                        {
							nUserId = Convert.ToUInt32	(sqlReader["C000"]),
							sUserName = Convert.ToString (sqlReader["C001"]),
							sPassword = Convert.ToString (sqlReader["C002"]),
							sDescription = Convert.ToString(sqlReader["C003"]),
							nUserGroup = Convert.ToUInt32	(sqlReader["C004"]),
							dateCreate = Convert.ToDateTime(sqlReader["C005"]),
							sAppName = Convert.ToString	(sqlReader["C006"]),
							bUserBlocked = Convert.ToBoolean(sqlReader["C007"]),
							nLogginCount = Convert.ToUInt32	(sqlReader["C008"]),
							dateLastLock = Convert.ToDateTime(sqlReader["C009"]),
							bUserLoggedIn = Convert.ToBoolean(sqlReader["C010"]),
							bUserShowDocs = Convert.ToBoolean(sqlReader["C011"]),
                            bUserDeprecated = Convert.ToBoolean(sqlReader["C012"]),
                            bAutoArchiv = Convert.ToBoolean(sqlReader["C013"])
                        };

                        listUsers.Add(user);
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
                if (sqlReader != null && !sqlReader.IsClosed) sqlReader.Close();
            }

            return listUsers.ToArray();
        }

        /// <summary>
        /// In one statement, increments C008, stamps C009 with the database server's time and sets
        /// C010 to 1. A NULL C008 stays NULL, because NULL + 1 is NULL in SQL.
        /// </summary>
        public bool LoggInUser(SqlTransaction sqlTrans, uint id)
        {
            try
            {
                string sSql = "Update " + TableName;
                sSql += " Set C008 = C008 + 1, ";
                sSql += " C009 = GETDATE(), ";
                sSql += " C010 = 1 ";
                sSql += " Where C000 = " + Convert.ToString(id);

                _helper.ExecuteDatabaseStatement(sqlTrans, sSql);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only clears C010. C008 and C009 keep their values from the last login, so
        /// GetLastLoggedUser still finds this user after logout.
        /// </summary>
        public bool LoggOutUser(SqlTransaction sqlTrans, uint id)
        {
            try
            {
                string sSql = "Update " + TableName;
                sSql += " Set C010 = 0 ";
                sSql += " Where C000 = " + Convert.ToString(id);

                _helper.ExecuteDatabaseStatement(sqlTrans, sSql);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the row by key, overwrites C001 to C011 and C013 from user, and lets the adapter's
        /// generated UPDATE write them back. C000 and C012 are left as stored, so editing never
        /// changes the key or the deleted flag; RemoveDeleteFlagByUserId handles that flag.
        /// </summary>
        public bool EditUser(SqlTransaction sqlTrans, AppUser user)
        {
            string sSql = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(user.nUserId);
            string sUniqueTmpTableName = _helper.GetUniqueTempTableName();

            try
            {
                // Get the data from the database table:
                var dbCommand = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                var adapter = new SqlDataAdapter(dbCommand);

                // Initialize the required command builder for the updates:
                new SqlCommandBuilder(adapter);

                // Create a table which will contain the data from the table:
                var dataSet = new DataSet(sUniqueTmpTableName);
                adapter.Fill(dataSet, sUniqueTmpTableName);

                // When no row has the key, nothing is written and the method still returns true.
                if (dataSet.Tables[sUniqueTmpTableName].Rows.Count > 0)
                {
                    // Get the existing row:
                    DataRow dataRow = dataSet.Tables[sUniqueTmpTableName].Rows[0];
                    if (dataRow != null)
                    {
                        dataRow.BeginEdit();
                        dataRow["C001"] = user.sUserName;
                        dataRow["C002"] = user.sPassword;
                        dataRow["C003"] = user.sDescription;
                        dataRow["C004"] = user.nUserGroup;
                        dataRow["C005"] = user.dateCreate;
                        dataRow["C006"] = user.sAppName;
                        dataRow["C007"] = user.bUserBlocked;
                        dataRow["C008"] = user.nLogginCount;
                        dataRow["C009"] = user.dateLastLock;
                        dataRow["C010"] = user.bUserLoggedIn;
                        dataRow["C011"] = user.bUserShowDocs;
                        dataRow["C013"] = user.bAutoArchiv;
                        dataRow.EndEdit();
                    }

                    // Write the update back to the database:
                    adapter.Update(dataSet, sUniqueTmpTableName);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts rows with C012 = 0, the same deleted filter GetUserList adds. The count comes
        /// back through the helper's ref argument, which starts at 0, and is cast to uint.
        /// Exceptions are not caught here.
        /// </summary>
        public uint GetUserCount(SqlTransaction sqlTrans)
        {
            int nCount = 0;

            string sSqlCommand = "Select Count(C000) from " + TableName + " Where C012 = 0";
            _helper.GetIntScalar(sqlTrans, sSqlCommand, ref nCount);

            return (uint)nCount;
        }

        /// <summary>
        /// Soft delete: the row stays and only C012 is set to 1, which GetUserList and GetUserCount
        /// then exclude.
        /// </summary>
        public bool DeleteUserById(SqlTransaction sqlTrans, uint id)
        {
            try
            {
                string sSql = "Update " + TableName;
                sSql += " Set C012 = 1 ";
                sSql += " Where C000 = " + Convert.ToString(id);

                _helper.ExecuteDatabaseStatement(sqlTrans, sSql);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
            
        }

        /// <summary>
        /// Undoes DeleteUserById by resetting C012 to 0, making the user visible again to
        /// GetUserList and GetUserCount.
        /// </summary>
        public bool RemoveDeleteFlagByUserId(SqlTransaction sqlTrans, uint id)
        {
            try
            {
                string sSql = "Update " + TableName;
                sSql += " Set C012 = 0 ";
                sSql += " Where C000 = " + Convert.ToString(id);

                _helper.ExecuteDatabaseStatement(sqlTrans, sSql);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }
        #endregion
    }
}
