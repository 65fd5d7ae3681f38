/*
 * Stores files and images as byte blobs in one SQL table, one row per item keyed by the numeric id
 * in C000, and reads them back as a file on disk, a MemoryStream, a DocumentObj or a Bitmap.
 * Insert methods take a value from the helper for C000 and add one to it. They fill a DataSet with
 * the table schema, add one row and let a SqlCommandBuilder generate the INSERT when the adapter
 * updates. Replace methods load the row by id, overwrite only the C005 bytes and write them back
 * through an adapter built on the same SELECT. The data methods run on the caller's transaction
 * connection, catch exceptions from their main work, log them through LoggerService and return 0,
 * false, an empty string or null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Impl.Table
{
  public class DocumentTable : PridanexTableBase
  {
    /// <summary>
    /// A single helper per instance, used to produce the next id, unique DataSet and table names,
    /// scalar reads and generic selects.
    /// </summary>
    private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();
    // Table Name
    const string _tableName = "T_PRO_Documents";

    /// <summary>
    /// Values stored in C001. Images inserted here get 0 and files from InsertNewDocument get 1,
    /// while InsertDocumetObj stores whatever DocType the object carries.
    /// </summary>
    const int DocTypeImage = 0;
    const int DocTypeDoc = 1;
    
    public DocumentTable() : base(_tableName)
    {
    }

    /// <summary>
    /// C000 has no identity, so the insert methods below must supply every id. C002 (file name) and
    /// C005 (content bytes) are NOT NULL, so an insert that leaves either unset is rejected by the
    /// server.
    /// </summary>
    public string GetCreationString()
    {
      // SQL Table Creation String
      var sql = "CREATE TABLE " + TableName + " (";
      sql += "C000 bigint PRIMARY KEY,"; //!! increment not 0
      sql += "GUID varchar(36),"; // SQL 2005 UNIQUEIDENTIFIER
      sql += "C001 int NULL DEFAULT (0),";  //DocType
      sql += "C002 varchar(255) Not NULL,"; //DocName
      sql += "C003 varchar(MAX) NULL,";    //Description
      sql += "C004 datetime NULL,";     //Date
      sql += "C005 varbinary(MAX) NOT NULL"; //Stream
      sql += ")";
      return sql;
    }

    /// <summary>
    /// Only version 6 produces a statement, which adds the GUID column to an older table: "ALTER
    /// table T_PRO_Documents add GUID varchar(36)". Every other version returns an empty string.
    /// </summary>
    public static string GetTableAlterString(int version)
    {
      var alterScriptPart = string.Empty;
      switch (version)
      {
        case 6:
          alterScriptPart = "GUID varchar(36)";
          break;
      }

      if (string.IsNullOrEmpty(alterScriptPart))
        // if there is no additional thing set return empty string
        return string.Empty;

      return string.Format("ALTER table {0} add {1}", _tableName, alterScriptPart);
    }

    /// <summary>
    /// Returns 0 when the path does not exist or any step fails, otherwise the new id. If the
    /// helper writes 41 into newId, the row is stored as 42.
    /// </summary>
    public uint InsertNewDocument(SqlTransaction sqlTrans, string sDescription, string sDocPath)
    {
      if (!File.Exists(sDocPath)) return 0;
      var docFile = new FileInfo(sDocPath);
      var subQuery = _helper.GetUniqueTempTableName();

      uint newId = 0;
      FileStream reader = null;
      try
      {
        // make new index and use this for indexing DB
        // does newId = 0 indicates an error !!
        _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref newId);
        newId++;

        // prepare sql statement
        var sqlText = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(newId);
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        var myAdapter = new SqlDataAdapter(myCommand);
        // The builder is never read again, but constructing it with the adapter attaches it.
        // Update then generates the INSERT from it; without the builder, Update has no insert
        // command and fails.
        var builder = new SqlCommandBuilder(myAdapter);

        // load fitting table
        var td = new DataSet(subQuery);
        // AddWithKey also loads the primary key, so the filled table knows C000 is the key.
        myAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
        myAdapter.Fill(td, subQuery);

        reader = new FileStream(sDocPath, FileMode.Open, FileAccess.Read);
        // read complete file into memory
        var byteArray = new Byte[reader.Length];
        // The whole file is loaded into memory. For a file longer than Int32.MaxValue bytes,
        // Convert.ToInt32 throws, which ends in the catch and a result of 0.
        reader.Read(byteArray, 0, Convert.ToInt32(reader.Length));

        // fill row with data
        var tr = td.Tables[subQuery].NewRow();
        tr["C000"] = newId;
        tr["GUID"] = GetGuid();
        tr["C001"] = DocumentTable.DocTypeDoc;
        tr["C002"] = docFile.Name;
        // A null or empty description leaves C003 as DBNull, which the nullable column accepts.
        if (!string.IsNullOrEmpty(sDescription))
          tr["C003"] = sDescription;
        // C004 holds the local time of insertion, not the file's own date.
        tr["C004"] = DateTime.Now;
        tr["C005"] = byteArray;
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
      finally
      {
        // The file handle is released on both the success and the failure path.
        if (reader != null) 
          reader.Close();
      }
      return newId;
    }

    /// <summary>
    /// Returns false when the path does not exist or no row has that id. Only C005 changes; the
    /// name, description and date keep their old values.
    /// </summary>
    public bool ReplaceDocument(SqlTransaction sqlTrans, uint nId, string sDocPath)
    {
      if (!File.Exists(sDocPath)) return false;
      var td = new DataSet();
      var sqlText = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
      var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
      // The helper fills td and returns the resulting table. The Update below finds that table
      // again in td by its name.
      var dt = _helper.GetStatementResultDataTableFromSql(myCommand, td);
      if ((dt == null) || (dt.Rows.Count == 0)) return false;

      FileStream reader = null;
      try
      {
        // prepare database to assigne data later
        var myAdapter = new SqlDataAdapter(myCommand);
        // The builder is created without an adapter and attached just before Update. It must be
        // attached by then, so it can derive the UPDATE from the SELECT using the C000 primary
        // key.
        var builder = new SqlCommandBuilder();

        reader = new FileStream(sDocPath, FileMode.Open, FileAccess.Read);
        // read complete file into memory
        var byteArray = new Byte[reader.Length];
        reader.Read(byteArray, 0, Convert.ToInt32(reader.Length));

        // Modify the DataRows and save them
        foreach (DataRow dtRow in dt.Rows)
        {
          dtRow.BeginEdit();
          dtRow["C005"] = byteArray;
          dtRow.EndEdit();
        }
        builder.DataAdapter = myAdapter;
        myAdapter.Update(td.Tables[dt.TableName]);
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
        return false;
      }
      finally
      {
        if (reader != null) reader.Close();
      }
      return true;
    }

    /// <summary>
    /// Writes the stored bytes to sOutputPath under the stored name and returns the full path, or
    /// "" on failure, including when no row has that id, because Rows[0] then throws. The directory
    /// is created before the try, so errors there reach the caller.
    /// </summary>
    public string GetDocumentById(SqlTransaction sqlTrans, string sOutputPath, uint nId)
    {
      // ensure that the output dir is exisiting
      if (!Directory.Exists(sOutputPath)) Directory.CreateDirectory(sOutputPath);

      // load fitting table
      var sqlText = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
      var subQuery = _helper.GetUniqueTempTableName();

      FileStream fileWriter = null;
      try
      {
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        var myAdapter = new SqlDataAdapter(myCommand);
        var td = new DataSet(subQuery);
        myAdapter.Fill(td, subQuery);

        // read stream back into file
        var docRow = td.Tables[subQuery].Rows[0];
        var filename = Convert.ToString(docRow["C002"]);
        var byteArray = (Byte[])docRow["C005"];
        // GetUpperBound(0) is Length − 1, so maxindex + 1 is the full length. For 1,024 bytes this
        // is 1,023 + 1, and an empty array writes 0 bytes.
        var maxindex = byteArray.GetUpperBound(0);
        
        // open new file to hold image
        var docFilePath = Path.Combine(sOutputPath, Path.GetFileName(filename));
        fileWriter = new FileStream(docFilePath, FileMode.Create, FileAccess.Write);
        fileWriter.Write(byteArray, 0, maxindex + 1);

        return docFilePath;
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
        return "";
      }
      finally
      {
        fileWriter?.Close();
      }
    }

    /// <summary>
    /// desc starts as an empty string, and that is what comes back when the helper throws before
    /// assigning it.
    /// </summary>
    public String GetDocumentDescription(SqlTransaction sqlTrans, uint nId)
    {
      var sqlText = "Select C003" +
                 " From " + TableName +
                 " Where C000 = " + Convert.ToString(nId);

      var desc = string.Empty;
      try
      {
        _helper.GetStringScalar(sqlTrans, sqlText, ref desc);
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
      }
      return desc;
    }

    /// <summary>
    /// The description is passed as a parameter, and null is turned into an empty string, so C003
    /// cannot be reset to NULL here. The result is true even when no row matched, since the
    /// affected count is not checked.
    /// </summary>
    public bool UpdateDocumentDescription(SqlTransaction sqlTrans, uint nId, string sDescription)
    {
      var sqlText = "Update " + TableName +
                 " Set C003 = @description" +
                 " Where C000 = " + Convert.ToString(nId);
      try
      {
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        myCommand.Parameters.AddWithValue("@description", sDescription ?? string.Empty);
        myCommand.ExecuteNonQuery();
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// The stream must be a MemoryStream, otherwise the cast throws and 0 is returned. Only the
    /// file-name part of sName is stored ("C:\img\a.png" becomes "a.png"). The FileInfo is built
    /// before the try, so an invalid path throws to the caller.
    /// </summary>
    public uint InsertImageByStream(SqlTransaction sqlTrans, Stream stream, string sName, string sDescription)
    {
      var imageFile = new FileInfo(sName);
      var subQuery = _helper.GetUniqueTempTableName();

      uint newId = 0;
      try
      {
        // make new index and use this for indexing DB
        // let newId = 0 indicates an error 
        _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref newId);
        newId++;

        // prepare sql statement
        var sqlText = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(newId);
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        var myAdapter = new SqlDataAdapter(myCommand);
        var builder = new SqlCommandBuilder(myAdapter);

        // load fitting table
        var td = new DataSet(subQuery);
        myAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
        myAdapter.Fill(td, subQuery);

        // read complete file into memory
        var memStream = (MemoryStream)stream;

        // fill row with data
        var tr = td.Tables[subQuery].NewRow();
        tr["C000"] = newId;
        tr["GUID"] = GetGuid();
        tr["C001"] = DocumentTable.DocTypeImage;
        tr["C002"] = imageFile.Name;
        if (!string.IsNullOrEmpty(sDescription))
          tr["C003"] = sDescription;
        tr["C004"] = DateTime.Now;
        // ToArray copies the whole buffer content whatever the stream's Position is.
        tr["C005"] = memStream.ToArray();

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
    /// Same flow as ReplaceDocument, but the new bytes come from a MemoryStream instead of a file.
    /// A non-MemoryStream makes the cast throw and the method return false.
    /// </summary>
    public bool ReplaceImageByStream(SqlTransaction sqlTrans, uint nId, Stream stream)
    {
      var td = new DataSet();
      var sqlText = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
      var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
      var dt = _helper.GetStatementResultDataTableFromSql(myCommand, td);
      
      if ((dt == null) || (dt.Rows.Count == 0)) return false;

      try
      {
        // prepare database to assigne data later
        var myAdapter = new SqlDataAdapter(myCommand);
        var builder = new SqlCommandBuilder();
       
        // read complete stream into memory
        var memStream = (MemoryStream)stream;
        
        // Modify the DataRows and save them
        foreach (DataRow dtRow in dt.Rows)
        {
          dtRow.BeginEdit();
          dtRow["C005"] = memStream.ToArray();
          dtRow.EndEdit();
        }
        builder.DataAdapter = myAdapter;
        myAdapter.Update(td.Tables[dt.TableName]);
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns a stream positioned at 0 over the stored bytes, or null when no row has the id or
    /// any step fails.
    /// </summary>
    public Stream GetDocumentStreamById(SqlTransaction sqlTrans, uint nId)
    {
      Stream stream = null;
      // load fitting table
      var sqlText = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
      var subQuery = _helper.GetUniqueTempTableName();
      try
      {
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        var myAdapter = new SqlDataAdapter(myCommand);
        var td = new DataSet(subQuery);
        myAdapter.Fill(td, subQuery);
        
        // read stream back into memory
        var docRow = td.Tables[subQuery].Rows[0];
        var byteArray = (Byte[])docRow["C005"];
        var maxindex = byteArray.GetUpperBound(0);
        // This MemoryStream constructor wraps the array without copying it, and the resulting
        // stream cannot grow.
        stream = new MemoryStream(byteArray, 0, maxindex + 1) { Position = 0 };
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
      }
      return stream;
    }

    /// <summary>
    /// load document as DocumentObj
    /// </summary>
    public DocumentObj GetDocumentObjectById(SqlTransaction sqlTrans, uint nId)
    {
      var doc = new DocumentObj();
      // load fitting table
      // given condition assures only one row
      var sqlText = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
      var subQuery = _helper.GetUniqueTempTableName();
      try
      {
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        var myAdapter = new SqlDataAdapter(myCommand);
        var td = new DataSet(subQuery);
        myAdapter.Fill(td, subQuery);

        // read stream back into memory
        var docRow = td.Tables[subQuery].Rows[0];
        if (docRow != null)
        {
          doc.DocType = Convert.ToInt32(docRow["C001"]);
          doc.DocName = Convert.ToString(docRow["C002"]);
          doc.Description = Convert.ToString(docRow["C003"]);
          var byteArray = (Byte[])docRow["C005"];
          var maxindex = byteArray.GetUpperBound(0);
          doc.Document = new MemoryStream(byteArray, 0, maxindex + 1) { Position = 0 };
        }
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
        return null;
      }
      return doc;
    }

    /// <summary>
    /// inserting using DocumentObj
    /// </summary>
    public uint InsertDocumetObj(SqlTransaction sqlTrans, DocumentObj obj)
    {
      var subQuery = _helper.GetUniqueTempTableName();
      uint newId = 0;
      try
      {
        // make new index and use this for indexing DB
        // does newId = 0 indicates an error
        _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref newId);
        newId++;

        // prepare sql statement
        var sqlText = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(newId);
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        var myAdapter = new SqlDataAdapter(myCommand);
        var builder = new SqlCommandBuilder(myAdapter);

        // load fitting table
        var td = new DataSet(subQuery);
        myAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
        myAdapter.Fill(td, subQuery);

        // read complete stream into memory
        var memStream = (MemoryStream)obj.Document;

        // fill row with data
        var tr = td.Tables[subQuery].NewRow();
        tr["C000"] = newId;
        tr["GUID"] = GetGuid();
        tr["C001"] = obj.DocType;
        if (!string.IsNullOrEmpty(obj.DocName))
          tr["C002"] = obj.DocName;
        if (!string.IsNullOrEmpty(obj.Description))
          tr["C003"] = obj.Description;
        tr["C004"] = DateTime.Now;
        tr["C005"] = memStream.ToArray();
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
    /// Same insert flow as InsertImageByStream, but the content comes from a Bitmap and C001 is set
    /// to the image type.
    /// </summary>
    public uint InsertNewImage(SqlTransaction sqlTrans, Bitmap image, string sName, string sDescription)
    {
      var imageFile = new FileInfo(sName);
      var subQuery = _helper.GetUniqueTempTableName();

      uint newId = 0;
      try
      {
        // make new index and use this for indexing DB
        // does newId = 0 indicate an error (default Access PK); 
        _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref newId);
        newId++;

        // prepare sql statement
        var sqlText = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(newId);
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        var myAdapter = new SqlDataAdapter(myCommand);
        var builder = new SqlCommandBuilder(myAdapter);

        // load fitting table
        var td = new DataSet(subQuery);
        myAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
        myAdapter.Fill(td, subQuery);

        // read complete file into memory
        var memStream = new MemoryStream();
        // The bitmap is re-encoded as JPEG, so whatever format the image had before is not kept in
        // C005.
        image.Save(memStream, ImageFormat.Jpeg);

        // fill row with data
        var tr = td.Tables[subQuery].NewRow();
        tr["C000"] = newId;
        tr["GUID"] = GetGuid();
        tr["C001"] = DocTypeImage;
        tr["C002"] = imageFile.Name;
        if (!string.IsNullOrEmpty(sDescription))
          tr["C003"] = sDescription;
        tr["C004"] = DateTime.Now;
        tr["C005"] = memStream.ToArray();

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
    /// Like ReplaceDocument, but the new content is the bitmap encoded as JPEG.
    /// </summary>
    public bool ReplaceImage(SqlTransaction sqlTrans, uint nId, Bitmap image)
    {
      var td = new DataSet();
      var sqlText = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
      var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
      var dt = _helper.GetStatementResultDataTableFromSql(myCommand, td);
      if ((dt == null) || (dt.Rows.Count == 0)) return false;

      try
      {
        //  prepare database to assigne data later
        var myAdapter = new SqlDataAdapter(myCommand);
        var builder = new SqlCommandBuilder();

        // read complete file into memory
        var memStream = new MemoryStream();
        image.Save(memStream, ImageFormat.Jpeg);

        // Modify the DataRows and save them
        foreach (DataRow dtRow in dt.Rows)
        {
          dtRow.BeginEdit();
          dtRow["C005"] = memStream.ToArray();
          dtRow.EndEdit();
        }
        builder.DataAdapter = myAdapter;
        myAdapter.Update(td.Tables[dt.TableName]);
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns null when no row has the id or the bytes cannot be decoded as an image.
    /// </summary>
    public Bitmap GetImageById(SqlTransaction sqlTrans, uint nId)
    {
      Bitmap image = null;
      // load fitting table
      var sqlText = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
      var subQuery = _helper.GetUniqueTempTableName();
      try
      {
        var myCommand = new SqlCommand(sqlText, sqlTrans.Connection, sqlTrans);
        var myAdapter = new SqlDataAdapter(myCommand);
        var td = new DataSet(subQuery);
        myAdapter.Fill(td, subQuery);

        // read image back
        var docRow = td.Tables[subQuery].Rows[0];
        var byteArray = (Byte[])docRow["C005"];
        var maxindex = byteArray.GetUpperBound(0);
        // The stream is left open because GDI+ requires the source stream of a Bitmap to stay open
        // for the bitmap's lifetime.
        var dcMs = new MemoryStream(byteArray, 0, maxindex + 1);
        image = new Bitmap(dcMs);
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                                            MethodInfo.GetCurrentMethod().Name, ex);
      }
      return image;
    }
  }
}
