/*
 * Maps rows of the calibration table to objects holding a user name, a time stamp and gain and
 * offset pairs for two sensors, and maps those objects back to command parameters. The SQL text is
 * kept in constants. The reader-based constructor fills an instance from a row using the SELECT
 * aliases, and SetAllCommandParameter binds the same names for INSERT and UPDATE. A new row gets
 * its key from GET_MAX_ID_STATEMENT through SetMaxIdPlusOne.
 */
#region Using

using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using EvdeNo.Common;
using EvdeNo.SelreVan.Interfaces;

#endregion

namespace EvdeNo.SelreVan
{
  /// <summary>
  /// Access to Calibration of Te-Sensors in Database (Server).
  /// </summary>
  internal class SqlPridanexCalibration : PridanexCalibration, ISqlPridanexCalibration
  {
    #region Constants

    internal const String TABLE_NAME = "T_PRO_Calibration";
    internal const String INDEX_COLUMN_NAME = "C000";
    internal const string CREATION_STRING_STATEMENT =
      "CREATE TABLE " + TABLE_NAME +
      " (" + INDEX_COLUMN_NAME + " bigint PRIMARY KEY," +

      "C001 varchar(50) NULL," +
      "C002 datetime NULL," +
      "C003 DOUBLE PRECISION NULL," +
      "C004 DOUBLE PRECISION NULL," +
      "C005 DOUBLE PRECISION NULL," +
      "C006 DOUBLE PRECISION NULL)";

    internal const String SELECT_STATEMENT =
      "SELECT " + INDEX_COLUMN_NAME + " as Id, C001 as UserName, C002 as TimeStamp, C003 as GainTe1, C004 as OffsetTe1, C005 as GainTe2, C006 as OffsetTe2 FROM " + TABLE_NAME;

    internal const String INSERT_STATEMENT =
     "INSERT INTO " + TABLE_NAME +
     " (" + INDEX_COLUMN_NAME + ",C001,C002,C003,C004,C005,C006) VALUES(@Id,@UserName,@TimeStamp,@GainTe1,@OffsetTe1,@GainTe2,@OffsetTe2)";

    internal const String UPDATE_STATEMENT =
      "UPDATE " + TABLE_NAME +
      " SET C001=@UserName,C002=@TimeStamp,C003=@GainTe1,C004=@OffsetTe1,C005=@GainTe2,C006=@OffsetTe2 " +
      " WHERE " + INDEX_COLUMN_NAME + "=@Id";

    /// <summary>
    /// Sorting by key in descending order puts the row with the highest Id first, so a caller that
    /// reads only the first row gets the calibration with the largest key.
    /// </summary>
    internal const string GET_LAST_CALIBRATION_ON_TOP_STATEMENT =
      "SELECT C000 as Id, C001 as UserName, C002 as TimeStamp, C003 as GainTe1, C004 as OffsetTe1, C005 as GainTe2, C006 as OffsetTe2 FROM T_PRO_Calibration " +
      "ORDER BY C000 DESC ";

    /// <summary>
    /// ISNULL turns the MAX of an empty table into 0, so the first derived Id is 1.
    /// </summary>
    internal const String GET_MAX_ID_STATEMENT = "SELECT ISNULL(MAX(" + INDEX_COLUMN_NAME + "), 0) AS MaxId FROM " + TABLE_NAME;
    /// <summary>
    /// Built once when the type loads, for example "IDX_T_PRO_CALIBRATION_C000".
    /// </summary>
    internal static readonly String _indexName = "IDX_" + TABLE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;

    #endregion

    #region Private members

    #endregion

    #region Constructors

    internal SqlPridanexCalibration()
    {
      // -1 stays as the Id until SetMaxIdPlusOne or the reader constructor assigns one.
      Id = -1;
    }

    internal SqlPridanexCalibration(IDataReader reader)
    {
      // Columns are read by their SELECT aliases, not by the raw C00x names, so the reader must
      // come from a query that uses these aliases, as both SELECT constants here do.
      Id = Convert.ToUInt32(reader["Id"]);
      UserName = Convert.ToString(reader["UserName"]);
      object timeStamp = reader["TimeStamp"];
      if (timeStamp == null)
      {
        timeStamp = new DateTime();
      }
      TimeStamp = Convert.ToDateTime(timeStamp);
      GainTe1 = Convert.ToDouble(reader["GainTe1"] ?? 0.0);
      OffsetTe1 = Convert.ToDouble(reader["OffsetTe1"] ?? 0.0);
      GainTe2 = Convert.ToDouble(reader["GainTe2"] ?? 0.0);
      OffsetTe2 = Convert.ToDouble(reader["OffsetTe2"] ?? 0.0);
    }

    #endregion

    #region Properties
    public long Id { get; set; }
    #endregion

    #region Public methods


    public void SetAllCommandParameter(IDbCommand command)
    {
      // The parameter names match the @ placeholders of both INSERT_STATEMENT and
      // UPDATE_STATEMENT, so one call prepares either command.
      command.Parameters.Add(new SqlParameter("Id", Id));
      command.Parameters.Add(new SqlParameter("UserName", UserName));
      command.Parameters.Add(new SqlParameter("TimeStamp", SqlDbType.DateTime) { Value = TimeStamp });
      command.Parameters.Add(new SqlParameter("GainTe1", GainTe1));
      command.Parameters.Add(new SqlParameter("OffsetTe1", OffsetTe1));
      command.Parameters.Add(new SqlParameter("GainTe2", GainTe2));
      command.Parameters.Add(new SqlParameter("OffsetTe2", OffsetTe2));
    }

    public void SetMaxIdPlusOne(IDataReader reader)
    {
      // Reads the first column of the max-Id query and adds one: a stored maximum of 41 gives Id
      // 42.
      Id = (reader[0] != null) ? reader.GetInt64(0) + 1 : 1;
    }

    #endregion
  }
}
