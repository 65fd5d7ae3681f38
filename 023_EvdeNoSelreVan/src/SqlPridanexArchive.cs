/*
 * Stores and loads tracking archive entries in the SQL table T_PRO_TrackingArchiv, with columns
 * C000 to C009 mapped to named values through SQL aliases. The reader constructor builds an entry
 * from one row of SELECT_STATEMENT, looking up the linked user, profile and documents by their
 * stored ids. The embedded document settings stay as raw bytes until DocSetting is first read,
 * then are deserialized with the current settings type, falling back to the older DocSettings
 * type. For writing, a new entry gets its id from GET_MAX_ID_STATEMENT through SetMaxIdPlusOne,
 * and SetAllCommandParameter then fills the @-parameters shared by INSERT_STATEMENT and
 * UPDATE_STATEMENT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using EvdeNo.Common;
using EvdeNo.Common.FromLanreRia;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan.Interfaces;
using log4net;
using DocSettings = EvdeNo.Common.FromLanreRia.DocSettings;

namespace EvdeNo.SelreVan
{
    class SqlPridanexArchive : PridanexArchive, ISqlPridanexArchive
    {
        /// <summary>
        /// Logging via log4net
        /// </summary>
        private static readonly ILog _logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Tabellenname f?r DB
        internal const string TABLE_NAME = "T_PRO_TrackingArchiv";
        /// <summary>
        /// Built from the uppercased table name and the index column, this comes to
        /// "IDX_T_PRO_TRACKINGARCHIV_C000"; INSERT_STATEMENT being declared below is fine because
        /// it is a constant.
        /// </summary>
        internal readonly static string _indexName = "IDX_" + TABLE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;
        internal const string INDEX_COLUMN_NAME = "C000";
        /// <summary>
        /// C000 is the primary key and C001/C002 are required, while the remaining id columns, the
        /// date and the settings blob allow NULL.
        /// </summary>
        internal const string CREATION_STRING_STATEMENT = "CREATE TABLE T_PRO_TrackingArchiv (C000 bigint PRIMARY KEY,C001 bigint NOT NULL,C002 bigint NOT NULL,C003 bigint NULL,C004 bigint NULL,C005 bigint NULL,C006 varchar(30),C007 TEXT,C008 datetime NULL,C009 varbinary(MAX) NULL)";
        internal const string SELECT_STATEMENT = "SELECT C000 as Id, C001 as UserId, C002 as ProfileId, C003 as CsvId, C004 as ImageId, C005 as TimeSpan, C006 as TrackingCode, C007 as Description, C008 as ArchivDate, C009 as DocSettingByteStream FROM T_PRO_TrackingArchiv";
        /// <summary>
        /// Both joins are LEFT OUTER, so an archive row with no matching user or profile is still
        /// returned, with NULL in the joined columns.
        /// </summary>
        internal const string SELECT_STATEMENT_SPECIAL = "SELECT " +
"\tT_PRO_TrackingArchiv.C000 as Id," +
"\tT_PRO_TrackingArchiv.C001 as UserId," +
"\tT_PRO_TrackingArchiv.C002 as ProfileId," +
"\tT_PRO_TrackingArchiv.C003 as CsvId," +
"\tT_PRO_TrackingArchiv.C004 as ImageId," +
"\tT_PRO_TrackingArchiv.C005 as TimeSpan," +
"\tT_PRO_TrackingArchiv.C006 as TrackingCode," +
"\tT_PRO_TrackingArchiv.C007 as Description," +
"\tT_PRO_TrackingArchiv.C008 as ArchivDate," +
"\tT_PRO_TrackingArchiv.C009 as DocSettingByteStream," +
"\tArchiveProfile.ProfileName," +
"\tArchiveProfile.BoardName," +
"\tArchiveProfile.ComponentName," +
"\tArchiveProfile.ProfilType," +
"\tArchiveProfile.ImageID," +
"\tArchiveProfile.DocID," +
"\tT_PRO_User.C001 AS username " +
" FROM T_PRO_TrackingArchiv " +
" LEFT OUTER JOIN T_PRO_User ON T_PRO_TrackingArchiv.C001 = T_PRO_User.C000 " +
" LEFT OUTER JOIN ArchiveProfile ON T_PRO_TrackingArchiv.C002 = ArchiveProfile.Id";
        internal const string INSERT_STATEMENT = "INSERT INTO T_PRO_TrackingArchiv (C000,C001,C002,C003,C004,C005,C006,C007,C008,C009) VALUES(@Id,@UserId,@ProfileId,@CsvId,@ImageId,@TimeSpan,@TrackingCode,@Description,@ArchivDate,@DocSettingByteStream)";
        internal const string UPDATE_STATEMENT = "UPDATE T_PRO_TrackingArchiv SET C001=@UserId,C002=@ProfileId,C003=@CsvId,C004=@ImageId,C005=@TimeSpan,C006=@TrackingCode,C007=@Description,C008=@ArchivDate,C009=@DocSettingByteStream" + "  WHERE C000=@Id";
        /// <summary>
        /// ISNULL turns the empty-table case into 0, so the first stored entry gets id 1.
        /// </summary>
        internal const string GET_MAX_ID_STATEMENT = "SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_TrackingArchiv";

        /// <summary>
        /// Raw settings bytes from the row; read only by the DocSetting getter and never changed
        /// after construction.
        /// </summary>
        private readonly byte[] _docSettingByteStream;

        private IPridanexDocumentSettings _docSetting;

        internal SqlPridanexArchive()
        {
            // An entry made this way keeps -1 until an id is assigned, for example by
            // SetMaxIdPlusOne.
            Id = -1;
        }

        public override IPridanexDocumentSettings DocSetting
        {
            // The deserialized result is cached, but if it comes out null the conversion runs
            // again on every read; a value set through the setter wins over the stored bytes.
            get { return _docSetting ?? (_docSetting = ConvertStreamInDocSettings(_docSettingByteStream)); }
            set { _docSetting = value; }
        }

        /// <summary>
        /// Reads the aliased columns of SELECT_STATEMENT, so the reader must already be positioned
        /// on a row; each linked object is fetched with its own lookup call.
        /// </summary>
        internal SqlPridanexArchive(IDataReader reader)
        {
            _logger.Debug("Try to create object from reader");

            Id = Convert.ToUInt32(reader["Id"]);
            var userId = Convert.ToUInt32(reader["UserId"]);

            User = SqlPridanexUser.GetUserById(userId);
            var profileId = Convert.ToUInt32(reader["ProfileId"]);

            // Erst versuchen ein SqlPridanexArchiveProfile mit der Id zu bekommen:
            var profil = (IPridanexProfile)SqlPridanexArchiveProfile.GetArchiveProfileById(profileId);
            // Wenn nichts gefunden wurde versuchen wir einen SqlPridanexProfil:
            if (profil == null)
                profil = SqlPridanexProfile.GetProfileById(profileId);
            // An archive profile with this id takes precedence over a regular profile with the
            // same id.
            Profile = profil;

            var csvId = Convert.ToUInt32(reader["CsvId"]);
            CsvDocument = SqlPridanexDocument.GetDocumentById(csvId);

            var imageId = Convert.ToUInt32(reader["ImageId"]);
            ImageDocument = SqlPridanexDocument.GetDocumentById(imageId);

            TimeSpan = Convert.ToUInt32(reader["TimeSpan"]);
            TrackingCode = Convert.ToString(reader["TrackingCode"]);
            Description = Convert.ToString(reader["Description"]);

            object archivDate = reader["ArchivDate"];
            // A NULL date becomes default(DateTime), which is 1 January 0001.
            if (archivDate == null || archivDate == DBNull.Value)
                archivDate = new DateTime();

            ArchivDate = Convert.ToDateTime(archivDate);
            // A NULL column gives a DBNull, which the "as" cast turns into null, so DocSetting
            // later yields null.
            _docSettingByteStream = reader["DocSettingByteStream"] as byte[];
            _logger.Info("SqlPridanexArchive.Id=" + Id + " loaded.");
        }

        /// <summary>
        /// Returns null when the bytes are null or when both deserialization attempts fail;
        /// failures are logged, not thrown.
        /// </summary>
        private static IPridanexDocumentSettings ConvertStreamInDocSettings(byte[] docSettingByteStream)
        {
            IPridanexDocumentSettings docSettings = null;

            if (docSettingByteStream != null)
            {
                bool deserializeWithNewType = false;
                // Erst versuchen wir den Stream als aktuellen Type zu deserialisieren
                try
                {
                    var memoryStream = new MemoryStream(docSettingByteStream) { Position = 0 };
                    memoryStream.Flush();
                    var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    binaryFormatter.Binder = new DocSettingsBinder();
                    // If the stream holds the older DocSettings type, this cast throws and the
                    // catch switches to the second attempt.
                    docSettings = (PridanexDocumentSettings)binaryFormatter.Deserialize(memoryStream);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex.Message, ex);
                    deserializeWithNewType = true;
                }

                // Es konnte mit dem aktuellen Type nicht deserialisiert werden!
                // Versuche es mit dem Type aus LanreRia erneut:
                if (deserializeWithNewType)
                {
                    // Same bytes and same binder again, this time reading the older type and
                    // copying its fields one by one into a new PridanexDocumentSettings.
                    _logger.Warn("Try to deserialize with LanreRia.DataObjects.DocSettings.");
                    try
                    {
                        var memoryStream = new MemoryStream(docSettingByteStream) { Position = 0 };
                        memoryStream.Flush();
                        var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        binaryFormatter.Binder = new DocSettingsBinder();
                        // ReSharper disable BCE0013
                        var old = (DocSettings)binaryFormatter.Deserialize(memoryStream);
                        // ReSharper restore BCE0013
                        docSettings = new PridanexDocumentSettings
                        {
                            AutoRecordStart = old.AutoRecordStart,
                            AutoRecordStop = old.AutoRecordStop,
                            BotCoolingType = old.BotCoolingType,
                            DeviceId = old.DeviceId,
                            DocName = old.DocName,
                            FirmwareVersion = old.FirmwareVersion,
                            InteriorTemp = old.InteriorTemp,
                            IrBusyTime = old.IrBusyTime,
                            OstrBusyTime = old.OstrBusyTime,
                            RecordDate = old.RecordDate,
                            SerialNumber = old.SerialNumber,
                            TopCoolingType = old.TopCoolingType,
                            TrackingId = old.TrackingId
                        };
                        _logger.Info("Deserialize from Type DocSettings was successful!");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                    }
                }
            }

            return docSettings;
        }

        /// <summary>
        /// Loads every row of the table into a new list, which is empty when the table is; any
        /// exception is logged and rethrown.
        /// </summary>
        internal static List<IPridanexArchive> AllPridanexArchives
        {
            get
            {
                var archives = new List<IPridanexArchive>();
                using (var con = SqlDataManager.Connection)
                {
                    try
                    {
                        con.Open();
                        using (IDbCommand commandSelect = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT, con))
                        {
                            IDataReader reader = commandSelect.ExecuteReader();
                            while (reader.Read())
                            {
                                // Each row triggers the constructor's separate lookups for user,
                                // profile and both documents.
                                var obj = new SqlPridanexArchive(reader);
                                archives.Add(obj);
                            }
                            reader.Close();
                        }
                        con.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        throw;
                    }
                }
                return archives;
            }
        }

        public long Id { get; set; }

        /// <summary>
        /// Parameter names match the @-placeholders of both INSERT_STATEMENT and UPDATE_STATEMENT,
        /// so one command of either kind can be filled here.
        /// </summary>
        public void SetAllCommandParameter(IDbCommand command)
        {
            var user = User as ISqlPridanexUser;
            var profil = Profile as ISqlPridanexProfile;
            var csvDoc = CsvDocument as ISqlPridanexDocument;
            var imageDoc = ImageDocument as ISqlPridanexDocument;

            // Normale Sql-Parameter:
            command.Parameters.Add(
                new SqlParameter("Id", Id));
            // A missing user, profile or document, or one not of the Sql interface type, is
            // written as id 0.
            command.Parameters.Add(
(new SqlParameter("UserId", user != null ? user.Id : 0)));
            command.Parameters.Add(
                new SqlParameter("ProfileId", profil != null ? profil.Id : 0));
            command.Parameters.Add(
                new SqlParameter("CsvId", csvDoc != null ? csvDoc.Id : 0));
            command.Parameters.Add(
                new SqlParameter("ImageId", imageDoc != null ? imageDoc.Id : 0));
            command.Parameters.Add(
                new SqlParameter("TimeSpan", TimeSpan));
            // A null TrackingCode is stored as an empty string, whereas a null Description is
            // stored as SQL NULL.
            command.Parameters.Add(
                new SqlParameter("TrackingCode", TrackingCode ?? string.Empty));
            command.Parameters.Add(new SqlParameter("Description", (object)Description ?? DBNull.Value));
            command.Parameters.Add(new SqlParameter("ArchivDate", SqlDbType.DateTime)
            {
                Value = ArchivDate
            });

            byte[] docSettingByteStream;

            // Reading DocSetting here may first deserialize the stored bytes before they are
            // serialized again.
            if (DocSetting != null)
            {
                var memoryStream = new MemoryStream();
                var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, DocSetting);
                memoryStream.Position = 0;
                memoryStream.Flush();
                docSettingByteStream = memoryStream.ToArray();
            }
            else
            {
                // No settings are written as an empty byte array rather than NULL, so such a row
                // later reads back as an empty array instead of null.
                docSettingByteStream = new byte[0];
            }

            command.Parameters.Add(new SqlParameter("DocSettingByteStream", SqlDbType.Binary)
            {
                Value = docSettingByteStream
            });
        }

        /// <summary>
        /// Expects the reader already advanced onto the single row of GET_MAX_ID_STATEMENT; a
        /// maximum of 41 gives Id 42, and an empty table (0) gives 1.
        /// </summary>
        public void SetMaxIdPlusOne(IDataReader reader)
        {
            Id = (reader[0] != null) ? reader.GetInt64(0) + 1 : 1;
        }

        /// <summary>
        /// Lets the formatter build only the document settings types and the plain values they hold.
        /// </summary>
        private sealed class DocSettingsBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Resolves the name as an assembly-qualified type and allows it only if it lives in
            /// the assembly of PridanexDocumentSettings, is a primitive type, or is string.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName);
                // An unresolvable name is rejected the same way as a disallowed one, which makes
                // Deserialize fail and sends the caller into its catch block.
                if (type == null || !(type.Assembly == typeof(PridanexDocumentSettings).Assembly || type.IsPrimitive || type == typeof(string)))
                {
                    throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
                }
                return type;
            }
        }
    }
}
