/*
 * Maps user records to and from the T_PRO_User table, whose columns are named only C000 to C013.
 * SELECT_STATEMENT gives each column an alias, and the reader constructor reads the row by those
 * aliases. SetAllCommandParameter fills the @-parameters used by INSERT_STATEMENT and
 * UPDATE_STATEMENT. SetMaxIdPlusOne turns the result of GET_MAX_ID_STATEMENT into the next key.
 * The static lookups each open their own connection from SqlDataManager, log any exception and
 * rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;

using log4net;

using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;

using System.Data;
using System.Data.SqlClient;
using EvdeNo.SelreVan.Interfaces;

namespace EvdeNo.SelreVan
{
    class SqlPridanexUser : PridanexUser, ISqlPridanexUser
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constants
        /// <summary>
        /// Evaluates to "IDX_T_PRO_USER_C000". Only the table name is upper-cased with the
        /// invariant culture.
        /// </summary>
        internal static readonly string _indexName = "IDX_" + TABLE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;
        internal const string TABLE_NAME = "T_PRO_User";
        internal const string INDEX_COLUMN_NAME = "C000";
        internal const string CREATION_STRING_STATEMENT = "CREATE TABLE T_PRO_User (" +
            "C000 bigint PRIMARY KEY," +
            "C001 varchar(20) NULL," +
            "C002 varchar(10) NULL," +
            "C003 varchar(255) NULL," +
            "C004 integer NULL," +
            "C005 datetime NULL," +
            "C006 varchar(50) NULL," +
            "C007 bit NOT NULL," +
            "C008 integer NULL," +
            "C009 datetime NULL," +
            "C010 bit NOT NULL," +
            "C011 bit NOT NULL," +
            "C012 bit NOT NULL," +
            "C013 bit NOT NULL)";
        internal const string SELECT_STATEMENT = @"SELECT C000 as Id, C001 as Name, C002 as Password, C003 as Description, C004 as UserGroupId, C005 as DateCreate, C006 as AppName, C007 as Blocked, C008 as LogginCount, C009 as DateLastLock, C010 as LoggedIn, C011 as ShowDocs, C012 as Deprecated, C013 as AutoArchiv FROM " + TABLE_NAME;
        /// <summary>
        /// Both WHERE fragments also require C012=0, so users whose Deprecated bit is set are never
        /// found through them.
        /// </summary>
        internal const string WHERE_NAME_LIKE_STATEMENT = " WHERE C012=0 AND C001 like ";
        internal const string WHERE_ID_STATEMENT = " WHERE C012=0 AND C000=";
        internal const string ORDER_BY_NAME_STATEMENT = " ORDER BY C001";
        internal const string INSERT_STATEMENT = "INSERT INTO T_PRO_User (C000,C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,C011,C012,C013) " +
            "VALUES(@Id,@Name,@Password,@Description,@UserGroupId,@DateCreate,@AppName,@Blocked,@LogginCount,@DateLastLock,@LoggedIn,@ShowDocs,@Deprecated,@AutoArchiv)";
        internal const string UPDATE_STATEMENT = "UPDATE T_PRO_User SET C001=@Name,C002=@Password,C003=@Description,C004=@UserGroupId, C005=@DateCreate, C006=@AppName, C007=@Blocked, C008=@LogginCount, C009=@DateLastLock, C010=@LoggedIn, C011=@ShowDocs, C012=@Deprecated, C013=@AutoArchiv " +
            " WHERE C000=@Id";
        /// <summary>
        /// ISNULL turns the MAX of an empty table into 0 instead of NULL.
        /// </summary>
        internal const string GET_MAX_ID_STATEMENT = "SELECT ISNULL(MAX(" + INDEX_COLUMN_NAME + "), 0)" +
            " AS MaxId FROM " + TABLE_NAME;
        #endregion

        /// <summary>
        /// A new user starts with Id -1 and an Undefined group until the caller sets real values.
        /// </summary>
        internal SqlPridanexUser()
        {
            Id = -1;
            UserGroup = PridanexUserGroupType.Undefined;
        }

        /// <summary>
        /// Expects a row shaped by SELECT_STATEMENT and reads each column by its alias. The reader
        /// must already be on a row.
        /// </summary>
        internal SqlPridanexUser(IDataReader reader)
        {
            _logger.Debug(@"Try to create object from reader");
            // The value goes through an unsigned conversion, so a negative C000 would throw
            // OverflowException.
            Id = Convert.ToUInt32(reader["Id"]);
            Name = Convert.ToString(reader["Name"]);
            Password = Convert.ToString(reader["Password"]);
            Description = Convert.ToString(reader["Description"]);
            // A NULL group id, or a value the enum does not define such as 99, falls back to
            // Undefined.
            int userGroupId = reader["UserGroupId"] is DBNull ? (int)PridanexUserGroupType.Undefined : Convert.ToInt32(reader["UserGroupId"]);
            UserGroup = (Enum.IsDefined(typeof(PridanexUserGroupType), userGroupId) ? (PridanexUserGroupType)userGroupId : PridanexUserGroupType.Undefined);
            DateCreate = Convert.ToDateTime(reader["DateCreate"]);
            AppName = Convert.ToString(reader["AppName"]);
            Blocked = Convert.ToBoolean(reader["Blocked"]);
            // When LogginCount or DateLastLock is NULL the property is not assigned and keeps its
            // default.
            if (!(reader["LogginCount"] is DBNull))
            {
                LogginCount = Convert.ToUInt32(reader["LogginCount"]);
            }
            if (!(reader["DateLastLock"] is DBNull))
            {
                DateLastLock = Convert.ToDateTime(reader["DateLastLock"]);
            }
            LoggedIn = Convert.ToBoolean(reader["LoggedIn"]);
            ShowDocs = Convert.ToBoolean(reader["ShowDocs"]);
            Deprecated = Convert.ToBoolean(reader["Deprecated"]);
            AutoArchiv = Convert.ToBoolean(reader["AutoArchiv"]);
        }

        private IPridanexProfileTreeNode _profilTree;
        public override IPridanexProfileTreeNode ProfilTree
        {
            get
            {
                // Loads the tree on first access and caches it. A null cache, or a null set later,
                // causes a fresh load on the next get.
                return _profilTree ?? (_profilTree = SqlPridanexProfileTreeNode.LoadProfilTreeByUserId(Id));
            }

            set { _profilTree = value; }
        }

        #region ISqlDataObject Members

        public long Id { get; set; }

        #endregion

        #region ISqlDataObject Members

        /// <summary>
        /// Adds one parameter for each placeholder in INSERT_STATEMENT and UPDATE_STATEMENT, with
        /// matching names. Call it only on a command whose parameter list is empty, because adding
        /// the same names twice would duplicate them.
        /// </summary>
        public void SetAllCommandParameter(IDbCommand command)
        {
            command.Parameters.Add(new SqlParameter("Id", Id));
            // Null strings must be sent as DBNull.Value, because a parameter whose value is a
            // plain null is not sent at all.
            command.Parameters.Add(new SqlParameter("Name", (object)Name ?? DBNull.Value));
            command.Parameters.Add(new SqlParameter("Password", (object)Password ?? DBNull.Value));
            command.Parameters.Add(new SqlParameter("Description", (object)Description ?? DBNull.Value));
            // The group is stored as the integer value of the enum, which the reader constructor
            // checks again when it loads the row.
            command.Parameters.Add(new SqlParameter("UserGroupId", (int)UserGroup));
            // The SQL type of both dates is given explicitly rather than inferred from the value.
            command.Parameters.Add(new SqlParameter("DateCreate", SqlDbType.DateTime) { Value = DateCreate });
            command.Parameters.Add(new SqlParameter("AppName", (object)AppName ?? DBNull.Value));
            command.Parameters.Add(new SqlParameter("Blocked", Blocked));
            command.Parameters.Add(new SqlParameter("LogginCount", LogginCount));
            command.Parameters.Add(new SqlParameter("DateLastLock", SqlDbType.DateTime) { Value = DateLastLock });
            command.Parameters.Add(new SqlParameter("LoggedIn", LoggedIn));
            command.Parameters.Add(new SqlParameter("ShowDocs", ShowDocs));
            command.Parameters.Add(new SqlParameter("Deprecated", Deprecated));
            command.Parameters.Add(new SqlParameter("AutoArchiv", AutoArchiv));
        }

        /// <summary>
        /// Reads column 0 of a GET_MAX_ID_STATEMENT result. If the current max is 41, Id becomes
        /// 42. An empty table yields 0, so Id becomes 1.
        /// </summary>
        public void SetMaxIdPlusOne(IDataReader reader)
        {
            try
            {
                Id = (reader.GetInt64(0) + 1);
            }
            catch (SqlNullValueException)
            {
                Id = 1;
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Builds a new list on every get, with one query per access. Rows come ordered by name,
        /// and deprecated users are included because no WHERE clause is added.
        /// </summary>
        internal static List<IPridanexUser> AllPridanexUsers
        {
            get
            {
                _logger.Debug("Get all users from DB.");
                var retVal = new List<IPridanexUser>();
                using (IDbConnection connection = SqlDataManager.Connection)
                {
                    try
                    {
                        connection.Open();
                        using (IDbCommand command = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT + ORDER_BY_NAME_STATEMENT, connection))
                        {
                            var reader = command.ExecuteReader();
                            while (reader.Read())
                            {
                                retVal.Add(new SqlPridanexUser(reader));
                            }
                            // The reader is closed explicitly because it is not inside a using
                            // block.
                            reader.Close();
                        }
                        connection.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        throw;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Queries the name column directly, without the deprecated filter. It returns null both
        /// when no row matches and when the name is NULL.
        /// </summary>
        internal static string GetUserNameById(long id)
        {
            string retVal = null;
            using (IDbConnection connection = SqlDataManager.Connection)
            {
                try
                {
                    connection.Open();
                    using (IDbCommand command = SqlDataManager.DbFactory.GetNewCommand(@"SELECT C001 AS Name FROM T_PRO_User WHERE C000=" + id, connection))
                    {
                        var reader = command.ExecuteReader();
                        if (reader.Read())
                        {
                            retVal = reader["Name"] as string;
                        }
                        reader.Close();
                    }
                    connection.Close();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns only the first matching row, or null. A null userName is sent as NULL, and LIKE
        /// against NULL matches no row, so the result is null.
        /// </summary>
        internal static IPridanexUser GetUserByName(string userName)
        {
            _logger.Debug("Try to get user by UserName=" + userName);
            IPridanexUser erg = null;
            using (IDbConnection connection = SqlDataManager.Connection)
            {
                try
                {
                    connection.Open();
                    using (IDbCommand command = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT + WHERE_NAME_LIKE_STATEMENT + "@UserName", connection))
                    {
                        // Brackets the LIKE wildcards so the name matches literally: "a_b" becomes
                        // "a[_]b". "[" must be replaced first; otherwise the brackets added for
                        // "%" and "_" would be escaped again.
                        command.Parameters.Add(new SqlParameter("UserName", userName == null ? (object)DBNull.Value : userName.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]")));
                        var reader = command.ExecuteReader();
                        if (reader.Read())
                        {
                            erg = new SqlPridanexUser(reader);
                        }
                        reader.Close();
                    }
                    connection.Close();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            return erg;
        }

        /// <summary>
        /// Returns null when the id is missing or the user is deprecated. The id is a long, so only
        /// its digits and sign are appended to the SQL text.
        /// </summary>
        internal static IPridanexUser GetUserById(long id)
        {
            _logger.Debug(@"Try to get user by Id=" + id);
            IPridanexUser erg = null;
            using (IDbConnection connection = SqlDataManager.Connection)
            {
                try
                {
                    connection.Open();
                    using (IDbCommand command = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT + WHERE_ID_STATEMENT + id, connection))
                    {
                        var reader = command.ExecuteReader();
                        if (reader.Read())
                        {
                            erg = new SqlPridanexUser(reader);
                        }
                        reader.Close();
                    }
                    connection.Close();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            return erg;
        }

        /// <summary>
        /// Deletes the row by its key, whatever its Deprecated bit.
        /// </summary>
        internal const string DELETE_USER_BY_ID_STATEMENT = @"DELETE FROM T_PRO_User WHERE C000=@Id";
        #endregion
    }
}
