/*
 * Stores per-zone heater settings for a profile in a main table and in a template table of the
 * same layout, converting rows to objects and objects to command parameters. Reads go through the
 * reader-based constructor, which AllPridanexHeaterConfigs and the two lookups by profile key and
 * zone all use; template rows come back write-protected. The linked profile is kept as a key read
 * from the row and is loaded the first time Profile is read; the setter keeps that key in step.
 * GetAlterTableStatement brings older tables up to date by adding the columns listed in
 * _neededColumns.
 */
#region Using Directives

using EvdeNo.Common;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan.Interfaces;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;

#endregion

namespace EvdeNo.SelreVan
{
  /// <summary>
  /// Access to zone parameter set in Database (Server).
  /// </summary>
  internal class SqlPridanexHeaterConfig : PridanexHeaterConfig, ISqlPridanexHeaterConfig
  {
    #region Constants

    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    internal const string TABLE_NAME = "T_PRO_HeaterConfig";
    internal const string TABLE_TEMPLATE_NAME = "T_PRO_HeaterConfigTemplate";
    internal const string INDEX_COLUMN_NAME = "C000";
    /// <summary>
    /// Lists columns that an older table may lack. Each key is a column name and each value is the
    /// type clause placed after it in ALTER TABLE ... ADD. WITH VALUES makes SQL Server write the
    /// default into existing rows, so those rows get IR2FanBalance 50 and 0 in every other added
    /// column.
    /// </summary>
    internal static readonly List<DictionaryEntry> _neededColumns = new List<DictionaryEntry>{
        { new DictionaryEntry("IR2FanBalance", "bigint DEFAULT 50 WITH VALUES") },
        { new DictionaryEntry("ContactOffset", "bigint DEFAULT 0 WITH VALUES") },
        { new DictionaryEntry("BotHeater1Fixed", "bit DEFAULT 0 WITH VALUES") },
        { new DictionaryEntry("BotHeater2Fixed", "bit DEFAULT 0 WITH VALUES") },
        { new DictionaryEntry("BotHeater3Fixed", "bit DEFAULT 0 WITH VALUES") },
        { new DictionaryEntry("HotAirEnable", "bit DEFAULT 0 WITH VALUES") },
        { new DictionaryEntry("PipetteEnable", "bit DEFAULT 0 WITH VALUES") },
    };

    /// <summary>
    /// Already contains the seven columns of _neededColumns, so a table created from this statement
    /// gives GetAlterTableStatement nothing to add.
    /// </summary>
    internal const string CREATION_STRING_STATEMENT =
      "CREATE TABLE " + TABLE_NAME +
      " (" + INDEX_COLUMN_NAME + " bigint PRIMARY KEY," +

      "C001 bigint," +
      "C002 bigint," +
      "C003 bit," +
      "C004 bit," +
      "C005 bit," +
      "C006 bit," +
      "C007 bit," +
      "C008 bigint," +
      "C009 bigint," +
      "C010 bigint," +
      "C011 bigint," +
      "C012 bigint," +
      "C013 bigint," +
      "IR2FanBalance bigint," +
      "ContactOffset bigint," +
      "BotHeater1Fixed bit," +
      "BotHeater2Fixed bit," +
      "BotHeater3Fixed bit," +
      "HotAirEnable bit," +
      "PipetteEnable bit" +
      ")";

    /// <summary>
    /// Has the same layout as the main table, so one column list and one reader constructor serve
    /// both; only the table name differs.
    /// </summary>
    internal const string CREATION_TEMPLATE_STRING_STATEMENT =
      "CREATE TABLE " + TABLE_TEMPLATE_NAME +
      " (" + INDEX_COLUMN_NAME + " bigint PRIMARY KEY," +

      "C001 bigint," +
      "C002 bigint," +
      "C003 bit," +
      "C004 bit," +
      "C005 bit," +
      "C006 bit," +
      "C007 bit," +
      "C008 bigint," +
      "C009 bigint," +
      "C010 bigint," +
      "C011 bigint," +
      "C012 bigint," +
      "C013 bigint," +
      "IR2FanBalance bigint," +
      "ContactOffset bigint," +
      "BotHeater1Fixed bit," +
      "BotHeater2Fixed bit," +
      "BotHeater3Fixed bit," +
      "HotAirEnable bit," +
      "PipetteEnable bit" +
      ")";

    internal const String SELECT_STATEMENT =
    "SELECT " + INDEX_COLUMN_NAME + " as Id, C001 as ProfileId, C002 as Zone, C003 as TopHeater1Enable, C004 as TopHeater2Enable, C005 as BotHeater1Enable, C006 as BotHeater2Enable, C007 as BotHeater3Enable, " +
                "C008 as BoostBotHeater1, C009 as BoostBotHeater2, C010 as BoostBotHeater3, C011 as ControlMode, C012 as FanSpeed, C013 as Balance, " +
                "IR2FanBalance, ContactOffset, BotHeater1Fixed, BotHeater2Fixed, BotHeater3Fixed, HotAirEnable, PipetteEnable " +
                "FROM " + TABLE_NAME;

    internal const String SELECT_TEMPLATE_STATEMENT =
    "SELECT " + INDEX_COLUMN_NAME + " as Id, C001 as ProfileId, C002 as Zone, C003 as TopHeater1Enable, C004 as TopHeater2Enable, C005 as BotHeater1Enable, C006 as BotHeater2Enable, C007 as BotHeater3Enable, " +
                "C008 as BoostBotHeater1, C009 as BoostBotHeater2, C010 as BoostBotHeater3, C011 as ControlMode, C012 as FanSpeed, C013 as Balance, " +
                "IR2FanBalance, ContactOffset, BotHeater1Fixed, BotHeater2Fixed, BotHeater3Fixed, HotAirEnable, PipetteEnable " +
                "FROM " + TABLE_TEMPLATE_NAME;
    /// <summary>
    /// The placeholders match the names bound by SetAllCommandParameter. INSERT, UPDATE and DELETE
    /// here all target the main table; no statement in this class writes the template table.
    /// </summary>
    internal const String INSERT_STATEMENT =
     "INSERT INTO " + TABLE_NAME +
     " (" + INDEX_COLUMN_NAME + ",C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,C011,C012,C013,IR2FanBalance,ContactOffset,BotHeater1Fixed,BotHeater2Fixed,BotHeater3Fixed,HotAirEnable,PipetteEnable) " +
     " VALUES(@Id,@ProfileId,@Zone,@TopHeater1Enable,@TopHeater2Enable,@BotHeater1Enable,@BotHeater2Enable,@BotHeater3Enable,@BoostBotHeater1,@BoostBotHeater2,@BoostBotHeater3,@ControlMode,@FanSpeed,@Balance,@IR2FanBalance,@ContactOffset,@BotHeater1Fixed,@BotHeater2Fixed,@BotHeater3Fixed,@HotAirEnable,@PipetteEnable)";

    internal const String UPDATE_STATEMENT =
      "UPDATE " + TABLE_NAME +
      " SET C001=@ProfileId,C002=@Zone,C003=@TopHeater1Enable,C004=@TopHeater2Enable,C005=@BotHeater1Enable,C006=@BotHeater2Enable,C007=@BotHeater3Enable,C008=@BoostBotHeater1,C009=@BoostBotHeater2,C010=@BoostBotHeater3,C011=@ControlMode,C012=@FanSpeed,C013=@Balance, IR2FanBalance=@IR2FanBalance, ContactOffset=@ContactOffset, BotHeater1Fixed=@BotHeater1Fixed, BotHeater2Fixed=@BotHeater2Fixed, BotHeater3Fixed=@BotHeater3Fixed, HotAirEnable=@HotAirEnable, PipetteEnable=@PipetteEnable " +
      " WHERE " + INDEX_COLUMN_NAME + "=@Id";

    /// <summary>
    /// ISNULL gives 0 for an empty table, so SetMaxIdPlusOne then yields 1.
    /// </summary>
    internal const String GET_MAX_ID_STATEMENT = "SELECT ISNULL(MAX(" + INDEX_COLUMN_NAME + "), 0) AS MaxId FROM " + TABLE_NAME;
    /// <summary>
    /// For example "IDX_T_PRO_HEATERCONFIG_C000"; _indexTemplateName follows the same pattern for
    /// the template table.
    /// </summary>
    internal static readonly String _indexName = "IDX_" + TABLE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;
    internal static readonly String _sequenceName = "HeaterConfigIdSeq";
    internal static readonly String _indexTemplateName = "IDX_" + TABLE_TEMPLATE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;
    /// <summary>
    /// NEXT VALUE FOR needs a SQL Server sequence object named _sequenceName. The two statements
    /// below use the PridanexSequences table instead: NextId is read and then incremented as two
    /// separate statements.
    /// </summary>
    internal static readonly String GetNextSequenceIdStatement = "SELECT NEXT VALUE FOR " + _sequenceName;
    internal static readonly String GetNextSequenceIdFromTableStatement = "SELECT NextId FROM PridanexSequences WHERE SequenceName='" + _sequenceName + "'";
    internal static readonly String IncrementNextSequenceIdFromTableStatement = "UPDATE PridanexSequences SET NextId=(NextId+1) WHERE SequenceName='" + _sequenceName + "'";
    /// <summary>
    /// {0} is the profile key and {1} the zone: profile 7 and zone 2 give " WHERE C001=7 AND C002=2
    /// ", which is appended to a SELECT.
    /// </summary>
    internal const string WHERE_PROFILE_ID_AND_ZONE_STATEMENT = " WHERE C001={0} AND C002={1} ";
    internal const string DELETE_BY_ID_STATEMENT =
      "DELETE FROM " + TABLE_NAME +
      " WHERE " + INDEX_COLUMN_NAME + "=@Id";

    #endregion

    #region Private members

    /// <summary>
    /// The profile key, taken from the row or from the profile given to the setter; 0 means there
    /// is no profile to load.
    /// </summary>
    private long _profilId;

    #endregion

    #region Constructors

    internal SqlPridanexHeaterConfig()
    {
      Id = -1;
    }

    internal SqlPridanexHeaterConfig(IDataReader reader)
    {
      _logger.Debug("Try to create object from reader");
      // Reads by the aliases shared by SELECT_STATEMENT and SELECT_TEMPLATE_STATEMENT.
      Id = Convert.ToUInt32(reader["Id"]);
      // Only the key is stored here; the Profile getter fetches the profile on first access.
      _profilId = Convert.ToUInt32(reader["ProfileId"]);
      Zone = Convert.ToInt64(reader["Zone"]);
      TopHeater1Enable = Convert.ToBoolean(reader["TopHeater1Enable"]);
      TopHeater2Enable = Convert.ToBoolean(reader["TopHeater2Enable"]);
      BotHeater1Enable = Convert.ToBoolean(reader["BotHeater1Enable"]);
      BotHeater2Enable = Convert.ToBoolean(reader["BotHeater2Enable"]);
      BotHeater3Enable = Convert.ToBoolean(reader["BotHeater3Enable"]);
      BoostBotHeater1 = Convert.ToInt64(reader["BoostBotHeater1"]);
      BoostBotHeater2 = Convert.ToInt64(reader["BoostBotHeater2"]);
      BoostBotHeater3 = Convert.ToInt64(reader["BoostBotHeater3"]);
      ControlMode = Convert.ToInt64(reader["ControlMode"]);
      FanSpeed = Convert.ToInt64(reader["FanSpeed"]);
      Balance = Convert.ToInt64(reader["Balance"]);

      // The seven columns from _neededColumns are checked against DBNull; a NULL gives 0 for the
      // numbers and false for the flags.
      IR2FanBalance = Convert.ToInt64(reader["IR2FanBalance"] != DBNull.Value ? reader["IR2FanBalance"] : 0);
      ContactOffset = Convert.ToInt64(reader["ContactOffset"] != DBNull.Value ? reader["ContactOffset"] : 0);
      BotHeater1Fixed = Convert.ToBoolean(reader["BotHeater1Fixed"] != DBNull.Value ? reader["BotHeater1Fixed"] : false);
      BotHeater2Fixed = Convert.ToBoolean(reader["BotHeater2Fixed"] != DBNull.Value ? reader["BotHeater2Fixed"] : false);
      BotHeater3Fixed = Convert.ToBoolean(reader["BotHeater3Fixed"] != DBNull.Value ? reader["BotHeater3Fixed"] : false);
      HotAirEnable = Convert.ToBoolean(reader["HotAirEnable"] != DBNull.Value ? reader["HotAirEnable"] : false);
      PipetteEnable = Convert.ToBoolean(reader["PipetteEnable"] != DBNull.Value ? reader["PipetteEnable"] : false);

    }
    #endregion

    #region Properties

    /// <summary>
    /// Reads only the main table on each access and returns new objects whose profiles load later
    /// through _profilId.
    /// </summary>
    internal static List<IPridanexHeaterConfig> AllPridanexHeaterConfigs
    {
      get
      {
        List<IPridanexHeaterConfig> result = new List<IPridanexHeaterConfig>();

        using (IDbConnection conn = SqlDataManager.Connection)
        {
          try
          {
            conn.Open();

            using (IDbCommand cmd = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT, conn))
            {
              IDataReader reader = cmd.ExecuteReader();

              while (reader.Read())
              {
                result.Add(new SqlPridanexHeaterConfig(reader));
              }

              // The reader is closed before the connection; any error below is logged and rethrown
              // unchanged.
              reader.Close();
            }

            conn.Close();
          }
          catch (Exception e)
          {
            _logger.Error(e.Message, e);
            throw;
          }
        }

        return result;
      }
    }

    public long Id { get; set; }

    public sealed override IPridanexProfile Profile
    {
      get
      {
        // A successful lookup sets base.Profile, so later reads skip the query. A key of 0 never
        // triggers a lookup. With a positive key, a lookup that returns null leaves base.Profile
        // null, so the query runs again on every read.
        if ((base.Profile == null) && (_profilId > 0))
        {
          base.Profile = SqlPridanexProfile.GetProfileById(_profilId);
        }
        return base.Profile;
      }
      set
      {
        base.Profile = value;
        // Keeps _profilId in step. A null profile, or one that is not ISqlPridanexProfile, sets it
        // to 0, so the getter never reloads it.
        var tmp = base.Profile as ISqlPridanexProfile;
        _profilId = tmp != null ? tmp.Id : 0;
      }
    }

    #endregion

    #region Public methods

    public void SetAllCommandParameter(IDbCommand command)
    {
      // Reading Profile may query the database when the profile is not loaded yet. ProfileId is
      // bound as 0 when there is no profile or when it is not an ISqlPridanexProfile.
      var sqlPridanexProfile = Profile as ISqlPridanexProfile;
      command.Parameters.Add(new SqlParameter("Id", Id));
      command.Parameters.Add(new SqlParameter("ProfileId", sqlPridanexProfile != null ? sqlPridanexProfile.Id : 0));
      command.Parameters.Add(new SqlParameter("Zone", Zone));
      command.Parameters.Add(new SqlParameter("TopHeater1Enable", TopHeater1Enable));
      command.Parameters.Add(new SqlParameter("TopHeater2Enable", TopHeater2Enable));
      command.Parameters.Add(new SqlParameter("BotHeater1Enable", BotHeater1Enable));
      command.Parameters.Add(new SqlParameter("BotHeater2Enable", BotHeater2Enable));
      command.Parameters.Add(new SqlParameter("BotHeater3Enable", BotHeater3Enable));
      command.Parameters.Add(new SqlParameter("BoostBotHeater1", BoostBotHeater1));
      command.Parameters.Add(new SqlParameter("BoostBotHeater2", BoostBotHeater2));
      command.Parameters.Add(new SqlParameter("BoostBotHeater3", BoostBotHeater3));
      command.Parameters.Add(new SqlParameter("ControlMode", ControlMode));
      command.Parameters.Add(new SqlParameter("FanSpeed", FanSpeed));
      command.Parameters.Add(new SqlParameter("Balance", Balance));
      command.Parameters.Add(new SqlParameter("IR2FanBalance", IR2FanBalance));
      command.Parameters.Add(new SqlParameter("ContactOffset", ContactOffset));
      command.Parameters.Add(new SqlParameter("BotHeater1Fixed", BotHeater1Fixed));
      command.Parameters.Add(new SqlParameter("BotHeater2Fixed", BotHeater2Fixed));
      command.Parameters.Add(new SqlParameter("BotHeater3Fixed", BotHeater3Fixed));
      command.Parameters.Add(new SqlParameter("HotAirEnable", HotAirEnable));
      command.Parameters.Add(new SqlParameter("PipetteEnable", PipetteEnable));
    }

    public void SetMaxIdPlusOne(IDataReader reader)
    {
      // Adds one to the maximum returned by GET_MAX_ID_STATEMENT, so 9 gives 10.
      Id = (reader[0] != null) ? reader.GetInt64(0) + 1 : 1;
    }

    public override IPridanexHeaterConfig Clone()
    {
      // The new instance starts with Id -1, but CopyTo then copies this Id onto it, so the clone
      // carries the source's key.
      IPridanexHeaterConfig result = new SqlPridanexHeaterConfig();
      return CopyTo(result);
    }

    internal static String GetAlterTableStatement(List<String> existingColumns, String tableName)
    {
      // Names are compared through object equality on strings, which is exact and case-sensitive,
      // so a column stored in a different casing counts as missing.
      List<DictionaryEntry> missingCollumns = _neededColumns.Where(entry => !existingColumns.Contains(entry.Key)).ToList();
      String alterTableStatement = null;
      if (missingCollumns.Count > 0)
      {
        // Each missing column adds "name type,". With tableName T_PRO_HeaterConfig and only
        // HotAirEnable and PipetteEnable missing, this builds "ALTER TABLE T_PRO_HeaterConfig ADD
        // HotAirEnable bit DEFAULT 0 WITH VALUES,PipetteEnable bit DEFAULT 0 WITH VALUES," and the
        // next line removes the trailing comma.
        alterTableStatement = missingCollumns.Aggregate("ALTER TABLE " + tableName + " ADD ", (current, missingColumn) => current + (missingColumn.Key + " " + missingColumn.Value + ","));
        alterTableStatement = alterTableStatement.Remove(alterTableStatement.Length - 1);
      }
      // A null result means that no column is missing.
      return alterTableStatement;
    }

    internal static IPridanexHeaterConfig GetHeaterConfigByProfilIdAndZone(ISqlPridanexProfile profil, Int64 zone)
    {
      IPridanexHeaterConfig result = null;

      using (IDbConnection conn = SqlDataManager.Connection)
      {
        try
        {
          conn.Open();
          // profil must not be null, because its Id is read here; both values are written into the
          // SQL text through the format string.
          var where = String.Format(WHERE_PROFILE_ID_AND_ZONE_STATEMENT, profil.Id, zone);
          using (IDbCommand cmd = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT + where, conn))
          {
            IDataReader reader = cmd.ExecuteReader();

            // Only the first matching row is used; with no match the result is null.
            if (reader.Read())
            {
              result = new SqlPridanexHeaterConfig(reader);
              // Setting the given profile also sets _profilId to its Id, so Profile returns this
              // object without another lookup.
              result.Profile = profil;
            }

            reader.Close();
          }

          conn.Close();
        }
        catch (Exception e)
        {
          _logger.Error(e.Message, e);
          throw;
        }
      }

      return result;
    }

    internal static IPridanexHeaterConfig GetHeaterConfigTemplateByProfilIdAndZone(Int64 profilId, Int64 zone)
    {
      IPridanexHeaterConfig result = null;
      using (IDbConnection conn = SqlDataManager.Connection)
      {
        try
        {
          conn.Open();
          var where = String.Format(WHERE_PROFILE_ID_AND_ZONE_STATEMENT, profilId, zone);
          using (IDbCommand cmd = SqlDataManager.DbFactory.GetNewCommand(SELECT_TEMPLATE_STATEMENT + where, conn))
          {
            IDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
              result = new SqlPridanexHeaterConfig(reader);
              // Template results are marked write-protected and get no profile assigned, so
              // Profile loads it by the stored key when first read.
              result.WriteProtected = true;
            }
            reader.Close();
          }
          conn.Close();
        }
        catch (Exception e)
        {
          _logger.Error(e.Message, e);
          throw;
        }
      }
      return result;
    }

    #endregion
    #region CopyTo

    /// <summary>
    /// Returns null when the destination is not an ISqlPridanexHeaterConfig. Otherwise Id is copied
    /// after the base copy.
    /// </summary>
    public override IPridanexHeaterConfig CopyTo(IPridanexHeaterConfig destination)
    {
      var result = base.CopyTo(destination) as ISqlPridanexHeaterConfig;
      // ReSharper disable once SuspiciousTypeConversion.Global
      if (result != null) result.Id = Id;
      return result;
    }
    #endregion
  }
}
