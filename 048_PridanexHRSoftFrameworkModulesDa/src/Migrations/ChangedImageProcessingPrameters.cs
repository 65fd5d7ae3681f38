namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ChangedImageProcessingPrameters : DbMigration, IMigrationMetadata
    {
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
        public override void Down()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate down from ChangedImageProcessingPrameters");
            }
            AddColumn("dbo.ImageProcessingParameters", "ImageProcessingAlgorithm", c => c.Byte(nullable: false, defaultValue: 1));
            DropColumn("dbo.ImageProcessingParameters", "ShowOverlap");
        }
        
        public override void Up()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Migrate to ChangedImageProcessingPrameters");
            }
            AddColumn("dbo.ImageProcessingParameters", "ShowOverlap", c => c.Boolean(nullable: false, defaultValue: true));
            DropColumn("dbo.ImageProcessingParameters", "ImageProcessingAlgorithm");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201609220929500_ChangedImageProcessingPrameters"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(ChangedImageProcessingPrameters));
    }
}
