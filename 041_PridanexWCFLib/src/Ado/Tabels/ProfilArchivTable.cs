/*
 * Keeps archive rows in T_PRO_TrackingArchiv that link a user, a profile, other stored items and
 * an optional binary-serialized DocSettings object. An entry is inserted with an id from the base
 * class and read back by id through a parameterized reader. During reading, deserialization goes
 * through DocSettingsBinder, which only accepts a fixed set of types. The table has four indexes,
 * whose names and CREATE statements are looked up by number. Two query builders produce a joined
 * archive listing and a per-day entry count; the caller appends the WHERE condition to both.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Data;
using System.Data.SqlClient;

using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Ado.Tabels
{
    class ProfilArchivTable : PridanexTableBase
    {
        /// <summary>
        /// Passed to the base class as the number of indexes; GetIndexNameByIndex and
        /// GetIndexStringByIndex cover numbers 1 to 4.
        /// </summary>
        const int IndxCount = 4;

        // log4net logger
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger
        (MethodBase.GetCurrentMethod().DeclaringType);
            
        public ProfilArchivTable()
            : base("T_PRO_TrackingArchiv", IndxCount)
        {
        }
        
        public string GetCreationString()
        {
            String createString = "CREATE TABLE " + TableName + " (";
                createString += "C000 bigint PRIMARY KEY,";
                createString += "C001 bigint NOT NULL,";
                createString += "C002 bigint NOT NULL,";
                createString += "C003 bigint NULL,";
                createString += "C004 bigint NULL,";
                createString += "C005 bigint NULL,";
                createString += "C006 varchar(30),";
                createString += "C007 TEXT,";
                createString += "C008 datetime NULL,";
                createString += "C009 varbinary(MAX) NULL";
                createString += ")";
            return createString;
        }

        /// <summary>
        /// Index 1 takes the base class default name; numbers 2 to 4 give names such as
        /// IDX_T_PRO_TRACKINGARCHIV_C001 for 2, and any other number gives an empty string.
        /// </summary>
        public string GetIndexNameByIndex(int nIndex)
        {
            String retValue = String.Empty;

            switch (nIndex)
            {
                case 1:
                    retValue = GetDefaultTableIndexName();
                    break;
                case 2:
                    retValue = "IDX_" + TableName.ToUpper() + "_C001";
                    break;
                case 3:
                    retValue = "IDX_" + TableName.ToUpper() + "_C006";
                    break;
                case 4:
                    retValue = "IDX_" + TableName.ToUpper() + "_C008";
                    break;
            }
            return retValue;
        }

            /// <summary>
            /// Each CREATE INDEX reuses the name from GetIndexNameByIndex, e.g. 3 gives "CREATE
            /// INDEX IDX_T_PRO_TRACKINGARCHIV_C006 on T_PRO_TrackingArchiv (C006)"; unknown numbers
            /// give an empty string.
            /// </summary>
            public string GetIndexStringByIndex(int nIndex)
        {
            String retValue = String.Empty;

            switch (nIndex)
            {
                case 1:
                    retValue = GetDeafaultIndexString();
                    break;
                case 2:
                    retValue = "CREATE INDEX " + GetIndexNameByIndex(nIndex) + " on " + TableName + " (C001)";
                    break;
                case 3:
                    retValue = "CREATE INDEX " + GetIndexNameByIndex(nIndex) + " on " + TableName + " (C006)";
                    break;
                case 4:
                    retValue = "CREATE INDEX " + GetIndexNameByIndex(nIndex) + " on " + TableName + " (C008)";
                    break;
            }

            return retValue;
        }

     
        /// <summary>
        /// Returns the new archive id, or 0 on any failure; the date column C008 is set to the
        /// current time rather than taken from data.
        /// </summary>
        public uint InsertNewArchivEntry(SqlTransaction sqlTrans, ArchiveObj data)
        {
            uint nId;

            try
            {
                nId = GetNextPrimaryId(sqlTrans);

               // Loads only the schema for the insert; rows it returns stay Unchanged, so Update
               // sends just the added row.
               string sqlStatement = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(nId);

                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection,sqlTrans);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                // ... and placing in a local data table
                DataTable recordTable = new DataTable(TableName);
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(recordTable);
                
                // modify table locally ...
                DataRow rowIns = recordTable.NewRow();
                
                rowIns["C000"] = nId;
                rowIns["C001"] = data.UserId;
                rowIns["C002"] = data.ProfilId;
                rowIns["C003"] = data.CsvId;
                rowIns["C004"] = data.ImageId;
                rowIns["C005"] = data.TimeSpan;
                if (!string.IsNullOrEmpty(data.TrackingCode))
                {
                    rowIns["C006"] = data.TrackingCode;
                }
                if (!string.IsNullOrEmpty(data.Description))
                {
                    rowIns["C007"] = data.Description;
                }
                rowIns["C008"] = DateTime.Now;
                // C009 stays DBNull without DocSettings, and GetArchivEntry then leaves DocSetting
                // unset.
                if (data.DocSetting != null)
                {
                    // Serializieren des DocSettings Objektes 
                   MemoryStream docStream = new MemoryStream();
                   BinaryFormatter docSer = new BinaryFormatter();
                   docSer.Serialize(docStream, data.DocSetting);
                    // bytes der Streams werden in Array kopiert
                    docStream.Position = 0;
                    docStream.Flush();
                    // ToArray copies the whole serialized content regardless of Position.
                    rowIns["C009"] = docStream.ToArray();
                }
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
        /// Reads entry nId; an unknown id returns an ArchiveObj with default values, while any
        /// exception, a failed DocSettings deserialization included, returns null.
        /// </summary>
        public ArchiveObj GetArchivEntry(SqlTransaction sqlTrans, uint nId)
        {
            ArchiveObj archiveObj = new ArchiveObj();

            SqlDataReader rdr = null;
            try
            {
                string sqlStatement = "SELECT * From " + TableName + " Where C000 = @archiv_id";

                SqlCommand cmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);

                cmd.Parameters.AddWithValue("@archiv_id", Convert.ToString(nId));
                rdr = cmd.ExecuteReader();
                
                if (rdr.Read())
                {
                    archiveObj.ArchivId = Convert.ToUInt32(rdr["C000"]);
                    
                    // NULL id columns are read as 0 and NULL text columns as an empty string.
                    archiveObj.UserId = rdr["C001"] != System.DBNull.Value ? Convert.ToUInt32(rdr["C001"]) : 0;
                    archiveObj.ProfilId = rdr["C002"] != System.DBNull.Value ? Convert.ToUInt32(rdr["C002"]) : 0;
                    archiveObj.CsvId = rdr["C003"] != System.DBNull.Value ? Convert.ToUInt32(rdr["C003"]) : 0;
                    archiveObj.ImageId = rdr["C004"] != System.DBNull.Value ? Convert.ToUInt32(rdr["C004"]) : 0;
                    archiveObj.TimeSpan = rdr["C005"] != System.DBNull.Value ? Convert.ToUInt32(rdr["C005"]) : 0;
                    archiveObj.TrackingCode = rdr["C006"] != System.DBNull.Value ? rdr["C006"].ToString() : "";
                    archiveObj.Description = rdr["C007"] != System.DBNull.Value ? rdr["C007"].ToString() : "";
                    // No DBNull check here, so a NULL date throws and the method returns null.
                    archiveObj.ArchivDate = Convert.ToDateTime(rdr["C008"]);

                    if (rdr["C009"] != System.DBNull.Value)
                    {
                        // einlesen des Arrays
                        byte[] docSetArr = (byte[])rdr["C009"];
                        // Array wird in stream geladen
                        MemoryStream streamIn = new MemoryStream(docSetArr);
                        streamIn.Position = 0;
                        streamIn.Flush();
                        // Erzeutgen des Formatters
                        BinaryFormatter docSer = new BinaryFormatter();
                        // The binder limits which types the payload may create; a type it rejects
                        // stops Deserialize with a SerializationException.
                        docSer.Binder = new DocSettingsBinder();
                        _logger.Debug("Try to deserialize DocSettings. setobj.Length" + docSetArr.Length);
                        // Deserialisieren des Objektes
                        archiveObj.DocSetting = (DocSettings)docSer.Deserialize(streamIn);
                    } 
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc.Message, exc);
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
                return null;
            }
            finally
            {
                // The reader is closed before returning, because the connection cannot run another
                // command while a reader on it is still open.
                if (rdr != null && rdr.IsClosed == false)
                {
                    rdr.Close();
                }
            }
            return archiveObj;
        }
        
        /// <summary>
        /// Resolves each type named in the serialized data and throws for names that do not resolve
        /// or that IsAllowed rejects.
        /// </summary>
        internal sealed class DocSettingsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are checked through their element type; types from the DocSettings assembly,
            /// primitives, enums, string, decimal, DateTime, TimeSpan and Guid pass. Core-library
            /// generics from System.Collections.Generic, or Nullable, pass only if all their type
            /// arguments pass: List&lt;int&gt; passes, while Dictionary&lt;string, object&gt; fails
            /// because object is in none of these groups.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.Assembly == typeof(DocSettings).Assembly || type.IsPrimitive || type.IsEnum
                    || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                    || type == typeof(TimeSpan) || type == typeof(Guid))
                {
                    return true;
                }
                if (type.IsGenericType && type.Assembly == typeof(object).Assembly
                    && (type.Namespace == "System.Collections.Generic" || type.GetGenericTypeDefinition() == typeof(Nullable<>)))
                {
                    return type.GetGenericArguments().All(IsAllowed);
                }
                return false;
            }
        }

        /// <summary>
        /// Ends in "Where ", so the caller's condition must follow; LEFT OUTER JOINs keep archive
        /// rows whose user or profile is missing, with NULLs in the joined columns.
        /// </summary>
        private string GetDefaultArchivQueryString()
        {
            string sqlStatement = "SELECT T_PRO_TrackingArchiv.C000, T_PRO_TrackingArchiv.C001, T_PRO_TrackingArchiv.C002, T_PRO_TrackingArchiv.C003, T_PRO_TrackingArchiv.C004, T_PRO_TrackingArchiv.C005, T_PRO_TrackingArchiv.C006, T_PRO_TrackingArchiv.C008, ";
            sqlStatement += "T_PRO_Profil.C001 AS profilname, T_PRO_Profil.C002 AS board, T_PRO_Profil.C003 AS component, T_PRO_Profil.C018 AS type, T_PRO_Profil.C019 AS imgid, T_PRO_Profil.C020 AS docid, T_PRO_User.C001 AS username ";
            sqlStatement += "FROM T_PRO_TrackingArchiv LEFT OUTER JOIN T_PRO_User ON T_PRO_TrackingArchiv.C001 = T_PRO_User.C000 LEFT OUTER JOIN T_PRO_Profil ON T_PRO_TrackingArchiv.C002 = T_PRO_Profil.C000 Where ";
            
            return sqlStatement;
        }

        /// <summary>
        /// Groups entries by the calendar day of C008, e.g. three entries on the same day give one
        /// row with count 3.
        /// </summary>
        private string GetTrackingQueryString(string wherestatement)
        {
            string wherestr = "where " + wherestatement;
            return "SELECT DATEPART(yy, C008) AS year, DATEPART(mm, C008) AS month, DATEPART(dd, C008) AS day, COUNT(*) AS count FROM T_PRO_TrackingArchiv " + wherestr + " GROUP BY DATEPART(yy, C008), DATEPART(mm, C008), DATEPART(dd, C008)";
        }

        /// <summary>
        /// sWhereStatement is appended as raw SQL right after "Where "; an empty string leaves a
        /// dangling WHERE, so the statement fails.
        /// </summary>
        public DataTable GetArchivQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
        {
            return GetDataTableFromSqlStatement(sqlTrans,GetDefaultArchivQueryString() + sWhereStatement);
        }

        /// <summary>
        /// The caller's condition is placed after "where" and before GROUP BY, so it filters rows
        /// before the daily counts are made.
        /// </summary>
        public System.Data.DataTable GetUserTrackingQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
        {
            return GetDataTableFromSqlStatement(sqlTrans, GetTrackingQueryString(sWhereStatement));
        }
    }
}
