/*
 * Stores the application's users, settings, calibrations, documents, profiles with their heater
 * and placer data, profile trees and archives in a SQL Server database through one shared manager
 * instance. Init must run first. It creates the tables, indexes and id sequences it lists when
 * they are missing, adds missing columns, and decides whether new profile and heater config keys
 * come from a database SEQUENCE or from a counter row in a table. Each public SaveData or Delete
 * checks its argument and casts it to the matching ISql interface. SaveData then calls a private
 * CreateNewDataSet when Id is zero or below, and SaveExistingDataSet otherwise. Database steps
 * open their own connection from the Connection property, except commands that ExecuteSqlCommand
 * runs under its shared transaction until CommitTransaction or RollBackTransaction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan.Interfaces;

namespace EvdeNo.SelreVan
{
    /// <summary>
    /// Implements IDataManager as one lazily created instance. The private constructor forces
    /// callers through Instance. Most database helpers are static and share only the static factory
    /// and logger, while the caches, the transaction and the sequence mode belong to the instance.
    /// </summary>
    public class SqlDataManager : IDataManager
    {
        #region STATICS
        
        /// <summary>
        /// One log4net logger, named after the declaring type, serves every static and instance
        /// member; the debug lines around each connection and command record the order in which
        /// database steps run.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Built as "IDX_" plus the upper-cased table name plus "_C000", which gives
        /// IDX_T_PRO_VERSION_C000. The invariant culture keeps the upper-casing identical under
        /// every system locale. Init passes this name to CreateIndexIfNotExist, which looks it up
        /// in sysindexes before creating the index.
        /// </summary>
        internal static readonly string _versionIndexName = "IDX_" + "T_PRO_Version".ToUpper(CultureInfo.InvariantCulture) + "_C000";
        /// <summary>
        /// Every connection and command in this class is created through this factory, read at the
        /// moment of each call, so replacing it through DbFactory changes how all later calls reach
        /// the database.
        /// </summary>
        private static IDataManagerFactory _dbFactory = new DataManagerFactory();
        /// <summary>
        /// Created on the first read of Instance and then returned for every later read.
        /// </summary>
        private static SqlDataManager _instance;

        /// <summary>
        /// Internal, so code in the same assembly can replace the factory; replace it before Init,
        /// since Init already creates tables and indexes through whichever factory is set at that
        /// moment.
        /// </summary>
        internal static IDataManagerFactory DbFactory
        {
            get { return _dbFactory; }
            set { _dbFactory = value; }
        }

        #endregion

        #region ATTRIBUTES

        /// <summary>
        /// Cache behind AllPridanexArchives: filled from the database on a read while it is empty,
        /// and cleared after each successful SaveData for an archive so the next read loads it
        /// again.
        /// </summary>
        private readonly List<IPridanexArchive> _allArchives = new List<IPridanexArchive>();
        /// <summary>
        /// Cache behind AllPridanexUsers; successful saves of users, profiles, heater configs and
        /// placer data and a successful user delete clear it, so the next read loads all users
        /// again.
        /// </summary>
        private readonly List<IPridanexUser> _allPridanexUsersCache = new List<IPridanexUser>();
        /// <summary>
        /// Holds the last version read from the database; zero or below counts as not loaded, which
        /// makes the DatabaseVersion getter query the version table again.
        /// </summary>
        private int _databaseVersion;
        /// <summary>
        /// Transaction shared by successive ExecuteSqlCommand calls that pass useTransaction; null
        /// means the next such call opens a connection and begins a new one. CommitTransaction and
        /// RollBackTransaction set it back to null.
        /// </summary>
        private IDbTransaction _transaction;
        /// <summary>
        /// Set by CreateSequenceIfNotExist during Init and read by HandleNextIdFromSequence: true
        /// sends key requests to the PridanexSequences table statements, false to the database
        /// sequence statement. Until Init runs it stays false.
        /// </summary>
        private bool _useDbSequenceByTable;

        #endregion

        #region INTERFACE-IMPLEMENTATION

        internal const string VERSION_TABLE_NAME = "T_PRO_Version";
        internal const string INDEX_COLUMN_NAME = "C000";

        /// <summary>
        /// Version table layout: C000 is the bigint key and C001 the version number that
        /// SELECT_VERSION_STATEMENT reads; a row inserted without C001 gets 0 from the column
        /// default.
        /// </summary>
        internal const string CREATION_STRING_STATEMENT = "CREATE TABLE " + VERSION_TABLE_NAME +
                                                         " (" + INDEX_COLUMN_NAME + " bigint PRIMARY KEY," +
                                                         "C001 int NULL DEFAULT (0)," +
                                                         "C002 varchar(255) NULL," +
                                                         "C003 datetime NULL" +
                                                         ")";

        /// <summary>
        /// Returns one row with a column named Version holding the highest C001, or -1 when the
        /// table has no rows, because MAX over no rows is NULL and ISNULL replaces it. Example:
        /// rows with C001 values 3 and 5 give 5.
        /// </summary>
        private const string SELECT_VERSION_STATEMENT =
            "Select ISNULL(MAX(" + "C001" + "), -1) as Version From " +
            VERSION_TABLE_NAME;

        /// <summary>
        /// Private, so the instance that Instance creates is the only one.
        /// </summary>
        private SqlDataManager()
        {
        }

        public static SqlDataManager Instance
        {
            get
            {
                // The first read creates the instance; every later read returns that same object.
                if (_instance != null) return _instance;
                _instance = new SqlDataManager();
                return _instance;
            }
        }

        public int DatabaseVersion
        {
            get
            {
                // Zero or below means not loaded, so the getter asks the database again. An empty
                // version table yields -1, so every read queries again until a version row exists
                // or the setter assigns a positive value.
                if (_databaseVersion <= 0)
                {
                    _databaseVersion = GetDatabaseVersion();
                }
                return _databaseVersion;
            }
            // Assigning a positive value bypasses the database on later reads; assigning zero or
            // less makes the next read query the version table again.
            set { _databaseVersion = value; }
        }

        private bool _isInitialized;

        /// <summary>
        /// Prepares the schema in a fixed order: version table and its index, all data tables, the
        /// key indexes, the id sequences for profiles and heater configs, then missing columns, and
        /// the version read last. Returns true only when every step ran; any exception is logged
        /// and turns the result into false instead of leaving this method.
        /// </summary>
        public bool Init()
        {
            // Reset first, so a repeated Init that fails also reports false through IsInitialized.
            _isInitialized = false;
            try
            {
                // The version table comes first, since the last step of this method reads its
                // highest version.
                CreateNewTableIfNotExists(CREATION_STRING_STATEMENT, VERSION_TABLE_NAME);
                CreateIndexIfNotExist(_versionIndexName, VERSION_TABLE_NAME, INDEX_COLUMN_NAME);

                // Each CREATE TABLE runs only when no user table of that name exists, so running
                // Init against an existing database leaves those tables and their rows as they
                // are.
                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_TrackingArchiv (C000 bigint PRIMARY KEY," +
                    "C001 bigint NOT NULL," +
                    "C002 bigint NOT NULL," +
                    "C003 bigint NULL," +
                    "C004 bigint NULL," +
                    "C005 bigint NULL," +
                    "C006 varchar(30)," +
                    "C007 TEXT," +
                    "C008 datetime NULL," +
                    "C009 varbinary(MAX) NULL" +
                    ")", "T_PRO_TrackingArchiv");

                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_Calibration (C000 bigint PRIMARY KEY," +
                    "C001 varchar(50) NULL," +
                    "C002 datetime NULL," +
                    "C003 DOUBLE PRECISION NULL," +
                    "C004 DOUBLE PRECISION NULL," +
                    "C005 DOUBLE PRECISION NULL," +
                    "C006 DOUBLE PRECISION NULL" +
                    ")", "T_PRO_Calibration");

                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_Documents (C000 bigint PRIMARY KEY," +
                    "GUID varchar(36)," +
                    "C001 int NULL DEFAULT (0)," +
                    "C002 varchar(255) Not NULL," +
                    "C003 varchar(MAX) NULL," +
                    "C004 datetime NULL," +
                    "C005 varbinary(MAX) NOT NULL" +
                    ")", "T_PRO_Documents");

                // This table and T_PRO_HeaterConfigTemplate below share one column layout, and the
                // same SqlPridanexHeaterConfig alter statement is later applied to both; keep the
                // two definitions in step when adding a column.
                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_HeaterConfig (C000 bigint PRIMARY KEY,C001 bigint,C002 bigint,C003 bit,C004 bit,C005 bit,C006 bit,C007 bit,C008 bigint,C009 bigint,C010 bigint,C011 bigint,C012 bigint,C013 bigint,IR2FanBalance bigint,ContactOffset bigint,BotHeater1Fixed bit,BotHeater2Fixed bit,BotHeater3Fixed bit,HotAirEnable bit,PipetteEnable bit)",
                    "T_PRO_HeaterConfig");

                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_HeaterConfigTemplate (C000 bigint PRIMARY KEY,C001 bigint,C002 bigint,C003 bit,C004 bit,C005 bit,C006 bit,C007 bit,C008 bigint,C009 bigint,C010 bigint,C011 bigint,C012 bigint,C013 bigint,IR2FanBalance bigint,ContactOffset bigint,BotHeater1Fixed bit,BotHeater2Fixed bit,BotHeater3Fixed bit,HotAirEnable bit,PipetteEnable bit)",
                    "T_PRO_HeaterConfigTemplate");

                // Placer positions and their template table share one layout and both receive the
                // SqlPridanexPlacerData alter statement later in Init.
                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_PlacerPosition (C000 bigint PRIMARY KEY,C001 bigint,C002 bigint,C003 bigint,C004 bigint,C005 bigint,C006 bigint,C007 bit,C008 bit, C009 bigint, C010 bigint, SlowDownHeight float, MaxForce float )",
                    "T_PRO_PlacerPosition");

                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_PlacerPositionTemplate (C000 bigint PRIMARY KEY,C001 bigint,C002 bigint,C003 bigint,C004 bigint,C005 bigint,C006 bigint,C007 bit,C008 bit, C009 bigint, C010 bigint, SlowDownHeight float, MaxForce float )",
                    "T_PRO_PlacerPositionTemplate");

                // T_PRO_Profil and T_PRO_ProfilTemplate carry the same data columns, though in a
                // different order, and only the template has C100; both receive the
                // SqlPridanexProfile alter statement later in Init.
                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_Profil (C000 bigint PRIMARY KEY,GUID varchar(36),C001 varchar(255) NULL,C002 varchar(255) NULL,C003 varchar(255) NULL,C004 bigint,C005 bigint,C006 bigint,C007 bigint,C008 bigint,C009 bigint,C010 bigint,C011 bigint,C012 bigint,C013 bigint,C014 bigint,C015 bigint,C016 bigint,C017 bigint,C018 bigint,C019 bigint,C020 bigint,C021 bigint,C022 bigint,C023 bigint,C024 varchar(20),C025 varchar(20),C026 bigint,C027 bigint,C028 bigint,C029 bigint,MaxTemperature bigint,HeaterHeadId integer, ObjectLensId integer, PipetteId integer)",
                    "T_PRO_Profil");

                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_ProfilTemplate (C000 bigint PRIMARY KEY,C001 varchar(255) NULL,C002 varchar(255) NULL,C003 varchar(255) NULL,C004 bigint,C005 bigint,C006 bigint,C007 bigint,C008 bigint,C009 bigint,C010 bigint,C011 bigint,C012 bigint,C013 bigint,C014 bigint,C015 bigint,C016 bigint,C017 bigint,C018 bigint,C019 bigint,C020 bigint,C021 bigint,C022 bigint,C023 bigint,C024 varchar(20),C025 varchar(20),C026 bigint,C027 bigint,C028 bigint,C029 bigint,GUID varchar(36),C100 varchar(20),MaxTemperature bigint, HeaterHeadId integer, ObjectLensId integer, PipetteId integer)",
                    "T_PRO_ProfilTemplate");

                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_TreeContainer (C000 bigint PRIMARY KEY,C001 varchar(255) NOT NULL)",
                    "T_PRO_TreeContainer");

                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_TreeNodes (C000 bigint PRIMARY KEY,C001 bigint NOT NULL,C002 bigint NOT NULL )",
                    "T_PRO_TreeNodes");
                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_ProfilTree (C000 bigint PRIMARY KEY,C001 bigint NOT NULL, C002 bigint NOT NULL, C003 bit NOT NULL )",
                    "T_PRO_ProfilTree");
                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_Settings (C000 bigint PRIMARY KEY,C001 varchar(3) not null,C002 varchar(255) NULL,C003 varchar(255) NULL,C004 varchar(255) NULL,C005 varchar(255) NULL,C006 varchar(255) NULL,C007 varchar(255) NULL,C008 varchar(255) NULL,C009 varchar(255) NULL,C010 varchar(255) NULL,C011 varchar(255) NULL,C012 varchar(255) NULL,C013 varchar(255) NULL)",
                    "T_PRO_Settings");

                CreateNewTableIfNotExists(
                    "CREATE TABLE T_PRO_User (C000 bigint PRIMARY KEY,C001 varchar(20) NULL,C002 varchar(10) NULL,C003 varchar(255) NULL,C004 integer NULL,C005 datetime NULL,C006 varchar(50) NULL,C007 bit NOT NULL,C008 integer NULL,C009 datetime NULL,C010 bit NOT NULL,C011 bit NOT NULL,C012 bit NOT NULL,C013 bit NOT NULL)",
                    "T_PRO_User");

                // The archive tables use readable column names and an Id key instead of the
                // C-numbered layout, so their indexes below are built on Id rather than C000.
                CreateNewTableIfNotExists(
                    "CREATE TABLE ArchiveProfile (Id 				bigint PRIMARY KEY,GUID 				                    varchar(36),ProfileName 		                    varchar(255) NULL,BoardName 		                    varchar(255) NULL,ComponentName 	                    varchar(255) NULL,CalibrationValue                     bigint,Time1 			                    bigint,Time2 			                    bigint,Time3 			                    bigint,Time4 			                    bigint,TempInit 		                    bigint,Temp1 			                    bigint,Temp2 			                    bigint,Temp3 			                    bigint,TempLiquid 		                    bigint,OrientationResID                     bigint,Sensor 			                    bigint,AdapterResID 	                    bigint,HeadPos 			                    bigint,ProfilType 		                    bigint,ImageID 			                    bigint,DocID 			                    bigint,DeviceType 		                    bigint,Synchronisation 	                    bigint,PrintPosX 		                    varchar(20),PrintPosY 		                    varchar(20),Temp3Desolder 	                    bigint,TempPipette 		                    bigint,Time4Desolder 	                    bigint,Automation 		                    bigint,MaxTemperature                       bigint,TargetPosX 		                    bigint,TargetPosY 		                    bigint,PlacerPosZ 		                    bigint,PlaceMode 		                    bigint,ScaleX 			                    bigint,ScaleY 			                    bigint,InvertTargetImageOperator 			bit,InvertComponentImageOperator 		bit,AutoPlace 		bigint, ComponentFilter  varchar(20), SlowDownHeight float, MaxForce float )",
                    "ArchiveProfile");

                CreateNewTableIfNotExists(
                    "CREATE TABLE ArchiveHeaterConfig (Id bigint PRIMARY KEY,ProfileId            bigint,Zone                 bigint,TopHeater1Enable     bit,TopHeater2Enable     bit,BotHeater1Enable     bit,BotHeater2Enable     bit,BotHeater3Enable     bit,BoostBotHeater1      bigint,BoostBotHeater2      bigint,BoostBotHeater3      bigint,ControlMode          bigint,FanSpeed             bigint,Balance              bigint,IR2FanBalance        bigint,ContactOffset        bigint,BotHeater1Fixed      bit,BotHeater2Fixed      bit,BotHeater3Fixed      bit,HotAirEnable         bit,PipetteEnable        bit)",
                    "ArchiveHeaterConfig");

                // Each index is looked up by the name the entity class defines; renaming one of
                // those constants makes Init create another index under the new name on an
                // existing database, next to the old one.
                CreateIndexIfNotExist(SqlPridanexArchive._indexName, "T_PRO_TrackingArchiv", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexCalibration._indexName, "T_PRO_Calibration", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexDocument._indexName, "T_PRO_Documents", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexHeaterConfig._indexName, "T_PRO_HeaterConfig", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexHeaterConfig._indexTemplateName, "T_PRO_HeaterConfigTemplate",
                                      INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexPlacerData._indexName, "T_PRO_PlacerPosition", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexPlacerData._indexTemplateName, "T_PRO_PlacerPositionTemplate",
                                      INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexProfile._indexName, "T_PRO_Profil", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexProfile._indexTemplateName, "T_PRO_ProfilTemplate", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexProfileTreeNode._indexContainerName, "T_PRO_TreeContainer",
                                      INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexProfileTreeNode._indexNodeName, "T_PRO_TreeNodes", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexProfileTreeNode._indexTreeName, "T_PRO_ProfilTree", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexSettings._indexName, "T_PRO_Settings", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexUser._indexName, "T_PRO_User", INDEX_COLUMN_NAME);
                CreateIndexIfNotExist(SqlPridanexArchiveProfile._indexName, "ArchiveProfile", "Id");
                CreateIndexIfNotExist(SqlPridanexArchiveHeaterConfig._indexName, "ArchiveHeaterConfig", "Id");

                // Only profiles and heater configs get an id sequence. The SELECT passed along
                // returns the current highest key, so the sequence starts above existing rows.
                // Both calls see the same server version and so set _useDbSequenceByTable to the
                // same value.
                CreateSequenceIfNotExist(SqlPridanexProfile._sequenceName, "SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_Profil");
                CreateSequenceIfNotExist(SqlPridanexHeaterConfig._sequenceName,
                                         "SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_HeaterConfig");

                // CreateNewTableIfNotExists skips existing tables, so a column added to a CREATE
                // statement above reaches an existing table only through these ALTER statements,
                // which the entity classes build from the column names the table already has; a
                // blank statement is skipped.
                CreateMissingColumns(SqlPridanexProfile.GetAlterTableStatement(
                    GetExistingColumnList("T_PRO_Profil"),
                    "T_PRO_Profil"));

                CreateMissingColumns(SqlPridanexProfile.GetAlterTableStatement(
                                        GetExistingColumnList("T_PRO_ProfilTemplate"),
                                        "T_PRO_ProfilTemplate"));

                CreateMissingColumns(SqlPridanexHeaterConfig.GetAlterTableStatement(
                                        GetExistingColumnList("T_PRO_HeaterConfig"),
                                        "T_PRO_HeaterConfig"));

                CreateMissingColumns(SqlPridanexHeaterConfig.GetAlterTableStatement(
                                        GetExistingColumnList("T_PRO_HeaterConfigTemplate"),
                                        "T_PRO_HeaterConfigTemplate"));

                CreateMissingColumns(SqlPridanexArchiveProfile.GetAlterTableStatement(
                                        GetExistingColumnList("ArchiveProfile"),
                                        "ArchiveProfile"));

                CreateMissingColumns(SqlPridanexArchiveHeaterConfig.GetAlterTableStatement(
                                        GetExistingColumnList("ArchiveHeaterConfig"),
                                        "ArchiveHeaterConfig"));

                CreateMissingColumns(SqlPridanexPlacerData.GetAlterTableStatement(
                                        GetExistingColumnList("T_PRO_PlacerPosition"),
                                        "T_PRO_PlacerPosition"));

                CreateMissingColumns(SqlPridanexPlacerData.GetAlterTableStatement(
                                        GetExistingColumnList("T_PRO_PlacerPositionTemplate"),
                                        "T_PRO_PlacerPositionTemplate"));
                // Set before the version read, so a failure in GetDatabaseVersion still lands in
                // the catch below, which puts the flag back to false.
                _isInitialized = true;
                // Writing the field directly refreshes the cached version on every successful
                // Init, even when one was loaded earlier.
                _databaseVersion = GetDatabaseVersion();
            }
            catch (Exception ex)
            {
                // Callers learn of the failure only through the false return and IsInitialized;
                // the exception itself stays in the log.
                _logger.Error(ex.Message, ex);
                _isInitialized = false;
            }
            return _isInitialized;
        }

        /// <summary>
        /// Each New... property returns a fresh object on every read, never a shared one; it
        /// reaches the database only when passed to the matching SaveData.
        /// </summary>
        public IPridanexUser NewUser
        {
            get { return new SqlPridanexUser(); }
        }

        public IPridanexSettings NewSettings
        {
            get { return new SqlPridanexSettings(); }
        }

        public IPridanexCalibration NewCalibration
        {
            get { return new SqlPridanexCalibration(); }
        }

        public IPridanexDocument NewDocument
        {
            get { return new SqlPridanexDocument(); }
        }

        public IPridanexProfile NewProfile
        {
            get { return new SqlPridanexProfile(); }
        }

        public IPridanexHeaterConfig NewHeaterConfig
        {
            get { return new SqlPridanexHeaterConfig(); }
        }

        public IPridanexPlacerData NewPlacerData
        {
            get { return new SqlPridanexPlacerData(); }
        }

        public IPridanexArchive NewArchive
        {
            get { return new SqlPridanexArchive(); }
        }

        public IPridanexDocumentSettings NewDocumentSettings
        {
            // Unlike the other New... properties, this returns the class from the Common namespace
            // rather than an Sql-prefixed one, and no SaveData overload here takes it.
            get { return (new Common.PridanexDocumentSettings ()); }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        public IPridanexProfileTreeNode NewProfileTreeNode
        {
            get { return new SqlPridanexProfileTreeNode(); }
        }


        /// <summary>
        /// Returns the calibration with the highest key, read as the most recent one, or null when
        /// the table is empty. Errors are logged and rethrown rather than turned into null.
        /// </summary>
        public IPridanexCalibration LastCalibration
        {
            get
            {
                IPridanexCalibration result = null;
                try
                {
                    using (IDbConnection conn = Connection)
                    {
                        _logger.Debug("Try to open connection.");
                        conn.Open();
                        // The C-numbered columns are aliased to names such as GainTe1 and
                        // OffsetTe2 before the SqlPridanexCalibration reader constructor receives
                        // them; ORDER BY C000 DESC puts the highest key first, and only that row
                        // is read.
                        using (var cmd =
                            DbFactory.GetNewCommand(
                                "SELECT C000 as Id, C001 as UserName, C002 as TimeStamp, C003 as GainTe1, C004 as OffsetTe1, C005 as GainTe2, C006 as OffsetTe2 FROM T_PRO_Calibration ORDER BY C000 DESC ",
                                conn))
                        {
                            _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                            IDataReader reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                _logger.Debug("Try to create new calibration dataset from SqlReader.");
                                result = new SqlPridanexCalibration(reader);
                            }
                            else
                            {
                                _logger.Debug("No calibration dataset found in database.");
                            }
                            reader.Close();
                        }
                        conn.Close();
                        _logger.Debug("Connection closed.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
                return result;
            }
        }

        #region LISTES

        /// <summary>
        /// Loads all users once and then serves them from _allPridanexUsersCache. An empty result
        /// leaves the cache empty, so the query repeats on every read. The returned list is the
        /// cache itself, so a later save that clears the cache also empties a list a caller still
        /// holds.
        /// </summary>
        public List<IPridanexUser> AllPridanexUsers
        {
            get
            {
                if (_allPridanexUsersCache.Count == 0)
                {
                    _allPridanexUsersCache.AddRange(SqlPridanexUser.AllPridanexUsers);
                }
                return _allPridanexUsersCache;
            }
        }

        /// <summary>
        /// These list properties keep no cache here; each read goes straight to the static member
        /// of the entity class.
        /// </summary>
        public List<IPridanexDocument> AllPridanexDocuments
        {
            get { return SqlPridanexDocument.AllPridanexDocuments; }
        }

        public List<IPridanexProfile> AllPridanexProfiles
        {
            get { return SqlPridanexProfile.AllPridanexProfiles; }
        }

        public  List<IPridanexArchiveProfile> AllPridanexArchiveProfiles
        {
            get { return SqlPridanexArchiveProfile.AllPridanexArchiveProfiles; }
        }

        public List<IPridanexProfile> AllPridanexProfileTemplates
        {
            get { return SqlPridanexProfile.AllPridanexProfileTemplates; }
        }

        public List<IPridanexHeaterConfig> AllPridanexHeaterConfigs
        {
            get { return SqlPridanexHeaterConfig.AllPridanexHeaterConfigs; }
        }

        public List<IPridanexProfileTreeNode> AllPridanexProfileTreeNodes
        {
            get { return SqlPridanexProfileTreeNode.AllPridanexProfileTreeNodes; }
        }

        /// <summary>
        /// Same lazy filling as AllPridanexUsers with _allArchives as the cache; SaveData for an
        /// archive clears it, and the same list object is returned each time.
        /// </summary>
        public List<IPridanexArchive> AllPridanexArchives
        {
            get
            {
                if (_allArchives.Count == 0)
                {
                    _logger.Debug("Fill Archive");
                    _allArchives.AddRange(SqlPridanexArchive.AllPridanexArchives);
                }
                return _allArchives;
            }
        }
        #endregion

        #region GET

        /// <summary>
        /// These lookups pass straight through to the entity classes; the duplicate checks below
        /// and DeleteProfileTreeNodeForUserId rely on them.
        /// </summary>
        public IPridanexUser GetUserByName(string userName)
        {
            return SqlPridanexUser.GetUserByName(userName);
        }

        public IPridanexSettings GetSettingsByCode(string code)
        {
            return SqlPridanexSettings.GetSettingByCode(code);
        }

        public IPridanexProfile GetProfileByGuid(string guid)
        {
            return SqlPridanexProfile.GetProfileByGuid(guid);
        }
        #endregion

        #region DUPLICATE_CHECK

        /// <summary>
        /// Reports a duplicate only when a stored user with the same Name has a different Id.
        /// Example: a new user with Id 0 named like stored user 3 gives true, while saving user 3
        /// itself gives false. Objects that aren't ISqlPridanexUser, and names with no stored user,
        /// give false.
        /// </summary>
        public bool CheckIfDublicateAllreadyExists(IPridanexUser pridanexUser)
        {
            _logger.Debug("Check if user=" + pridanexUser + " exist.");
            var sqlPridanexUser = pridanexUser as ISqlPridanexUser;
            if (sqlPridanexUser == null) return false;
            var dataUser = GetUserByName(sqlPridanexUser.Name) as ISqlPridanexUser;
            if (dataUser == null) return false;
            if (!sqlPridanexUser.Id.Equals(dataUser.Id)) return true;
            return false;
        }

        /// <summary>
        /// Same rule as for users, keyed on the settings Code: a stored entry with that Code and
        /// another Id counts as a duplicate; unknown codes and non-ISql objects give false.
        /// </summary>
        public bool CheckIfDublicateAllreadyExists(IPridanexSettings pridanexSettings)
        {
            var sqlPridanexSettings = pridanexSettings as ISqlPridanexSettings;
            if (sqlPridanexSettings == null) return false;
            var dataSettings = GetSettingsByCode(sqlPridanexSettings.Code) as ISqlPridanexSettings;
            if (dataSettings == null) return false;
            if (!sqlPridanexSettings.Id.Equals(dataSettings.Id)) return true;
            return false;
        }

        /// <summary>
        /// Calibrations are never reported as duplicates, whatever the argument.
        /// </summary>
        public bool CheckIfDublicateAllreadyExists(IPridanexCalibration pridanexCalibration)
        {
            return false;
        }

        #endregion

        #region SAVE_DATA

        /// <summary>
        /// Validates, inserts or updates the user row, then brings the user's profile tree in line:
        /// a present tree is saved recursively, an absent one causes the stored tree to be deleted.
        /// The return value comes from that tree step, and the user cache is cleared only when it
        /// succeeded.
        /// </summary>
        public bool SaveData(IPridanexUser pridanexUser)
        {
            bool saveResult = false;
            if (pridanexUser == null)
            {
                _logger.Error("Parameter pridanexUser was null.");
                return false;
            }

            if (!pridanexUser.HasValidData)
            {
                _logger.Error("Parameter pridanexUser has no valid data.");
                return false;
            }
            var sqlPridanexUser = pridanexUser as ISqlPridanexUser;
            if (sqlPridanexUser != null)
            {
                // Id zero or below marks an unsaved user: CreateNewDataSet picks the next key and
                // inserts, any other Id updates the row with that key. The other SaveData
                // overloads make the same choice.
                if (sqlPridanexUser.Id <= 0)
                {
                    _logger.Debug("Try to create new user dataset for " + sqlPridanexUser);
                    CreateNewDataSet(sqlPridanexUser);
                }
                else
                {
                    _logger.Debug("Try to save existing user dataset for " + sqlPridanexUser);
                    SaveExistingDataSet(sqlPridanexUser);
                }
                // The user row is written before the tree, so the tree save or
                // DeleteProfileTreeNodeForUserId runs after the user's row exists.
                if (pridanexUser.ProfilTree != null)
                {
                    _logger.Debug("Try to save profile tree for " + sqlPridanexUser);
                    saveResult = SaveData(pridanexUser.ProfilTree);
                }
                else
                {
                    _logger.Debug("Try to delete old profile tree for " + sqlPridanexUser);
                    saveResult = DeleteProfileTreeNodeForUserId(sqlPridanexUser.Id);
                }
            }
            // A user that isn't an ISqlPridanexUser leaves saveResult false, so nothing is written
            // and the cache stays as it is.
            if (saveResult)
            {
                _allPridanexUsersCache.Clear();
            }
            return saveResult;
        }

        /// <summary>
        /// Documents follow the same insert-or-update choice by Id; the result is true whenever the
        /// cast succeeds, because write failures surface as exceptions from the private helpers
        /// rather than as false.
        /// </summary>
        public bool SaveData(IPridanexDocument pridanexDocument)
        {
            var returnValue = false;
            if (pridanexDocument == null)
            {
                _logger.Error("Parameter pridanexDocument was null.");
                return returnValue;
            }

            if (!pridanexDocument.HasValidData)
            {
                _logger.Error("Parameter pridanexDocument has no valid data.");
                return returnValue;
            }

            var sqlPridanexDocument = pridanexDocument as ISqlPridanexDocument;
            if (sqlPridanexDocument != null)
            {
                if (sqlPridanexDocument.Id <= 0)
                {
                    _logger.Debug("Try to create new object dataset for " + sqlPridanexDocument);
                    CreateNewDataSet(sqlPridanexDocument);
                }
                else
                {
                    _logger.Debug("Try to save existing object dataset for " + sqlPridanexDocument);
                    SaveExistingDataSet(sqlPridanexDocument);
                }
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Saves a profile and then its dependents: the profile row first so its Id exists, then up
        /// to four heater configs linked back to it, then the placer data. Null, write-protected or
        /// invalid profiles return false before anything is written.
        /// </summary>
        public bool SaveData(IPridanexProfile pridanexProfile)
        {
            var saveResult = false;
            if (pridanexProfile == null)
            {
                _logger.Error("Parameter pridanexProfile was null.");
                return false;
            }

            if (pridanexProfile.WriteProtected)
            {
                _logger.Warn("Object is WriteProtected.");
                return false;
            }

            if (!pridanexProfile.HasValidData)
            {
                _logger.Error("Parameter pridanexProfile has no valid data.");
                return false;
            }
            bool isNewProfile = false;
            var sqlPridanexProfile = pridanexProfile as ISqlPridanexProfile;
            if (sqlPridanexProfile != null)
            {
                if (sqlPridanexProfile.Id <= 0)
                {
                    _logger.Debug("Try to create new object dataset for " + sqlPridanexProfile);
                    // Every newly inserted profile gets a fresh GUID, so an object that already
                    // carries a GUID is still stored under a new one.
                    sqlPridanexProfile.Guid = Guid.NewGuid().ToString();
                    CreateNewDataSet(sqlPridanexProfile);
                    isNewProfile = true;
                }
                else
                {
                    // An Id above zero must match a stored row; otherwise nothing is written and
                    // false is returned, because the UPDATE in SaveExistingDataSet would match no
                    // row.
                    var existingProfile = SqlPridanexProfile.GetProfileById(sqlPridanexProfile.Id);
                    if(existingProfile == null)
                    {
                        _logger.Warn("Try to save a not existing profile with id>0. sqlPridanexProfile=" + sqlPridanexProfile);
                        return false;
                    }
                    _logger.Debug("Try to save existing object dataset for " + sqlPridanexProfile);
                    SaveExistingDataSet(sqlPridanexProfile);
                }

                // The four heater configs are handled alike. For a new profile each Id is reset to
                // 0, so SaveData inserts a new row instead of updating the row the old Id points
                // to; Profile is then set to this profile. The results of these saves are not
                // checked.
                var sqlHc1 = sqlPridanexProfile.HeatertConfig1 as ISqlPridanexHeaterConfig;
                if (sqlHc1 != null)
                {
                    if (isNewProfile)
                    {
                        sqlHc1.Id = 0;
                    }
                    sqlHc1.Profile = sqlPridanexProfile;
                    SaveData(sqlHc1);
                }
                var sqlHc2 = sqlPridanexProfile.HeatertConfig2 as ISqlPridanexHeaterConfig;
                if (sqlHc2 != null)
                {
                    if (isNewProfile)
                    {
                        sqlHc2.Id = 0;
                    }
                    sqlHc2.Profile = sqlPridanexProfile;
                    SaveData(sqlHc2);
                }
                var sqlHc3 = sqlPridanexProfile.HeatertConfig3 as ISqlPridanexHeaterConfig;
                if (sqlHc3 != null)
                {
                    if (isNewProfile)
                    {
                        sqlHc3.Id = 0;
                    }
                    sqlHc3.Profile = sqlPridanexProfile;
                    SaveData(sqlHc3);
                }
                var sqlHc4 = sqlPridanexProfile.HeatertConfig4 as ISqlPridanexHeaterConfig;
                if (sqlHc4 != null)
                {
                    if (isNewProfile)
                    {
                        sqlHc4.Id = 0;
                    }
                    sqlHc4.Profile = sqlPridanexProfile;
                    SaveData(sqlHc4);
                }

                // For a new profile, placer data whose Id is above zero and differs from the
                // profile's Id is reset and relinked, so CreateNewDataSet inserts it under the
                // profile's key. Example: placer data with Id 7, saved with a new profile that
                // received Id 12, is reset to 0 and inserted as 12. Placer data with Id 0 keeps
                // whatever Profile it already has.
                if (sqlPridanexProfile.PlacerData != null)
                {
                    if (isNewProfile)
                    {
                        var placerData = sqlPridanexProfile.PlacerData as ISqlPridanexPlacerData;
                        if (placerData != null && (placerData.Id > 0 && placerData.Id != sqlPridanexProfile.Id))
                        {
                            placerData.Id = 0;
                            placerData.Profile = sqlPridanexProfile;
                        }
                    }
                    SaveData(sqlPridanexProfile.PlacerData);
                }

                saveResult = true;
            }
            // The user cache is cleared after every successful profile save, so AllPridanexUsers
            // loads again on its next read.
            if (saveResult)
            {
                _allPridanexUsersCache.Clear();
            }
            return saveResult;
        }

        /// <summary>
        /// Archives keep a snapshot of their profile: when Profile is not yet an archive profile,
        /// it is wrapped in a new SqlPridanexArchiveProfile, saved first, and the archive then
        /// points to that copy. If that save fails, the error is logged and the archive is still
        /// written with its original Profile.
        /// </summary>
        public bool SaveData(IPridanexArchive pridanexArchive)
        {
            var saveResult = false;
            if (pridanexArchive == null)
            {
                _logger.Error("Parameter pridanexArchive was null.");
                return false;
            }

            if (!pridanexArchive.HasValidData)
            {
                _logger.Error("Parameter pridanexArchive has no valid data.");
                return false;
            }
            var sqlPridanexArchive = pridanexArchive as ISqlPridanexArchive;
            if (sqlPridanexArchive != null)
            {
                if (!(sqlPridanexArchive.Profile is ISqlPridanexArchiveProfile))
                {
                    IPridanexArchiveProfile archiveProfile = new SqlPridanexArchiveProfile(sqlPridanexArchive.Profile);
                    if (SaveData(archiveProfile))
                    {
                        _logger.Debug("New archive-profile created.");
                        sqlPridanexArchive.Profile = archiveProfile;
                    }
                    else
                    {
                        _logger.Error("Could not save new archive profile! " + archiveProfile);
                    }
                }
                if (sqlPridanexArchive.Id <= 0)
                {
                    _logger.Debug("Try to create new object dataset for " + sqlPridanexArchive);
                    CreateNewDataSet(sqlPridanexArchive);
                }
                else
                {
                    _logger.Debug("Try to save existing object dataset for " + sqlPridanexArchive);
                    SaveExistingDataSet(sqlPridanexArchive);
                }
                // Clearing _allArchives makes the next AllPridanexArchives read include this
                // archive.
                saveResult = true;
                _allArchives.Clear();
            }
            return saveResult;
        }

        /// <summary>
        /// Same checks and insert-or-update choice as documents; no cache is touched.
        /// </summary>
        public bool SaveData(IPridanexSettings pridanexSettings)
        {
            var saveResult = false;
            if (pridanexSettings == null)
            {
                _logger.Error("Parameter pridanexSettings was null.");
                return false;
            }

            if (!pridanexSettings.HasValidData)
            {
                _logger.Error("Parameter pridanexSettings has no valid data.");
                return false;
            }

            var sqlPridanexSettings = pridanexSettings as ISqlPridanexSettings;
            if (sqlPridanexSettings != null)
            {
                if (sqlPridanexSettings.Id <= 0)
                {
                    _logger.Debug("Try to create new settings dataset for " + sqlPridanexSettings);
                    CreateNewDataSet(sqlPridanexSettings);
                }
                else
                {
                    _logger.Debug("Try to save existing settings dataset for " + sqlPridanexSettings);
                    SaveExistingDataSet(sqlPridanexSettings);
                }
                saveResult = true;
            }
            return saveResult;
        }

        /// <summary>
        /// Calibrations can only be inserted: an object with Id above zero raises
        /// NotImplementedException instead of returning false, so callers must pass only new
        /// calibrations.
        /// </summary>
        public bool SaveData(IPridanexCalibration pridanexCalibration)
        {
            var saveResult = false;
            if (pridanexCalibration == null)
            {
                _logger.Error("Parameter pridanexCalibration was null.");
                return false;
            }

            if (!pridanexCalibration.HasValidData)
            {
                _logger.Error("Parameter pridanexCalibration has no valid data.");
                return false;
            }

            var sqlPridanexCalibration = pridanexCalibration as ISqlPridanexCalibration;
            if (sqlPridanexCalibration != null)
            {
                if (sqlPridanexCalibration.Id <= 0)
                {
                    _logger.Debug("Try to create new settings dataset for " + sqlPridanexCalibration);
                    CreateNewDataSet(sqlPridanexCalibration);
                }
                else
                {
                    throw new NotImplementedException(
                        "For existing calibration dataset there no implementation to save changes yet!");
                }
                saveResult = true;
            }
            return saveResult;
        }

        #endregion

        #region DELETE_DATA

        public bool Delete(IPridanexUser pridanexUser)
        {
            var deleteResult = false;
            var sqlPridanexUser = pridanexUser as ISqlPridanexUser;
            if (sqlPridanexUser != null)
            {
                using (IDbConnection conn = Connection)
                {
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand("DELETE FROM T_PRO_User WHERE C000=@Id", conn))
                    {
                        sqlPridanexUser.SetAllCommandParameter(cmd);
                        deleteResult = cmd.ExecuteNonQuery() > 0;
                    }
                    conn.Close();
                }
            }
            if (deleteResult)
            {
                _allPridanexUsersCache.Clear();
            }
            return deleteResult;
        }

        /// <summary>
        /// True only when a row with the document's Id was removed; a document that isn't an
        /// ISqlPridanexDocument gives false without touching the database.
        /// </summary>
        public bool Delete(IPridanexDocument pridanexDocument)
        {
            var deleteResult = false;
            var sqlPridanexDocument = pridanexDocument as ISqlPridanexDocument;
            if (sqlPridanexDocument != null)
            {
                using (IDbConnection conn = Connection)
                {
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand("DELETE FROM T_PRO_Documents WHERE C000=@Id", conn))
                    {
                        sqlPridanexDocument.SetAllCommandParameter(cmd);
                        deleteResult = cmd.ExecuteNonQuery() > 0;
                    }
                    conn.Close();
                }
            }
            return deleteResult;
        }

        /// <summary>
        /// Deletes the profile row first, then its heater configs, placer data and profile tree
        /// nodes, each step only while every earlier one succeeded. If no profile row matched, the
        /// result is false and no dependent is deleted. Write-protected profiles return false;
        /// exceptions are logged and rethrown.
        /// </summary>
        public bool Delete(IPridanexProfile pridanexProfile)
        {
            var deleteResult = false;
            var sqlPridanexProfile = pridanexProfile as ISqlPridanexProfile;
            if (sqlPridanexProfile != null)
            {
                if (sqlPridanexProfile.WriteProtected)
                {
                    _logger.Warn("Object is WriteProtected.");
                    return false;
                }

                try
                {
                    using (IDbConnection conn = Connection)
                    {
                        _logger.Debug("Try to connect ...");
                        conn.Open();
                        using (var cmd = DbFactory.GetNewCommand("DELETE FROM T_PRO_Profil WHERE C000=@Id", conn))
                        {
                            sqlPridanexProfile.SetAllCommandParameter(cmd);
                            _logger.Debug("Try to execute command:" + cmd.CommandText);
                            deleteResult = cmd.ExecuteNonQuery() > 0;
                        }
                        conn.Close();
                        _logger.Debug("Connection closed.");
                    }
                    if (deleteResult && pridanexProfile.HeatertConfig1 != null) deleteResult = Delete(pridanexProfile.HeatertConfig1);
                    if (deleteResult && pridanexProfile.HeatertConfig2 != null) deleteResult = Delete(pridanexProfile.HeatertConfig2);
                    if (deleteResult && pridanexProfile.HeatertConfig3 != null) deleteResult = Delete(pridanexProfile.HeatertConfig3);
                    if (deleteResult && pridanexProfile.HeatertConfig4 != null) deleteResult = Delete(pridanexProfile.HeatertConfig4);
                    if (deleteResult && pridanexProfile.PlacerData != null) deleteResult = Delete(pridanexProfile.PlacerData);
                    // Tree nodes that point to this profile are loaded even after a failed step,
                    // but the loop stops before deleting any of them once deleteResult is false.
                    var nodes = SqlPridanexProfileTreeNode.LoadProfilTreeNodesByProfileId(sqlPridanexProfile.Id);
                    foreach (var node in nodes)
                    {
                        if (!deleteResult)
                        {
                            break;
                        }
                        deleteResult = Delete(node);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            _logger.Debug("result=" + deleteResult);
            return deleteResult;
        }

        /// <summary>
        /// Saves a tree node and then all its children, depth first. A child is saved only while
        /// every earlier save succeeded, because &amp;&amp; skips the call once result is false. A
        /// node that isn't an ISqlPridanexProfileTreeNode returns true.
        /// </summary>
        public bool SaveData(IPridanexProfileTreeNode profileTreeNode)
        {
            var result = true;
            if (profileTreeNode == null)
            {
                _logger.Error("Parameter profileTreeNode was null.");
                return false;
            }

            if (!profileTreeNode.HasValidData)
            {
                _logger.Error("Parameter profileTreeNode has no valid data.");
                return false;
            }

            var sqlPridanexProfileTreeNode = profileTreeNode as ISqlPridanexProfileTreeNode;
            if (sqlPridanexProfileTreeNode != null)
            {
                if (sqlPridanexProfileTreeNode.Id <= 0)
                {
                    _logger.Debug("Try to create new dataset for " + sqlPridanexProfileTreeNode);
                    CreateNewDataSet(sqlPridanexProfileTreeNode);
                }
                else
                {
                    _logger.Debug("Try to save existing dataset for " + sqlPridanexProfileTreeNode);
                    SaveExistingDataSet(sqlPridanexProfileTreeNode);
                }
                _logger.Debug("Call rekursiv for child nodes. Count=" + sqlPridanexProfileTreeNode.ChildNodes.Count);
                foreach (var childNode in sqlPridanexProfileTreeNode.ChildNodes)
                {
                    // Set again even when it is the same node: a copied child took its parent's
                    // tree node id before the parent was saved.
                    childNode.Parent = sqlPridanexProfileTreeNode;
                    result = result && SaveData(childNode);
                }
                _logger.Debug("Rekursion done. result=" + result);
            }
            return result;
        }

        /// <summary>
        /// Deletes children before the node, depth first, and returns false at the first child that
        /// fails. For the node, the TreeNodes and ProfilTree deletes must each remove a row or
        /// false is returned; only container nodes have a TreeContainer row, so that count is
        /// ignored. Nodes that aren't ISql ones return true.
        /// </summary>
        public bool Delete(IPridanexProfileTreeNode profileTreeNode)
        {
            var sqlPridanexProfileTreeNode = profileTreeNode as ISqlPridanexProfileTreeNode;
            if (sqlPridanexProfileTreeNode != null)
            {
                _logger.Debug("Look for all child nodes. count=" + profileTreeNode.ChildNodes.Count);
                foreach (var childNode in profileTreeNode.ChildNodes)
                {
                    if (!Delete(childNode))
                    {
                        _logger.Error("Rekursion stopped.");
                        return false;
                    }
                }

                try
                {
                    using (IDbConnection conn = Connection)
                    {
                        _logger.Debug("Try to open connection.");
                        conn.Open();
                        #region Delete TreeNode
                        // Each of the three statements gets its @Id from its own
                        // SetAllCommandParameterFor... method, so each table must be paired with
                        // the matching parameter method, as the create and update paths also do.
                        using (var cmd = DbFactory.GetNewCommand("DELETE FROM T_PRO_TreeNodes WHERE C000=@Id", conn))
                        {
                            sqlPridanexProfileTreeNode.SetAllCommandParameterForTreeNode(cmd);
                            _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                            var tempResult = (cmd.ExecuteNonQuery() > 0);
                            if (!tempResult)
                            {
                                _logger.Error("Could not delete Tree-Node from ProfileTreeNode " + sqlPridanexProfileTreeNode);
                                return false;
                            }
                        }
                        #endregion
                        #region Delete ProfilTree
                        using (var cmd = DbFactory.GetNewCommand("DELETE FROM T_PRO_ProfilTree WHERE C000=@Id", conn))
                        {
                            sqlPridanexProfileTreeNode.SetAllCommandParameterForProfilTree(cmd);
                            _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                            var tempResult = (cmd.ExecuteNonQuery() > 0);
                            if (!tempResult)
                            {
                                _logger.Error("Could not delete Profil-Tree from ProfileTreeNode " + sqlPridanexProfileTreeNode);
                                return false;
                            }
                        }
                        #endregion
                        #region Delete TreeContainer
                        using (var cmd = DbFactory.GetNewCommand("DELETE FROM T_PRO_TreeContainer WHERE C000=@Id", conn))
                        {
                            sqlPridanexProfileTreeNode.SetAllCommandParameterForTreeContainer(cmd);
                            _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                            cmd.ExecuteNonQuery(); // not interested if found or not.
                        }
                        #endregion
                        conn.Close();
                        _logger.Debug("Connection closed.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Archive profiles are insert-only: an Id above zero logs an error and returns false.
        /// After the insert, each of the four heater configs is saved only when it is an
        /// IPridanexArchiveHeaterConfig; others are skipped, and the results of these saves are not
        /// checked.
        /// </summary>
        public bool SaveData(IPridanexArchiveProfile pridanexArchiveProfile)
        {
            var saveResult = false;
            if (pridanexArchiveProfile == null)
            {
                _logger.Error("Parameter pridanexArchiveProfile was null.");
                return false;
            }

            if (!pridanexArchiveProfile.HasValidData)
            {
                _logger.Error("Parameter pridanexArchiveProfile has no valid data.");
                return false;
            }

            var sqlPridanexProfile = pridanexArchiveProfile as ISqlPridanexArchiveProfile;
            if (sqlPridanexProfile != null)
            {
                if (sqlPridanexProfile.Id <= 0)
                {
                    _logger.Debug("Try to create new object dataset for " + sqlPridanexProfile);
                    CreateNewDataSet(sqlPridanexProfile);
                }
                else
                {
                    _logger.Error("To change Archive-Profil is not implemented!");
                    return false;
                }

                if (sqlPridanexProfile.HeatertConfig1 is IPridanexArchiveHeaterConfig)
                {
                    SaveData(sqlPridanexProfile.HeatertConfig1 as IPridanexArchiveHeaterConfig);
                }
                if (sqlPridanexProfile.HeatertConfig2 is IPridanexArchiveHeaterConfig)
                {
                    SaveData(sqlPridanexProfile.HeatertConfig2 as IPridanexArchiveHeaterConfig);
                }
                if (sqlPridanexProfile.HeatertConfig3 is IPridanexArchiveHeaterConfig)
                {
                    SaveData(sqlPridanexProfile.HeatertConfig3 as IPridanexArchiveHeaterConfig);
                }
                if (sqlPridanexProfile.HeatertConfig4 is IPridanexArchiveHeaterConfig)
                {
                    SaveData(sqlPridanexProfile.HeatertConfig4 as IPridanexArchiveHeaterConfig);
                }

                saveResult = true;
            }
            return saveResult;
        }

        /// <summary>
        /// Null, write-protected or invalid configs return false before any database access;
        /// otherwise the config is inserted or updated by Id, and the user cache is cleared on
        /// success.
        /// </summary>
        public bool SaveData(IPridanexHeaterConfig pridanexHeaterConfig)
        {
            bool saveResult = false;
            if (pridanexHeaterConfig == null)
            {
                _logger.Error("Parameter pridanexHeaterConfig was null.");
                return false;
            }

            if (pridanexHeaterConfig.WriteProtected)
            {
                _logger.Warn("Object is WriteProtected.");
                return false;
            }

            if (!pridanexHeaterConfig.HasValidData)
            {
                _logger.Error("Parameter pridanexHeaterConfig has no valid data.");
                return false;
            }
            var sqlHeaterConfig = pridanexHeaterConfig as ISqlPridanexHeaterConfig;
            if (sqlHeaterConfig != null)
            {
                if (sqlHeaterConfig.Id <= 0)
                {
                    _logger.Debug("Try to create new object dataset for " + sqlHeaterConfig);
                    CreateNewDataSet(sqlHeaterConfig);
                }
                else
                {
                    _logger.Debug("Try to save existing object dataset for " + sqlHeaterConfig);
                    SaveExistingDataSet(sqlHeaterConfig);
                }
                saveResult = true;
            }
            if (saveResult)
            {
                _allPridanexUsersCache.Clear();
            }
            return saveResult;
        }
        
        /// <summary>
        /// Insert-only like archive profiles: an Id above zero logs an error and returns false, and
        /// nothing is written.
        /// </summary>
        public bool SaveData(IPridanexArchiveHeaterConfig pridanexArchiveHeaterConfig)
        {
            var saveResult = false;
            if (pridanexArchiveHeaterConfig == null)
            {
                _logger.Error("Parameter pridanexArchiveHeaterConfig was null.");
                return false;
            }

            if (!pridanexArchiveHeaterConfig.HasValidData)
            {
                _logger.Error("Parameter pridanexArchiveHeaterConfig has no valid data.");
                return false;
            }

            var sqlArchiveHeaterConfig = pridanexArchiveHeaterConfig as ISqlPridanexArchiveHeaterConfig;
            if (sqlArchiveHeaterConfig != null)
            {
                if (sqlArchiveHeaterConfig.Id <= 0)
                {
                    _logger.Debug("Try to create new object dataset for " + sqlArchiveHeaterConfig);
                    CreateNewDataSet(sqlArchiveHeaterConfig);
                }
                else
                {
                    _logger.Error("To change Archive-HeaterConfig is not implemented!");
                    return false;
                }
                saveResult = true;
            }
            return saveResult;
        }

        /// <summary>
        /// Same checks and insert-or-update choice as heater configs; on insert, CreateNewDataSet
        /// keys the row to its profile when Profile is an ISqlPridanexProfile.
        /// </summary>
        public bool SaveData(IPridanexPlacerData pridanexPlacerData)
        {
            var saveResult = false;
            if (pridanexPlacerData == null)
            {
                _logger.Error("Parameter pridanexPlacerData was null.");
                return false;
            }

            if (pridanexPlacerData.WriteProtected)
            {
                _logger.Warn("Object is WriteProtected.");
                return false;
            }

            if (!pridanexPlacerData.HasValidData)
            {
                _logger.Error("Parameter pridanexPlacerData has no valid data.");
                return false;
            }

            var sqlPlacerData = pridanexPlacerData as ISqlPridanexPlacerData;
            if (sqlPlacerData != null)
            {
                if (sqlPlacerData.Id <= 0)
                {
                    _logger.Debug("Try to create new object dataset for " + sqlPlacerData);
                    CreateNewDataSet(sqlPlacerData);
                }
                else
                {
                    _logger.Debug("Try to save existing object dataset for " + sqlPlacerData);
                    SaveExistingDataSet(sqlPlacerData);
                }
                saveResult = true;
            }
            if (saveResult)
            {
                _allPridanexUsersCache.Clear();
            }
            return saveResult;
        }

        /// <summary>
        /// Write-protected configs are kept and false is returned; otherwise the result is true
        /// only when a row with the config's Id was removed. Delete for a profile continues to the
        /// next dependent only on true.
        /// </summary>
        public bool Delete(IPridanexHeaterConfig pridanexHeaterConfig)
        {
            var deleteResult = false;
            var sqlPridanexHeaterConfig = pridanexHeaterConfig as ISqlPridanexHeaterConfig;
            if (sqlPridanexHeaterConfig != null)
            {
                if (sqlPridanexHeaterConfig.WriteProtected)
                {
                    _logger.Warn("Object is WriteProtected.");
                    return false;
                }

                try
                {
                    using (IDbConnection conn = Connection)
                    {
                        _logger.Debug("Try to connect ...");
                        conn.Open();
                        using (var cmd = DbFactory.GetNewCommand("DELETE FROM T_PRO_HeaterConfig WHERE C000=@Id", conn))
                        {
                            sqlPridanexHeaterConfig.SetAllCommandParameter(cmd);
                            _logger.Debug("Try to execute command:" + cmd.CommandText);
                            deleteResult = cmd.ExecuteNonQuery() > 0;
                        }
                        conn.Close();
                        _logger.Debug("Connection closed.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            _logger.Debug("result=" + deleteResult);
            return deleteResult;
        }

        /// <summary>
        /// Same rules as the heater config delete, applied to T_PRO_PlacerPosition; Delete for a
        /// profile continues with its tree nodes only when this returns true.
        /// </summary>
        public bool Delete(IPridanexPlacerData pridanexPlacerData)
        {
            var deleteResult = false;
            var sqlPridanexPlacerData = pridanexPlacerData as ISqlPridanexPlacerData;
            if (sqlPridanexPlacerData != null)
            {
                if (sqlPridanexPlacerData.WriteProtected)
                {
                    _logger.Warn("Object is WriteProtected.");
                    return false;
                }

                try
                {
                    using (IDbConnection conn = Connection)
                    {
                        _logger.Debug("Try to connect ...");
                        conn.Open();
                        using (var cmd = DbFactory.GetNewCommand("DELETE FROM T_PRO_PlacerPosition WHERE C000=@Id", conn))
                        {
                            sqlPridanexPlacerData.SetAllCommandParameter(cmd);
                            _logger.Debug("Try to execute command:" + cmd.CommandText);
                            deleteResult = cmd.ExecuteNonQuery() > 0;
                        }
                        conn.Close();
                        _logger.Debug("Connection closed.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            _logger.Debug("result=" + deleteResult);
            return deleteResult;
        }

        #endregion

        #endregion

        #region DB-RELATED/MANAGE

        /// <summary>
        /// Reads the highest stored version on a freshly created connection. -1 comes back from the
        /// ISNULL default for an empty table and also stays when no row is read. Exceptions are
        /// logged and rethrown, so DatabaseVersion and Init see them.
        /// </summary>
        private static int GetDatabaseVersion()
        {
            var result = -1; // invalid database version
            try
            {
                using (IDbConnection conn = Connection)
                {
                    // The connection was just created through Connection; the check calls Open
                    // only when it isn't already open.
                    if (conn.State != ConnectionState.Open)
                    {
                        _logger.Debug("Try to open connection.");
                        conn.Open();
                    }
                    using (var cmd = DbFactory.GetNewCommand(SELECT_VERSION_STATEMENT, conn))
                    {
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        IDataReader reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            _logger.Debug("Try to get data from reader.");
                            // The Version column arrives as the int from C001 or the -1 literal;
                            // Convert.ToInt32 accepts both.
                            result = Convert.ToInt32(reader["Version"]);
                        }
                        else
                        {
                            _logger.Debug("Entry in Table Version found.");
                        }
                        reader.Close();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Runs one statement and reports success as a boolean; exceptions are logged and give
        /// false instead of propagating. With useTransaction the first call opens a connection and
        /// begins a Serializable transaction kept in _transaction, later calls reuse its
        /// connection, and it stays open until CommitTransaction or RollBackTransaction. Without it
        /// each call opens and closes its own connection.
        /// </summary>
        public bool ExecuteSqlCommand(string command, bool useTransaction)
        {
            try
            {
                #region Get Transaction or Connection

                IDbConnection conn;
                if (useTransaction)
                {
                    if (_transaction == null)
                    {
                        conn = Connection;
                        _logger.Debug("Try to open connection.");
                        conn.Open();
                        _logger.Debug("Get a new Transaction Object!");
                        _transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                    }
                    else
                    {
                        conn = _transaction.Connection;
                    }
                }
                else
                {
                    conn = Connection;
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                }

                #endregion

                using (var cmd = DbFactory.GetNewCommand(command, conn))
                {
                    if (useTransaction)
                    {
                        // The command has to carry the pending transaction to run inside it;
                        // SqlClient refuses a command on a connection with a pending transaction
                        // when the command lacks it.
                        cmd.Transaction = _transaction;
                    }
                    _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                    cmd.ExecuteNonQuery();
                }
                // The transactional connection is left open here, because closing it would end the
                // transaction before CommitTransaction runs.
                if (!useTransaction)
                {
                    _logger.Debug("Try to Close Connection.");
                    conn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a connection through Connection and opens it when it isn't open; the using block
        /// disposes it when the method returns.
        /// </summary>
        public static void OpenConnection()
        {
            using (IDbConnection conn = Connection)
            {
                if (conn.State != ConnectionState.Open)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                }
            }
        }

        public static void CloseConnection()
        {
            using (IDbConnection conn = Connection)
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
        }

        /// <summary>
        /// Commits the transaction begun by ExecuteSqlCommand, disposes it through the using block,
        /// and clears _transaction so the next transactional command begins a new one. With no
        /// pending transaction nothing happens.
        /// </summary>
        public void CommitTransaction()
        {
            if (_transaction != null)
            {
                using (_transaction)
                {
                    _logger.Debug("Try to Commit!");
                    _transaction.Commit();
                    // Committing leaves the connection that ExecuteSqlCommand kept open, so it is
                    // closed here when still open.
                    if (_transaction.Connection != null && _transaction.Connection.State == ConnectionState.Open)
                    {
                        _transaction.Connection.Close();
                        _logger.Debug("Connection closed.");
                    }
                }
                _transaction = null;
            }
        }

        /// <summary>
        /// Rolls back the pending transaction and clears _transaction; without a pending
        /// transaction the call only leaves _transaction null.
        /// </summary>
        public void RollBackTransaction()
        {
            if (_transaction != null)
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    _logger.Debug("Try to Rollback!");
                    _transaction.Rollback();
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
                _transaction = null;
            }
            _transaction = null;
        }

        /// <summary>
        /// Builds a SQL Server connection string from its parts, writing the bool through its
        /// ToString as True or False, and logs only a copy without password keys. Example: srv,
        /// Main, u, p and false give "Data Source=srv;Initial Catalog=Main;User
        /// id=u;Password=p;Integrated Security=False".
        /// </summary>
        public static string CreateConnectionString(string server, string database, string user, string password,
                                                    bool trusted)
        {
            string connectionString = string.Format("Data Source={0};Initial Catalog={1};User id={2};Password={3};Integrated Security={4}",
                                           server, database, user, password, trusted);
            _logger.Debug("result=" + RemovePassword(connectionString));
            return connectionString;
        }

        /// <summary>
        /// Opens and closes a connection with the given string, not the stored one. Returns true
        /// when the state after Open is Open; failures to connect are logged and rethrown, so
        /// callers must catch them rather than expect false.
        /// </summary>
        public static bool TryToConnect(string connectionString)
        {
            bool result;
            try
            {
                using (IDbConnection conn = DbFactory.GetNewConnection(connectionString))
                {
                    conn.Open();
                    result = (conn.State == ConnectionState.Open);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Stores the string in the user-scoped setting DataBaseConnectionForUser, which Connection
        /// prefers over the default string from then on. Always returns true; with debug logging on
        /// it also logs the path of the per-user configuration file.
        /// </summary>
        public static bool SaveConnectionString(string connectionString)
        {
            Properties.Settings.Default.DataBaseConnectionForUser = connectionString;
            Properties.Settings.Default.Save();
            if (_logger.IsDebugEnabled)
            {
                var userConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                _logger.Debug("Saved in '" + userConfig.FilePath + "'");
            }
            return true;
        }

        /// <summary>
        /// Creates a database with one data file and one log file in databaseFolder through a
        /// connection opened with the given string. Returns true or throws after logging; an open
        /// connection is closed in finally whether or not the statement ran.
        /// </summary>
        public static bool CreateNewSqlDatabase(string connectionString, string databaseFolder, string databaseName)
        {
            IDbConnection conn = null;

            // FileInfo.Name keeps only the last path segment, so a databaseName with directory
            // parts still places both files directly in databaseFolder. Example: folder D:\Data
            // and name Shop give D:\Data\Shop.mdf and D:\Data\Shop.ldf.
            var mdfFile = new FileInfo(databaseName + ".mdf");
            var ldfFile = new FileInfo(databaseName + ".ldf");
            string mdfFull = Path.Combine(databaseFolder, mdfFile.Name);
            string ldfFull = Path.Combine(databaseFolder, ldfFile.Name);

            // CREATE DATABASE takes literal names here, not parameters, so the database and
            // logical file names are bracket-quoted by QuoteIdentifier and the file paths have
            // single quotes doubled. Data starts at 5MB with a 100MB cap, the log at 2MB with a
            // 10MB cap, both growing by 10%.
            string createStatement =
                "CREATE DATABASE "
                + QuoteIdentifier(databaseName) + " ON PRIMARY "
                + "(NAME = " + QuoteIdentifier(databaseName + "_Data") + ", FILENAME = '" + mdfFull.Replace("'", "''") + "', SIZE = 5MB, "
                + "MAXSIZE = 100MB, FILEGROWTH = 10%) LOG ON "
                + "(NAME = " + QuoteIdentifier(databaseName + "_Log") + ", FILENAME = '" + ldfFull.Replace("'", "''") + "', "
                + "SIZE = 2MB, MAXSIZE = 10MB, FILEGROWTH = 10%)";
            try
            {
                conn = DbFactory.GetNewConnection(connectionString);
                conn.Open();
                var sqlCommand = DbFactory.GetNewCommand(createStatement, conn);
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps a name in brackets and doubles every closing bracket inside it, so "a]b" becomes
        /// "[a]]b]"; null becomes "[]".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Null becomes DBNull.Value, since ADO.NET sends DBNull, not null, to the database as SQL
        /// NULL.
        /// </summary>
        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Parses the string with DbConnectionStringBuilder and drops the Password and Pwd keys
        /// before it is logged. A string the builder can't parse raises ArgumentException and is
        /// logged as "&lt;invalid&gt;", so the raw text doesn't reach the log.
        /// </summary>
        private static string RemovePassword(string connectionString)
        {
            try
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                builder.Remove("Password");
                builder.Remove("Pwd");
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return "<invalid>";
            }
        }

        private static void CreateNewTableIfNotExists(string creationString, string tableName)
        {
            creationString = "IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = object_id(@tableName" +
                             @") AND OBJECTPROPERTY(id, N'IsUserTable') = 1) " + creationString;
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand(creationString, conn))
                    {
                        AddParameter(cmd, "@tableName", tableName);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the table's column names from sys.columns; for a table that doesn't exist
        /// OBJECT_ID yields NULL, no row matches, and the list comes back empty.
        /// </summary>
        private static List<string> GetExistingColumnList(string tableName)
        {
            var result = new List<string>();
            string getStatement = "SELECT name FROM sys.columns WHERE (object_id = OBJECT_ID(@tableName)) ";
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand(getStatement, conn))
                    {
                        AddParameter(cmd, "@tableName", tableName);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        IDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            result.Add(reader[0].ToString());
                        }
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message, ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Runs the ALTER statement an entity class built; a null, empty or whitespace statement
        /// returns at once without opening a connection.
        /// </summary>
        private static void CreateMissingColumns(string alterTableString)
        {
            if (string.IsNullOrWhiteSpace(alterTableString)) return;
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand(alterTableString, conn))
                    {
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Looks the index name up in sysindexes and creates the index on one column only when
        /// nothing is found: ExecuteScalar returns null, Convert.ToString makes that an empty
        /// string, and indexExists stays false. Both steps share one connection. DDL identifiers
        /// can't be parameters, so the names are concatenated; callers pass the constants of this
        /// class and the entity classes.
        /// </summary>
        private static void CreateIndexIfNotExist(string indexName, string tableName, string columnName)
        {
            var indexExists = false;
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand(
                        "SELECT name FROM sysindexes WHERE name = @indexName", conn))
                    {
                        AddParameter(cmd, "@indexName", indexName);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        object result = cmd.ExecuteScalar();
                        if (result != DBNull.Value)
                        {
                            string resultString = Convert.ToString(result);
                            if (!string.IsNullOrEmpty(resultString))
                            {
                                indexExists = true;
                            }
                        }
                    }
                    if (!indexExists)
                    {
                        using (var cmd =
                            DbFactory.GetNewCommand(
                                "CREATE INDEX " + indexName + " on " + tableName + " (" +
                                columnName + ")", conn))
                        {
                            _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads SERVERPROPERTY('productversion') as text and returns "&lt;unknown&gt;" when it is
        /// NULL or empty; CreateSequenceIfNotExist compares only its leading characters.
        /// </summary>
        private static string GetMsSqlVersionNumber()
        {
            var result = "<unknown>";
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand(
                        "SELECT SERVERPROPERTY('productversion') AS MsSqlDbVersion", conn))
                    {
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        object queryResult = cmd.ExecuteScalar();
                        if (queryResult != DBNull.Value)
                        {
                            string resultString = Convert.ToString(queryResult);
                            if (!string.IsNullOrEmpty(resultString))
                            {
                                result = resultString;
                            }
                        }
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message, ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Ensures new keys for one entity type come from a counter that starts above its existing
        /// keys, and records in _useDbSequenceByTable which mechanism HandleNextIdFromSequence must
        /// use. When the server version starts with "10." the counter is a row in
        /// PridanexSequences, otherwise a database SEQUENCE. maxIdStatement must return the current
        /// highest key in its first column.
        /// </summary>
        private void CreateSequenceIfNotExist(string sequenceName, string maxIdStatement)
        {
            var sequenceExists = false;
            if (GetMsSqlVersionNumber().StartsWith("10.", StringComparison.Ordinal))
            {
                // The counter table is created only on this branch and, like all tables here, only
                // when missing.
                CreateNewTableIfNotExists(
                    @"CREATE TABLE PridanexSequences (SequenceName varchar(255) NOT NULL, NextId bigint NOT NULL)",
                    "PridanexSequences");
                try
                {
                    using (IDbConnection conn = Connection)
                    {
                        _logger.Debug("Try to open connection.");
                        conn.Open();
                        var sequenceMissing = false;
                        using (var cmd = DbFactory.GetNewCommand(
                            "SELECT SequenceName FROM PridanexSequences WHERE SequenceName=@sequenceName", conn))
                        {
                            AddParameter(cmd, "@sequenceName", sequenceName);
                            _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                            // ExecuteScalar returns null when no row has this name;
                            // Convert.ToString turns that into an empty string, which marks the
                            // counter as missing. An existing row yields its name and the counter
                            // stays as it is.
                            object result = cmd.ExecuteScalar();
                            if (result != DBNull.Value)
                            {
                                string resultString = Convert.ToString(result);
                                if (string.IsNullOrEmpty(resultString))
                                {
                                    sequenceMissing = true;
                                }
                            }
                        }
                        if (sequenceMissing)
                        {
                            long maxId = 1;
                            using (var cmd = DbFactory.GetNewCommand(maxIdStatement, conn))
                            {
                                _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                                IDataReader reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    // The statements passed in wrap MAX in ISNULL(...,0), so an
                                    // empty table gives 0 and a first key of 1. Example: highest
                                    // key 41 stores 42 as the first key to hand out.
                                    maxId = reader[0] != null ? (reader.GetInt64(0) + 1) : 1;
                                    _logger.Debug("MaxId set to " + maxId);
                                }
                                reader.Close();
                            }
                            using (
                                var cmd =
                                    DbFactory.GetNewCommand("INSERT INTO PridanexSequences (SequenceName, NextId) VALUES (@sequenceName, @nextId)", conn))
                            {
                                AddParameter(cmd, "@sequenceName", sequenceName);
                                AddParameter(cmd, "@nextId", maxId);
                                _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        conn.Close();
                        _logger.Debug("Connection closed.");
                        // Set even when the row already existed, so every Init against such a
                        // server routes new keys through the table.
                        _useDbSequenceByTable = true;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex.Message, ex);
                    throw;
                }
                return;
            }
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    // SELECT * yields the first column of the first matching sequence row; no
                    // match gives null, an empty string and sequenceExists false.
                    using (var cmd = DbFactory.GetNewCommand(
                        "SELECT * FROM sys.sequences WHERE name = @sequenceName",
                        conn))
                    {
                        AddParameter(cmd, "@sequenceName", sequenceName);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        object result = cmd.ExecuteScalar();
                        if (result != DBNull.Value)
                        {
                            string resultString = Convert.ToString(result);
                            if (!string.IsNullOrEmpty(resultString))
                            {
                                sequenceExists = true;
                            }
                        }
                    }
                    if (!sequenceExists)
                    {
                        long maxId = 1;
                        using (var cmd = DbFactory.GetNewCommand(maxIdStatement, conn))
                        {
                            _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                            IDataReader reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                maxId = reader[0] != null ? (reader.GetInt64(0) + 1) : 1;
                                _logger.Debug("MaxId set to " + maxId);
                            }
                            reader.Close();
                        }
                        // START WITH takes a literal, so maxId is concatenated as a number while
                        // the name is bracket-quoted; the sequence then hands out maxId, maxId+1
                        // and so on.
                        using (
                            var cmd = DbFactory.GetNewCommand("CREATE SEQUENCE " + QuoteIdentifier(sequenceName) +
                                                              " AS bigint START WITH " + maxId + " INCREMENT BY 1", conn
                                              ))
                        {
                            _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    conn.Close();
                    _logger.Debug("Connection closed.");
                    // Cleared on this branch, so HandleNextIdFromSequence runs nextIdStatement
                    // against the SEQUENCE.
                    _useDbSequenceByTable = false;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message, ex);
                throw;
            }
        }

        #endregion

        #region LOCAL_CONNECTION

        /// <summary>
        /// Builds a new, unopened connection on every read, preferring the string saved by
        /// SaveConnectionString and falling back to the default setting when that is null or empty.
        /// Each caller owns the returned connection and must dispose it.
        /// </summary>
        public static IDbConnection Connection
        {
            get
            {
                string connectionString = Properties.Settings.Default.DataBaseConnectionForUser;
                if (string.IsNullOrEmpty(connectionString))
                {
                    // Logged at error level on every read while no user string is saved, since
                    // each connection passes through this getter.
                    _logger.Error("No ConnectionString vor User found. Use Default connection string");
                    connectionString = Properties.Settings.Default.DataBaseConnection;
                }
                _logger.Debug("connectionString='" + RemovePassword(connectionString) + "'");
                return DbFactory.GetNewConnection(connectionString);
            }
        }

        /// <summary>
        /// Reloads the user by id, through its name, and deletes the profile tree stored for it;
        /// when no user or no tree is found there is nothing to delete and true is returned.
        /// SaveData for a user calls this when the object being saved has no ProfilTree.
        /// </summary>
        private bool DeleteProfileTreeNodeForUserId(long userId)
        {
            _logger.Debug("Try to find user by Id=" + userId);
            var pridanexUser = GetUserByName(SqlPridanexUser.GetUserNameById(userId));
            if (pridanexUser != null)
            {
                if (pridanexUser.ProfilTree != null)
                {
                    _logger.Debug("Try to Delete " + pridanexUser.ProfilTree);
                    return Delete(pridanexUser.ProfilTree);
                }
            }
            return true;
        }

        #endregion

        #region PRIVATE_METHODES_FOR_SAVING_DATA
        #region CREATE_NEW

        /// <summary>
        /// Reads the highest C000 in T_PRO_User and hands the reader, positioned on that row, to
        /// SetMaxIdPlusOne before the INSERT, both on one connection. The aggregate always returns
        /// one row; ISNULL turns an empty table's NULL into 0. Errors are logged and rethrown to
        /// SaveData.
        /// </summary>
        private static void CreateNewDataSet(ISqlPridanexUser sqlPridanexUser)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd =
                        DbFactory.GetNewCommand("SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_User",
                                                conn))
                    {
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        IDataReader reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            _logger.Debug("Try to SetMaxIdPlusOne from SqlReader.");
                            sqlPridanexUser.SetMaxIdPlusOne(reader);
                        }
                        else
                        {
                            _logger.Debug("Set User.Id to 1");
                            sqlPridanexUser.Id = 1;
                        }
                        reader.Close();
                    }

                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_User (C000,C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,C011,C012,C013) VALUES(@Id,@Name,@Password,@Description,@UserGroupId,@DateCreate,@AppName,@Blocked,@LogginCount,@DateLastLock,@LoggedIn,@ShowDocs,@Deprecated,@AutoArchiv)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexUser.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Same key scheme as users, applied to T_PRO_Settings: the highest C000 is read first,
        /// then the row is inserted with its code and all twelve values on the same connection.
        /// </summary>
        private static void CreateNewDataSet(ISqlPridanexSettings sqlPridanexSettings)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd =
                        DbFactory.GetNewCommand("SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_Settings",
                                                conn))
                    {
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        IDataReader reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            _logger.Debug("Try to SetMaxIdPlusOne from SqlReader.");
                            sqlPridanexSettings.SetMaxIdPlusOne(reader);
                        }
                        else
                        {
                            _logger.Debug("Set Id to 1");
                            sqlPridanexSettings.Id = 1;
                        }
                        reader.Close();
                    }

                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_Settings (C000,C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,C011,C012,C013) VALUES(@Id,@Code,@Value01,@Value02,@Value03,@Value04,@Value05,@Value06,@Value07,@Value08,@Value09,@Value10,@Value11,@Value12)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexSettings.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        private static void CreateNewDataSet(ISqlPridanexDocument sqlPridanexDocument)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd =
                        DbFactory.GetNewCommand("SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_Documents",
                                                conn))
                    {
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        IDataReader reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            _logger.Debug("Try to SetMaxIdPlusOne from SqlReader.");
                            sqlPridanexDocument.SetMaxIdPlusOne(reader);
                        }
                        else
                        {
                            _logger.Debug("Set Id to 1");
                            sqlPridanexDocument.Id = 1;
                        }
                        reader.Close();
                    }

                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_Documents (C000,GUID,C001,C002,C003,C004,C005) VALUES(@Id,@Guid,@DocTypeId,@DocName,@Description,@TimeStamp,@ByteStream)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexDocument.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike users and settings, profiles draw their key from HandleNextIdFromSequence, which
        /// follows the mechanism Init chose; the key is set on the object before the INSERT opens
        /// its own connection, so SaveData can link heater configs and placer data to it
        /// afterwards.
        /// </summary>
        private void CreateNewDataSet(ISqlPridanexProfile sqlPridanexProfile)
        {
            try
            {
                sqlPridanexProfile.Id = HandleNextIdFromSequence(
                    SqlPridanexProfile._getNextSequenceIdStatement,
                    SqlPridanexProfile._getNextSequenceIdFromTableStatement,
                    SqlPridanexProfile._incrementNextSequenceIdFromTableStatement);

                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_Profil (C000,GUID,C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,C011,C012,C013,C014,C015,C016,C017,C018,C019,C020,C021,C022,C024,C025,C026,C027,C028,C029,MaxTemperature,HeaterHeadId,ObjectLensId,PipetteId) VALUES(@Id,@Guid,@Name,@BoardName,@Component,@CalibrationValue,@Time1,@Time2,@Time3,@Time4,@TempInit,@Temp1,@Temp2,@Temp3,@TempLiquid,@OrientationResID,@Sensor,@AdapterResID,@HeadPos,@ProfilType,@ImageID,@DocID,@DeviceType,@Synchronisation,@PrintPosX,@PrintPosY,@Temp3Desolder,@TempPipette,@Time4Desolder,@Automation,@MaxTemperature,@HeaterHeadId,@ObjectLensId,@PipetteId)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexProfile.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        } 

        /// <summary>
        /// Draws the key through HandleNextIdFromSequence before inserting;
        /// ResetAllPridanexArchiveProfiles runs only after the INSERT succeeded, since an exception
        /// skips it.
        /// </summary>
        private void CreateNewDataSet(ISqlPridanexArchiveProfile sqlPridanexArchiveProfile)
        {
            try
            {
                sqlPridanexArchiveProfile.Id = HandleNextIdFromSequence(
                    SqlPridanexArchiveHeaterConfig._getNextSequenceIdStatement,
                    SqlPridanexArchiveProfile._getNextSequenceIdFromTableStatement,
                    SqlPridanexArchiveProfile._incrementNextSequenceIdFromTableStatement);
                
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO ArchiveProfile (Id,Guid,ProfileName,BoardName,ComponentName,CalibrationValue,Time1,Time2,Time3,Time4,TempInit,Temp1,Temp2,Temp3,TempLiquid,OrientationResID,Sensor,AdapterResID,HeadPos,ProfilType,ImageID,DocID,DeviceType,Synchronisation,PrintPosX,PrintPosY,Temp3Desolder,TempPipette,Time4Desolder,Automation,MaxTemperature, TargetPosX,TargetPosY,PlacerPosZ,PlaceMode,ScaleX,ScaleY,InvertTargetImageOperator,InvertComponentImageOperator,AutoPlace,ComponentFilter,SlowDownHeight,MaxForce ) VALUES(@Id,@Guid,@ProfileName,@BoardName,@ComponentName,@CalibrationValue,@Time1,@Time2,@Time3,@Time4,@TempInit,@Temp1,@Temp2,@Temp3,@TempLiquid,@OrientationResID,@Sensor,@AdapterResID,@HeadPos,@ProfilType,@ImageID,@DocID,@DeviceType,@Synchronisation,@PrintPosX,@PrintPosY,@Temp3Desolder,@TempPipette,@Time4Desolder,@Automation,@MaxTemperature, @TargetPosX,@TargetPosY,@PlacerPosZ,@PlaceMode,@ScaleX,@ScaleY,@InvertTargetImageOperator,@InvertComponentImageOperator,@AutoPlace,@ComponentFilter,@SlowDownHeight,@MaxForce)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexArchiveProfile.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                        SqlPridanexArchiveProfile.ResetAllPridanexArchiveProfiles();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        private void CreateNewDataSet(ISqlPridanexHeaterConfig sqlPridanexHeaterConfig)
        {
            try
            {
                sqlPridanexHeaterConfig.Id = HandleNextIdFromSequence(
                    SqlPridanexHeaterConfig.GetNextSequenceIdStatement,
                    SqlPridanexHeaterConfig.GetNextSequenceIdFromTableStatement,
                    SqlPridanexHeaterConfig.IncrementNextSequenceIdFromTableStatement);

                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_HeaterConfig (C000,C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,C011,C012,C013,IR2FanBalance,ContactOffset,BotHeater1Fixed,BotHeater2Fixed,BotHeater3Fixed,HotAirEnable,PipetteEnable) VALUES(@Id,@ProfileId,@Zone,@TopHeater1Enable,@TopHeater2Enable,@BotHeater1Enable,@BotHeater2Enable,@BotHeater3Enable,@BoostBotHeater1,@BoostBotHeater2,@BoostBotHeater3,@ControlMode,@FanSpeed,@Balance,@IR2FanBalance,@ContactOffset,@BotHeater1Fixed,@BotHeater2Fixed,@BotHeater3Fixed,@HotAirEnable,@PipetteEnable)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexHeaterConfig.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the next key. In table mode it reads the counter with nextIdFromTableStatement,
        /// then runs incrementIdFromTableStatement and warns when no row changed; both share one
        /// connection as separate statements. In sequence mode one nextIdStatement returns the
        /// value. A DBNull result gives 1 in either mode; exceptions are logged and rethrown.
        /// </summary>
        private long HandleNextIdFromSequence(string nextIdStatement, string nextIdFromTableStatement,
                                              string incrementIdFromTableStatement)
        {
            long newId;
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    if (_useDbSequenceByTable)
                    {
                        using (var cmd = DbFactory.GetNewCommand(nextIdFromTableStatement, conn))
                        {
                            _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                            object result = cmd.ExecuteScalar();
                            if (result != DBNull.Value)
                            {
                                newId = Convert.ToInt64(result);
                            }
                            else
                            {
                                _logger.Debug("Set Id to 1");
                                newId = 1;
                            }
                        }
                        using (var cmd = DbFactory.GetNewCommand(incrementIdFromTableStatement, conn))
                        {
                            _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                            int returnVal = cmd.ExecuteNonQuery();
                            if (returnVal <= 0)
                            {
                                _logger.Warn("Could not increment sequence in Table!");
                            }
                        }
                    }
                    else
                    {
                        using (var cmd = DbFactory.GetNewCommand(nextIdStatement, conn))
                        {
                            _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                            object result = cmd.ExecuteScalar();
                            if (result != DBNull.Value)
                            {
                                newId = Convert.ToInt64(result);
                            }
                            else
                            {
                                _logger.Debug("Set Id to 1");
                                newId = 1;
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
            return newId;
        }

        /// <summary>
        /// Same sequence-based key as heater configs, inserted into ArchiveHeaterConfig under its
        /// readable column names.
        /// </summary>
        private void CreateNewDataSet(ISqlPridanexArchiveHeaterConfig sqlPridanexArchiveHeaterConfig)
        {
            try
            {
                sqlPridanexArchiveHeaterConfig.Id = HandleNextIdFromSequence(
                    SqlPridanexArchiveHeaterConfig._getNextSequenceIdStatement,
                    SqlPridanexArchiveHeaterConfig._getNextSequenceIdFromTableStatement,
                    SqlPridanexArchiveHeaterConfig._incrementNextSequenceIdFromTableStatement);

                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO ArchiveHeaterConfig (Id,ProfileId,Zone,TopHeater1Enable,TopHeater2Enable,BotHeater1Enable,BotHeater2Enable,BotHeater3Enable,BoostBotHeater1,BoostBotHeater2,BoostBotHeater3,ControlMode,FanSpeed,Balance,IR2FanBalance,ContactOffset,BotHeater1Fixed,BotHeater2Fixed,BotHeater3Fixed,HotAirEnable,PipetteEnable) VALUES(@Id,@ProfileId,@Zone,@TopHeater1Enable,@TopHeater2Enable,@BotHeater1Enable,@BotHeater2Enable,@BotHeater3Enable,@BoostBotHeater1,@BoostBotHeater2,@BoostBotHeater3,@ControlMode,@FanSpeed,@Balance,@IR2FanBalance,@ContactOffset,@BotHeater1Fixed,@BotHeater2Fixed,@BotHeater3Fixed,@HotAirEnable,@PipetteEnable)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexArchiveHeaterConfig.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Placer data shares its key with its profile when Profile is an ISqlPridanexProfile, so
        /// both rows carry the same number. Otherwise a warning names the Profile's type, and the
        /// key comes from the placer sequence statement run directly; this static method doesn't
        /// read _useDbSequenceByTable.
        /// </summary>
        private static void CreateNewDataSet(ISqlPridanexPlacerData sqlPridanexPlacerData)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    var sqlProfile = sqlPridanexPlacerData.Profile as ISqlPridanexProfile;
                    if (sqlProfile != null)
                    {
                        sqlPridanexPlacerData.Id = sqlProfile.Id;
                        _logger.Debug("Set Id equal to Profile. Id=" + sqlPridanexPlacerData.Id);
                    }
                    else
                    {
                        _logger.Warn("No correct Profile was found. PridanexPlacerData.Profile was from type: " +
                                     (sqlPridanexPlacerData.Profile != null ? sqlPridanexPlacerData.Profile.GetType().ToString() : "null"));
                        using (var cmd = DbFactory.GetNewCommand(SqlPridanexPlacerData._getNextSequenceIdStatement, conn))
                        {
                            _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                            object result = cmd.ExecuteScalar();
                            if (result != DBNull.Value)
                            {
                                sqlPridanexPlacerData.Id = Convert.ToInt64(result);
                            }
                            else
                            {
                                _logger.Debug("Set Id to 1");
                                sqlPridanexPlacerData.Id = 1;
                            }
                        }
                    }
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_PlacerPosition (C000,C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,SlowDownHeight,MaxForce) VALUES(@Id,@TargetPosX,@TargetPosY,@PlacerPosZ,@PlaceMode,@ScaleX,@ScaleY,@InvertTargetImageOperator,@InvertComponentImageOperator,@Automation,@FilterValue,@SlowDownHeight,@MaxForce)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexPlacerData.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Same MAX-plus-one key scheme as users, for T_PRO_Calibration; LastCalibration finds the
        /// newest row through these rising keys.
        /// </summary>
        private static void CreateNewDataSet(ISqlPridanexCalibration sqlPridanexCalibration)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd =
                        DbFactory.GetNewCommand("SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_Calibration", conn))
                    {
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        IDataReader reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            _logger.Debug("Try to SetMaxIdPlusOne from SqlReader.");
                            sqlPridanexCalibration.SetMaxIdPlusOne(reader);
                        }
                        else
                        {
                            _logger.Debug("Set Id to 1");
                            sqlPridanexCalibration.Id = 1;
                        }
                        reader.Close();
                    }

                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_Calibration (C000,C001,C002,C003,C004,C005,C006) VALUES(@Id,@UserName,@TimeStamp,@GainTe1,@OffsetTe1,@GainTe2,@OffsetTe2)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexCalibration.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// One node spans up to three tables: a ProfilTree row with parent, tree node reference and
        /// start flag, a TreeNodes row with type and object id, and for container nodes a
        /// TreeContainer row with the name. The key comes from the highest C000 in
        /// T_PRO_ProfilTree; when no row is read, Id is left as it was.
        /// </summary>
        private static void CreateNewDataSet(ISqlPridanexProfileTreeNode sqlProfileTreeNode)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();

                    using (var cmd = DbFactory.GetNewCommand("SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_ProfilTree", conn))
                    {
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        IDataReader reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            _logger.Debug("Try to SetMaxIdPlusOne from reader");
                            sqlProfileTreeNode.SetMaxIdPlusOne(reader);
                        }
                        reader.Close();
                    }

                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_ProfilTree (C000,C001,C002,C003) VALUES(@Id,@ParentId,@TreeNodeId,@StartNodeFlag)",
                                conn))
                    {
                        sqlProfileTreeNode.SetAllCommandParameterForProfilTree(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }

                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_TreeNodes (C000,C001,C002) VALUES(@Id,@TypeId,@ObjectId)",
                                conn))
                    {
                        sqlProfileTreeNode.SetAllCommandParameterForTreeNode(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    if (sqlProfileTreeNode.NodeType == Common.Enums.PridanexProfileTreeNodeType.ContainerNode)
                    {
                        using (
                            var cmd =
                                DbFactory.GetNewCommand(
                                    "INSERT INTO T_PRO_TreeContainer (C000,C001) VALUES(@Id,@Name)",
                                    conn))
                        {
                            sqlProfileTreeNode.SetAllCommandParameterForTreeContainer(cmd);
                            _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        private static void CreateNewDataSet(ISqlPridanexArchive sqlPridanexArchive)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd =
                        DbFactory.GetNewCommand("SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_TrackingArchiv",
                                                conn))
                    {
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        IDataReader reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            _logger.Debug("Try to SetMaxIdPlusOne from SqlReader.");
                            sqlPridanexArchive.SetMaxIdPlusOne(reader);
                        }
                        else
                        {
                            _logger.Debug("Set Id to 1");
                            sqlPridanexArchive.Id = 1;
                        }
                        reader.Close();
                    }

                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "INSERT INTO T_PRO_TrackingArchiv (C000,C001,C002,C003,C004,C005,C006,C007,C008,C009) VALUES(@Id,@UserId,@ProfileId,@CsvId,@ImageId,@TimeSpan,@TrackingCode,@Description,@ArchivDate,@DocSettingByteStream)",
                                conn))
                    {
                        _logger.Debug("Try to SetAllCommandParameter for Command.");
                        sqlPridanexArchive.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        #endregion

        #region SAVE EXISTING

        private static void SaveExistingDataSet(ISqlPridanexUser sqlPridanexUser)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "UPDATE T_PRO_User SET C001=@Name,C002=@Password,C003=@Description,C004=@UserGroupId, C005=@DateCreate, C006=@AppName, C007=@Blocked, C008=@LogginCount, C009=@DateLastLock, C010=@LoggedIn, C011=@ShowDocs, C012=@Deprecated, C013=@AutoArchiv  WHERE C000=@Id",
                                conn))
                    {
                        sqlPridanexUser.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Overwrites the code and all twelve values of the row with this Id, not only the ones
        /// that changed.
        /// </summary>
        private static void SaveExistingDataSet(ISqlPridanexSettings sqlPridanexSettings)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "UPDATE T_PRO_Settings SET C001=@Code,C002=@Value01,C003=@Value02,C004=@Value03,C005=@Value04,C006=@Value05,C007=@Value06,C008=@Value07,C009=@Value08,C010=@Value09,C011=@Value10,C012=@Value11,C013=@Value12  WHERE C000=@Id",
                                conn))
                    {
                        sqlPridanexSettings.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Rewrites the whole row, including the GUID and the binary content, each time a document
        /// is saved.
        /// </summary>
        private static void SaveExistingDataSet(ISqlPridanexDocument sqlPridanexDocument)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "UPDATE T_PRO_Documents SET GUID=@Guid, C001=@DocTypeId,C002=@DocName,C003=@Description,C004=@TimeStamp,C005=@ByteStream  WHERE C000=@Id",
                                conn))
                    {
                        sqlPridanexDocument.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Writes every mapped profile column by key; SaveData has already checked that a row with
        /// this Id exists.
        /// </summary>
        private static void SaveExistingDataSet(ISqlPridanexProfile sqlPridanexProfile)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "UPDATE T_PRO_Profil SET GUID=@Guid, C001=@Name, C002=@BoardName, C003=@Component, C004=@CalibrationValue, C005=@Time1, C006=@Time2, C007=@Time3, C008=@Time4, C009=@TempInit, C010=@Temp1, C011=@Temp2, C012=@Temp3, C013=@TempLiquid, C014=@OrientationResID, C015=@Sensor, C016=@AdapterResID, C017=@HeadPos, C018=@ProfilType, C019=@ImageID, C020=@DocID, C021=@DeviceType, C022=@Synchronisation, C024=@PrintPosX, C025=@PrintPosY, C026=@Temp3Desolder, C027=@TempPipette, C028=@Time4Desolder, C029=@Automation, MaxTemperature=@MaxTemperature, HeaterHeadId=@HeaterHeadId , ObjectLensId=@ObjectLensId , PipetteId=@PipetteId  WHERE C000=@Id",
                                conn))
                    {
                        sqlPridanexProfile.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        private static void SaveExistingDataSet(ISqlPridanexHeaterConfig sqlPridanexHeaterConfig)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "UPDATE T_PRO_HeaterConfig SET C001=@ProfileId,C002=@Zone,C003=@TopHeater1Enable,C004=@TopHeater2Enable,C005=@BotHeater1Enable,C006=@BotHeater2Enable,C007=@BotHeater3Enable,C008=@BoostBotHeater1,C009=@BoostBotHeater2,C010=@BoostBotHeater3,C011=@ControlMode,C012=@FanSpeed,C013=@Balance, IR2FanBalance=@IR2FanBalance, ContactOffset=@ContactOffset, BotHeater1Fixed=@BotHeater1Fixed, BotHeater2Fixed=@BotHeater2Fixed, BotHeater3Fixed=@BotHeater3Fixed, HotAirEnable=@HotAirEnable, PipetteEnable=@PipetteEnable  WHERE C000=@Id",
                                conn))
                    {
                        sqlPridanexHeaterConfig.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Updates the placer columns by key; the key itself, chosen on insert, is never changed
        /// here.
        /// </summary>
        private static void SaveExistingDataSet(ISqlPridanexPlacerData sqlPridanexPlacerData)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "UPDATE T_PRO_PlacerPosition SET C001=@TargetPosX,C002=@TargetPosY,C003=@PlacerPosZ,C004=@PlaceMode,C005=@ScaleX,C006=@ScaleY,C007=@InvertTargetImageOperator,C008=@InvertComponentImageOperator,C009=@Automation,C010=@FilterValue,SlowDownHeight=@SlowDownHeight,MaxForce=@MaxForce WHERE C000=@Id",
                                conn))
                    {
                        sqlPridanexPlacerData.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Updates the ProfilTree and TreeNodes rows and, for container nodes only, the
        /// TreeContainer name, all on one connection. An UPDATE that matches no row changes nothing
        /// and raises no error.
        /// </summary>
        private static void SaveExistingDataSet(ISqlPridanexProfileTreeNode sqlPridanexProfileTreeNode)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "UPDATE T_PRO_ProfilTree SET C001=@ParentId,C002=@TreeNodeId,C003=@StartNodeFlag  WHERE C000=@Id",
                                conn))
                    {
                        sqlPridanexProfileTreeNode.SetAllCommandParameterForProfilTree(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "UPDATE T_PRO_TreeNodes SET C001=@TypeId,C002=@ObjectId  WHERE C000=@Id",
                                conn))
                    {
                        sqlPridanexProfileTreeNode.SetAllCommandParameterForTreeNode(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    if (sqlPridanexProfileTreeNode.NodeType == Common.Enums.PridanexProfileTreeNodeType.ContainerNode)
                    {
                        using (
                                var cmd =
                                    DbFactory.GetNewCommand(
                                        "UPDATE T_PRO_TreeContainer SET C001=@Name  WHERE C000=@Id",
                                        conn))
                        {
                            sqlPridanexProfileTreeNode.SetAllCommandParameterForTreeContainer(cmd);
                            _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    conn.Close();
                    _logger.Debug("connection closed");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Rewrites all archive columns by key; SaveData calls this for archives whose Id is above
        /// zero.
        /// </summary>
        private static void SaveExistingDataSet(ISqlPridanexArchive sqlPridanexArchive)
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (
                        var cmd =
                            DbFactory.GetNewCommand(
                                "UPDATE T_PRO_TrackingArchiv SET C001=@UserId,C002=@ProfileId,C003=@CsvId,C004=@ImageId,C005=@TimeSpan,C006=@TrackingCode,C007=@Description,C008=@ArchivDate,C009=@DocSettingByteStream  WHERE C000=@Id",
                                conn))
                    {
                        sqlPridanexArchive.SetAllCommandParameter(cmd);
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Runs the profile calibration range UPDATE from SqlPridanexProfile, then the template
        /// one, each on its own connection, across every row those statements match. Marked
        /// obsolete; errors are logged and rethrown.
        /// </summary>
        [Obsolete("Sollte zukünftig nicht mehr verwendet werden, da es per Update-Statement alle Profildaten (inkl. aller Templates) in der Datenbank verändert.")]
        public static void UpdateAllProfileCalibrationRanges()
        {
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand(SqlPridanexProfile.UPDATE_PROFILE_CALIBRATION_RANGE,
                                                conn))
                    {
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand(SqlPridanexProfile.UPDATE_PROFILE_TEMPLATE_CALIBRATION_RANGE,
                                                conn))
                    {
                        _logger.Debug("Try to execute Sql-Command " + cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }catch (Exception exception)
            {
                _logger.Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Returns archives joined with the user name and the archive profile's name, board,
        /// component, type, image and document ids. whereStatementContent is appended verbatim
        /// after WHERE, so it must be valid SQL over these tables and column names. The LEFT OUTER
        /// JOINs keep archives whose user or archive profile row is missing, with nulls there.
        /// </summary>
        [Obsolete("Sollte zukünftig nicht mehr verwendet werden, da es total unsauber ist ausserhalb des Data-Layers ein Where-Statement zusammen zu basteln.")]
        public static List<IPridanexArchive> GetArchivesByWhereStatement(string whereStatementContent)
        {
            var result = new List<IPridanexArchive>();
            try
            {
                using (IDbConnection conn = Connection)
                {
                    _logger.Debug("Try to open connection.");
                    conn.Open();
                    using (var cmd = DbFactory.GetNewCommand(
                        "SELECT " +
                        "T_PRO_TrackingArchiv.C000 as Id," +
                        "T_PRO_TrackingArchiv.C001 as UserId," +
                        "T_PRO_TrackingArchiv.C002 as ProfileId," +
                        "T_PRO_TrackingArchiv.C003 as CsvId," +
                        "T_PRO_TrackingArchiv.C004 as ImageId," +
                        "T_PRO_TrackingArchiv.C005 as TimeSpan," +
                        "T_PRO_TrackingArchiv.C006 as TrackingCode," +
                        "T_PRO_TrackingArchiv.C007 as Description," +
                        "T_PRO_TrackingArchiv.C008 as ArchivDate," +
                        "T_PRO_TrackingArchiv.C009 as DocSettingByteStream," +
                        "ArchiveProfile.ProfileName," +
                        "ArchiveProfile.BoardName," +
                        "ArchiveProfile.ComponentName," +
                        "ArchiveProfile.ProfilType," +
                        "ArchiveProfile.ImageID," +
                        "ArchiveProfile.DocID," +
                        "T_PRO_User.C001 AS username " +
                        " FROM T_PRO_TrackingArchiv " +
                        " LEFT OUTER JOIN T_PRO_User ON T_PRO_TrackingArchiv.C001 = T_PRO_User.C000 " +
                        " LEFT OUTER JOIN ArchiveProfile ON T_PRO_TrackingArchiv.C002 = ArchiveProfile.Id" + 
                        " WHERE " + whereStatementContent

                        , conn))
                    {
                        _logger.Debug("Try to execute sqlCommand '" + cmd.CommandText + "'");
                        IDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            _logger.Debug("Try to create new dataset from SqlReader.");
                            // The SqlPridanexArchive reader constructor receives the aliased
                            // columns such as Id and ProfileName, plus username from the user
                            // join.
                            result.Add(new SqlPridanexArchive(reader));
                        }
                        reader.Close();
                    }
                    conn.Close();
                    _logger.Debug("Connection closed.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
            return result;
        }

        #endregion

        #endregion
    }
}
