namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddSupplyType2Profile : DbMigration, IMigrationMetadata
    {
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
        public override void Up()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate to AddSupplyType2Profile");
            }
            AddColumn("dbo.Profiles", "ComponentSupplyType", c => c.Byte(nullable: false));
            AddColumn("dbo.User", "RememberMe", c => c.Boolean(nullable: false));
            DropColumn("dbo.User", "AutoArchive");
        }
        
        public override void Down()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate down from AddSupplyType2Profile");
            }
            AddColumn("dbo.User", "AutoArchive", c => c.Boolean(nullable: false));
            DropColumn("dbo.User", "RememberMe");
            DropColumn("dbo.Profiles", "ComponentSupplyType");
        }

        string IMigrationMetadata.Id
        {
            get { return "201704130941012_AddSupplyType2Profile"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddSupplyType2Profile));
    }
}
