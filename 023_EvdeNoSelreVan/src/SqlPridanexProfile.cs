/*
 * Maps profile records to and from two SQL Server tables, T_PRO_Profil for editable profiles and
 * T_PRO_ProfilTemplate for templates, using fixed SQL strings built from constants. Reading goes
 * through the static loaders. Each runs a SELECT, builds one object per row with the reader
 * constructor, and closes the reader and connection. Only after that does it attach four heater
 * zone configurations and placer data to each object. For writing, the class supplies
 * INSERT_STATEMENT and UPDATE_STATEMENT, whose parameter names match SetAllCommandParameter, plus
 * statements that yield the next free id. Schema upkeep uses the creation statements and
 * GetAlterTableStatement to add columns that older tables lack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan.Interfaces;
using log4net;

namespace EvdeNo.SelreVan
{
    /// <summary>
    /// Persistent form of a profile. It adds a numeric row id to the base profile state and holds
    /// the SQL text for the profile and template tables. The column aliases in the SELECT
    /// statements, the keys read by the reader constructor and the parameter names in
    /// SetAllCommandParameter must all stay in step. Renaming an alias in one place but not the
    /// others makes the indexer lookup fail at run time.
    /// </summary>
    internal class SqlPridanexProfile : PridanexProfile, ISqlPridanexProfile
    {
        #region Private Member

        /// <summary>
        /// The logger is named after the declaring type, found through reflection, so log output
        /// from this class can be filtered by its full type name.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Index name derived from the table and key column. With the constants below it becomes
        /// "IDX_T_PRO_PROFIL_C000". The invariant culture keeps ToUpper from giving a different
        /// result under culture-specific casing rules.
        /// </summary>
        internal static readonly string _indexName = "IDX_" +
                                                     TABLE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" +
                                                     INDEX_COLUMN_NAME;

        /// <summary>
        /// Name shared by the SQL Server SEQUENCE statement and the PridanexSequences table
        /// statements, so both id sources are keyed by the same text.
        /// </summary>
        internal static readonly string _sequenceName = "ProfileIdSeq";

        /// <summary>
        /// Puts C004, the calibration value, back to 100000 when it lies outside 98000..120000
        /// inclusive. For example, 97999 and 120001 are both rewritten to 100000, while 98000 and
        /// 120000 are left as they are.
        /// </summary>
        internal const string UPDATE_PROFILE_CALIBRATION_RANGE =
            "UPDATE "+TABLE_NAME+" Set C004 = 100000 Where C004 > 120000 or C004 < 98000";

        /// <summary>
        /// Same calibration range correction as above, applied to the template table instead of the
        /// profile table.
        /// </summary>
        internal const string UPDATE_PROFILE_TEMPLATE_CALIBRATION_RANGE =
            "UPDATE " + TABLE_TEMPLATE_NAME + " Set C004 = 100000 Where C004 > 120000 or C004 < 98000";

        /// <summary>
        /// The table and column constants are used by the static readonly fields above. C#
        /// constants are evaluated at compile time, so their position later in the class does not
        /// matter.
        /// </summary>
        internal const string TABLE_NAME = "T_PRO_Profil";
        /// <summary>
        /// C000 is the primary key column in both tables and the target of the WHERE id clauses
        /// below.
        /// </summary>
        internal const string INDEX_COLUMN_NAME = "C000";

        internal const string TABLE_TEMPLATE_NAME = "T_PRO_ProfilTemplate";

        /// <summary>
        /// Index name for the template table, built the same way as _indexName:
        /// "IDX_T_PRO_PROFILTEMPLATE_C000".
        /// </summary>
        internal static readonly string _indexTemplateName = "IDX_" +
                                                             TABLE_TEMPLATE_NAME.ToUpper(CultureInfo.InvariantCulture) +
                                                             "_" +
                                                             INDEX_COLUMN_NAME;

        /// <summary>
        /// Columns that GetAlterTableStatement adds when they are missing. Key is the column name
        /// and Value the type and default clause. WITH VALUES makes SQL Server fill the default
        /// into rows that already exist, so existing profiles get MaxTemperature 300 and -1 for the
        /// three ids instead of NULL.
        /// </summary>
        internal static readonly List<DictionaryEntry> _neededColumns = new List<DictionaryEntry>
                                                                       {
                                                                           new DictionaryEntry("MaxTemperature", "bigint DEFAULT 300 WITH VALUES"),
                                                                           new DictionaryEntry("HeaterHeadId", "integer DEFAULT -1 WITH VALUES"),
                                                                           new DictionaryEntry("ObjectLensId", "integer DEFAULT -1 WITH VALUES"),
                                                                           new DictionaryEntry("PipetteId", "integer DEFAULT -1 WITH VALUES")
                                                                       };

        /// <summary>
        /// SELECT_STATEMENT returns 34 columns and SELECT_TEMPLATE_STATEMENT returns 35, the extra
        /// one being Language from C100. The reader constructor compares FieldCount against this
        /// number to tell which statement produced the row. Adding a column to both SELECTs
        /// requires raising this value by one.
        /// </summary>
        private const int FIELD_COUNT_WITHOUT_C100 = 34;

        /// <summary>
        /// The profile table has GUID as its second column and no C100 column. The template table
        /// below places GUID after C029 and adds C100. The SELECT, INSERT and UPDATE statements
        /// name every column explicitly, so the physical column order does not affect them.
        /// </summary>
        internal const string CREATION_STRING_STATEMENT =
            "CREATE TABLE " + TABLE_NAME + " (" +
            "C000 bigint PRIMARY KEY," +
            "GUID varchar(36)," +
            "C001 varchar(255) NULL," +
            "C002 varchar(255) NULL," +
            "C003 varchar(255) NULL," +
            "C004 bigint," +
            "C005 bigint," +
            "C006 bigint," +
            "C007 bigint," +
            "C008 bigint," +
            "C009 bigint," +
            "C010 bigint," +
            "C011 bigint," +
            "C012 bigint," +
            "C013 bigint," +
            "C014 bigint," +
            "C015 bigint," +
            "C016 bigint," +
            "C017 bigint," +
            "C018 bigint," +
            "C019 bigint," +
            "C020 bigint," +
            "C021 bigint," +
            "C022 bigint," +
            "C023 bigint," +
            "C024 varchar(20)," +
            "C025 varchar(20)," +
            "C026 bigint," +
            "C027 bigint," +
            "C028 bigint," +
            "C029 bigint," +
            "MaxTemperature bigint," +
            "HeaterHeadId integer, " +
            "ObjectLensId integer, " +
            "PipetteId integer)";

        /// <summary>
        /// Template table layout. C100 holds the language read back as Language, and
        /// WHERE_LANGUAGE_EQUALS_STATEMENT filters on it.
        /// </summary>
        internal const string CREATION_TEMPLATE_STRING_STATEMENT =
            "CREATE TABLE " + TABLE_TEMPLATE_NAME + " (" +
            "C000 bigint PRIMARY KEY," +
            "C001 varchar(255) NULL," +
            "C002 varchar(255) NULL," +
            "C003 varchar(255) NULL," +
            "C004 bigint," +
            "C005 bigint," +
            "C006 bigint," +
            "C007 bigint," +
            "C008 bigint," +
            "C009 bigint," +
            "C010 bigint," +
            "C011 bigint," +
            "C012 bigint," +
            "C013 bigint," +
            "C014 bigint," +
            "C015 bigint," +
            "C016 bigint," +
            "C017 bigint," +
            "C018 bigint," +
            "C019 bigint," +
            "C020 bigint," +
            "C021 bigint," +
            "C022 bigint," +
            "C023 bigint," +
            "C024 varchar(20)," +
            "C025 varchar(20)," +
            "C026 bigint," +
            "C027 bigint," +
            "C028 bigint," +
            "C029 bigint," +
            "GUID varchar(36)," +
            "C100 varchar(20)," +
            "MaxTemperature bigint, " +
            "HeaterHeadId integer, " +
            "ObjectLensId integer, " +
            "PipetteId integer)";

        /// <summary>
        /// Each alias is the exact key the reader constructor uses with reader[...]. There is no
        /// Language column here, so rows from this statement have 34 fields and the constructor
        /// leaves Language unset.
        /// </summary>
        internal const string SELECT_STATEMENT =
            "SELECT " +
            "C000 as Id, " +
            "GUID as Guid, " +
            "C001 as Name, " +
            "C002 as BoardName, " +
            "C003 as Component, " +
            "C004 as CalibrationValue, " +
            "C005 as Time1, " +
            "C006 as Time2, " +
            "C007 as Time3, " +
            "C008 as Time4, " +
            "C009 as TempInit, " +
            "C010 as Temp1, " +
            "C011 as Temp2, " +
            "C012 as Temp3, " +
            "C013 as TempLiquid, " +
            "C014 as OrientationResID, " +
            "C015 as Sensor, " +
            "C016 as AdapterResID, " +
            "C017 as HeadPos, " +
            "C018 as ProfilType, " +
            "C019 as ImageID, " +
            "C020 as DocID," +
            "C021 as DeviceType, " +
            "C022 as Synchronisation, " +
            "C024 as PrintPosX, " +
            "C025 as PrintPosY, " +
            "C026 as Temp3Desolder, " +
            "C027 as TempPipette, " +
            "C028 as Time4Desolder, " +
            "C029 as Automation, " +
            "MaxTemperature, " +
            "HeaterHeadId, " +
            "ObjectLensId, " +
            "PipetteId" +
            " " +
            "FROM " + TABLE_NAME;

        /// <summary>
        /// Same as SELECT_STATEMENT but reads the template table and adds C100 as Language. That
        /// gives 35 fields, which is how the reader constructor knows to read Language.
        /// </summary>
        internal const string SELECT_TEMPLATE_STATEMENT =
            "SELECT " +
            "C000 as Id, " +
            "GUID as Guid, " +
            "C001 as Name, " +
            "C002 as BoardName, " +
            "C003 as Component, " +
            "C004 as CalibrationValue, " +
            "C005 as Time1, " +
            "C006 as Time2, " +
            "C007 as Time3, " +
            "C008 as Time4, " +
            "C009 as TempInit, " +
            "C010 as Temp1, " +
            "C011 as Temp2, " +
            "C012 as Temp3, " +
            "C013 as TempLiquid, " +
            "C014 as OrientationResID, " +
            "C015 as Sensor, " +
            "C016 as AdapterResID, " +
            "C017 as HeadPos, " +
            "C018 as ProfilType, " +
            "C019 as ImageID, " +
            "C020 as DocID," +
            "C021 as DeviceType, " +
            "C022 as Synchronisation, " +
            "C024 as PrintPosX, " +
            "C025 as PrintPosY, " +
            "C026 as Temp3Desolder, " +
            "C027 as TempPipette, " +
            "C028 as Time4Desolder, " +
            "C029 as Automation, " +
            "C100 as Language, " +
            "MaxTemperature, " +
            "HeaterHeadId, " +
            "ObjectLensId, " +
            "PipetteId" +
            " " +
            "FROM " + TABLE_TEMPLATE_NAME;

        internal const string INSERT_STATEMENT = "INSERT INTO " + TABLE_NAME + " (" +
                                                 "C000," +
                                                 "GUID," +
                                                 "C001," +
                                                 "C002," +
                                                 "C003," +
                                                 "C004," +
                                                 "C005," +
                                                 "C006," +
                                                 "C007," +
                                                 "C008," +
                                                 "C009," +
                                                 "C010," +
                                                 "C011," +
                                                 "C012," +
                                                 "C013," +
                                                 "C014," +
                                                 "C015," +
                                                 "C016," +
                                                 "C017," +
                                                 "C018," +
                                                 "C019," +
                                                 "C020," +
                                                 "C021," +
                                                 "C022," +
                                                 "C024," +
                                                 "C025," +
                                                 "C026," +
                                                 "C027," +
                                                 "C028," +
                                                 "C029," +
                                                 "MaxTemperature," +
                                                 "HeaterHeadId," +
                                                 "ObjectLensId," +
                                                 "PipetteId" +
                                                 ") " +
                                                 "VALUES(" +
                                                 "@Id," +
                                                 "@Guid," +
                                                 "@Name," +
                                                 "@BoardName," +
                                                 "@Component," +
                                                 "@CalibrationValue," +
                                                 "@Time1," +
                                                 "@Time2," +
                                                 "@Time3," +
                                                 "@Time4," +
                                                 "@TempInit," +
                                                 "@Temp1," +
                                                 "@Temp2," +
                                                 "@Temp3," +
                                                 "@TempLiquid," +
                                                 "@OrientationResID," +
                                                 "@Sensor," +
                                                 "@AdapterResID," +
                                                 "@HeadPos," +
                                                 "@ProfilType," +
                                                 "@ImageID," +
                                                 "@DocID," +
                                                 "@DeviceType," +
                                                 "@Synchronisation," +
                                                 "@PrintPosX," +
                                                 "@PrintPosY," +
                                                 "@Temp3Desolder," +
                                                 "@TempPipette," +
                                                 "@Time4Desolder," +
                                                 "@Automation," +
                                                 "@MaxTemperature," +
                                                 "@HeaterHeadId," +
                                                 "@ObjectLensId," +
                                                 "@PipetteId)";

        internal const string UPDATE_STATEMENT = "UPDATE " + TABLE_NAME + " SET " +
                                                 "GUID=@Guid, " +
                                                 "C001=@Name, " +
                                                 "C002=@BoardName, " +
                                                 "C003=@Component, " +
                                                 "C004=@CalibrationValue, " +
                                                 "C005=@Time1, " +
                                                 "C006=@Time2, " +
                                                 "C007=@Time3, " +
                                                 "C008=@Time4, " +
                                                 "C009=@TempInit, " +
                                                 "C010=@Temp1, " +
                                                 "C011=@Temp2, " +
                                                 "C012=@Temp3, " +
                                                 "C013=@TempLiquid, " +
                                                 "C014=@OrientationResID, " +
                                                 "C015=@Sensor, " +
                                                 "C016=@AdapterResID, " +
                                                 "C017=@HeadPos, " +
                                                 "C018=@ProfilType, " +
                                                 "C019=@ImageID, " +
                                                 "C020=@DocID, " +
                                                 "C021=@DeviceType, " +
                                                 "C022=@Synchronisation, " +
                                                 "C024=@PrintPosX, " +
                                                 "C025=@PrintPosY, " +
                                                 "C026=@Temp3Desolder, " +
                                                 "C027=@TempPipette, " +
                                                 "C028=@Time4Desolder, " +
                                                 "C029=@Automation, " +
                                                 "MaxTemperature=@MaxTemperature, " +
                                                 "HeaterHeadId=@HeaterHeadId " + ", " +
                                                 "ObjectLensId=@ObjectLensId " + ", " +
                                                 "PipetteId=@PipetteId " +
                                                 " WHERE " +
                                                 "C000=@Id";

        /// <summary>
        /// This uses a SQL Server SEQUENCE object, the other way to get ids besides the
        /// PridanexSequences table below.
        /// </summary>
        internal static readonly string _getNextSequenceIdStatement = "SELECT NEXT VALUE FOR " + _sequenceName;

        /// <summary>
        /// Reads the next id from the PridanexSequences table. It does not advance the counter;
        /// _incrementNextSequenceIdFromTableStatement must be run as a separate step, or the same
        /// id is returned again.
        /// </summary>
        internal static readonly string _getNextSequenceIdFromTableStatement = "SELECT NextId FROM PridanexSequences" +
                                                                               " WHERE SequenceName" +
                                                                               "='" + _sequenceName + "'";

        /// <summary>
        /// Advances NextId by one for this sequence name. Paired with the read statement above, the
        /// value read before this update is the one to use.
        /// </summary>
        internal static readonly string _incrementNextSequenceIdFromTableStatement = "UPDATE PridanexSequences" +
                                                                                     " SET NextId" +
                                                                                     "=(NextId" +
                                                                                     "+1) WHERE SequenceName" +
                                                                                     "='" + _sequenceName + "'";

        /// <summary>
        /// ISNULL turns the NULL that MAX returns for an empty table into 0. Passed through
        /// SetMaxIdPlusOne, an empty table therefore yields id 1, and a table whose largest C000 is
        /// 41 yields 42.
        /// </summary>
        internal const string GET_MAX_ID_STATEMENT = "SELECT ISNULL(MAX(C000), 0) AS MaxId FROM " + TABLE_NAME;
        /// <summary>
        /// Removes one profile row by key. Heater configurations and placer data are loaded by
        /// separate classes, and this statement touches only T_PRO_Profil.
        /// </summary>
        internal const string DELETE_BY_ID_STATEMENT = "DELETE FROM " + TABLE_NAME + " WHERE " +
                                                       "C000=@Id";

        /// <summary>
        /// The WHERE fragments end at "=" and the caller appends the value as raw SQL text. A
        /// numeric id can be appended as is, but a GUID or language value must be appended with its
        /// own quotes.
        /// </summary>
        internal const string WHERE_GUID_EQUALS_STATEMENT = " WHERE GUID=";
        internal const string WHERE_ID_EQUALS_STATEMENT = " WHERE C000=";
        /// <summary>
        /// C100 exists only in the template table, so this fragment only works with
        /// SELECT_TEMPLATE_STATEMENT.
        /// </summary>
        internal const string WHERE_LANGUAGE_EQUALS_STATEMENT = " WHERE C100=";

        #endregion

        #region Constructors

        /// <summary>
        /// Builds an unsaved profile. Id -1 cannot come from SetMaxIdPlusOne, whose smallest result
        /// is 1.
        /// </summary>
        internal SqlPridanexProfile()
        {
            // Clone relies on this constructor and then has CopyTo overwrite Id with the source's
            // value.
            Id = -1;
        }

        /// <summary>
        /// Builds a profile from the current row of a reader produced by SELECT_STATEMENT or
        /// SELECT_TEMPLATE_STATEMENT, reading columns by their aliases. Only Synchronisation,
        /// MaxTemperature and the three id columns have a DBNull fallback. Any other numeric column
        /// holding NULL makes Convert throw InvalidCastException. A NULL string column becomes an
        /// empty string through Convert.ToString.
        /// </summary>
        internal SqlPridanexProfile(IDataReader reader)
        {
            _logger.Debug("Try to create object from reader");
            // The key is converted through UInt32 before being stored in the long Id. A negative
            // value in C000 throws OverflowException, and a value above 4294967295 does as well.
            Id = Convert.ToUInt32(reader["Id"]);
            Guid = Convert.ToString(reader["Guid"]);
            Name = Convert.ToString(reader["Name"]);
            BoardName = Convert.ToString(reader["BoardName"]);
            Component = Convert.ToString(reader["Component"]);
            CalibrationValue = Convert.ToInt64(reader["CalibrationValue"]);
            Time1 = Convert.ToInt64(reader["Time1"]);
            Time2 = Convert.ToInt64(reader["Time2"]);
            Time3 = Convert.ToInt64(reader["Time3"]);
            Time4 = Convert.ToInt64(reader["Time4"]);
            TempInit = Convert.ToInt64(reader["TempInit"]);
            Temp1 = Convert.ToInt64(reader["Temp1"]);
            Temp2 = Convert.ToInt64(reader["Temp2"]);
            Temp3 = Convert.ToInt64(reader["Temp3"]);
            TempLiquid = Convert.ToInt64(reader["TempLiquid"]);
            OrientationResID = Convert.ToInt64(reader["OrientationResID"]);
            // The raw Sensor number is kept, but SetAllCommandParameter writes
            // (int)TemperatureSensor. An undefined stored value is therefore replaced by Undefined's
            // number on the next save. The same applies to AdapterResID and HeadPos.
            Sensor = Convert.ToInt32(reader["Sensor"]);
            // A stored number that is not defined in the enum maps to Undefined instead of becoming
            // an undefined enum value. Enum.IsDefined throws ArgumentException when given a boxed
            // int, so this enum and the ones below must have int as their underlying type.
            TemperatureSensor = Enum.IsDefined(typeof(PridanexTemperatureSensorType), Sensor)
                                        ? (PridanexTemperatureSensorType) Sensor
                                        : PridanexTemperatureSensorType.Undefined;
            // Raw adapter number kept alongside the enum, using the same fallback rule as Sensor.
            AdapterResID = Convert.ToInt32(reader["AdapterResID"]);
            Adapter = Enum.IsDefined(typeof(PridanexAdapterType), AdapterResID)
                              ? (PridanexAdapterType) AdapterResID
                              : PridanexAdapterType.Undefined;
            // Raw head position number kept alongside the enum, using the same fallback rule as
            // Sensor.
            HeadPos = Convert.ToInt32(reader["HeadPos"]);
            HeaterHeadPosition = Enum.IsDefined(typeof(PridanexHeaterHeadPositionType), HeadPos)
                                         ? (PridanexHeaterHeadPositionType) HeadPos
                                         : PridanexHeaterHeadPositionType.Undefined;
            ProfilType = Convert.ToInt64(reader["ProfilType"]);
            ImageID = Convert.ToInt64(reader["ImageID"]);
            DocID = Convert.ToInt64(reader["DocID"]);
            DeviceType = Convert.ToInt64(reader["DeviceType"]);
            // Synchronisation may be NULL in older rows and is read as 0 in that case rather than
            // throwing.
            Synchronisation = Convert.ToInt64(reader["Synchronisation"] != DBNull.Value
                                                    ? reader["Synchronisation"]
                                                    : 0);
            PrintPosX = Convert.ToString(reader["PrintPosX"]);
            PrintPosY = Convert.ToString(reader["PrintPosY"]);
            Temp3Desolder = Convert.ToInt64(reader["Temp3Desolder"]);
            TempPipette = Convert.ToInt64(reader["TempPipette"]);
            Time4Desolder = Convert.ToInt64(reader["Time4Desolder"]);
            Automation = Convert.ToInt64(reader["Automation"]);
            // A NULL MaxTemperature is read as 0. Note that 0 differs from the 300 default that
            // GetAlterTableStatement gives to newly added columns.
            MaxTemperature =
                Convert.ToInt64(
                                reader["MaxTemperature"] != DBNull.Value
                                        ? reader["MaxTemperature"]
                                        : 0);
            // A NULL HeaterHeadId becomes -1. That value, or any number not defined in the enum,
            // then maps to Undefined in the check below.
            int HeaterHeadInt = Convert.ToInt32(reader["HeaterHeadId"] != DBNull.Value
                                                    ? reader["HeaterHeadId"]
                                                    : -1);
            HeaterHead = Enum.IsDefined(typeof(PridanexHeaterHeadType), HeaterHeadInt)
                                 ? (PridanexHeaterHeadType) HeaterHeadInt
                                 : PridanexHeaterHeadType.Undefined;
            // ObjectLensId uses the same -1 fallback and Undefined mapping as HeaterHeadId.
            int ObjectLensInt = Convert.ToInt32(reader["ObjectLensId"] != DBNull.Value
                                                    ? reader["ObjectLensId"]
                                                    : -1);
            ObjectLens = Enum.IsDefined(typeof (PridanexSplitOpticLensType), ObjectLensInt)
                                 ? (PridanexSplitOpticLensType) ObjectLensInt
                                 : PridanexSplitOpticLensType.Undefined;
            // PipetteId uses the same -1 fallback and Undefined mapping as HeaterHeadId.
            int pipetteInt = Convert.ToInt32(reader["PipetteId"] != DBNull.Value
                                                 ? reader["PipetteId"]
                                                 : -1);
            Pipette = Enum.IsDefined(typeof (PridanexPipetteType), pipetteInt)
                              ? (PridanexPipetteType) pipetteInt
                              : PridanexPipetteType.Undefined;
            // Only rows from SELECT_TEMPLATE_STATEMENT have more than 34 fields. Reading
            // "Language" from a profile row would throw because the column is absent. For a
            // template row with NULL in C100, the value is DBNull rather than null, so
            // Convert.ToString returns an empty string.
            if (reader.FieldCount > FIELD_COUNT_WITHOUT_C100)
            {
                Language = reader["Language"] != null
                                   ? Convert.ToString(reader["Language"])
                                   : null;
            }
        }

        #endregion

        #region Static Member

        /// <summary>
        /// Loads every row of the profile table with its heater configurations and placer data. The
        /// getter queries the database on every access and caches nothing, so repeated reads each
        /// run the full set of queries.
        /// </summary>
        internal static List<IPridanexProfile> AllPridanexProfiles
        {
            get
            {
                var erg = new List<IPridanexProfile>();

                using (IDbConnection connection = SqlDataManager.Connection)
                {
                    try
                    {
                        // The connection is opened inside the try so that an open failure is
                        // logged before being rethrown.
                        connection.Open();
                        using (IDbCommand command = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT,
                                                                            connection))
                        {
                            IDataReader reader = command.ExecuteReader();

                            while (reader.Read())
                            {
                                erg.Add(new SqlPridanexProfile(reader));
                            }
                            // The reader and connection are closed before the child data is loaded
                            // below, so those per-profile loads do not run while this reader is
                            // still open.
                            reader.Close();
                        }
                        connection.Close();

                        // Every element was created as a SqlPridanexProfile, so the cast succeeds
                        // for each one. The null check only guards the Id access.
                        foreach (IPridanexProfile pridanexProfil in erg)
                        {
                            var pridanexSqlProfil = pridanexProfil as ISqlPridanexProfile;
                            if (pridanexSqlProfil != null)
                            {
                                long profilId = pridanexSqlProfil.Id;
                                // Zones 0 to 3 fill HeatertConfig1 to HeatertConfig4 in order.
                                // Each call receives the profile object itself, while placer data
                                // is looked up by the numeric id.
                                pridanexProfil.HeatertConfig1 = SqlPridanexHeaterConfig.GetHeaterConfigByProfilIdAndZone(pridanexSqlProfil,0);
                                pridanexProfil.HeatertConfig2 = SqlPridanexHeaterConfig.GetHeaterConfigByProfilIdAndZone(pridanexSqlProfil,1);
                                pridanexProfil.HeatertConfig3 = SqlPridanexHeaterConfig.GetHeaterConfigByProfilIdAndZone(pridanexSqlProfil,2);
                                pridanexProfil.HeatertConfig4 = SqlPridanexHeaterConfig.GetHeaterConfigByProfilIdAndZone(pridanexSqlProfil,3);
                                pridanexProfil.PlacerData = SqlPridanexPlacerData.GetPlacerDataById(profilId);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and then rethrown with a bare throw, which keeps the
                        // original stack trace. Callers therefore still see the exception.
                        _logger.Error(ex.Message, ex);
                        throw;
                    }
                }
                return erg;
            }
        }

        /// <summary>
        /// Loads every template row and marks each one write-protected. That flag switches
        /// PrimaryKey to the "TemplateId:" prefix, so templates and profiles with the same number
        /// keep distinct keys.
        /// </summary>
        internal static List<IPridanexProfile> AllPridanexProfileTemplates
        {
            get
            {
                var erg = new List<IPridanexProfile>();

                using (IDbConnection connection = SqlDataManager.Connection)
                {
                    try
                    {
                        connection.Open();
                        using (IDbCommand command = SqlDataManager.DbFactory.GetNewCommand(SELECT_TEMPLATE_STATEMENT,
                                                                            connection))
                        {
                            IDataReader reader = command.ExecuteReader();

                            while (reader.Read())
                            {
                                IPridanexProfile template = new SqlPridanexProfile(reader);
                                // The flag is set before the template is added to the list. Each
                                // element is therefore already protected by the time its child
                                // data is attached below.
                                template.WriteProtected = true;
                                erg.Add(template);
                            }
                            reader.Close();
                        }
                        connection.Close();

                        foreach (IPridanexProfile pridanexProfil in erg)
                        {
                            var pridanexSqlProfil = pridanexProfil as ISqlPridanexProfile;
                            if (pridanexSqlProfil != null)
                            {
                                long profilId = pridanexSqlProfil.Id;
                                // Templates fetch heater configurations through the
                                // template-specific lookups and pass the numeric id instead of the
                                // object, for zones 0 to 3 as with profiles.
                                pridanexProfil.HeatertConfig1 = SqlPridanexHeaterConfig.GetHeaterConfigTemplateByProfilIdAndZone(profilId,0);
                                pridanexProfil.HeatertConfig2 = SqlPridanexHeaterConfig.GetHeaterConfigTemplateByProfilIdAndZone(profilId,1);
                                pridanexProfil.HeatertConfig3 = SqlPridanexHeaterConfig.GetHeaterConfigTemplateByProfilIdAndZone(profilId,2);
                                pridanexProfil.HeatertConfig4 = SqlPridanexHeaterConfig.GetHeaterConfigTemplateByProfilIdAndZone(profilId,3);
                                pridanexProfil.PlacerData = SqlPridanexPlacerData.GetPlacerDataTemplateById(profilId);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        throw;
                    }
                }
                return erg;
            }
        }

        #endregion

        #region ISqlPridanexProfile Member

        /// <summary>
        /// Row key in C000. It is -1 until it is set from the database, from SetMaxIdPlusOne, or
        /// through CopyTo.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Adds one named parameter per column for INSERT_STATEMENT or UPDATE_STATEMENT, using the
        /// same names as the SELECT aliases. The enum properties, not the raw Sensor, AdapterResID
        /// and HeadPos numbers, are written, so a value read as Undefined is saved as Undefined's
        /// number. Calling this twice on one command adds every parameter a second time.
        /// </summary>
        public void SetAllCommandParameter(IDbCommand command)
        {
            command.Parameters.Add(new SqlParameter("Id", Id));
            command.Parameters.Add(new SqlParameter("Guid", Guid));
            command.Parameters.Add(new SqlParameter("Name", Name));
            command.Parameters.Add(new SqlParameter("BoardName", BoardName));
            command.Parameters.Add(new SqlParameter("Component", Component));
            command.Parameters.Add(new SqlParameter("CalibrationValue", CalibrationValue));
            command.Parameters.Add(new SqlParameter("Time1", Time1));
            command.Parameters.Add(new SqlParameter("Time2", Time2));
            command.Parameters.Add(new SqlParameter("Time3", Time3));
            command.Parameters.Add(new SqlParameter("Time4", Time4));
            command.Parameters.Add(new SqlParameter("TempInit", TempInit));
            command.Parameters.Add(new SqlParameter("Temp1", Temp1));
            command.Parameters.Add(new SqlParameter("Temp2", Temp2));
            command.Parameters.Add(new SqlParameter("Temp3", Temp3));
            command.Parameters.Add(new SqlParameter("TempLiquid", TempLiquid));
            command.Parameters.Add(new SqlParameter("OrientationResID", OrientationResID));
            command.Parameters.Add(new SqlParameter("Sensor", (int)TemperatureSensor));
            command.Parameters.Add(new SqlParameter("AdapterResID", (int)Adapter));
            command.Parameters.Add(new SqlParameter("HeadPos", (int)HeaterHeadPosition));
            command.Parameters.Add(new SqlParameter("ProfilType", ProfilType));
            command.Parameters.Add(new SqlParameter("ImageID", ImageID));
            command.Parameters.Add(new SqlParameter("DocID", DocID));
            command.Parameters.Add(new SqlParameter("DeviceType", DeviceType));
            command.Parameters.Add(new SqlParameter("Synchronisation", Synchronisation));
            command.Parameters.Add(new SqlParameter("PrintPosX", PrintPosX));
            command.Parameters.Add(new SqlParameter("PrintPosY", PrintPosY));
            command.Parameters.Add(new SqlParameter("Temp3Desolder", Temp3Desolder));
            command.Parameters.Add(new SqlParameter("TempPipette", TempPipette));
            command.Parameters.Add(new SqlParameter("Time4Desolder", Time4Desolder));
            command.Parameters.Add(new SqlParameter("Automation", Automation));
            // Language is coalesced to an empty string so this parameter never carries a null
            // Value.
            command.Parameters.Add(new SqlParameter("Language", Language ?? string.Empty));
            command.Parameters.Add(new SqlParameter("MaxTemperature", MaxTemperature));
            command.Parameters.Add(new SqlParameter("HeaterHeadId", (int)HeaterHead));
            command.Parameters.Add(new SqlParameter("ObjectLensId", (int)ObjectLens));
            command.Parameters.Add(new SqlParameter("PipetteId", (int)Pipette));
        }

        /// <summary>
        /// Expects a reader positioned on the single row of GET_MAX_ID_STATEMENT. It sets Id to
        /// that maximum plus one, for example 41 becomes 42. The statement's ISNULL makes the
        /// column 0 on an empty table, which gives Id 1.
        /// </summary>
        public void SetMaxIdPlusOne(IDataReader reader)
        {
            Id = reader[0] != null
                         ? (reader.GetInt64(0) + 1)
                         : 1;
        }

        #endregion

        #region Overrides of PridanexProfile

        /// <summary>
        /// Fetches the document for ImageID on every access; nothing is cached in this object.
        /// </summary>
        public override IPridanexDocument Image
        {
            get { return SqlPridanexDocument.GetDocumentById(ImageID); }
        }

        /// <summary>
        /// Example: Id 7 gives "Id:7" for a profile and "TemplateId:7" for a write-protected
        /// template. Templates and profiles live in separate tables and can share numbers, so the
        /// prefix keeps the keys apart.
        /// </summary>
        public override string PrimaryKey
        {
            get { return (WriteProtected ? "TemplateId:" : "Id:") + Id; }
        }

        /// <summary>
        /// Produces an independent object of the same type. The new instance starts with Id -1,
        /// then CopyTo copies the base state and overwrites Id with this profile's value.
        /// </summary>
        public override IPridanexProfile Clone()
        {
            IPridanexProfile erg = new SqlPridanexProfile();
            return CopyTo(erg);
        }

        /// <summary>
        /// Two profiles are equal only when the base state matches and they share the same row id.
        /// </summary>
        protected bool Equals(SqlPridanexProfile other)
        {
            return base.Equals(other) && Id == other.Id;
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// The exact type check means an instance of a derived type never equals a
        /// SqlPridanexProfile.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SqlPridanexProfile)obj);
        }

        #endregion

        #region Static  Member

        /// <summary>
        /// Builds one ALTER TABLE statement that adds every column from _neededColumns whose name
        /// is not in existingColumns. The name match is case-sensitive, because it compares strings
        /// through object equality. If MaxTemperature and HeaterHeadId already exist, the result is
        /// "ALTER TABLE T ADD ObjectLensId integer DEFAULT -1 WITH VALUES,PipetteId integer DEFAULT
        /// -1 WITH VALUES". When nothing is missing it returns null, not an empty string.
        /// </summary>
        internal static string GetAlterTableStatement(List<string> existingColumns, string tableName)
        {
            List<DictionaryEntry> missingColumns = _neededColumns.Where(entry => !existingColumns.Contains(entry.Key)).ToList();

            string alterTableStatement = null;
            if(missingColumns.Count>0)
            {
                alterTableStatement = missingColumns.Aggregate("ALTER TABLE " + tableName + " ADD ",
                                    (current, missingColumn) => current + (missingColumn.Key + " " + missingColumn.Value + ","));
                // Drops the comma left after the last column by the Aggregate step. This runs only
                // when at least one column was added, so the string always ends with that comma
                // here.
                alterTableStatement = alterTableStatement.Remove(alterTableStatement.Length - 1);
            }

            return alterTableStatement;
        }

        #endregion

        #region Static  Member

        /// <summary>
        /// Reads one profile by key with its heater configurations and placer data, or returns null
        /// when no row has that id. The id is a long, so appending it to the SQL text yields a
        /// plain number.
        /// </summary>
        internal static IPridanexProfile GetProfileById(long id)
        {
            ISqlPridanexProfile erg = null;
            using (IDbConnection connection = SqlDataManager.Connection)
            {
                try
                {
                    connection.Open();
                    using (IDbCommand command = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT + WHERE_ID_EQUALS_STATEMENT + id,
                                                                        connection))
                    {
                        IDataReader reader = command.ExecuteReader();

                        // Only the first row is read. C000 is the primary key, so at most one row
                        // can match.
                        if (reader.Read())
                        {
                            erg = new SqlPridanexProfile(reader);
                        }

                        reader.Close();
                    }
                    connection.Close();

                    // Child data is loaded only when a row was found, after the reader and
                    // connection have been closed.
                    if (erg != null)
                    {
                        erg.HeatertConfig1 = SqlPridanexHeaterConfig.GetHeaterConfigByProfilIdAndZone(erg,0);
                        erg.HeatertConfig2 = SqlPridanexHeaterConfig.GetHeaterConfigByProfilIdAndZone(erg,1);
                        erg.HeatertConfig3 = SqlPridanexHeaterConfig.GetHeaterConfigByProfilIdAndZone(erg,2);
                        erg.HeatertConfig4 = SqlPridanexHeaterConfig.GetHeaterConfigByProfilIdAndZone(erg,3);
                        erg.PlacerData = SqlPridanexPlacerData.GetPlacerDataById(id);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            return erg;
        }

        /// <summary>
        /// Loads every profile, including all their child data, and returns the first one whose
        /// Guid equals the given string exactly, or null if none does. The whole table is read even
        /// when the first row matches.
        /// </summary>
        internal static IPridanexProfile GetProfileByGuid(string guid)
        {
            return AllPridanexProfiles.FirstOrDefault(pridanexProfile => pridanexProfile.Guid == guid);
        }
        #endregion

        #region Overrides of PridanexProfile

        /// <summary>
        /// Returns null when the destination is not an ISqlPridanexProfile, even though the base
        /// copy has already been applied to it.
        /// </summary>
        public override IPridanexProfile CopyTo(IPridanexProfile destination)
        {
            // Id is copied after the base copy has run, so the destination refers to the same row
            // as this profile.
            var erg = base.CopyTo(destination) as ISqlPridanexProfile;
            if(erg != null)
                erg.Id = Id;
            return erg;
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Uses only Id, which is consistent with Equals because equal profiles must share the same
        /// Id. Profiles with equal ids but different content share a hash code without being equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion

        #region Operator members

        /// <summary>
        /// The left side must be statically typed as SqlPridanexProfile for this operator to be
        /// chosen. The (object) casts below compare references, so the null checks do not call this
        /// operator again. a.Equals(b) goes through the Equals(object) override and its exact type
        /// check.
        /// </summary>
        public static bool operator ==(SqlPridanexProfile a, IPridanexProfile b)
        {
            if (ReferenceEquals(a, b)) return true;
            if ((object)a == null || (object)b == null) return false;

            return a.Equals(b);
        }

        /// <summary>
        /// Defined as the negation of == so that the two operators always give opposite answers for
        /// the same operands.
        /// </summary>
        public static bool operator !=(SqlPridanexProfile a, IPridanexProfile b)
        {
            return !(a == b);
        }
        
        #endregion
    }
}
