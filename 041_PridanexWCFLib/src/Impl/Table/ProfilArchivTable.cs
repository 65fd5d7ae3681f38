/*
 * Keeps archive entries that tie a user, a profile, optional CSV and image ids, a timespan, a
 * tracking code, a description, a creation time and a binary-serialized DocSettings object into
 * one SQL row. Inserts use the same pattern as the document table: a helper value plus one for the
 * key, a schema-only fill, and a builder-generated INSERT. One entry is read back by id through a
 * parameterized reader, and C009 is deserialized with a custom binder. The index helpers describe
 * four indexes: the base class default plus one each on C001, C006 and C008. Two report queries
 * append caller-supplied WHERE text to fixed SELECTs, one joining user and profile names and one
 * counting entries per calendar day.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Impl.Table
{
  internal class ProfilArchivTable : PridanexTableBase
  {
    private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

    /// <summary>
    /// Passed to the base class, and matches the cases 1 to 4 handled by both index methods.
    /// </summary>
    private const int IndxCount = 4;

    // Table Name
    const string _tableName = "T_PRO_TrackingArchiv";

    public ProfilArchivTable() : base(_tableName, IndxCount)
    {
    }

    public string GetCreationString()
    {
      // SQL Table Creation String
      var sql = "CREATE TABLE " + TableName + " (";
      sql += "C000 bigint PRIMARY KEY,"; //!! increment not 0
      sql += "C001 bigint NOT NULL,"; //User Key not 0
      sql += "C002 bigint NOT NULL,"; //Profil Key not 0
      sql += "C003 bigint NULL,"; //CSV key
      sql += "C004 bigint NULL,"; //Image key
      sql += "C005 bigint NULL,"; //Timespan
      sql += "C006 varchar(30),"; // Tracking Code
      sql += "C007 TEXT,";  //Description
      sql += "C008 datetime NULL,"; //Date -- auto inserted on creation
      sql += "C009 varbinary(MAX) NULL"; //serialized DocSettings
      sql += ")";
      return sql;
    }

    /// <summary>
    /// Index 1 uses the base default name, and 2 to 4 name one column each. With TableName
    /// T_PRO_TrackingArchiv, case 3 gives "IDX_T_PRO_TRACKINGARCHIV_C006". Any other number returns
    /// an empty string.
    /// </summary>
    public string GetIndexNameByIndex(int nIndex)
    {
      var name = string.Empty;

      switch (nIndex)
      {
        case 1:
          name = GetDefaultTableIndexName();
          break;
        case 2:
          name = "IDX_" + TableName.ToUpper() + "_C001";
          break;
        case 3:
          name = "IDX_" + TableName.ToUpper() + "_C006";
          break;
        case 4:
          name = "IDX_" + TableName.ToUpper() + "_C008";
          break;
      }
      return name;
    }

    /// <summary>
    /// Uses the same numbering as GetIndexNameByIndex, so a statement and its index name always
    /// agree. Case 4 creates the C008 index on the date column, and numbers outside 1 to 4 return
    /// an empty string.
    /// </summary>
    public string GetIndexStringByIndex(int nIndex)
    {
      var index = string.Empty;
      switch (nIndex)
      {
        case 1:
          index = GetDeafaultIndexString();
          break;
        case 2:
          index = "CREATE INDEX " + GetIndexNameByIndex(nIndex) + " on " + TableName + " (C001)";
          break;
        case 3:
          index = "CREATE INDEX " + GetIndexNameByIndex(nIndex) + " on " + TableName + " (C006)";
          break;
        case 4:
          index = "CREATE INDEX " + GetIndexNameByIndex(nIndex) + " on " + TableName + " (C008)";
          break;
      }
      return index;
    }

    /// <summary>
    /// Numeric ids are stored as given, so 0 is stored as 0 and not as NULL. An empty tracking code
    /// or description stays NULL. Returns 0 on any failure, otherwise the new key.
    /// </summary>
    public uint InsertNewArchivEntry(SqlTransaction sqlTrans, ArchiveObj data)
    {
      // prepare sql statement
      uint newId = 0;
      var subQuery = _helper.GetUniqueTempTableName();
      try
      {
        // make new index and use this for indexing DB
        // does newId = 0 indicates an error 
        _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref newId);
        newId++;

        // let newId 0 indicates an error 
        var sqlText = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(newId);
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        var myAdapter = new SqlDataAdapter(myCommand);
        var builder = new SqlCommandBuilder(myAdapter);

        // load fitting table
        var td = new DataSet(subQuery);
        myAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
        myAdapter.Fill(td, subQuery);

        var tr = td.Tables[subQuery].NewRow();
        tr["C000"] = newId;
        tr["C001"] = data.UserId;
        tr["C002"] = data.ProfilId;
        tr["C003"] = data.CsvId;
        tr["C004"] = data.ImageId;
        tr["C005"] = data.TimeSpan;
        if (!string.IsNullOrEmpty(data.TrackingCode))
          tr["C006"] = data.TrackingCode;
        if (!string.IsNullOrEmpty(data.Description))
          tr["C007"] = data.Description;
        tr["C008"] = DateTime.Now;

        // With no DocSetting, C009 stays NULL, which GetArchivEntry reads back as a null
        // DocSetting.
        if (data.DocSetting != null) 
        {
          // serialize docsettings
          var memStream = new MemoryStream();
          var bf = new BinaryFormatter();
          bf.Serialize(memStream, data.DocSetting);
          memStream.Position = 0;
          memStream.Flush();
          tr["C009"] = memStream.ToArray();
        }

        td.Tables[subQuery].Rows.Add(tr);

        // save new document
        myAdapter.Update(td, subQuery);
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
        return 0;
      }
      return newId;
    }

    /// <summary>
    /// Returns an empty ArchiveObj when no row matches and null on any error. NULL numeric columns
    /// become 0 and NULL texts become "". A NULL C008 makes Convert.ToDateTime throw, which also
    /// ends in null.
    /// </summary>
    public ArchiveObj GetArchivEntry(SqlTransaction sqlTrans, uint nId)
    {
      var archiv = new ArchiveObj();
      SqlDataReader sqlReader = null;
      try
      {
        var sqlText = "SELECT * From " + TableName + " Where C000 = @archiv_id";
        var query = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        // The id is sent as a string parameter, and SQL Server converts it when comparing it with
        // the bigint C000.
        query.Parameters.AddWithValue("@archiv_id", Convert.ToString(nId));
        sqlReader = query.ExecuteReader();
        if (sqlReader.Read())
        {
          archiv.ArchivId = Convert.ToUInt32(sqlReader["C000"]);
          archiv.UserId = sqlReader["C001"] != DBNull.Value ? Convert.ToUInt32(sqlReader["C001"]) : 0;
          archiv.ProfilId = sqlReader["C002"] != DBNull.Value ? Convert.ToUInt32(sqlReader["C002"]) : 0;
          archiv.CsvId = sqlReader["C003"] != DBNull.Value ? Convert.ToUInt32(sqlReader["C003"]) : 0;
          archiv.ImageId = sqlReader["C004"] != DBNull.Value ? Convert.ToUInt32(sqlReader["C004"]) : 0;
          archiv.TimeSpan = sqlReader["C005"] != DBNull.Value ? Convert.ToUInt32(sqlReader["C005"]) : 0;
          archiv.TrackingCode = sqlReader["C006"] != DBNull.Value ? sqlReader["C006"].ToString() : "";
          archiv.Description = sqlReader["C007"] != DBNull.Value ? sqlReader["C007"].ToString() : "";
          archiv.ArchivDate = Convert.ToDateTime(sqlReader["C008"]);
          if (sqlReader["C009"] != DBNull.Value) 
          {
            // deserialize docsettings
            var byteArray = (byte[])sqlReader["C009"];
            var memStream = new MemoryStream(byteArray) { Position = 0 };
            memStream.Flush();
            var bf = new BinaryFormatter();
            // The binder decides which type each serialized type name resolves to. A result that
            // is not DocSettings fails the cast and makes the method return null.
            bf.Binder = new Pridanex.WCF.Lib.Ado.Tabels.ProfilArchivTable.DocSettingsBinder();
            archiv.DocSetting = (DocSettings)bf.Deserialize(memStream);
          }
        }
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
        return null;
      }
      finally
      {
        // The reader is closed in every case, since an open reader keeps its connection busy for
        // later commands in the same transaction.
        if (sqlReader != null && !sqlReader.IsClosed)
          sqlReader.Close();
      }
      return archiv;
    }

    /// <summary>
    /// Ends with "Where " so the caller's condition follows it directly. The left outer joins keep
    /// archive rows whose user or profile row is gone, with NULL name columns; C007 and C009 are
    /// not selected.
    /// </summary>
    private string GetDefaultArchivQueryString()
    {
      var query = "SELECT T_PRO_TrackingArchiv.C000, T_PRO_TrackingArchiv.C001, T_PRO_TrackingArchiv.C002, T_PRO_TrackingArchiv.C003, T_PRO_TrackingArchiv.C004, T_PRO_TrackingArchiv.C005, T_PRO_TrackingArchiv.C006, T_PRO_TrackingArchiv.C008, ";
      query += "T_PRO_Profil.C001 AS profilname, T_PRO_Profil.C002 AS board, T_PRO_Profil.C003 AS component, T_PRO_Profil.C018 AS type, T_PRO_Profil.C019 AS imgid, T_PRO_Profil.C020 AS docid, T_PRO_User.C001 AS username ";
      query += "FROM T_PRO_TrackingArchiv LEFT OUTER JOIN T_PRO_User ON T_PRO_TrackingArchiv.C001 = T_PRO_User.C000 LEFT OUTER JOIN T_PRO_Profil ON T_PRO_TrackingArchiv.C002 = T_PRO_Profil.C000 Where ";

      return query;
    }

    /// <summary>
    /// Produces one row per calendar day of C008 with that day's entry count, so three entries on
    /// the same day yield a single row with count 3.
    /// </summary>
    private string GetTrackingQueryString(string wherestatement)
    {
      var where = "where " + wherestatement;
      return "SELECT DATEPART(yy, C008) AS year, DATEPART(mm, C008) AS month, DATEPART(dd, C008) AS day, COUNT(*) AS count FROM T_PRO_TrackingArchiv " + where + " GROUP BY DATEPART(yy, C008), DATEPART(mm, C008), DATEPART(dd, C008)";
    }

    /// <summary>
    /// sWhereStatement must be a complete SQL condition, because it is appended verbatim after
    /// "Where ".
    /// </summary>
    public DataTable GetArchivQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
    {
      var query = GetDefaultArchivQueryString() + sWhereStatement;
      var myCommand = new SqlCommand(query, sqlTrans.Connection, sqlTrans);
      return _helper.GetStatementResultDataTableFromSql(myCommand);
    }

    /// <summary>
    /// The condition is inserted after "where" and before the GROUP BY, so it filters entries
    /// before they are counted per day.
    /// </summary>
    public DataTable GetUserTrackingQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
    {
      var query = GetTrackingQueryString(sWhereStatement);
      var myCommand = new SqlCommand(query, sqlTrans.Connection, sqlTrans);
      return _helper.GetStatementResultDataTableFromSql(myCommand);
    }  
  }
}
