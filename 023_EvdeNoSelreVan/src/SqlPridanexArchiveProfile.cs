/*
 * Maps archive profiles to and from rows of the ArchiveProfile table in SQL Server. Reading runs
 * SELECT_STATEMENT, builds one profile per row through the reader constructor, keeps them in a
 * static cache, and then gives each cached profile the heater configs stored for its Id under
 * zones 0 to 3. Writing goes the other way: a profile copied from another IPridanexProfile
 * supplies every INSERT_STATEMENT placeholder through SetAllCommandParameter, and its Id must be
 * assigned first. GetAlterTableStatement adds the columns in _neededColumns to a table that lacks
 * them, and the reader constructor accepts NULL in most of those columns. The cache stays filled
 * until ResetAllPridanexArchiveProfiles empties it, and GetArchiveProfileById reads through the
 * same cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan.Interfaces;
using log4net;

namespace EvdeNo.SelreVan
{
    /// <summary>
    /// Placer settings are held twice: in the PlacerData object and in flat properties such as
    /// TargetPosX and AutoPlace. Both constructors copy PlacerData into the flat properties,
    /// because SetAllCommandParameter writes only the flat ones as columns.
    /// </summary>
    public class SqlPridanexArchiveProfile : PridanexArchiveProfile, ISqlPridanexArchiveProfile
    {
        #region Static
        /// <summary>
        /// The logger is named after the declaring type, found by reflection, so every entry
        /// written here carries this class's name.
        /// </summary>
        static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // DB-Table
        internal const string TABLE_NAME = "ArchiveProfile";
        /// <summary>
        /// This column name is used three ways: as the primary key in the table, as the reader key
        /// for the id, and as the SqlParameter name for the id.
        /// </summary>
        internal const string INDEX_COLUMN_NAME = "Id";
        /// <summary>
        /// The column order here is also the order in SELECT_STATEMENT and INSERT_STATEMENT. A new
        /// column must go into all three, into the reader constructor and SetAllCommandParameter,
        /// and into _neededColumns if existing tables must gain it. The Id column is a plain bigint
        /// key with no default, so every insert has to supply a value. The tab characters are only
        /// whitespace inside the SQL text.
        /// </summary>
        internal const string CREATION_STRING_STATEMENT = "CREATE TABLE " + TABLE_NAME + " (" + INDEX_COLUMN_NAME + " \t\t\t\tbigint PRIMARY KEY," +
                                                          "GUID \t\t\t                    varchar(36)," +
                                                          "ProfileName \t\t                    varchar(255) NULL," +
                                                          "BoardName \t\t                    varchar(255) NULL," +
                                                          "ComponentName \t                    varchar(255) NULL," +
                                                          "CalibrationValue                     bigint," +
                                                          "Time1 \t\t\t                    bigint," +
                                                          "Time2 \t\t\t                    bigint," +
                                                          "Time3 \t\t\t                    bigint," +
                                                          "Time4 \t\t\t                    bigint," +
                                                          "TempInit \t\t                    bigint," +
                                                          "Temp1 \t\t\t                    bigint," +
                                                          "Temp2 \t\t\t                    bigint," +
                                                          "Temp3 \t\t\t                    bigint," +
                                                          "TempLiquid \t\t                    bigint," +
                                                          "OrientationResID                     bigint," +
                                                          "Sensor \t\t\t                    bigint," +
                                                          "AdapterResID \t                    bigint," +
                                                          "HeadPos \t\t\t                    bigint," +
                                                          "ProfilType \t\t                    bigint," +
                                                          "ImageID \t\t\t                    bigint," +
                                                          "DocID \t\t\t                    bigint," +
                                                          "DeviceType \t\t                    bigint," +
                                                          "Synchronisation \t                    bigint," +
                                                          "PrintPosX \t\t                    varchar(20)," +
                                                          "PrintPosY \t\t                    varchar(20)," +
                                                          "Temp3Desolder \t                    bigint," +
                                                          "TempPipette \t\t                    bigint," +
                                                          "Time4Desolder \t                    bigint," +
                                                          "Automation \t\t                    bigint," +
                                                          "MaxTemperature                       bigint," +
                                                          "TargetPosX \t\t                    bigint," +
                                                          "TargetPosY \t\t                    bigint," +
                                                          "PlacerPosZ \t\t                    bigint," +
                                                          "PlaceMode \t\t                    bigint," +
                                                          "ScaleX \t\t\t                    bigint," +
                                                          "ScaleY \t\t\t                    bigint," +
                                                          "InvertTargetImageOperator \t\t\tbit," +
                                                          "InvertComponentImageOperator \t\tbit," +
                                                          "AutoPlace \t\tbigint, " +
                                                          "ComponentFilter  varchar(20), " +
                                                          "SlowDownHeight float, " +
                                                          "MaxForce float )";

        /// <summary>
        /// This yields IDX_ARCHIVEPROFILE_Id, because only the table name is upper-cased. The
        /// invariant culture keeps the result the same on every machine; a culture-specific
        /// upper-casing could map the letter i in ArchiveProfile to another character.
        /// </summary>
        internal static readonly string _indexName = "IDX_" + TABLE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;

        /// <summary>
        /// The same name identifies the SQL Server sequence object in NEXT VALUE FOR and the
        /// SequenceName row in the PridanexSequences table.
        /// </summary>
        internal static readonly string _sequenceName = "ProfileIdSeq";

        /// <summary>
        /// The query has no WHERE and no ORDER BY, so the cache holds every row of the table in
        /// whatever order the server returns them. The reader constructor looks columns up by name,
        /// so their order here does not affect reading.
        /// </summary>
        internal const string SELECT_STATEMENT = "SELECT " + INDEX_COLUMN_NAME + ", " +
                                        "GUID, " +
                                        "ProfileName, " +
                                        "BoardName, " +
                                        "ComponentName, " +
                                        "CalibrationValue, " +
                                        "Time1, " +
                                        "Time2, " +
                                        "Time3, " +
                                        "Time4, " +
                                        "TempInit, " +
                                        "Temp1, " +
                                        "Temp2, " +
                                        "Temp3, " +
                                        "TempLiquid, " +
                                        "OrientationResID, " +
                                        "Sensor, " +
                                        "AdapterResID, " +
                                        "HeadPos, " +
                                        "ProfilType, " +
                                        "ImageID, " +
                                        "DocID," +
                                        "DeviceType, " +
                                        "Synchronisation, " +
                                        "PrintPosX, " +
                                        "PrintPosY, " +
                                        "Temp3Desolder, " +
                                        "TempPipette, " +
                                        "Time4Desolder, " +
                                        "Automation, " +
                                        "MaxTemperature, " +
                                        "TargetPosX, " +
                                        "TargetPosY, " +
                                        "PlacerPosZ, " +
                                        "PlaceMode, " +
                                        "ScaleX, " +
                                        "ScaleY, " +
                                        "InvertTargetImageOperator, " +
                                        "InvertComponentImageOperator, " +
                                        "AutoPlace, " +
                                        "ComponentFilter, " +
                                        "SlowDownHeight, " +
                                        "MaxForce FROM " + TABLE_NAME;

        /// <summary>
        /// Each placeholder is its column name with an @ prefix. SetAllCommandParameter adds
        /// parameters under the same names, so a renamed column has to be changed in both places.
        /// </summary>
        internal const string INSERT_STATEMENT = "INSERT INTO " + TABLE_NAME + " (Id," +
                                          "Guid," +
                                          "ProfileName," +
                                          "BoardName," +
                                          "ComponentName," +
                                          "CalibrationValue," +
                                          "Time1," +
                                          "Time2," +
                                          "Time3," +
                                          "Time4," +
                                          "TempInit," +
                                          "Temp1," +
                                          "Temp2," +
                                          "Temp3," +
                                          "TempLiquid," +
                                          "OrientationResID," +
                                          "Sensor," +
                                          "AdapterResID," +
                                          "HeadPos," +
                                          "ProfilType," +
                                          "ImageID," +
                                          "DocID," +
                                          "DeviceType," +
                                          "Synchronisation," +
                                          "PrintPosX," +
                                          "PrintPosY," +
                                          "Temp3Desolder," +
                                          "TempPipette," +
                                          "Time4Desolder," +
                                          "Automation," +
                                          "MaxTemperature, " +
                                          "TargetPosX," +
                                          "TargetPosY," +
                                          "PlacerPosZ," +
                                          "PlaceMode," +
                                          "ScaleX," +
                                          "ScaleY," +
                                          "InvertTargetImageOperator," +
                                          "InvertComponentImageOperator," +
                                          "AutoPlace," +
                                          "ComponentFilter," +
                                          "SlowDownHeight," +
                                          "MaxForce ) VALUES(@Id," +
                                          "@Guid," +
                                          "@ProfileName," +
                                          "@BoardName," +
                                          "@ComponentName," +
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
                                          "@MaxTemperature, " +
                                          "@TargetPosX," +
                                          "@TargetPosY," +
                                          "@PlacerPosZ," +
                                          "@PlaceMode," +
                                          "@ScaleX," +
                                          "@ScaleY," +
                                          "@InvertTargetImageOperator," +
                                          "@InvertComponentImageOperator," +
                                          "@AutoPlace," +
                                          "@ComponentFilter," +
                                          "@SlowDownHeight," +
                                          "@MaxForce)";

        /// <summary>
        /// Each entry pairs a column name with the SQL type clause that GetAlterTableStatement
        /// appends after it. WITH VALUES makes SQL Server write the default into existing rows as
        /// well, so old rows get MaxTemperature 300 and SlowDownHeight 0. MaxForce and the two bit
        /// columns stay NULL in old rows, and the reader constructor reads those as 0.0 and false.
        /// </summary>
        internal static readonly List<DictionaryEntry> _neededColumns = new List<DictionaryEntry>()
                                                                  {
                                                                      new DictionaryEntry("MaxTemperature", "bigint DEFAULT 300 WITH VALUES"),
																	  new DictionaryEntry("SlowDownHeight", "float DEFAULT 0 WITH VALUES"),
																	  new DictionaryEntry("MaxForce", "float"),
                                                                      new DictionaryEntry("InvertTargetImageOperator", "bit"),
                                                                      new DictionaryEntry("InvertComponentImageOperator", "bit"),
                                                                      };


        /// <summary>
        /// Two ways to get the next id: a SQL Server sequence object, or the PridanexSequences
        /// table, where the current NextId is read and then incremented by a separate statement.
        /// </summary>
        internal static readonly string _getNextSequenceIdStatement = "SELECT NEXT VALUE FOR " + _sequenceName;
        /// <summary>
        /// The sequence name is inlined as a string literal. The query returns no row when
        /// PridanexSequences has no entry named ProfileIdSeq.
        /// </summary>
        internal static readonly string _getNextSequenceIdFromTableStatement = "SELECT NextId FROM PridanexSequences WHERE SequenceName='" + _sequenceName + "'";
        /// <summary>
        /// This statement adds one to NextId and returns nothing, so the id to use is the value
        /// read by the SELECT above before this runs.
        /// </summary>
        internal static readonly string _incrementNextSequenceIdFromTableStatement = "UPDATE PridanexSequences SET NextId=(NextId+1) WHERE SequenceName='" + _sequenceName + "'";

        /// <summary>
        /// Filled lazily by AllPridanexArchiveProfiles and emptied only by
        /// ResetAllPridanexArchiveProfiles.
        /// </summary>
        static readonly List<IPridanexArchiveProfile> _allPridanexArchiveProfiles = new List<IPridanexArchiveProfile>();

        #endregion
        /// <summary>
        /// This constructor expects a row shaped like SELECT_STATEMENT; columns are found by name,
        /// so every named column must exist in the reader. Convert.ToInt64 and its siblings throw
        /// InvalidCastException on DBNull. Only the columns with an explicit DBNull check may
        /// therefore be NULL, and string columns read a NULL as an empty string.
        /// </summary>
        internal SqlPridanexArchiveProfile(IDataReader reader)
        {
            _logger.Debug("Try to create object from reader");
            // The id is converted through a uint before it lands in the long Id. A negative value
            // or one above uint.MaxValue in the bigint column throws OverflowException.
            Id = Convert.ToUInt32(reader[INDEX_COLUMN_NAME]);
            // The Guid stays the text of the varchar(36) column and is not parsed, so any string
            // stored there is accepted.
            Guid = Convert.ToString(reader["Guid"]);
            Name = Convert.ToString(reader["ProfileName"]);
            BoardName = Convert.ToString(reader["BoardName"]);
            Component = Convert.ToString(reader["ComponentName"]);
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
            // Sensor, AdapterResID and HeadPos come from bigint columns but are narrowed to int. A
            // stored value outside the int range throws OverflowException and stops the whole
            // load.
            Sensor = Convert.ToInt32(reader["Sensor"]);
            AdapterResID = Convert.ToInt32(reader["AdapterResID"]);
            HeadPos = Convert.ToInt32(reader["HeadPos"]);
            ProfilType = Convert.ToInt64(reader["ProfilType"]);
            ImageID = Convert.ToInt64(reader["ImageID"]);
            DocID = Convert.ToInt64(reader["DocID"]);
            DeviceType = Convert.ToInt64(reader["DeviceType"]);
            Synchronisation = Convert.ToInt64(reader["Synchronisation"] != DBNull.Value ? reader["Synchronisation"] : 0); // Use 0 if value is null, because older databases do not have this column
            PrintPosX = Convert.ToString(reader["PrintPosX"]);
            PrintPosY = Convert.ToString(reader["PrintPosY"]);
            Temp3Desolder = Convert.ToInt64(reader["Temp3Desolder"]);
            TempPipette = Convert.ToInt64(reader["TempPipette"]);
            Time4Desolder = Convert.ToInt64(reader["Time4Desolder"]);
            Automation = Convert.ToInt64(reader["Automation"]);
            // The value 300 matches the DEFAULT 300 that _neededColumns uses when the column is
            // added, so a NULL reads the same as a freshly added column.
            MaxTemperature = Convert.ToInt64(reader["MaxTemperature"] != DBNull.Value ? reader["MaxTemperature"] : 300);

            String componentFilterValue = Convert.ToString(reader["ComponentFilter"]);
            PridanexComponentFilterType componentFilter;
            // Parsing ignores case, so names written by ComponentFilter.ToString() read back. On
            // failure the error is only logged and componentFilter keeps
            // default(PridanexComponentFilterType); an empty or NULL column ends up the same way.
            if(!Enum.TryParse(componentFilterValue, true, out componentFilter))
            {
                // The error is only logged, so one unreadable filter value does not abort
                // AllPridanexArchiveProfiles for the other rows.
                _logger.Error("Could not parse componentFilterValue='" + componentFilterValue + "' to PridanexComponentFilterType.");
            }

            // The sub-object's Automation is filled from the AutoPlace column, not from the
            // Automation column that sets the profile-level Automation above. These are two
            // separate stored values.
            PlacerData = new SqlPridanexPlacerData
                             {
                                 TargetPosX = Convert.ToInt64(reader["TargetPosX"]),
                                 TargetPosY = Convert.ToInt64(reader["TargetPosY"]),
                                 PlacerPosZ = Convert.ToInt64(reader["PlacerPosZ"]),
                                 PlaceMode = Convert.ToInt64(reader["PlaceMode"]),
                                 ScaleX = Convert.ToInt64(reader["ScaleX"]),
                                 ScaleY = Convert.ToInt64(reader["ScaleY"]),
                                 InvertTargetImageOperator = Convert.ToBoolean(reader["InvertTargetImageOperator"] != DBNull.Value ? reader["InvertTargetImageOperator"] : false), // Use false if value is null, because older databases do not have this column
                                 InvertComponentImageOperator = Convert.ToBoolean(reader["InvertComponentImageOperator"] != DBNull.Value ? reader["InvertComponentImageOperator"] : false), // Use false if value is null, because older databases do not have this column
                                 Automation = Convert.ToInt64(reader["AutoPlace"]),
                                 ComponentFilter = componentFilter,
                                 SlowDownHeight = Convert.ToSingle(reader["SlowDownHeight"] != DBNull.Value ? reader["SlowDownHeight"] : 0.0f), // Use 0.0 if value is null, because older databases do not have this column
                                 MaxForce = Convert.ToSingle(reader["MaxForce"] != DBNull.Value ? reader["MaxForce"] : 0.0f) // Use 0.0 if value is null, because older databases do not have this column
                             };

            // These flat copies are what SetAllCommandParameter writes back. They must match
            // PlacerData after loading, or a re-insert would store different values than were
            // read.
            TargetPosX = PlacerData.TargetPosX;
            TargetPosY = PlacerData.TargetPosY;
            PlacerPosZ = PlacerData.PlacerPosZ;
            PlaceMode = PlacerData.PlaceMode;
            ScaleX = PlacerData.ScaleX;
            ScaleY = PlacerData.ScaleY;
            InvertTargetImageOperator = PlacerData.InvertTargetImageOperator;
            InvertComponentImageOperator = PlacerData.InvertComponentImageOperator;
            AutoPlace = PlacerData.Automation;
            ComponentFilter = PlacerData.ComponentFilter;
            SlowDownHeight = PlacerData.SlowDownHeight;
            MaxForce = PlacerData.MaxForce;
        }
        /// <summary>
        /// This constructor copies a profile for archiving. Id is not taken from the source and
        /// stays 0 until the caller assigns one, which INSERT_STATEMENT needs because the key
        /// column has no default.
        /// </summary>
        internal SqlPridanexArchiveProfile(IPridanexProfile profile)
        {
            _logger.Debug("Try to create object from existing profile.");
            Guid = profile.Guid;
            Name = profile.Name;
            BoardName = profile.BoardName;
            Component = profile.Component;
            CalibrationValue = profile.CalibrationValue;
            Time1 = profile.Time1;
            Time2 = profile.Time2;
            Time3 = profile.Time3;
            Time4 = profile.Time4;
            TempInit = profile.TempInit;
            Temp1 = profile.Temp1;
            Temp2 = profile.Temp2;
            Temp3 = profile.Temp3;
            TempLiquid = profile.TempLiquid;
            OrientationResID = profile.OrientationResID;
            Sensor = profile.Sensor;
            AdapterResID = profile.AdapterResID;
            HeadPos = profile.HeadPos;
            ProfilType = profile.ProfilType;
            ImageID = profile.ImageID;
            DocID = profile.DocID;
            DeviceType = profile.DeviceType;
            Synchronisation = profile.Synchronisation;
            PrintPosX = profile.PrintPosX;
            PrintPosY = profile.PrintPosY;
            Temp3Desolder = profile.Temp3Desolder;
            TempPipette = profile.TempPipette;
            Time4Desolder = profile.Time4Desolder;
            Automation = profile.Automation;
            MaxTemperature = profile.MaxTemperature;

            // PlacerData is assigned before the null check. A null PlacerData on the source leaves
            // this profile's PlacerData null and its flat placer properties at their type
            // defaults, and SetAllCommandParameter then writes those defaults.
            PlacerData = profile.PlacerData;

            if (profile.PlacerData != null)
            {
                TargetPosX = profile.PlacerData.TargetPosX;
                TargetPosY = profile.PlacerData.TargetPosY;
                PlacerPosZ = profile.PlacerData.PlacerPosZ;
                PlaceMode = profile.PlacerData.PlaceMode;
                ScaleX = profile.PlacerData.ScaleX;
                ScaleY = profile.PlacerData.ScaleY;
                InvertTargetImageOperator = profile.PlacerData.InvertTargetImageOperator;
                InvertComponentImageOperator = profile.PlacerData.InvertComponentImageOperator;
                AutoPlace = profile.PlacerData.Automation;
                ComponentFilter = profile.PlacerData.ComponentFilter;
                // PlacerData here is the reference assigned above from profile.PlacerData, so
                // these two lines read the same source object as the lines before them.
                SlowDownHeight = PlacerData.SlowDownHeight;
                MaxForce = PlacerData.MaxForce;
            }

            // Each heater config present on the source becomes a new
            // SqlPridanexArchiveHeaterConfig built with this profile and the source config. A
            // config missing on the source leaves the matching property unset.
            if (profile.HeatertConfig1 != null)
            {
                HeatertConfig1 = new SqlPridanexArchiveHeaterConfig(this, profile.HeatertConfig1);
            }

            if (profile.HeatertConfig2 != null)
            {
                HeatertConfig2 = new SqlPridanexArchiveHeaterConfig(this, profile.HeatertConfig2);
            }

            if (profile.HeatertConfig3 != null)
            {
                HeatertConfig3 = new SqlPridanexArchiveHeaterConfig(this, profile.HeatertConfig3);
            }

            if (profile.HeatertConfig4 != null)
            {
                HeatertConfig4 = new SqlPridanexArchiveHeaterConfig(this, profile.HeatertConfig4);
            }
        }

        /// <summary>
        /// Each call returns a new list holding the cached profiles. Callers can add or remove
        /// entries without changing the cache, but the profile objects inside are the cached
        /// instances themselves.
        /// </summary>
        internal static List<IPridanexArchiveProfile> AllPridanexArchiveProfiles
        {
            get
            {
                List<IPridanexArchiveProfile> retVal = new List<IPridanexArchiveProfile>();
                // An empty cache triggers a load. If the table has no rows, the cache stays empty
                // and every later call queries the database again.
                if (_allPridanexArchiveProfiles.Count == 0)
                {

                    // The using block disposes the connection even when the load throws.
                    using (IDbConnection con = SqlDataManager.Connection)
                    {
                        try
                        {
                            con.Open();
                            using (IDbCommand cmd = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT, con))
                            using (IDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    _allPridanexArchiveProfiles.Add(new SqlPridanexArchiveProfile(reader));
                                }
                                reader.Close();
                            }
                            // Heater configs are looked up only after the reader and this
                            // connection have been closed.
                            con.Close();
                            foreach (IPridanexArchiveProfile profile in _allPridanexArchiveProfiles)
                            {
                                // Only ISqlPridanexArchiveProfile entries expose the Id the heater
                                // lookup needs; others keep whatever configs they already have.
                                ISqlPridanexArchiveProfile sqlPridanexArchiveProfile = profile as ISqlPridanexArchiveProfile;

                                if (sqlPridanexArchiveProfile != null)
                                {
                                    // Zones 0 to 3 map to HeatertConfig1 to HeatertConfig4 in
                                    // order. For example, the config stored for this profile's Id
                                    // with zone 2 becomes HeatertConfig3.
                                    profile.HeatertConfig1 = SqlPridanexArchiveHeaterConfig.GetHeaterConfigByProfilIdAndZone(sqlPridanexArchiveProfile, 0);
                                    profile.HeatertConfig2 = SqlPridanexArchiveHeaterConfig.GetHeaterConfigByProfilIdAndZone(sqlPridanexArchiveProfile, 1);
                                    profile.HeatertConfig3 = SqlPridanexArchiveHeaterConfig.GetHeaterConfigByProfilIdAndZone(sqlPridanexArchiveProfile, 2);
                                    profile.HeatertConfig4 = SqlPridanexArchiveHeaterConfig.GetHeaterConfigByProfilIdAndZone(sqlPridanexArchiveProfile, 3);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged and rethrown. Profiles added before the
                            // failure remain in the cache, so a later call skips the load and
                            // returns those entries until ResetAllPridanexArchiveProfiles is
                            // called.
                            _logger.Error(ex.Message, ex);
                            throw;
                        }
                    }
                }

                retVal.AddRange(_allPridanexArchiveProfiles);
                return retVal;
            }
        }
        #region Private Bindings
        #endregion
        #region Local Bindings
        /// <summary>
        /// For a loaded profile this is filled from the Id column. For a profile copied from
        /// another profile it keeps the default 0 until it is set.
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// One SqlParameter is added for each INSERT_STATEMENT placeholder, named after its column.
        /// SqlParameter objects are added directly, so the command's parameter collection has to
        /// accept them. ComponentFilter is written as its enum name, which the reader constructor
        /// parses back ignoring case.
        /// </summary>
        public void SetAllCommandParameter(IDbCommand command)
        {
            command.Parameters.Add(new SqlParameter(INDEX_COLUMN_NAME, Id));
            command.Parameters.Add(new SqlParameter("Guid", Guid));
            command.Parameters.Add(new SqlParameter("ProfileName", Name));
            command.Parameters.Add(new SqlParameter("BoardName", BoardName));
            command.Parameters.Add(new SqlParameter("ComponentName", Component));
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
            command.Parameters.Add(new SqlParameter("Sensor", Sensor));
            command.Parameters.Add(new SqlParameter("AdapterResID", AdapterResID));
            command.Parameters.Add(new SqlParameter("HeadPos", HeadPos));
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
            command.Parameters.Add(new SqlParameter("MaxTemperature", MaxTemperature));
            command.Parameters.Add(new SqlParameter("TargetPosX", TargetPosX));
            command.Parameters.Add(new SqlParameter("TargetPosY", TargetPosY));
            command.Parameters.Add(new SqlParameter("PlacerPosZ", PlacerPosZ));
            command.Parameters.Add(new SqlParameter("PlaceMode", PlaceMode));
            command.Parameters.Add(new SqlParameter("ScaleX", ScaleX));
            command.Parameters.Add(new SqlParameter("ScaleY", ScaleY));
            command.Parameters.Add(new SqlParameter("InvertTargetImageOperator", InvertTargetImageOperator));
            command.Parameters.Add(new SqlParameter("InvertComponentImageOperator", InvertComponentImageOperator));
            command.Parameters.Add(new SqlParameter("AutoPlace", AutoPlace));
            command.Parameters.Add(new SqlParameter("ComponentFilter", ComponentFilter.ToString()));
            command.Parameters.Add(new SqlParameter("SlowDownHeight", SlowDownHeight));
            command.Parameters.Add(new SqlParameter("MaxForce", MaxForce));
        }

        /// <summary>
        /// This method always throws NotSupportedException, whatever reader is passed.
        /// </summary>
        public void SetMaxIdPlusOne(IDataReader reader)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The method returns null when every column in _neededColumns already exists. Otherwise it
        /// returns one ALTER TABLE that adds all missing columns in _neededColumns order. For
        /// example, with tableName ArchiveProfile and existingColumns lacking SlowDownHeight and
        /// MaxForce, the result is ALTER TABLE ArchiveProfile ADD SlowDownHeight float DEFAULT 0
        /// WITH VALUES,MaxForce float.
        /// </summary>
        internal static string GetAlterTableStatement(List<string> existingColumns, string tableName)
        {
            // List.Contains uses ordinal, case-sensitive string equality. A name in
            // existingColumns whose casing differs from the entry here counts as missing.
            List<DictionaryEntry> missingColumns = _neededColumns.Where(entry => !existingColumns.Contains((string)entry.Key)).ToList();
            string retVal = null;
            if (missingColumns.Count > 0)
            {
                retVal = missingColumns.Aggregate("ALTER TABLE " + tableName + " ADD ", (current, missingColumn) => current + missingColumn.Key + " " + missingColumn.Value + ",");
                // This removes the comma that the Aggregate step leaves after the last column.
                retVal = retVal.Remove(retVal.Length - 1);
            }
            return retVal;
        }

        /// <summary>
        /// The next access to AllPridanexArchiveProfiles reloads all profiles and their heater
        /// configs from the database.
        /// </summary>
        internal static void ResetAllPridanexArchiveProfiles()
        {
            // Only the in-memory list is cleared; the database is untouched. Lists already
            // returned by AllPridanexArchiveProfiles keep their entries.
            _allPridanexArchiveProfiles.Clear();
        }

        /// <summary>
        /// The first call loads the cache; after that the cached profiles are scanned in order. The
        /// method returns null when no profile has this id, and profiles that do not implement
        /// ISqlPridanexArchiveProfile are never matched.
        /// </summary>
        internal static IPridanexArchiveProfile GetArchiveProfileById(long id)
        {
            return AllPridanexArchiveProfiles
                .OfType<ISqlPridanexArchiveProfile>()
                .FirstOrDefault(sqlPridanexProfile => sqlPridanexProfile.Id == id);
        }
        #endregion
    }
}
