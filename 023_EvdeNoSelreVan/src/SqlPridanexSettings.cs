/*
 * Maps one row of T_PRO_Settings to and from a settings object; the row holds a key, a code of at
 * most three characters and twelve optional text values. GetSettingByCode looks a row up by code
 * through a parameter and builds the object with the reader constructor. SetAllCommandParameter
 * supplies the fourteen parameters that INSERT_STATEMENT and UPDATE_STATEMENT name.
 * SetMaxIdPlusOne sets the key of a new row from a reader holding the current maximum.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using EvdeNo.Common;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan.Interfaces;

using log4net;
using System.Reflection;
using System.Globalization;

namespace EvdeNo.SelreVan
{
    internal class SqlPridanexSettings : PridanexSettings, ISqlPridanexSettings
    {
        #region - Constructors -

        #region - SqlPridanexSettings() -

        /// <summary>
        /// A new object has Id -1 until SetMaxIdPlusOne gives it a key.
        /// </summary>
        internal SqlPridanexSettings()
        {
            Id = -1;
        }

        #endregion

        #region - SqlPridanexSettings(IDataReader reader) -

        /// <summary>
        /// Expects the column aliases produced by SELECT_STATEMENT. The key goes through
        /// Convert.ToUInt32, so a stored key that is negative or above UInt32.MaxValue throws
        /// OverflowException.
        /// </summary>
        internal SqlPridanexSettings(IDataReader reader)
        {
            Id = Convert.ToUInt32(reader["Id"]);
            Code = Convert.ToString(reader["Code"]);
            // A NULL column comes back as DBNull.Value rather than null, so the ?? does not apply
            // to it. Convert.ToString still turns DBNull into an empty string, so the result is
            // the same.
            Value01 = Convert.ToString(reader["Value01"] ?? string.Empty);
            Value02 = Convert.ToString(reader["Value02"] ?? string.Empty);
            Value03 = Convert.ToString(reader["Value03"] ?? string.Empty);
            Value04 = Convert.ToString(reader["Value04"] ?? string.Empty);
            Value05 = Convert.ToString(reader["Value05"] ?? string.Empty);
            Value06 = Convert.ToString(reader["Value06"] ?? string.Empty);
            Value07 = Convert.ToString(reader["Value07"] ?? string.Empty);
            Value08 = Convert.ToString(reader["Value08"] ?? string.Empty);
            Value09 = Convert.ToString(reader["Value09"] ?? string.Empty);
            Value10 = Convert.ToString(reader["Value10"] ?? string.Empty);
            Value11 = Convert.ToString(reader["Value11"] ?? string.Empty);
            Value12 = Convert.ToString(reader["Value12"] ?? string.Empty);
        }

        #endregion

        #endregion

        #region - private variables -

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region - internal static fields -

        #region - SQL-Statements -

        internal const string TABLE_NAME = "T_PRO_Settings";
        /// <summary>
        /// Gives IDX_T_PRO_SETTINGS_C000, upper-cased with the invariant culture so the current
        /// culture does not change it.
        /// </summary>
        internal static readonly string _indexName = string.Concat("IDX_", TABLE_NAME.ToUpper(CultureInfo.InvariantCulture), "_C000");
        internal const string INDEX_COLUMN_NAME = "C000";

        /// <summary>
        /// C000 is the key, C001 holds the code, and C002 through C013 hold Value01 through
        /// Value12.
        /// </summary>
        internal const string CREATION_STRING_STATEMENT =
                            "CREATE TABLE T_PRO_Settings (C000 bigint PRIMARY KEY," +
                                                         "C001 varchar(3) not null," +
                                                         "C002 varchar(255) NULL," +
                                                         "C003 varchar(255) NULL," +
                                                         "C004 varchar(255) NULL," +
                                                         "C005 varchar(255) NULL," +
                                                         "C006 varchar(255) NULL," +
                                                         "C007 varchar(255) NULL," +
                                                         "C008 varchar(255) NULL," +
                                                         "C009 varchar(255) NULL," +
                                                         "C010 varchar(255) NULL," +
                                                         "C011 varchar(255) NULL," +
                                                         "C012 varchar(255) NULL," +
                                                         "C013 varchar(255) NULL)";

        /// <summary>
        /// The aliases match the names the reader constructor reads.
        /// </summary>
        internal const string SELECT_STATEMENT = "SELECT C000 as Id, C001 as Code, C002 as Value01, C003 as Value02, C004 as Value03, C005 as Value04, C006 as Value05, C007 as Value06, C008 as Value07, C009 as Value08, C010 as Value09, C011 as Value10, C012 as Value11, C013 as Value12 FROM " + TABLE_NAME;

        internal const string INSERT_STATEMENT = "INSERT INTO T_PRO_Settings (C000,C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,C011,C012,C013) " +
                                                 "VALUES(@Id,@Code,@Value01,@Value02,@Value03,@Value04,@Value05,@Value06,@Value07,@Value08,@Value09,@Value10,@Value11,@Value12)";

        internal const string UPDATE_STATEMENT = "UPDATE T_PRO_Settings SET " + "C001=@Code,C002=@Value01,C003=@Value02,C004=@Value03,C005=@Value04,C006=@Value05,C007=@Value06,C008=@Value07,C009=@Value08,C010=@Value09,C011=@Value10,C012=@Value11,C013=@Value12 " + " WHERE C000=@Id";

        internal const string WHERE_CODE_EQUALS_STATEMENT = " WHERE C001 = ";

        internal const string GET_MAX_ID_STATEMENT = "SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_Settings";

        #endregion

        #endregion

        #region - internal static methods -

        #region - Common getter methods -

        #region - GetSettingByCode -

        /// <summary>
        /// Returns the first row whose code equals the argument, or null when none does. A null
        /// code is searched for as an empty string. Failures are logged and rethrown.
        /// </summary>
        internal static IPridanexSettings GetSettingByCode(string code)
        {
            IPridanexSettings result = null;

            using (var connection = SqlDataManager.Connection)
            {
                try
                {
                    connection.Open();

                    using (var command = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT + WHERE_CODE_EQUALS_STATEMENT + "@Code", connection))
                    {
                        command.Parameters.Add(new SqlParameter("Code", code ?? string.Empty));
                        var reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            result = new SqlPridanexSettings(reader);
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

            return result;
        }

        #endregion

        #endregion

        #endregion

        #region - ISqlDataObject -

        public long Id { get; set; }

        /// <summary>
        /// Parameter names match INSERT_STATEMENT and UPDATE_STATEMENT. Null values are written as
        /// empty strings, so a column that was NULL, loaded as empty and saved again becomes an
        /// empty string. Code is passed as it is.
        /// </summary>
        public void SetAllCommandParameter(IDbCommand command)
        {
            command.Parameters.Add(new SqlParameter("Id", Id));
            command.Parameters.Add(new SqlParameter("Code", Code));
            command.Parameters.Add(new SqlParameter("Value01", Value01 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value02", Value02 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value03", Value03 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value04", Value04 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value05", Value05 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value06", Value06 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value07", Value07 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value08", Value08 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value09", Value09 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value10", Value10 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value11", Value11 ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Value12", Value12 ?? string.Empty));
        }

        public void SetMaxIdPlusOne(IDataReader reader)
        {
            // Expects the maximum in the first column. ISNULL in GET_MAX_ID_STATEMENT gives 0 for
            // an empty table, so the first key is 1; a maximum of 7 gives 8.
            Id = reader[0] == null ? 1 : reader.GetInt64(0) + 1;
        }

        #endregion
    }
}
