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
                        SourceID = c.Guid(nullable: false),
                        DeviceID = c.Guid(nullable: false),
                        Error = c.Int(nullable: false),
                        ErrorDisappearedTime = c.DateTime(),
                        ErrorName = c.Int(nullable: false),
                        ErrorOccuredTime = c.DateTime(),
                        ErrorSource = c.Byte(nullable: false),
                        IsActive = c.Boolean(nullable: false),
                        IsConfirmed = c.Boolean(nullable: false),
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
