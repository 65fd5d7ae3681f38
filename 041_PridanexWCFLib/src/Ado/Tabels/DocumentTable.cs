/*
 * Stores whole files, images and document objects as binary rows in the T_PRO_Documents table, and
 * reads them back as files, streams, bitmaps or objects, all through a caller-supplied
 * SqlTransaction. Each insert takes an id from GetNextPrimaryId, fills a DataTable only to get the
 * table schema, adds one row and lets a SqlCommandBuilder-driven adapter write it. Each replace
 * loads the row with that id, edits it in memory and posts it back the same way. Reads select the
 * row by C000 and use the bytes in C005. Failures are logged through LoggerService and reported as
 * 0, false, null or an empty string instead of being thrown.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;

using System.IO;


using Pridanex.WCF.Lib.Services;



namespace Pridanex.WCF.Lib.Ado.Tabels
{
    /// <summary>
    /// Per the creation string, C000 is the primary key, C001 the document kind, C002 the name,
    /// C003 an optional description, C004 a timestamp and C005 the content bytes.
    /// </summary>
    public class DocumentTable : PridanexTableBase
    {
        /// <summary>
        /// Written to C001: image inserts (stream or Bitmap) store 0, and file inserts store 1.
        /// </summary>
        const int DocTypeImage = 0;
        const int DocTypeDoc = 1;          
        
        /// <summary>
        /// Binds the base class to the T_PRO_Documents table; TableName returns this name in every
        /// query below.
        /// </summary>
        public DocumentTable()
            : base("T_PRO_Documents")
        {
        }

        /// <summary>
        /// Yields a single CREATE TABLE statement; C002 and C005 are NOT NULL, so an insert must
        /// set both or the database rejects it.
        /// </summary>
        public string GetCreationString()
        {
            String createString = "CREATE TABLE " + TableName + " (";
                createString += "C000 bigint PRIMARY KEY,";
                createString += "GUID varchar(36),";
                createString += "C001 int NULL DEFAULT (0),";
                createString += "C002 varchar(255) Not NULL,";
                createString += "C003 varchar(MAX) NULL,";
                createString += "C004 datetime NULL,";
                createString += "C005 varbinary(MAX) NOT NULL";
                createString += ")";
            return createString;
        }

        /// <summary>
        /// Static, so the table name is written out here instead of coming from TableName.
        /// </summary>
        public static string GetTableAlterString(int version)
        {
            string alterString = string.Empty;
            // Only version 6 has a change, adding the GUID column; every other version number
            // yields an empty alter string.
            switch (version)
            {
                case 6:
                    alterString = "GUID varchar(36)";
                    break;
                default:
                    break;
            }
            // An empty result tells the caller there is nothing to run for that version.
            if(string.IsNullOrEmpty(alterString))
           {
               return string.Empty;
           }
           // For version 6 this gives "ALTER table T_PRO_Documents add GUID varchar(36)".
           return string.Format("ALTER table T_PRO_Documents add {0}", alterString);
        }

        /// <summary>
        /// Returns the new row's id, or 0 when the file does not exist or any step fails, so 0 is
        /// never a usable id for callers.
        /// </summary>
        public uint InsertNewDocument(SqlTransaction sqlTrans, string sDescription, string sDocPath)
        {
            // pr¸fen ob eine entsprechende Datei vorhanden ist
            if (!File.Exists(sDocPath))
            {
                return 0;
            }
            FileInfo fileInfo = new FileInfo(sDocPath);

            uint nId;

            FileStream fileStream = null;
            try
            {
                // The id comes from the base class before anything is written, so a failure later
                // in the try leaves that id unused by this call.
                nId = GetNextPrimaryId(sqlTrans);

                // The filter only supplies the column schema; any rows it loads stay Unchanged, so
                // Update sends just the INSERT for the row added below.
                string sqlStatement = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(nId);

                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection,sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // Kept in a local only for its side effect: it hooks the adapter so that Update
                // can generate the INSERT and UPDATE commands.
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                // AddWithKey loads primary-key and column constraints into the DataTable, so
                // NewRow produces a row with the full table shape.
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(recordTable);
                // now retrieve i.e. Modify, the entries in the table ...
               
                fileStream = new FileStream(sDocPath, FileMode.Open, FileAccess.Read);
                // The entire file goes into memory as the C005 value; a file longer than
                // int.MaxValue bytes makes the conversion throw, and the catch turns that into 0.
                byte[] imageData = new byte[fileStream.Length];
                fileStream.Read(imageData, 0, Convert.ToInt32(fileStream.Length));
                   // modify table locally ...

                    DataRow rowIns;
                    // Einfuegen eines neuen Datenatzes
                    rowIns = recordTable.NewRow();
                    rowIns["C000"] = nId;
                    rowIns["GUID"] = GetGuid();
                    rowIns["C001"] = DocTypeDoc;
                    // Only the file name part of the path is stored, e.g. C:\in\plan.pdf is saved
                    // as plan.pdf.
                    rowIns["C002"] = fileInfo.Name;
                    // A null or empty description leaves C003 as DBNull, which that column allows.
                    if (!string.IsNullOrEmpty(sDescription))
                    {
                        rowIns["C003"] = sDescription;
                    }
                    // Local server time, used as the row's timestamp.
                    rowIns["C004"] = DateTime.Now;
                    rowIns["C005"] = imageData;
                    // now add the row in the table
                    recordTable.Rows.Add(rowIns);
                    // now post to db from the table .
                    da.Update(recordTable);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,MethodBase.GetCurrentMethod().Name, exc);
                // Returning 0 here keeps the transaction open; the caller decides whether to roll
                // it back.
                return 0;
            }
            finally
            {
                // The file handle is released on success and on failure alike, since the stream is
                // opened inside the try.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return nId;
        }


        /// <summary>
        /// Overwrites the stored name and content of row nId with the given file; description, kind
        /// and timestamp are left as they were.
        /// </summary>
        public bool ReplaceDocument(SqlTransaction sqlTrans, uint nId, string sDocPath)
        {
            // pr¸fen ob eine entsprechende Datei vorhanden ist
            if (!File.Exists(sDocPath))
            {
                return false;
            }
            FileInfo fileInfo = new FileInfo(sDocPath);

           
            // Selecting by primary key returns at most one row, and SqlCommandBuilder uses that
            // key to build the UPDATE.
            string sqlStatement = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);

            FileStream fileStream = null;
            try
            {
                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.Fill(recordTable);
                // An unknown id returns false before the file is ever opened.
                if (recordTable.Rows.Count == 0)
                {
                    return false;
                }
                fileStream = new FileStream(sDocPath, FileMode.Open, FileAccess.Read);
                byte[] imageData = new byte[fileStream.Length];
                fileStream.Read(imageData, 0, Convert.ToInt32(fileStream.Length));
                // modify table locally ...
                foreach (DataRow rw in recordTable.Rows)
                {
                    // The foreach runs at most once because the select is by primary key; each
                    // edit marks the row Modified, so Update sends an UPDATE.
                    rw.BeginEdit();
                    rw["C002"] = fileInfo.Name;
                    rw["C005"] = imageData;
                    rw.EndEdit();
                }
                // now post to db from the table .
                da.Update(recordTable);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return true;
        }


        /// <summary>
        /// Writes the stored content of row nId into sOutputPath under its stored name and returns
        /// the full path, or an empty string on any failure.
        /// </summary>
        public string GetDocumentById(SqlTransaction sqlTrans, string sOutputPath, uint nId)
        {
            // The output directory is created first, so a new path works without any preparation
            // by the caller.
            if (!Directory.Exists(sOutputPath))
            {
                Directory.CreateDirectory(sOutputPath);
            }
            string sqlStatement = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);

            string sDocFileName;

            FileStream fileStream = null;
            try
            {
                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.Fill(recordTable);
                // An unknown id leaves the table empty, so this throws and the catch returns an
                // empty string.
                DataRow rw = recordTable.Rows[0];
                // Path.GetFileName keeps only the last part of the stored name, so the file always
                // lands directly in sOutputPath.
                string filename = Path.GetFileName(Convert.ToString(rw["C002"]));
                byte[] imageData = (byte[])rw["C005"];
                int nLength = imageData.Length;
                
                sDocFileName = Path.Combine(sOutputPath, filename);

                // FileMode.Create replaces any existing file with the same name in that directory.
                fileStream = new FileStream(sDocFileName, FileMode.Create, FileAccess.Write);
                fileStream.Write(imageData, 0, nLength);    
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return string.Empty;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return sDocFileName;
        }


        /// <summary>
        /// Returns the C003 value read through GetStringScalar, or an empty string when the query
        /// throws.
        /// </summary>
        public string GetDocumentDescription(SqlTransaction sqlTrans, uint nId)
        {
            string sqlQuery = string.Format("Select C003 From {0} Where C000 = {1}",TableName,Convert.ToString(nId));
            string sRetVal = string.Empty;
            try
            {
                sRetVal = GetStringScalar(sqlTrans,sqlQuery);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
            }

            return sRetVal;
        }


        /// <summary>
        /// The description is sent as a parameter, and a null description is stored as an empty
        /// string rather than DBNull.
        /// </summary>
        public bool UpdateDocumentDescription(SqlTransaction sqlTrans, uint nId, string sDescription)
        {
            string sqlQuery = string.Format("Update {0} Set C003 = @description Where C000 = {1}", TableName, Convert.ToString(nId));
            try
            {
                SqlCommand cmd = new SqlCommand(sqlQuery, sqlTrans.Connection, sqlTrans);
                cmd.Parameters.AddWithValue("@description", sDescription ?? string.Empty);
                cmd.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return false;
            }

            return true;
        }
        
        
        
        /// <summary>
        /// Stores the stream's bytes as an image row (C001 = 0) and returns its id, or 0 on
        /// failure.
        /// </summary>
        public uint InsertImageByStream(SqlTransaction sqlTrans, Stream stream, string sName, string sDescription)
        {
            // FileInfo is used only to take the last path part of sName as the stored name.
            FileInfo fileInfo = new FileInfo(sName);

            uint nId;

            try
            {
                nId = GetNextPrimaryId(sqlTrans);

                string sqlStatement = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(nId);

                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(recordTable);
                // now retrieve i.e. Modify, the entries in the table ...
              
                // modify table locally ...

                DataRow rowIns = recordTable.NewRow();
                // The stream must really be a MemoryStream; any other stream type throws
                // InvalidCastException here, which leads to a 0 return.
                var imageStream = (MemoryStream)stream;
                rowIns["C000"] = nId;
                rowIns["GUID"] = GetGuid();
                rowIns["C001"] = DocTypeImage;
                rowIns["C002"] = fileInfo.Name;
                if (!string.IsNullOrEmpty(sDescription))
                {
                    rowIns["C003"] = sDescription;
                }
                rowIns["C004"] = DateTime.Now;
                // ToArray copies the whole buffer no matter where the stream's Position is.
                rowIns["C005"] = imageStream.ToArray();
                recordTable.Rows.Add(rowIns);
                // now post to db from the table .
                da.Update(recordTable);
               
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return 0;
            }

            return nId;
        }
        
        /// <summary>
        /// Like ReplaceDocument, but the content comes from a MemoryStream and the name from the
        /// last part of docname; false means a missing row or an error.
        /// </summary>
        public bool ReplaceImageByStream(SqlTransaction sqlTrans, uint nId, Stream stream,string docname)
        {
            var fileInfo = new FileInfo(docname);
            string sqlStatement = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
            try
            {
                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.Fill(recordTable);
                if (recordTable.Rows.Count == 0)
                {
                    return false;
                }
                // As in InsertImageByStream, a stream that is not a MemoryStream ends in the catch
                // and a false return.
                var imageStream = (MemoryStream)stream;
                // modify table locally ...
                foreach (DataRow rw in recordTable.Rows)
                {
                    rw.BeginEdit();
                    rw["C002"] = fileInfo.Name;
                    rw["C005"] = imageStream.ToArray();
                    rw.EndEdit();
                }
                // now post to db from the table .
                da.Update(recordTable);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns the content of row nId as a MemoryStream at position 0, or null when the row is
        /// missing or reading fails.
        /// </summary>
        public Stream GetDocumentStreamById(SqlTransaction sqlTrans, uint nId)
        {
            MemoryStream tmpStream = null;

            string sqlStatement = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);

            try
            {
                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.Fill(recordTable);
                DataRow rw = recordTable.Rows[0];
                byte[] imageData = (byte[])rw["C005"];
                int nLength = imageData.Length;
                // This constructor wraps the byte array without copying it, and the resulting
                // stream has a fixed size.
                tmpStream = new MemoryStream(imageData, 0, nLength);
                tmpStream.Position = 0;
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
            }
            return tmpStream;
        }

        /// <summary>
        /// Builds a DocumentObj from row nId; a missing row throws at Rows[0], so the method then
        /// returns null.
        /// </summary>
        public LanreRia.DataObjects.DocumentObj GetDocumentObjectById(SqlTransaction sqlTrans, uint nId)
        {
            LanreRia.DataObjects.DocumentObj obj = new LanreRia.DataObjects.DocumentObj();

            string sqlStatement = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
            try
            {
                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection,sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.Fill(recordTable);
                DataRow rw = recordTable.Rows[0];
                if (rw != null)
                {
                    obj.DocType = Convert.ToInt32(rw["C001"]);
                    obj.DocName = Convert.ToString(rw["C002"]);
                    // A DBNull description becomes an empty string through Convert.ToString.
                    obj.Description = Convert.ToString(rw["C003"]);
                    byte[] imageData = (byte[])rw["C005"];
                    int nLength = imageData.Length;
                    obj.Document = new MemoryStream(imageData, 0, nLength);
                    obj.Document.Position = 0;
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return null;
            }
            return obj;
        }

        /// <summary>
        /// Inserts a row from a DocumentObj, taking the kind directly from obj.DocType, and returns
        /// the new id or 0.
        /// </summary>
        public uint InsertDocumetObj(SqlTransaction sqlTrans, LanreRia.DataObjects.DocumentObj obj)
        {
            uint nId;

            try
            {
                nId = GetNextPrimaryId(sqlTrans);

               string sqlStatement = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(nId);

                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(recordTable);
                // now retrieve i.e. Modify, the entries in the table ...
              
                // modify table locally ...

                DataRow rowIns = recordTable.NewRow();
                // obj.Document must be a MemoryStream; a null or other stream type fails inside
                // the try and yields 0.
                var documentStream = (MemoryStream)obj.Document;
                rowIns["C000"] = nId;
                rowIns["GUID"] = GetGuid();
                rowIns["C001"] = obj.DocType;
                // An empty DocName leaves C002 unset.
                if (!string.IsNullOrEmpty(obj.DocName))
                {
                    rowIns["C002"] = obj.DocName;
                }
                if (!string.IsNullOrEmpty(obj.Description))
                {
                    rowIns["C003"] = obj.Description;
                }
                rowIns["C004"] = DateTime.Now;
                rowIns["C005"] = documentStream.ToArray();
                recordTable.Rows.Add(rowIns);
                // now post to db from the table .
                da.Update(recordTable);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return 0;
            }

            return nId;
        }


        /// <summary>
        /// Stores a Bitmap as an image row under the last path part of sName and returns the new id
        /// or 0.
        /// </summary>
        public uint InsertNewImage(SqlTransaction sqlTrans, Bitmap image, string sName, string sDescription)
        {
            FileInfo fileInfo = new FileInfo(sName);

            uint nId;

            try
            {
                nId = GetNextPrimaryId(sqlTrans);

                string sqlStatement = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(nId);

                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(recordTable);
                
                MemoryStream stream = new MemoryStream();
                // The image is always encoded as JPEG, whatever format it was loaded from.
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                // modify table locally ...
                DataRow rowIns = recordTable.NewRow();
                rowIns["C000"] = nId;
                rowIns["GUID"] = GetGuid();
                rowIns["C001"] = DocTypeImage;
                rowIns["C002"] = fileInfo.Name;
                if (!string.IsNullOrEmpty(sDescription))
                {
                    rowIns["C003"] = sDescription;
                }
                rowIns["C004"] = DateTime.Now;
                rowIns["C005"] = stream.ToArray();
                recordTable.Rows.Add(rowIns);
                // now post to db from the table .
                da.Update(recordTable);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return 0;
            }

            return nId;
        }


        /// <summary>
        /// Replaces only the content of row nId with the bitmap encoded as JPEG; the stored name,
        /// kind, description and timestamp stay unchanged.
        /// </summary>
        public bool ReplaceImage(SqlTransaction sqlTrans, uint nId, Bitmap image)
        {
            string sqlStatement = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);

            try
            {
                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.Fill(recordTable);
                if (recordTable.Rows.Count == 0)
                {
                    return false;
                }
                MemoryStream stream = new MemoryStream();
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                // modify table locally ...
                foreach (DataRow rw in recordTable.Rows)
                {
                    rw.BeginEdit();
                    rw["C005"] = stream.ToArray();
                    rw.EndEdit();
                }
                // now post to db from the table .
                da.Update(recordTable);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Decodes C005 of row nId into a Bitmap, or returns null when the row is missing or the
        /// bytes are not an image.
        /// </summary>
        public Bitmap GetImageById(SqlTransaction sqlTrans, uint nId)
        {
            Bitmap bitmap = null;

            string sqlStatement = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);

            try
            {
                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection,sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.Fill(recordTable);
                DataRow rw = recordTable.Rows[0];
                byte[] imageData = (byte[])rw["C005"];
                int nLength = imageData.Length;
                MemoryStream stream = new MemoryStream(imageData, 0, nLength);
                // The MemoryStream is left open because GDI+ needs the source stream to stay open
                // for as long as the Bitmap exists.
                bitmap = new Bitmap(stream);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
            }
            return bitmap;
        }
    }
}
