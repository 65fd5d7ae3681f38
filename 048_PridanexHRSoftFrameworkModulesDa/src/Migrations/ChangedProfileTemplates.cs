namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ChangedProfileTemplates : DbMigration, IMigrationMetadata
    {
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
        public override void Up()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate to ChangedProfileTemplates (Nothing to do. Migration was called so that the Seed method will be called");
            }
        }
        
        public override void Down()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate down from ChangedProfileTemplates (Nothing to do. Migration was called so that the Seed method will be called");
            }
        }

        string IMigrationMetadata.Id
        {
            get { return "201702150657439_ChangedProfileTemplates"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(ChangedProfileTemplates));
    }
}
