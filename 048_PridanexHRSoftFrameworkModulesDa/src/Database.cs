/*
 * Entity Framework code-first context of the HRSoft2 database. It has one DbSet per table, plus
 * fluent mappings for the three many-to-many join tables and for the profile's two optional
 * one-to-one children.
 */
using System.Data.Entity;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities;
using TimeZone = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities.TimeZone;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework
{
    /// <summary>
    /// The code-first context of the HRSoft2 database. A database that does not exist yet is created
    /// through the migrations and filled with the default data of the <see cref="DatabaseInitializer"/>.
    /// </summary>
    public class Database : DbContext
    {
        /// <summary>
        /// The static constructor registers the initializer once, before the first context of this
        /// type is created.
        /// </summary>
        static Database()
        {
            // Fully qualified because this class is itself named Database.
            System.Data.Entity.Database.SetInitializer(new DatabaseInitializer());
        }

        public Database(string connectionString)
            : base(connectionString)
        {
        }

        public virtual DbSet<Archive> Archives { get; set; }

        public virtual DbSet<Container> Containers { get; set; }

        public virtual DbSet<Document> Documents { get; set; }

        public virtual DbSet<ErrorLog> ErrorLogs { get; set; }

        public virtual DbSet<GeneralData> GeneralData { get; set; }

        public virtual DbSet<HeaterConfig> HeaterConfigs { get; set; }

        public virtual DbSet<ImageProcessingParameter> ImageProcessingParameters { get; set; }

        public virtual DbSet<Permission> Permissions { get; set; }

        public virtual DbSet<PlacerPosition> PlacerPositions { get; set; }

        public virtual DbSet<Profile> Profiles { get; set; }

        public virtual DbSet<Role> Roles { get; set; }

        public virtual DbSet<TimeZone> TimeZones { get; set; }

        public virtual DbSet<User> Users { get; set; }

        public virtual DbSet<UserSetting> UserSettings { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Each link between two entities goes to a named join table. MapLeftKey names the
            // column of the entity being configured, so RolePermissions holds PermissionID and
            // RoleID.
            modelBuilder.Entity<Permission>()
                .HasMany(e => e.Roles)
                .WithMany(e => e.Permissions)
                .Map(m => m.ToTable("RolePermissions").MapLeftKey("PermissionID").MapRightKey("RoleID"));

            modelBuilder.Entity<Role>()
                .HasMany(e => e.Users)
                .WithMany(e => e.Roles)
                .Map(m => m.ToTable("UserRoles").MapLeftKey("RoleID").MapRightKey("UserID"));

            modelBuilder.Entity<Profile>()
                .HasMany(e => e.Users)
                .WithMany(e => e.Profiles)
                .Map(m => m.ToTable("UserProfiles").MapLeftKey("ProfileID").MapRightKey("UserID"));

            // A profile has at most one image processing parameter, which cannot exist without its
            // profile. Deleting the profile deletes that row too.
            modelBuilder.Entity<Profile>()
                .HasOptional(e => e.ImageProcessingParameter)
                .WithRequired(e => e.Profile)
                .WillCascadeOnDelete();

            // The same rule holds for the placer position: it is optional for the profile,
            // requires a profile, and is removed with it.
            modelBuilder.Entity<Profile>()
                .HasOptional(e => e.PlacerPosition)
                .WithRequired(e => e.Profile)
                .WillCascadeOnDelete();
        }
    }
}
