using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EvdeNo.Common;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan.Interfaces;
using log4net;

namespace EvdeNo.SelreVan
{
    /// <summary>
    /// Placer settings row mapped onto T_PRO_PlacerPosition or its template table. The key column
    /// holds the owning profile's Id, so each profile has at most one row.
    /// </summary>
    internal class SqlPridanexPlacerData : PridanexPlacerData, ISqlPridanexPlacerData
    {
        /// <summary>
        /// Logger für Debugmeldungen.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constants

        /// <summary>
        /// Der Name der Tabelle in der der Datensatz hinterlegt ist.
        /// </summary>
        internal const string TABLE_NAME = "T_PRO_PlacerPosition";

        /// <summary>
        /// Der Name des Indexes.
        /// </summary>
        internal static readonly string _indexName = "IDX_" + TABLE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;

        /// <summary>
        /// Der Name der Spalte, die den Index für das Primary Key Feld enthält.
        /// </summary>
        internal const string INDEX_COLUMN_NAME = "C000";

        /// <summary>
        /// Der Name der Sequenz.
        /// </summary>
        internal static readonly string _sequenceName = "ProfileIdSeq";

        // Template
        /// <summary>
        /// Der Name der Template-Tabelle in der der Datensatz hinterlegt ist.
        /// </summary>
        internal const string TABLE_TEMPLATE_NAME = "T_PRO_PlacerPositionTemplate";

        /// <summary>
        /// Der Name des Indexes.
        /// </summary>
        internal static readonly string _indexTemplateName = "IDX_" + TABLE_TEMPLATE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;

        /// <summary>
        /// Zusätzliche Spalten die hinterher hinzugefügt worden sind. (Das ist soweit ich weis leider ein bug in MS SQL, nämlich das man zwar Spalten erstellen kann und dann aber immer den Fehler hat das die Tabelle in der übergeordneter Transaktion gelöscht worden ist. Das passiert bei folgendem Code:
        /// CREATE TABLE TestTable (C0001 INTEGER PRIMARY KEY, C0002 INTEGER NOT NULL);
        /// CREATE INDEX idxdTestTable001 ON TestTable (C0001 DESC);
        /// ALTER TABLE TestTable ADD yadda varchar(100) NULL; -  Hier kommt dann der Fehler das die Tabelle in der übergeordneter Transaktion gelöscht worden sein soll.
        /// CREATE INDEX idxTestTable002 ON TestTable(C0001 DESC)
        /// </summary>
        internal static readonly List<DictionaryEntry> _neededColumns = new List<DictionaryEntry>
          {
              new DictionaryEntry("SlowDownHeight", "float DEFAULT 0 WITH VALUES"),
              new DictionaryEntry("MaxForce", "float")
          };

        /// <summary>
        /// Das Erstellungsstatement für die Tabelle.
        /// </summary>
        internal const string CREATION_STRING_STATEMENT =
          "CREATE TABLE " + TABLE_NAME +
          " (" +
          INDEX_COLUMN_NAME + " bigint PRIMARY KEY," +
          "C001 bigint," +
          "C002 bigint," +
          "C003 bigint," +
          "C004 bigint," +
          "C005 bigint," +
          "C006 bigint," +
          "C007 bit," +
          "C008 bit, " +
          "C009 bigint, " +
          "C010 bigint, " +
          "SlowDownHeight float, " +
          "MaxForce float )";

        /// <summary>
        /// Das Erstellungsstatement für die Template-Tabelle.
        /// </summary>
        internal const string CREATION_TEMPLATE_STRING_STATEMENT =
          "CREATE TABLE " + TABLE_TEMPLATE_NAME +
          " (" +
          INDEX_COLUMN_NAME + " bigint PRIMARY KEY," +
          "C001 bigint," +
          "C002 bigint," +
          "C003 bigint," +
          "C004 bigint," +
          "C005 bigint," +
          "C006 bigint," +
          "C007 bit," +
          "C008 bit, " +
          "C009 bigint, " +
          "C010 bigint, " +
          "SlowDownHeight float, " +
          "MaxForce float )";

        /// <summary>
        /// Statement, um die Daten vom Typ <see cref="PridanexPlacerData"/> aus der Datenbank auszulesen.
        /// </summary>
        internal const string SELECT_STATEMENT = "SELECT " + INDEX_COLUMN_NAME + " as Id, " +
                                                 "C001 as TargetPosX, " +
                                                 "C002 as TargetPosY, " +
                                                 "C003 as PlacerPosZ, " +
                                                 "C004 as PlaceMode, " +
                                                 "C005 as ScaleX, " +
                                                 "C006 as ScaleY, " +
                                                 "C007 as InvertTargetImageOperator, " +
                                                 "C008 as InvertComponentImageOperator, " +
                                                 "C009 as Automation, " +
                                                 "C010 as FilterValue, " +
                                                 "SlowDownHeight, " +
                                                 "MaxForce" +
                                                 " FROM " + TABLE_NAME;

        /// <summary>
        /// Statement, um die Vorlagedaten vom Typ <see cref="PridanexPlacerData"/> aus der Datenbank auszulesen.
        /// </summary>
        internal const string SELECT_TEMPLATE_STATEMENT = "SELECT " + INDEX_COLUMN_NAME + " as Id, " +
                                                 "C001 as TargetPosX, " +
                                                 "C002 as TargetPosY, " +
                                                 "C003 as PlacerPosZ, " +
                                                 "C004 as PlaceMode, " +
                                                 "C005 as ScaleX, " +
                                                 "C006 as ScaleY, " +
                                                 "C007 as InvertTargetImageOperator, " +
                                                 "C008 as InvertComponentImageOperator, " +
                                                 "C009 as Automation, " +
                                                 "C010 as FilterValue, " +
                                                 "SlowDownHeight, " +
                                                 "MaxForce" +
                                                 " FROM " + TABLE_TEMPLATE_NAME;

        /// <summary>
        /// Statement, um die Daten eines <see cref="PridanexPlacerData"/>  in der Datenbank hinzuzufügen.
        /// </summary>
        internal const string INSERT_STATEMENT = "INSERT INTO " + TABLE_NAME + " (" +
                                                                INDEX_COLUMN_NAME + ",C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,SlowDownHeight,MaxForce" +
                                                                ") VALUES(@Id,@TargetPosX,@TargetPosY,@PlacerPosZ,@PlaceMode,@ScaleX,@ScaleY,@InvertTargetImageOperator,@InvertComponentImageOperator,@Automation,@FilterValue,@SlowDownHeight,@MaxForce)";

        /// <summary>
        /// Statement, um den Datensatz von <see cref="PridanexPlacerData"/> in der Datenbank auszutauschen.
        /// </summary>
        internal const string UPDATE_STATEMENT = "UPDATE " + TABLE_NAME + " SET " +
                                                 "C001=@TargetPosX," +
                                                 "C002=@TargetPosY," +
                                                 "C003=@PlacerPosZ," +
                                                 "C004=@PlaceMode," +
                                                 "C005=@ScaleX," +
                                                 "C006=@ScaleY," +
                                                 "C007=@InvertTargetImageOperator," +
                                                 "C008=@InvertComponentImageOperator," +
                                                 "C009=@Automation," +
                                                 "C010=@FilterValue," +
                                                 "SlowDownHeight=@SlowDownHeight," +
                                                 "MaxForce=@MaxForce" +
                                                 " WHERE " + INDEX_COLUMN_NAME + "=@Id";

        /// <summary>
        /// Statement, um den höchsten Wert vom Index der Datenbanktabelle <see cref="PridanexPlacerData"/> zu erhalten (Transactioncode wird nicht benutzt).
        /// </summary>
        internal const string GET_MAX_ID_STATEMENT = "SELECT ISNULL(MAX(" + INDEX_COLUMN_NAME + "), 0) AS MaxId FROM " + TABLE_NAME;

        /// <summary>
        /// Statement, um den Datensatz <see cref="PridanexPlacerData"/> anhand des Idexwertes zu erhalten.
        /// </summary>
        internal const string WHERE_ID_STATEMENT = " WHERE " + INDEX_COLUMN_NAME + "=";

        /// <summary>
        /// Statement, um einen Datensatz anhand seines Idexwertes zu löschen.
        /// </summary>
        internal const string DELETE_BY_ID_STATEMENT = "DELETE FROM " + TABLE_NAME + " WHERE " + INDEX_COLUMN_NAME + "=@Id";

        /// <summary>
        /// Statement, um den nächsten Wert der Sequenz zu bekommen.
        /// </summary>
        internal static readonly string _getNextSequenceIdStatement = "SELECT NEXT VALUE FOR " + _sequenceName;
        #endregion

        #region Properties

        /// <summary>
        /// Id des Datensatzes.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Das Profil zu dem der Platzier gehört.
        /// </summary>
        public override IPridanexProfile Profile
        {
            get
            {
                // A lazy load happens only when no profile is set and Id is positive. Objects from
                // the parameterless constructor keep Id -1, so they never query the database.
                if(base.Profile == null && Id > 0)
                {
                    _logger.Debug("Try to load Profile with Id=" + Id);
                    // The placer's own Id is used as the profile Id here. This matches
                    // SetAllCommandParameter, which writes the profile's Id into the key column.
                    base.Profile = SqlPridanexProfile.GetProfileById(Id);
                }
                return base.Profile;
            }
            set
            {
                base.Profile = value;
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Konstruktor.
        /// </summary>
        internal SqlPridanexPlacerData()
        {
            // -1 marks an object that has no database row yet.
            Id = -1;
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="reader">The reader.</param>
        internal SqlPridanexPlacerData(IDataReader reader)
        {
            _logger.Debug("Try to create object from reader");
            // Id must lie in 0..4294967295. Convert.ToUInt32 throws OverflowException for a
            // negative or larger bigint, and InvalidCastException for DBNull.
            Id = Convert.ToUInt32(reader["Id"]);
            // These columns, and Automation, have no DBNull check. Convert.ToInt64 throws
            // InvalidCastException on a NULL, so they must be filled in every row.
            TargetPosX = Convert.ToInt64(reader["TargetPosX"]);
            TargetPosY = Convert.ToInt64(reader["TargetPosY"]);
            PlacerPosZ = Convert.ToInt64(reader["PlacerPosZ"]);
            PlaceMode = Convert.ToInt64(reader["PlaceMode"]);
            ScaleX = Convert.ToInt64(reader["ScaleX"]);
            ScaleY = Convert.ToInt64(reader["ScaleY"]);
            // A NULL bit column reads as false instead of throwing.
            InvertTargetImageOperator = Convert.ToBoolean(reader["InvertTargetImageOperator"] != DBNull.Value ? reader["InvertTargetImageOperator"] : false);
            InvertComponentImageOperator = Convert.ToBoolean(reader["InvertComponentImageOperator"] != DBNull.Value ? reader["InvertComponentImageOperator"] : false);
            Automation = Convert.ToInt64(reader["Automation"]);
            FilterValue = Convert.ToInt64(reader["FilterValue"] != DBNull.Value ? reader["FilterValue"] : 0);
            // SlowDownHeight and MaxForce can be NULL in rows created before the columns were
            // added by ALTER TABLE. MaxForce is added without a default, so such rows read back as
            // 0.
            SlowDownHeight = Convert.ToSingle(reader["SlowDownHeight"] != DBNull.Value ? reader["SlowDownHeight"] : 0);
            MaxForce = Convert.ToSingle(reader["MaxForce"] != DBNull.Value ? reader["MaxForce"] : 0);
        }

        /// <summary>
        /// Setzt alle Parameter des übergebenen <see cref="IDbCommand"/> anhand der Daten des Platzier Positions.
        /// </summary>
        /// <param name="command">Das <see cref="IDbCommand"/> des Commands bei dem die Parameter zu setzen sind.</param>
        public void SetAllCommandParameter(IDbCommand command)
        {
            ISqlPridanexProfile sqlProfile = Profile as ISqlPridanexProfile;
            // The key column gets the profile's Id, not this object's Id. If the profile is null
            // or not an ISqlPridanexProfile, 0 is written. Reading Profile here can trigger the
            // lazy database load.
            command.Parameters.Add(new SqlParameter("Id", sqlProfile != null ? sqlProfile.Id : 0));
            command.Parameters.Add(new SqlParameter("TargetPosX", TargetPosX));
            command.Parameters.Add(new SqlParameter("TargetPosY", TargetPosY));
            command.Parameters.Add(new SqlParameter("PlacerPosZ", PlacerPosZ));
            command.Parameters.Add(new SqlParameter("PlaceMode", PlaceMode));
            command.Parameters.Add(new SqlParameter("ScaleX", ScaleX));
            command.Parameters.Add(new SqlParameter("ScaleY", ScaleY));
            command.Parameters.Add(new SqlParameter("InvertTargetImageOperator", InvertTargetImageOperator));
            command.Parameters.Add(new SqlParameter("InvertComponentImageOperator", InvertComponentImageOperator));
            command.Parameters.Add(new SqlParameter("Automation", Automation));
            command.Parameters.Add(new SqlParameter("FilterValue", FilterValue));
            command.Parameters.Add(new SqlParameter("SlowDownHeight", SlowDownHeight));
            command.Parameters.Add(new SqlParameter("MaxForce", MaxForce));
        }

        /// <summary>
        /// Setzt den aktuell höchsten verwendeten Wert vom Index der Datenbanktabelle <see cref="PridanexPlacerData"/> um eins erhöht
        /// in dieses DataObjekt (Transactioncode wird nicht benutzt).
        /// </summary>
        /// <param name="reader">Der Reader.</param>
        public void SetMaxIdPlusOne(IDataReader reader)
        {
            // GET_MAX_ID_STATEMENT wraps MAX in ISNULL, so an empty table returns 0 and Id becomes
            // 1. For example, a highest key of 41 gives Id 42.
            Id = reader[0] != null ? reader.GetInt64(0) + 1 : 1;
        }

        /// <summary>
        /// Creates a copy of the current PridanexProfilePlacer.
        /// </summary>
        /// <returns>A copy of the current instance.</returns>
        public override IPridanexPlacerData Clone()
        {
            // The new object starts with Id -1, and CopyTo then overwrites it with this Id. The
            // clone therefore points to the same row and profile.
            IPridanexPlacerData clone = new SqlPridanexPlacerData();
            return CopyTo(clone);
        }

        /// <summary>
        /// Erzeugt ein Alter Table Statement (als string) anhand einer Liste von existierenden Spalten. Aus allen fehlenden wird ein entsprechendes Statement erzeugt.
        /// </summary>
        /// <param name="existingColumns">Eine Liste mit Spaltennamen der existierenden Datenbank-tabelle.</param>
        /// <param name="tableName">Der Name der Tabelle.</param>
        /// <returns>Ein Alter Table Statement (als string) anhand einer Liste von existierenden Spalten.</returns>
        internal static string GetAlterTableStatement(List<string> existingColumns, string tableName)
        {
            // Contains<object> compares with object.Equals, which for strings is ordinal and
            // case-sensitive. A column reported as "maxforce" counts as missing, and an ADD for it
            // would be generated.
            List<DictionaryEntry> missingColumns = _neededColumns.Where(entry => !existingColumns.Contains<object>(entry.Key)).ToList();

            // Stays null when every needed column exists, so callers must treat null as "no ALTER
            // needed".
            string alterTableStatement = null;
            if(missingColumns.Count > 0)
            {
                // With both columns missing, this builds "ALTER TABLE T ADD SlowDownHeight float
                // DEFAULT 0 WITH VALUES,MaxForce float,". WITH VALUES fills existing rows with 0.
                // MaxForce stays NULL in existing rows.
                alterTableStatement = missingColumns.Aggregate("ALTER TABLE " + tableName + " ADD ", (current, missingColumn) => current + (missingColumn.Key + " " + missingColumn.Value + ","));
                // Drops the trailing comma left by the last Aggregate step.
                alterTableStatement = alterTableStatement.Remove(alterTableStatement.Length - 1);
            }
            return alterTableStatement;
        }

        /// <summary>
        /// Gets the pridanex placer data by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        internal static IPridanexPlacerData GetPlacerDataById(long id)
        {
            // Returns null when no row has the given key.
            IPridanexPlacerData placerData = null;
            //Erzeuge Connection
            using(IDbConnection conn = SqlDataManager.Connection)
            {
                try
                {
                    //Connection im Connectionpool übernehmen.
                    conn.Open();
                    //Erzeuge Command
                    using(IDbCommand command = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT + WHERE_ID_STATEMENT + id, conn))
                    {
                        //Command ausführen
                        IDataReader returnValue = command.ExecuteReader();
                        // Only the first row is read. The key is the primary key, so there is at
                        // most one.
                        if(returnValue.Read())
                        {
                            //.. platzier
                            placerData = new SqlPridanexPlacerData(returnValue);
                        }
                        //Close DataReader
                        returnValue.Close();
                    }
                    //Close Database
                    conn.Close();

                }
                catch(Exception ex)
                {
                    // The error is logged and then rethrown unchanged with "throw;", which keeps
                    // the original stack trace. The using block still disposes the connection.
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            return placerData;
        }

        /// <summary>
        /// Gets the pridanex placer Template data by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        internal static IPridanexPlacerData GetPlacerDataTemplateById(long id)
        {
            // Returns null when no template row has the given key.
            IPridanexPlacerData placerData = null;
            //Erzeuge Connection
            using(IDbConnection conn = SqlDataManager.Connection)
            {
                try
                {
                    //Connection im Connectionpool übernehmen.
                    conn.Open();
                    //Erzeuge Command
                    using(IDbCommand command = SqlDataManager.DbFactory.GetNewCommand(SELECT_TEMPLATE_STATEMENT + WHERE_ID_STATEMENT + id, conn))
                    {
                        //Command ausführen
                        IDataReader returnValue = command.ExecuteReader();
                        if(returnValue.Read())
                        {
                            //.. platzier
                            placerData = new SqlPridanexPlacerData(returnValue);
                            // Rows from the template table are always handed out write-protected.
                            placerData.WriteProtected = true;
                        }
                        //Close DataReader
                        returnValue.Close();
                    }
                    //Close Database
                    conn.Close();

                }
                catch(Exception ex)
                {
                    // The error is logged and rethrown with the original stack trace, and the
                    // connection is still disposed by the using block.
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            return placerData;
        }

        public override IPridanexPlacerData CopyTo(IPridanexPlacerData destination)
        {
            // The as-cast yields null when the destination is not an ISqlPridanexPlacerData. In
            // that case the base fields are still copied, but this method returns null.
            ISqlPridanexPlacerData sqlPridanexPlacerData = base.CopyTo(destination) as ISqlPridanexPlacerData;
            if(sqlPridanexPlacerData != null)
            {
                sqlPridanexPlacerData.Id = Id;
            }
            return sqlPridanexPlacerData;
        }
        #endregion
    }
}
