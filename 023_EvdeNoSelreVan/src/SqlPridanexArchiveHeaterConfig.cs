/*
 * Maps the heater settings of an archived profile, one row per profile and zone, to and from the
 * ArchiveHeaterConfig table. Rows are read by the reader constructor, which keeps only the profile
 * id; the Profile property resolves that id to an archive profile on first access. A new record
 * can be copied from a live heater configuration by the second constructor, and
 * SetAllCommandParameter then fills the parameters of INSERT_STATEMENT. GetAlterTableStatement
 * builds the statement that adds any needed column an existing table lacks, and the sequence
 * statements draw ids, since SetMaxIdPlusOne is not supported here.
 * GetHeaterConfigByProfilIdAndZone fetches a single row by profile and zone.
 */
using EvdeNo.Common;
using EvdeNo.Common.Interfaces;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EvdeNo.SelreVan.Interfaces;

namespace EvdeNo.SelreVan
{
    /// <summary>
    /// The setting properties come from PridanexArchiveHeaterConfig; this class adds the database
    /// id, the lazily loaded profile and the SQL mapping.
    /// </summary>
    public class SqlPridanexArchiveHeaterConfig : PridanexArchiveHeaterConfig, ISqlPridanexArchiveHeaterConfig
    {
        /// <summary>
        /// Logging via log4net
        /// </summary>
        private static readonly ILog _logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Der Name der Primärschlüsselspalte
        internal readonly static string _indexName = "IDX_" + TABLE_NAME.ToUpper(CultureInfo.InvariantCulture) + "_" + INDEX_COLUMN_NAME;
        /// <summary>
        /// One name serves both the database sequence object and the matching row in
        /// PridanexSequences.
        /// </summary>
        internal readonly static string _sequenceName = "HeaterConfigIdSeq";
        /// <summary>
        /// Also the key parameter name in SetAllCommandParameter and the key column read by the
        /// reader constructor.
        /// </summary>
        internal const string INDEX_COLUMN_NAME = "Id";

        /// <summary>
        /// Columns GetAlterTableStatement adds when an existing table lacks them, each key paired
        /// with its type and default; WITH VALUES makes SQL Server write the default into rows
        /// already in the table as well, so the reader constructor finds no NULL there.
        /// </summary>
        internal static readonly List<DictionaryEntry> _neededColumns = new List<DictionaryEntry>
        {
            new DictionaryEntry("IR2FanBalance","bigint DEFAULT 50 WITH VALUES"),
            new DictionaryEntry("ContactOffset","bigint DEFAULT 0 WITH VALUES"),
            new DictionaryEntry("BotHeater1Fixed","bit DEFAULT 0 WITH VALUES"),
            new DictionaryEntry("BotHeater2Fixed","bit DEFAULT 0 WITH VALUES"),
            new DictionaryEntry("BotHeater3Fixed","bit DEFAULT 0 WITH VALUES"),
            new DictionaryEntry("HotAirEnable","bit DEFAULT 0 WITH VALUES"),
            new DictionaryEntry("PipetteEnable","bit DEFAULT 0 WITH VALUES")
        };

        /// <summary>
        /// Draws the next id from a SQL Server sequence object; the two statements below do the
        /// same job through a counter row in PridanexSequences.
        /// </summary>
        internal static readonly string _getNextSequenceIdStatement =
            "SELECT NEXT VALUE FOR " + _sequenceName;

        internal static readonly string _getNextSequenceIdFromTableStatement =
            "SELECT NextId FROM PridanexSequences WHERE SequenceName='" + _sequenceName + "'";

        /// <summary>
        /// Raises the counter row read by the statement above by one.
        /// </summary>
        internal static readonly string _incrementNextSequenceIdFromTableStatement =
            "UPDATE PridanexSequences SET NextId=(NextId+1) WHERE SequenceName='" + _sequenceName + "'";

        // Tabellenname f?r DB
        internal const string TABLE_NAME = "ArchiveHeaterConfig";

        // Create statement:
        internal const string CREATION_STRING_STATEMENT =
            "CREATE TABLE " + TABLE_NAME + " (" +
            INDEX_COLUMN_NAME + " bigint PRIMARY KEY," +
            "ProfileId            bigint," +
            "Zone                 bigint," +
            "TopHeater1Enable     bit," +
            "TopHeater2Enable     bit," +
            "BotHeater1Enable     bit," +
            "BotHeater2Enable     bit," +
            "BotHeater3Enable     bit," +
            "BoostBotHeater1      bigint," +
            "BoostBotHeater2      bigint," +
            "BoostBotHeater3      bigint," +
            "ControlMode          bigint," +
            "FanSpeed             bigint," +
            "Balance              bigint," +
            "IR2FanBalance        bigint," +
            "ContactOffset        bigint," +
            "BotHeater1Fixed      bit," +
            "BotHeater2Fixed      bit," +
            "BotHeater3Fixed      bit," +
            "HotAirEnable         bit," +
            "PipetteEnable        bit)";

        // Select Statement
        internal const string SELECT_STATEMENT = "SELECT " +
                                                 "Id, " +
                                                 "ProfileId, " +
                                                 "Zone, " +
                                                 "TopHeater1Enable, " +
                                                 "TopHeater2Enable, " +
                                                 "BotHeater1Enable, " +
                                                 "BotHeater2Enable, " +
                                                 "BotHeater3Enable, " +
                                                 "BoostBotHeater1, " +
                                                 "BoostBotHeater2, " +
                                                 "BoostBotHeater3, " +
                                                 "ControlMode, " +
                                                 "FanSpeed, " +
                                                 "Balance, " +
                                                 "IR2FanBalance, " +
                                                 "ContactOffset, " +
                                                 "BotHeater1Fixed, " +
                                                 "BotHeater2Fixed, " +
                                                 "BotHeater3Fixed, " +
                                                 "HotAirEnable, " +
                                                 "PipetteEnable " +
                                                 "FROM " + TABLE_NAME;

        /// <summary>
        /// Returns null when every needed column exists; otherwise a single ALTER TABLE that adds
        /// all missing ones. Example: for ArchiveHeaterConfig lacking only HotAirEnable and
        /// PipetteEnable the result is ALTER TABLE ArchiveHeaterConfig ADD HotAirEnable bit DEFAULT
        /// 0 WITH VALUES,PipetteEnable bit DEFAULT 0 WITH VALUES.
        /// </summary>
        internal static string GetAlterTableStatement(List<string> existingColumns, string tableName)
        {
            // List<string>.Contains compares exactly and case-sensitively, so existingColumns must
            // spell names as in _neededColumns or the column is treated as missing.
            var missingColumns =
                _neededColumns.Where(
                    entry => !existingColumns.Contains(entry.Key.ToString()))
                    .ToList();

            string returnValue = null;
            if (missingColumns.Count > 0)
            {
                // Each missing column appends its name, a space, its type clause and a comma to
                // the seed text.
                returnValue = missingColumns.Aggregate(
                            "ALTER TABLE " + tableName + " ADD ",
                            (current, missingColumn) =>
                            current + (missingColumn.Key + " " + missingColumn.Value + ","));
                // Drops the comma left after the last column.
                returnValue = returnValue.Remove(returnValue.Length - 1);
            }

            return returnValue;
        }

        // Insert Statement
        internal const string INSERT_STATEMENT = "INSERT INTO " + TABLE_NAME + " (" +
                                                 "Id," +
                                                 "ProfileId," +
                                                 "Zone," +
                                                 "TopHeater1Enable," +
                                                 "TopHeater2Enable," +
                                                 "BotHeater1Enable," +
                                                 "BotHeater2Enable," +
                                                 "BotHeater3Enable," +
                                                 "BoostBotHeater1," +
                                                 "BoostBotHeater2," +
                                                 "BoostBotHeater3," +
                                                 "ControlMode," +
                                                 "FanSpeed," +
                                                 "Balance," +
                                                 "IR2FanBalance," +
                                                 "ContactOffset," +
                                                 "BotHeater1Fixed," +
                                                 "BotHeater2Fixed," +
                                                 "BotHeater3Fixed," +
                                                 "HotAirEnable," +
                                                 "PipetteEnable" +
                                                 ") VALUES(" +
                                                 "@Id," +
                                                 "@ProfileId," +
                                                 "@Zone," +
                                                 "@TopHeater1Enable," +
                                                 "@TopHeater2Enable," +
                                                 "@BotHeater1Enable," +
                                                 "@BotHeater2Enable," +
                                                 "@BotHeater3Enable," +
                                                 "@BoostBotHeater1," +
                                                 "@BoostBotHeater2," +
                                                 "@BoostBotHeater3," +
                                                 "@ControlMode," +
                                                 "@FanSpeed," +
                                                 "@Balance," +
                                                 "@IR2FanBalance," +
                                                 "@ContactOffset," +
                                                 "@BotHeater1Fixed," +
                                                 "@BotHeater2Fixed," +
                                                 "@BotHeater3Fixed," +
                                                 "@HotAirEnable," +
                                                 "@PipetteEnable" +
                                                 ")";

        /// <summary>
        /// Filters by profile alone, so it can match one row for each zone of that profile.
        /// </summary>
        internal const string WHERE_PROFILE_ID_STATEMENT = " WHERE ProfileId={0} ";

        /// <summary>
        /// The slots take SQL text; GetHeaterConfigByProfilIdAndZone fills them with parameter
        /// names, so the values themselves travel as parameters.
        /// </summary>
        internal const string WHERE_PROFILE_ID_AND_ZONE_STATEMENT = " WHERE ProfileId={0} AND Zone={1} ";

        /// <summary>
        /// Profile id as read from the row or as set through Profile; 0 means no profile, and the
        /// getter turns a nonzero id into an object only when first asked.
        /// </summary>
        private long _profilId;

        /// <summary>
        /// Needs a reader positioned on a row with the columns of SELECT_STATEMENT; Profile is left
        /// unresolved, so building many configs runs no profile queries.
        /// </summary>
        internal SqlPridanexArchiveHeaterConfig(IDataReader reader)
        {
            _logger.Debug("Try to create object from reader");

            // Id is long but the value passes through Convert.ToUInt32, so a key outside the
            // unsigned 32-bit range throws OverflowException here.
            Id = Convert.ToUInt32(reader[INDEX_COLUMN_NAME]);
            _profilId = Convert.ToUInt32(reader["ProfileId"]);
            // A NULL in this or any later column makes its Convert call throw
            // InvalidCastException, so every column of the row has to hold a value.
            Zone = Convert.ToInt64(reader["Zone"]);
            TopHeater1Enable = Convert.ToBoolean(reader["TopHeater1Enable"]);
            TopHeater2Enable = Convert.ToBoolean(reader["TopHeater2Enable"]);
            BotHeater1Enable = Convert.ToBoolean(reader["BotHeater1Enable"]);
            BotHeater2Enable = Convert.ToBoolean(reader["BotHeater2Enable"]);
            BotHeater3Enable = Convert.ToBoolean(reader["BotHeater3Enable"]);
            BoostBotHeater1 = Convert.ToInt64(reader["BoostBotHeater1"]);
            BoostBotHeater2 = Convert.ToInt64(reader["BoostBotHeater2"]);
            BoostBotHeater3 = Convert.ToInt64(reader["BoostBotHeater3"]);
            ControlMode = Convert.ToInt64(reader["ControlMode"]);
            FanSpeed = Convert.ToInt64(reader["FanSpeed"]);
            Balance = Convert.ToInt64(reader["Balance"]);
            IR2FanBalance = Convert.ToInt64(reader["IR2FanBalance"]);
            ContactOffset = Convert.ToInt64(reader["ContactOffset"]);
            BotHeater1Fixed = Convert.ToBoolean(reader["BotHeater1Fixed"]);
            BotHeater2Fixed = Convert.ToBoolean(reader["BotHeater2Fixed"]);
            BotHeater3Fixed = Convert.ToBoolean(reader["BotHeater3Fixed"]);
            HotAirEnable = Convert.ToBoolean(reader["HotAirEnable"]);
            PipetteEnable = Convert.ToBoolean(reader["PipetteEnable"]);
        }

        /// <summary>
        /// Copies every setting of a live heater config into a new archive record for
        /// archiveProfile; Id keeps its default 0 and has to be assigned before inserting.
        /// </summary>
        internal SqlPridanexArchiveHeaterConfig(IPridanexArchiveProfile archiveProfile, IPridanexHeaterConfig heaterConfig)
        {
            _logger.Debug("Try to create object from existing PridanexHeaterConfig");

            // Goes through the overridden setter, which also records the profile's id when
            // archiveProfile is an ISqlPridanexArchiveProfile.
            Profile = archiveProfile;
            Zone = heaterConfig.Zone;
            TopHeater1Enable = heaterConfig.TopHeater1Enable;
            TopHeater2Enable = heaterConfig.TopHeater2Enable;
            BotHeater1Enable = heaterConfig.BotHeater1Enable;
            BotHeater2Enable = heaterConfig.BotHeater2Enable;
            BotHeater3Enable = heaterConfig.BotHeater3Enable;
            BoostBotHeater1 = heaterConfig.BoostBotHeater1;
            BoostBotHeater2 = heaterConfig.BoostBotHeater2;
            BoostBotHeater3 = heaterConfig.BoostBotHeater3;
            ControlMode = heaterConfig.ControlMode;
            FanSpeed = heaterConfig.FanSpeed;
            Balance = heaterConfig.Balance;
            IR2FanBalance = heaterConfig.IR2FanBalance;
            ContactOffset = heaterConfig.ContactOffset;
            BotHeater1Fixed = heaterConfig.BotHeater1Fixed;
            BotHeater2Fixed = heaterConfig.BotHeater2Fixed;
            BotHeater3Fixed = heaterConfig.BotHeater3Fixed;
            HotAirEnable = heaterConfig.HotAirEnable;
            PipetteEnable = heaterConfig.PipetteEnable;
        }

        /// <summary>
        /// Gibt die Primärschlüsselspalte zurück (normalerweise Id)
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Beim Laden wird die ProfilId in Profile eingetragen: Profil beim 1. aufruf erzeugen/holen.
        /// </summary>
        public sealed override IPridanexProfile Profile
        {
            get
            {
                // The first read after loading looks the archive profile up once; a zero id or a
                // profile already set skips the query, and a lookup that returns null is tried
                // again on the next read.
                if (base.Profile == null && _profilId > 0)
                    base.Profile = SqlPridanexArchiveProfile.GetArchiveProfileById(_profilId);
                return base.Profile;
            }
            set
            {
                base.Profile = value;
                var profile = base.Profile as ISqlPridanexArchiveProfile;
                // Keeps _profilId in step with the object: setting null clears it so the getter
                // returns null without a lookup, and a profile of another type also stores 0.
                _profilId = (profile != null) ? profile.Id : 0;
            }
        }

        /// <summary>
        /// Adds one parameter per column of INSERT_STATEMENT, named without the @ prefix; reading
        /// Profile may trigger its lazy lookup, and a profile that is not an
        /// ISqlPridanexArchiveProfile is written as 0.
        /// </summary>
        public void SetAllCommandParameter(IDbCommand command)
        {
            var profile = Profile as ISqlPridanexArchiveProfile;

            // Named by INDEX_COLUMN_NAME, Id, so it binds to @Id in INSERT_STATEMENT.
            command.Parameters.Add(
                new SqlParameter(INDEX_COLUMN_NAME, Id));
            command.Parameters.Add(
                new SqlParameter("ProfileId", profile != null ? profile.Id : 0));
            command.Parameters.Add(
                new SqlParameter("Zone", Zone));
            command.Parameters.Add(
                new SqlParameter("TopHeater1Enable", TopHeater1Enable));
            command.Parameters.Add(
                new SqlParameter("TopHeater2Enable", TopHeater2Enable));
            command.Parameters.Add(
                new SqlParameter("BotHeater1Enable", BotHeater1Enable));
            command.Parameters.Add(
                new SqlParameter("BotHeater2Enable", BotHeater2Enable));
            command.Parameters.Add(
                new SqlParameter("BotHeater3Enable", BotHeater3Enable));
            command.Parameters.Add(
                new SqlParameter("BoostBotHeater1", BoostBotHeater1));
            command.Parameters.Add(
                new SqlParameter("BoostBotHeater2", BoostBotHeater2));
            command.Parameters.Add(
                new SqlParameter("BoostBotHeater3", BoostBotHeater3));
            command.Parameters.Add(
                new SqlParameter("ControlMode", ControlMode));
            command.Parameters.Add(
                new SqlParameter("FanSpeed", FanSpeed));
            command.Parameters.Add(
                new SqlParameter("Balance", Balance));
            command.Parameters.Add(
                new SqlParameter("IR2FanBalance", IR2FanBalance));
            command.Parameters.Add(
                new SqlParameter("ContactOffset", ContactOffset));
            command.Parameters.Add(
                new SqlParameter("BotHeater1Fixed", BotHeater1Fixed));
            command.Parameters.Add(
                new SqlParameter("BotHeater2Fixed", BotHeater2Fixed));
            command.Parameters.Add(
                new SqlParameter("BotHeater3Fixed", BotHeater3Fixed));
            command.Parameters.Add(
                new SqlParameter("HotAirEnable", HotAirEnable));
            command.Parameters.Add(
                new SqlParameter("PipetteEnable", PipetteEnable));
        }

        /// <summary>
        /// This type does not take part in the max-plus-one id scheme: every call throws
        /// NotSupportedException.
        /// </summary>
        public void SetMaxIdPlusOne(IDataReader reader)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Liefert den entsprechenden Datensatz in ArchiveHeaterConfig zum entsprechenden ArchiveProfil und Zone zurück.
        /// </summary>
        internal static IPridanexArchiveHeaterConfig GetHeaterConfigByProfilIdAndZone(ISqlPridanexArchiveProfile profil, long zone)
        {
            // Returns null when no row matches; if several rows share the profile and zone, only
            // the first row the reader returns is used.
            IPridanexArchiveHeaterConfig heaterConfig = null;
            using (var con = SqlDataManager.Connection)
            {
                try
                {
                    con.Open();
                    // Produces WHERE ProfileId=@ProfileId AND Zone=@Zone, so the two values below
                    // are bound as parameters and not placed in the SQL text.
                    var whereId = string.Format(WHERE_PROFILE_ID_AND_ZONE_STATEMENT, "@ProfileId", "@Zone");
                    using (IDbCommand commandSelect = SqlDataManager.DbFactory.GetNewCommand(SELECT_STATEMENT + whereId, con))
                    {
                        // profil must not be null: reading its Id would throw inside the try,
                        // which logs and rethrows.
                        commandSelect.Parameters.Add(new SqlParameter("ProfileId", profil.Id));
                        commandSelect.Parameters.Add(new SqlParameter("Zone", zone));
                        IDataReader reader = commandSelect.ExecuteReader();
                        if (reader.Read())
                        {
                            heaterConfig = new SqlPridanexArchiveHeaterConfig(reader);
                            // Setting the given profile directly also fills _profilId and spares
                            // the lookup in the Profile getter.
                            heaterConfig.Profile = profil;
                        }
                        reader.Close();
                    }
                    con.Close();
                }
                catch (Exception ex)
                {
                    // Logged and rethrown unchanged; the using block still disposes the connection
                    // on the way out.
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }
            return heaterConfig;
        }
    }
}
