/*
 * Maps a User row: names, a required username and password, display flags, a creation date and
 * links to archives, settings, roles and profiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    [Table("User")]
    public class User
    {
        public User()
        {
            Archives = new HashSet<Archive>();
            UserSettings = new HashSet<UserSetting>();
            Roles = new HashSet<Role>();
            Profiles = new HashSet<Profile>();
            // Local time at construction; when EF loads a user it sets the stored CreationDate
            // after the constructor runs, so this stamp lasts only on new instances.
            CreationDate = DateTime.Now;
        }

        public virtual ICollection<Archive> Archives { get; set; }

        public bool RememberMe { get; set; }

        /// <summary>
        /// datetime2 holds the full .NET DateTime range, which the SQL datetime type, starting at
        /// 1753, does not.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Required strings here, the password aside, reject empty or whitespace-only values on save.
        /// </summary>
        [Required]
        [StringLength(30)]
        public string FirstName { get; set; }

        [StringLength(30)]
        public string Gender { get; set; }

        [Required]
        [StringLength(30)]
        public string LastName { get; set; }

        /// <summary>
        /// AllowEmptyStrings lets an empty password pass validation, while null still fails.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [StringLength(100)]
        public string Password { get; set; }

        public virtual ICollection<Profile> Profiles { get; set; }

        public virtual ICollection<Role> Roles { get; set; }

        public bool ShowAssemblyHints { get; set; }

        public Guid UserID { get; set; }

        [Required]
        [StringLength(50)]
        public string Username { get; set; }

        public virtual ICollection<UserSetting> UserSettings { get; set; }
    }
}
