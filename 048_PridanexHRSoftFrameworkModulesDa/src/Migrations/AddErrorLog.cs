namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddErrorLog : DbMigration, IMigrationMetadata
    {
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
        public override void Down()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate down from AddErrorLog");
            }
            DropTable("dbo.ErrorLog");
        }
        
        public override void Up()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate to AddErrorLog");
            }
            CreateTable(
                "dbo.ErrorLog",
                c => new
                    {
                        ErrorLogID = c.Guid(nullable: false),
                        BatchID = c.Guid(nullable: false),
                        UserLoginID = c.Guid(nullable: false),
                        CharID_Index_Tag = c.Int(nullable: false),
                        ModificationTime = c.DateTime(),
                        ModificationUser = c.Byte(nullable: false),
                        RecordCreationTime = c.DateTime(),
                        RecordCreationUser = c.Byte(nullable: false),
                        RecordModificationCounter = c.Boolean(nullable: false),
                        SyncRequirted = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ErrorLogID);
            
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201703011621572_AddErrorLog"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddErrorLog));
    }
}
