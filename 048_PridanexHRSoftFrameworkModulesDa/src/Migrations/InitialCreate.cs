/*
 * Builds the first database schema with Entity Framework 6 migrations. Up creates sixteen tables
 * for users, roles, permissions, settings, archives, documents, containers, general data and
 * profiles with their heater, time zone, image-processing and placer settings. Down reverses Up in
 * three passes: it drops every foreign key first, then every index, then every table. The runner
 * calls one method or the other, and the schema they leave behind is the only state they share.
 * The other half of this partial class supplies the migration Id and a Target model read through a
 * ResourceManager, which Entity Framework uses to track whether this step has run.
 */
namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Reflection;
    using log4net;

    public partial class InitialCreate : DbMigration
    {
        /// <summary>
        /// One static logger is shared by Up and Down. MethodBase.GetCurrentMethod().DeclaringType
        /// resolves to InitialCreate, so log4net names the logger after this class, and its level
        /// can be set without touching other loggers.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each CreateTable call describes the columns with an anonymous type. Chained PrimaryKey,
        /// ForeignKey and Index calls add the constraints, and Entity Framework turns all of this
        /// into DDL. Cascading deletes run from Profiles into Document, TimeZone,
        /// ImageProcessingParameters, PlacerPosition and UserProfiles. Any column added or changed
        /// here must also be undone in Down.
        /// </summary>
        public override void Up()
        {
            // The message is a constant, so the check only skips the call when debug output is
            // off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate to InitialCreate");
            }

            // UserID is nullable, so entries without a user are allowed. This foreign key has no
            // cascade, so SQL Server rejects deleting a User that archive rows still reference.
            // SerializedProfileID is a plain column with no foreign key to Profiles.
            CreateTable(
                "dbo.Archive",
                c => new
                    {
                        ArchiveID = c.Guid(nullable: false),
                        UserID = c.Guid(),
                        TrackingID = c.String(nullable: false, maxLength: 100),
                        CreationDate = c.DateTime(nullable: false),
                        Remark = c.String(),
                        SerializedProfileID = c.Guid(nullable: false),
                        SerializedProfile = c.String(nullable: false),
                        SerializedDocument = c.Binary(),
                        BoardName = c.String(maxLength: 100),
                        ComponentName = c.String(maxLength: 100),
                        ProfileName = c.String(maxLength: 100),
                    })
                .PrimaryKey(t => t.ArchiveID)
                .ForeignKey("dbo.User", t => t.UserID)
                .Index(t => t.UserID);
            
            // The composite key allows the same ContainerID once for each ContainerType value.
            // ParentID is a plain column, so the database does not check it against any row.
            CreateTable(
                "dbo.Container",
                c => new
                    {
                        ContainerID = c.Guid(nullable: false),
                        ContainerType = c.Byte(nullable: false),
                        ParentID = c.Guid(),
                        ContainerValue = c.String(),
                    })
                .PrimaryKey(t => new { t.ContainerID, t.ContainerType });
        
            // Deleting a Profiles row deletes its documents, because the foreign key cascades.
            // Document itself and DocumentType are required, while Name and Comment are limited to
            // 50 and 1000 characters. CreationDate is nullable here, unlike the Archive and
            // GeneralData dates.
            CreateTable(
                "dbo.Document",
                c => new
                    {
                        DocumentID = c.Guid(nullable: false),
                        ProfileID = c.Guid(nullable: false),
                        Name = c.String(maxLength: 50),
                        Comment = c.String(maxLength: 1000),
                        CreationDate = c.DateTime(),
                        DocumentType = c.String(nullable: false, maxLength: 30),
                        Document = c.Binary(nullable: false),
                        Thumbnail = c.Binary(),
                    })
                .PrimaryKey(t => t.DocumentID)
                .ForeignKey("dbo.Profiles", t => t.ProfileID, cascadeDelete: true)
                .Index(t => t.ProfileID);
            
            // GeneralData has no foreign key and no index apart from its primary key. Key is not
            // unique, so two rows may share a key. Whether a row uses StringValue, BinaryValue or
            // both is left to the caller, since both columns accept null.
            CreateTable(
                "dbo.GeneralData",
                c => new
                    {
                        GeneralDataID = c.Guid(nullable: false),
                        Key = c.String(nullable: false, maxLength: 100),
                        StringValue = c.String(),
                        BinaryValue = c.Binary(),
                        CreationTime = c.DateTime(nullable: false),
                        DataType = c.String(maxLength: 50),
                    })
                .PrimaryKey(t => t.GeneralDataID);
            
            // Every column is non-null, so an insert must supply every flag and value. The Byte
            // settings are tinyint, which limits them to 0 to 255.
            CreateTable(
                "dbo.HeaterConfig",
                c => new
                    {
                        HeaterConfigID = c.Guid(nullable: false),
                        BottomZone1Enabled = c.Boolean(nullable: false),
                        BottomZone2Enabled = c.Boolean(nullable: false),
                        BottomZone3Enabled = c.Boolean(nullable: false),
                        HotAirEnabled = c.Boolean(nullable: false),
                        IREnabled = c.Boolean(nullable: false),
                        BottomBoostZone1 = c.Int(nullable: false),
                        BottomBoostZone2 = c.Int(nullable: false),
                        BottomBoostZone3 = c.Int(nullable: false),
                        Fan = c.Byte(nullable: false),
                        HeaterBalance = c.Byte(nullable: false),
                        IR2FanBalance = c.Byte(nullable: false),
                        ContactOffset = c.Int(nullable: false),
                        BottomHeaterFixed1 = c.Boolean(nullable: false),
                        BottomHeaterFixed2 = c.Boolean(nullable: false),
                        BottomHeaterFixed3 = c.Boolean(nullable: false),
                        PipetteHeatingEnabled = c.Boolean(nullable: false),
                        TopInnerZoneEnabled = c.Boolean(nullable: false),
                        TopOuterZoneEnabled = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.HeaterConfigID);
        
            // Each row belongs to both a HeaterConfig and a Profile, and deleting either one
            // deletes the row. TimeZoneType is a tinyint, so it holds 0 to 255.
            CreateTable(
                "dbo.TimeZone",
                c => new
                    {
                        TimeZoneID = c.Guid(nullable: false),
                        HeaterConfigID = c.Guid(nullable: false),
                        ProfileID = c.Guid(nullable: false),
                        TimeZoneName = c.String(nullable: false, maxLength: 50),
                        TimeValue = c.Int(nullable: false),
                        Temperature = c.Int(nullable: false),
                        TimeZoneType = c.Byte(nullable: false),
                        TimeZoneNumber = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.TimeZoneID)
                .ForeignKey("dbo.HeaterConfig", t => t.HeaterConfigID, cascadeDelete: true)
                .ForeignKey("dbo.Profiles", t => t.ProfileID, cascadeDelete: true)
                .Index(t => t.ProfileID)
                .Index(t => t.HeaterConfigID);
            
            // The primary key is also the foreign key to Profiles. A row can exist only with the
            // same ID as an existing profile, so each profile has at most one parameter set, and
            // deleting the profile deletes it. Every Byte threshold and factor is a tinyint, which
            // limits it to 0 to 255. The column ThreshouldGreenLowerBoundary must be referenced
            // with that exact spelling.
            CreateTable(
                "dbo.ImageProcessingParameters",
                c => new
                    {
                        ImageProcessingParametersID = c.Guid(nullable: false),
                        SplitOpticEnabled = c.Boolean(nullable: false),
                        ImageProcessingAlgorithm = c.Byte(nullable: false),
                        ThresholdRedLowerBoundary = c.Byte(nullable: false),
                        ThresholdRedUpperBoundary = c.Byte(nullable: false),
                        ThreshouldGreenLowerBoundary = c.Byte(nullable: false),
                        ThresholdGreenUpperBoundary = c.Byte(nullable: false),
                        SplitChannelEnabled = c.Boolean(nullable: false),
                        SplitOpticZoomFactor = c.Byte(nullable: false),
                        SplitOpticDebugModeEnabled = c.Boolean(nullable: false),
                        SplitOpticTop = c.Int(nullable: false),
                        SplitOpticLeft = c.Int(nullable: false),
                        SplitOpticRight = c.Int(nullable: false),
                        SplitOpticBottom = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.ImageProcessingParametersID)
                .ForeignKey("dbo.Profiles", t => t.ImageProcessingParametersID, cascadeDelete: true)
                .Index(t => t.ImageProcessingParametersID);
            
            // Profiles has no foreign keys of its own; other tables point at it. Its Byte columns,
            // such as Adapter, Sensor and ProcessSteps, hold 0 to 255. The Int temperatures and
            // positions accept any 32-bit value, since no check constraint is declared.
            // ProfileName is required and limited to 100 characters.
            CreateTable(
                "dbo.Profiles",
                c => new
                    {
                        ProfileID = c.Guid(nullable: false),
                        ProfileName = c.String(nullable: false, maxLength: 100),
                        BoardName = c.String(maxLength: 100),
                        ComponentName = c.String(maxLength: 100),
                        CircuitBoardPosX = c.Int(nullable: false),
                        CircuitBoardPosY = c.Int(nullable: false),
                        Adapter = c.Byte(nullable: false),
                        HeaterHeadType = c.Byte(nullable: false),
                        ProfileType = c.Byte(nullable: false),
                        Sensor = c.Byte(nullable: false),
                        PipetteType = c.Byte(nullable: false),
                        InitialTemperature = c.Int(nullable: false),
                        MaxTemperature = c.Int(nullable: false),
                        HeadPosition = c.Byte(nullable: false),
                        TemperaturLiquid = c.Int(nullable: false),
                        TempraturePipette = c.Int(nullable: false),
                        ProcessSteps = c.Byte(nullable: false),
                        ObjectLensType = c.Byte(nullable: false),
                        Orientation = c.Byte(nullable: false),
                        CalibrationValue = c.Int(nullable: false),
                        DesolderProfile = c.Byte(nullable: false),
                        IsSynchronized = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ProfileID);
            
            // PlacerPosID is both primary key and foreign key to Profiles, the same
            // one-to-at-most-one pattern as ImageProcessingParameters. Its value must be the ID of
            // the owning profile, and deleting that profile deletes the row. X, Y and the
            // slow-down height may be null, but Z and both mode bytes are required.
            CreateTable(
                "dbo.PlacerPosition",
                c => new
                    {
                        PlacerPosID = c.Guid(nullable: false),
                        PlacerPosX = c.Int(),
                        PlacerPosY = c.Int(),
                        PlacerPosZ = c.Int(nullable: false),
                        PlacerMode = c.Byte(nullable: false),
                        PlaceDipMode = c.Byte(nullable: false),
                        PlacerSlowDownHeight = c.Int(),
                    })
                .PrimaryKey(t => t.PlacerPosID)
                .ForeignKey("dbo.Profiles", t => t.PlacerPosID, cascadeDelete: true)
                .Index(t => t.PlacerPosID);
            
            // CreationDate is datetime2(7), while the other date columns use the default SQL
            // Server datetime mapping, so its range and precision differ from theirs. Deleting a
            // user cascades to UserSettings, UserRoles and UserProfiles, but not to Archive.
            CreateTable(
                "dbo.User",
                c => new
                    {
                        UserID = c.Guid(nullable: false),
                        Username = c.String(nullable: false, maxLength: 50),
                        Password = c.String(nullable: false, maxLength: 100),
                        FirstName = c.String(nullable: false, maxLength: 30),
                        LastName = c.String(nullable: false, maxLength: 30),
                        Gender = c.String(maxLength: 30),
                        CreationDate = c.DateTime(nullable: false, precision: 7, storeType: "datetime2"),
                        ShowAssemblyHints = c.Boolean(nullable: false),
                        AutoArchive = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.UserID);
            
            // Role holds only a required name, limited to 100 characters. Nothing makes RoleName
            // unique, so two roles may share a name. Users and permissions link to roles through
            // the junction tables below.
            CreateTable(
                "dbo.Role",
                c => new
                    {
                        RoleID = c.Guid(nullable: false),
                        RoleName = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.RoleID);
            
            // HasPermission is stored on each permission row, so a permission that belongs to
            // several roles has one flag for all of them. PermissionName is required, limited to
            // 50 characters and not unique.
            CreateTable(
                "dbo.Permission",
                c => new
                    {
                        PermissionID = c.Guid(nullable: false),
                        PermissionName = c.String(nullable: false, maxLength: 50),
                        HasPermission = c.Boolean(nullable: false),
                        Description = c.String(),
                    })
                .PrimaryKey(t => t.PermissionID);
            
            // No unique constraint covers UserID and Key, so the database accepts duplicate
            // setting keys for one user. StringValue is required but unbounded.
            CreateTable(
                "dbo.UserSettings",
                c => new
                    {
                        SettingsID = c.Guid(nullable: false),
                        UserID = c.Guid(nullable: false),
                        Key = c.String(nullable: false, maxLength: 100),
                        StringValue = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.SettingsID)
                .ForeignKey("dbo.User", t => t.UserID, cascadeDelete: true)
                .Index(t => t.UserID);
            
            // RolePermissions is a junction table between Permission and Role. The composite key
            // stores each pair once, so adding the same permission to a role twice fails. Deleting
            // either the permission or the role removes the link rows.
            CreateTable(
                "dbo.RolePermissions",
                c => new
                    {
                        PermissionID = c.Guid(nullable: false),
                        RoleID = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.PermissionID, t.RoleID })
                .ForeignKey("dbo.Permission", t => t.PermissionID, cascadeDelete: true)
                .ForeignKey("dbo.Role", t => t.RoleID, cascadeDelete: true)
                .Index(t => t.PermissionID)
                .Index(t => t.RoleID);
            
            // UserRoles links users to roles, and its composite key holds each role and user pair
            // once. A cascade from each side removes the links when a user or a role is deleted,
            // but never deletes the other side.
            CreateTable(
                "dbo.UserRoles",
                c => new
                    {
                        RoleID = c.Guid(nullable: false),
                        UserID = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.RoleID, t.UserID })
                .ForeignKey("dbo.Role", t => t.RoleID, cascadeDelete: true)
                .ForeignKey("dbo.User", t => t.UserID, cascadeDelete: true)
                .Index(t => t.RoleID)
                .Index(t => t.UserID);
            
            // UserProfiles links users to profiles. Deleting a user removes only the link rows, so
            // profiles survive their users. Deleting a profile removes its links and, through the
            // cascades above, its documents, time zones, image-processing parameters and placer
            // position.
            CreateTable(
                "dbo.UserProfiles",
                c => new
                    {
                        ProfileID = c.Guid(nullable: false),
                        UserID = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.ProfileID, t.UserID })
                .ForeignKey("dbo.Profiles", t => t.ProfileID, cascadeDelete: true)
                .ForeignKey("dbo.User", t => t.UserID, cascadeDelete: true)
                .Index(t => t.ProfileID)
                .Index(t => t.UserID);
        }
        
        /// <summary>
        /// Down removes everything Up created, in an order that SQL Server accepts. A table that a
        /// foreign key still references cannot be dropped, so all thirteen foreign keys go first.
        /// Every table's data is lost.
        /// </summary>
        public override void Down()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate down from InitialCreate");
            }

            // Each call names the dependent table, its column and the principal table, matching
            // one ForeignKey call in Up. All thirteen keys created there are dropped here. If one
            // is left out, the later DropTable of its principal table fails.
            DropForeignKey("dbo.UserProfiles", "UserID", "dbo.User");
            DropForeignKey("dbo.UserProfiles", "ProfileID", "dbo.Profiles");
            DropForeignKey("dbo.UserSettings", "UserID", "dbo.User");
            DropForeignKey("dbo.UserRoles", "UserID", "dbo.User");
            DropForeignKey("dbo.UserRoles", "RoleID", "dbo.Role");
            DropForeignKey("dbo.RolePermissions", "RoleID", "dbo.Role");
            DropForeignKey("dbo.RolePermissions", "PermissionID", "dbo.Permission");
            DropForeignKey("dbo.Archive", "UserID", "dbo.User");
            DropForeignKey("dbo.TimeZone", "ProfileID", "dbo.Profiles");
            DropForeignKey("dbo.PlacerPosition", "PlacerPosID", "dbo.Profiles");
            DropForeignKey("dbo.ImageProcessingParameters", "ImageProcessingParametersID", "dbo.Profiles");
            DropForeignKey("dbo.Document", "ProfileID", "dbo.Profiles");
            DropForeignKey("dbo.TimeZone", "HeaterConfigID", "dbo.HeaterConfig");
            // These drop the thirteen indexes that Up created on the foreign key columns. Each
            // drop names the table and its column array, so the two must match what Index created
            // in Up.
            DropIndex("dbo.UserProfiles", new[] { "UserID" });
            DropIndex("dbo.UserProfiles", new[] { "ProfileID" });
            DropIndex("dbo.UserRoles", new[] { "UserID" });
            DropIndex("dbo.UserRoles", new[] { "RoleID" });
            DropIndex("dbo.RolePermissions", new[] { "RoleID" });
            DropIndex("dbo.RolePermissions", new[] { "PermissionID" });
            DropIndex("dbo.UserSettings", new[] { "UserID" });
            DropIndex("dbo.PlacerPosition", new[] { "PlacerPosID" });
            DropIndex("dbo.ImageProcessingParameters", new[] { "ImageProcessingParametersID" });
            DropIndex("dbo.TimeZone", new[] { "HeaterConfigID" });
            DropIndex("dbo.TimeZone", new[] { "ProfileID" });
            DropIndex("dbo.Document", new[] { "ProfileID" });
            DropIndex("dbo.Archive", new[] { "UserID" });
            // After the foreign keys are gone, no table references another, so these sixteen drops
            // succeed in any order.
            DropTable("dbo.UserProfiles");
            DropTable("dbo.UserRoles");
            DropTable("dbo.RolePermissions");
            DropTable("dbo.UserSettings");
            DropTable("dbo.Permission");
            DropTable("dbo.Role");
            DropTable("dbo.User");
            DropTable("dbo.PlacerPosition");
            // Profiles is dropped before ImageProcessingParameters and TimeZone, which referenced
            // it. This works only because their foreign keys were already dropped above.
            DropTable("dbo.Profiles");
            DropTable("dbo.ImageProcessingParameters");
            DropTable("dbo.TimeZone");
            DropTable("dbo.HeaterConfig");
            DropTable("dbo.GeneralData");
            DropTable("dbo.Document");
            DropTable("dbo.Container");
            DropTable("dbo.Archive");
        }
    }
}
