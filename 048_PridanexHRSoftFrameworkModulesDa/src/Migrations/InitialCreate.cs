namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Reflection;
    using log4net;

    public partial class InitialCreate : DbMigration
    {
        /// <summary>
        /// The logger is named after InitialCreate, so the log4net configuration can route or
        /// silence migration messages apart from the rest of the application.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates the whole first schema. The nullability and lengths below are the database
        /// limits: on SQL Server, a string with maxLength becomes nvarchar(n) and an insert longer
        /// than n fails, while a string without maxLength becomes nvarchar(max).
        /// </summary>
        public override void Up()
        {
            // The message is constant, so this guard only saves the Debug call when debug logging
            // is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate to InitialCreate");
            }

            // UserID is nullable, so entries without a user are allowed. This foreign key has no
            // cascade, so SQL Server rejects deleting a User that archive rows still reference.
            // ContainerID and ContainerType are plain columns with no foreign key to Container.
            CreateTable(
                "dbo.Archive",
                c => new
                    {
                        ArchiveID = c.Guid(nullable: false),
                        UserID = c.Guid(),
                        Action = c.String(nullable: false, maxLength: 100),
                        Date = c.DateTime(nullable: false),
                        ObjectName = c.String(),
                        ContainerID = c.Guid(nullable: false),
                        ContainerType = c.String(nullable: false),
                        Object = c.Binary(),
                        ObjectEntity = c.String(maxLength: 100),
                        ObjectType = c.String(maxLength: 100),
                        ValueBefore = c.String(maxLength: 100),
                    })
                .PrimaryKey(t => t.ArchiveID)
                .ForeignKey("dbo.User", t => t.UserID)
                .Index(t => t.UserID);
            
            // The composite key allows the same ContainerID once for each ContainerType value.
            // Parent is a plain column, so the database does not check it against any row.
            CreateTable(
                "dbo.Container",
                c => new
                    {
                        ContainerID = c.Guid(nullable: false),
                        ContainerType = c.Byte(nullable: false),
                        Parent = c.Guid(),
                        Description = c.String(),
                    })
                .PrimaryKey(t => new { t.ContainerID, t.ContainerType });
        
            // Deleting a profile deletes its documents. Document is a required varbinary(max), so
            // a row cannot be stored without content.
            CreateTable(
                "dbo.Document",
                c => new
                    {
                        DocumentID = c.Guid(nullable: false),
                        ProfileID = c.Guid(nullable: false),
                        Name = c.String(maxLength: 50),
                        Description = c.String(maxLength: 1000),
                        Date = c.DateTime(),
                        Creator = c.String(nullable: false, maxLength: 30),
                        Document = c.Binary(nullable: false),
                        DataResult = c.Binary(),
                    })
                .PrimaryKey(t => t.DocumentID)
                .ForeignKey("dbo.Profiles", t => t.ProfileID, cascadeDelete: true)
                .Index(t => t.ProfileID);
            
            // A standalone table: nothing references it, and it references nothing.
            CreateTable(
                "dbo.GeneralData",
                c => new
                    {
                        GeneralDataID = c.Guid(nullable: false),
                        OffsetX0 = c.String(nullable: false, maxLength: 100),
                        Env_OffsetY0 = c.String(),
                        Binar_OffsetY0 = c.Binary(),
                        Date = c.DateTime(nullable: false),
                        FrameBufferLevelItem0 = c.String(maxLength: 50),
                    })
                .PrimaryKey(t => t.GeneralDataID);
            
            // Every column is non-null, so an insert must supply every flag and value. The Byte
            // speeds are tinyint, which limits them to 0 to 255.
            CreateTable(
                "dbo.HeaterConfig",
                c => new
                    {
                        HeaterConfigID = c.Guid(nullable: false),
                        UseIRChannel_1 = c.Boolean(nullable: false),
                        UseIRChannel_2 = c.Boolean(nullable: false),
                        UseIRChannel_3 = c.Boolean(nullable: false),
                        UseIRChannel_4 = c.Boolean(nullable: false),
                        UseIRChannel_5 = c.Boolean(nullable: false),
                        CP_XCE04_PX_enable = c.Int(nullable: false),
                        CP_XCE04_PY_enable = c.Int(nullable: false),
                        CP_XCE04_PZ_enable = c.Int(nullable: false),
                        X_Speed = c.Byte(nullable: false),
                        Y_Speed = c.Byte(nullable: false),
                        Z_Speed = c.Byte(nullable: false),
                        Hysteres = c.Int(nullable: false),
                        WorkPit_Active_CurrentGraph = c.Boolean(nullable: false),
                        WorkPit_Active_VanishingPoints = c.Boolean(nullable: false),
                        WorkPit_Active_Bottom = c.Boolean(nullable: false),
                        UseMLX90632 = c.Boolean(nullable: false),
                        UseIRChannel_6 = c.Boolean(nullable: false),
                        WorkPit_Active_Top = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.HeaterConfigID);
        
            // Each row belongs to both a HeaterConfig and a Profile, and deleting either one
            // deletes the row. Repeat is a tinyint, so it holds 0 to 255.
            CreateTable(
                "dbo.TimeZone",
                c => new
                    {
                        TimeZoneID = c.Guid(nullable: false),
                        HeaterConfigID = c.Guid(nullable: false),
                        ProfileID = c.Guid(nullable: false),
                        Tme = c.String(nullable: false, maxLength: 50),
                        Time = c.Int(nullable: false),
                        SV_Temperature = c.Int(nullable: false),
                        Repeat = c.Byte(nullable: false),
                        Pyro_Power = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.TimeZoneID)
                .ForeignKey("dbo.HeaterConfig", t => t.HeaterConfigID, cascadeDelete: true)
                .ForeignKey("dbo.Profiles", t => t.ProfileID, cascadeDelete: true)
                .Index(t => t.ProfileID)
                .Index(t => t.HeaterConfigID);
            
            // Shared primary key: ImageProcessingParametersID is also the foreign key to
            // Profiles.ProfileID. A row's ID must equal an existing profile's ID, each profile has
            // at most one row, and the row is deleted with its profile.
            CreateTable(
                "dbo.ImageProcessingParameters",
                c => new
                    {
                        ImageProcessingParametersID = c.Guid(nullable: false),
                        Enabled = c.Boolean(nullable: false),
                        ProcessImageMaxCount = c.Byte(nullable: false),
                        Corr_XTemperature = c.Byte(nullable: false),
                        Corr_YTemperature = c.Byte(nullable: false),
                        BAnl_WorkplaceColorCompensation = c.Byte(nullable: false),
                        BAnl_WorkplaceEdgeRejection = c.Byte(nullable: false),
                        BAnl_Camera_Enabled = c.Boolean(nullable: false),
                        BAnl_Camera_LimitValue = c.Byte(nullable: false),
                        BAnl_Camera_BarrierKeepover = c.Boolean(nullable: false),
                        BAnl_Camera_LimitТemperature = c.Int(nullable: false),
                        CalibY_ProfX_T0 = c.Int(nullable: false),
                        CalibY_ProfY_T0 = c.Int(nullable: false),
                        CalibY_ProfY_Diff_T = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.ImageProcessingParametersID)
                .ForeignKey("dbo.Profiles", t => t.ImageProcessingParametersID, cascadeDelete: true)
                .Index(t => t.ImageProcessingParametersID);
            
            // Profiles is the parent of Document, TimeZone, ImageProcessingParameters,
            // PlacerPosition and UserProfiles. All of them cascade, so deleting one profile
            // removes its rows in every one of those tables.
            CreateTable(
                "dbo.Profiles",
                c => new
                    {
                        ProfileID = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 100),
                        Description = c.String(maxLength: 100),
                        Comment = c.String(maxLength: 100),
                        OffsetY = c.Int(nullable: false),
                        LumpModelMeasurement = c.Int(nullable: false),
                        DonVerticalMovementIncrease = c.Byte(nullable: false),
                        STM_StabilizationCommand = c.Byte(nullable: false),
                        MemosPlusToprawProfileType = c.Byte(nullable: false),
                        Misc = c.Byte(nullable: false),
                        Parameter1 = c.Byte(nullable: false),
                        Parameter2 = c.Int(nullable: false),
                        Parameter3 = c.Int(nullable: false),
                        Parameter4 = c.Byte(nullable: false),
                        Parameter5 = c.Int(nullable: false),
                        Parameter6 = c.Int(nullable: false),
                        Parameter7 = c.Byte(nullable: false),
                        Parameter8 = c.Byte(nullable: false),
                        Parameter9 = c.Byte(nullable: false),
                        Parameter10 = c.Int(nullable: false),
                        Parameter11 = c.Byte(nullable: false),
                        UseRFID = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ProfileID);
            
            // Same shared-key rule as ImageProcessingParameters: PlacerPosID must equal an
            // existing ProfileID, there is at most one row per profile, and it cascades on profile
            // delete.
            CreateTable(
                "dbo.PlacerPosition",
                c => new
                    {
                        PlacerPosID = c.Guid(nullable: false),
                        Appearance = c.Int(),
                        BoarginEdge = c.Int(),
                        TransitionHeight = c.Int(nullable: false),
                        TransitionVelosity = c.Byte(nullable: false),
                        VerticalMovement = c.Byte(nullable: false),
                        Moveup = c.Int(),
                    })
                .PrimaryKey(t => t.PlacerPosID)
                .ForeignKey("dbo.Profiles", t => t.PlacerPosID, cascadeDelete: true)
                .Index(t => t.PlacerPosID);
            
            // CreationDate is datetime2(7), while the other Date columns use the default SQL
            // Server datetime mapping, so its range and precision differ from theirs. Deleting a
            // user cascades to UserSettings, UserRoles and UserProfiles, but not to Archive.
            CreateTable(
                "dbo.User",
                c => new
                    {
                        UserID = c.Guid(nullable: false),
                        Login = c.String(nullable: false, maxLength: 50),
                        Password = c.String(nullable: false, maxLength: 30),
                        FirstName = c.String(nullable: false, maxLength: 30),
                        LastName = c.String(nullable: false, maxLength: 100),
                        Description = c.String(maxLength: 30),
                        CreationDate = c.DateTime(nullable: false, precision: 7, storeType: "datetime2"),
                        ReadOnly = c.Boolean(nullable: false),
                        Active = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.UserID);
            
            // A role is tied to users and permissions only through UserRoles and RolePermissions.
            CreateTable(
                "dbo.Role",
                c => new
                    {
                        RoleID = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.RoleID);
            
            CreateTable(
                "dbo.Permission",
                c => new
                    {
                        PermissionID = c.Guid(nullable: false),
                        Descriprion = c.String(nullable: false, maxLength: 50),
                        Active = c.Boolean(nullable: false),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.PermissionID);
            
            // No unique constraint covers UserID and Name, so the database accepts duplicate
            // setting names for one user. Value is required but unbounded.
            CreateTable(
                "dbo.UserSettings",
                c => new
                    {
                        SettingsID = c.Guid(nullable: false),
                        UserID = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 100),
                        Value = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.SettingsID)
                .ForeignKey("dbo.User", t => t.UserID, cascadeDelete: true)
                .Index(t => t.UserID);
            
            // Many-to-many link between Permission and Role. The composite key rejects a duplicate
            // pair, and deleting either side removes its links.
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
            
            // Many-to-many link between Role and User. The composite key rejects a duplicate pair,
            // and both sides cascade.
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
            
            // Many-to-many link between Profiles and User. The composite key rejects a duplicate
            // pair, and both sides cascade.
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
        /// Reverses Up by dropping every table this migration created, together with all the data
        /// in them.
        /// </summary>
        public override void Down()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate down from InitialCreate");
            }

            // All foreign keys are dropped first, so no remaining constraint ties the tables
            // together and the DropTable calls below work in any order.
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
            // These mirror the Index calls in Up and must name the same columns.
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
            DropTable("dbo.UserProfiles");
            DropTable("dbo.UserRoles");
            DropTable("dbo.RolePermissions");
            DropTable("dbo.UserSettings");
            DropTable("dbo.Permission");
            DropTable("dbo.Role");
            DropTable("dbo.User");
            DropTable("dbo.PlacerPosition");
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
