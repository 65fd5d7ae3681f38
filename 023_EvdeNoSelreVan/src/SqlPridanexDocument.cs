/*
 * Moves document records between the T_PRO_Documents SQL table and SqlPridanexDocument objects.
 * The constants hold the SQL text. The SELECT gives the C-numbered columns the alias names that
 * the reader constructor reads, and INSERT and UPDATE use the @ placeholders that
 * SetAllCommandParameter fills. AllPridanexDocuments and GetDocumentById open a connection from
 * SqlDataManager, run a select and build one object per row. SetMaxIdPlusOne is meant to read the
 * result of GET_MAX_ID_STATEMENT, so that a new record gets the next free Id before it is
 * inserted.
 */
#region Using Directives

using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.SelreVan.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using EvdeNo.Common.Interfaces;
using log4net;

#endregion

namespace EvdeNo.SelreVan
{
    /// <summary>
    /// Access to documents in Database (Server).
    /// </summary>
    internal class SqlPridanexDocument : PridanexDocument, ISqlPridanexDocument
    {
        #region Constants

        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal const string TABLE_NAME = "T_PRO_Documents";
        internal const string INDEX_COLUMN_NAME = "C000";

        internal const string CREATION_STRING_STATEMENT =
          "CREATE TABLE " + TABLE_NAME +
          " (" + INDEX_COLUMN_NAME + " bigint PRIMARY KEY," +
          "GUID varchar(36)," +
          "C001 int NULL DEFAULT (0)," +
          "C002 varchar(255) Not NULL," +
          "C003 varchar(MAX) NULL," +
          "C004 datetime NULL," +
          "C005 varbinary(MAX) NOT NULL)";

        internal const string SELECT_STATEMENT =
            "SELECT " + INDEX_COLUMN_NAME + " as Id, GUID, C001 as DocTypeId, C002 as DocName, C003 as Description, C004 as TimeStamp, C005 as ByteStream FROM " + TABLE_NAME + " ";

        internal const string INSERT_STATEMENT =
           "INSERT INTO " + TABLE_NAME +
           " (" + INDEX_COLUMN_NAME + ",GUID,C001,C002,C003,C004,C005) VALUES(@Id,@Guid,@DocTypeId,@DocName,@Description,@TimeStamp,@ByteStream)";

        internal const string UPDATE_STATEMENT =
          "UPDATE " + TABLE_NAME +
          " SET GUID=@Guid, C001=@DocTypeId,C002=@DocName,C003=@Description,C004=@TimeStamp,C005=@ByteStream " +
          " WHERE " + INDEX_COLUMN_NAME + "=@Id";

        /// <summary>
        /// ISNULL turns the NULL that MAX gives on an empty table into 0, so SetMaxIdPlusOne then
        /// gives 1. If the largest stored Id is 41, the next Id is 42.
        /// </summary>
        internal const String GET_MAX_ID_STATEMENT = "SELECT ISNULL(MAX(" + INDEX_COLUMN_NAME + "), 0) AS MaxId FROM " + TABLE_NAME;

        /// <summary>
        /// Builds the index name from the upper-cased table name and the index column, giving
        /// IDX_T_PRO_DOCUMENTS_C000.
        /// </summary>
        internal static readonly String _indexName = "IDX_" + TABLE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;

        internal const string DELETE_BY_ID_STATEMENT =
            "DELETE FROM " + TABLE_NAME +
            " WHERE " + INDEX_COLUMN_NAME + "=@Id";

        #endregion

        #region Constructors

        internal SqlPridanexDocument()
        {
            // -1 stays as the Id until a real value is set, for example by SetMaxIdPlusOne.
            Id = -1;
        }

        internal SqlPridanexDocument(IDataReader reader)
        {
            _logger.Debug("Try to create object from reader");
            // The bigint column is read through Convert.ToUInt32, so an Id below zero or above
            // 4294967295 makes this throw an OverflowException.
            Id = Convert.ToUInt32(reader["Id"]);
            Guid = Convert.ToString(reader["Guid"]);
            // The stored int is cast to PridanexDocumentType without a range check, so values the
            // enum does not name pass through as they are.
            long docTypeId = Convert.ToUInt32(reader["DocTypeId"]);
            DocType = (PridanexDocumentType)(Int32)docTypeId;
            DocName = Convert.ToString(reader["DocName"]);
            Description = Convert.ToString(reader["Description"]);
            // A database NULL arrives as DBNull, not as byte[], so the cast yields null and
            // Document is left unset.
            var byteArray = reader["ByteStream"] as byte[];
            if (byteArray != null)
            {
                Document = new MemoryStream(byteArray);
            }
            // A null value is replaced by a default DateTime, which is DateTime.MinValue.
            object timeStamp = reader["TimeStamp"];
            if (timeStamp == null)
            {
                timeStamp = new DateTime();
            }
            TimeStamp = Convert.ToDateTime(timeStamp);
        }
        #endregion

        #region Properties
        public long Id { get; set; }

        #endregion

        #region Public, static methods

        /// <summary>
        /// Returns the Pridanex-Documents in a list.
        /// </summary>
        internal static List<IPridanexDocument> AllPridanexDocuments
        {
            get
            {
                List<IPridanexDocument> result = new List<IPridanexDocument>();

                // The using block disposes the connection on both the normal path and the
                // exception path.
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
                                result.Add(new SqlPridanexDocument(reader));
                            }

                            reader.Close();
                        }

                        conn.Close();
                    }
                    catch (Exception e)
                    {
                        // The exception is logged and then rethrown with throw, which keeps the
                        // original stack trace for the caller.
                        _logger.Error(e.Message, e);
                        throw;
                    }
                }

                return result;
            }
        }
        #endregion



        #region Public methods


        /// <summary>
        /// Adds one parameter for each placeholder in INSERT_STATEMENT and UPDATE_STATEMENT, so one
        /// object can fill either command.
        /// </summary>
        public void SetAllCommandParameter(IDbCommand command)
        {
            command.Parameters.Add(new SqlParameter("Id", Id));
            command.Parameters.Add(new SqlParameter("Guid", Guid));
            command.Parameters.Add(new SqlParameter("DocTypeId", (int)DocType));
            command.Parameters.Add(new SqlParameter("DocName", DocName));
            // A null Description is sent as DBNull, so C003 is stored as SQL NULL.
            command.Parameters.Add(new SqlParameter("Description", (object)Description ?? DBNull.Value));
            command.Parameters.Add(new SqlParameter("TimeStamp", SqlDbType.DateTime) { Value = TimeStamp });
            // Document is cast to MemoryStream, so any other stream type throws
            // InvalidCastException. A missing document is stored as an empty array because C005 is
            // NOT NULL.
            var byteArray = Document != null ? ((MemoryStream)Document).ToArray() : new byte[0];
            command.Parameters.Add(new SqlParameter("ByteStream", SqlDbType.Binary) { Value = byteArray });
        }

        public void SetMaxIdPlusOne(IDataReader reader)
        {
            // Reads the first column as Int64 and adds one. With the ISNULL query, an empty table
            // gives 0 + 1 = 1.
            Id = (reader[0] != null) ? reader.GetInt64(0) + 1 : 1;
        }

        internal static IPridanexDocument GetDocumentById(Int64 id)
        {
            IPridanexDocument result = null;
            using (IDbConnection conn = SqlDataManager.Connection)
            {
                try
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    // Uses the same column aliases as SELECT_STATEMENT so the reader constructor
                    // works. The Int64 id is written straight into the SQL text.
                    var cmdString = "SELECT " + INDEX_COLUMN_NAME + " as Id, GUID, C001 as DocTypeId, C002 as DocName, C003 as Description, C004 as TimeStamp, C005 as ByteStream FROM " + TABLE_NAME +
                                    " " + " WHERE " + INDEX_COLUMN_NAME + "=" + id;
                    using (IDbCommand cmd = SqlDataManager.DbFactory.GetNewCommand(cmdString, conn))
                    {
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        IDataReader reader = cmd.ExecuteReader();
                        // Only the first row is read. If no row matches the id, the method returns
                        // null.
                        if (reader.Read())
                        {
                            result = new SqlPridanexDocument(reader);
                        }
                        reader.Close();
                    }

                    conn.Close();
                    _logger.Debug("Connection closed.");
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
    }
}
