/*
 * Maps a Role row: a required name of up to 100 characters, its permissions and its users.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    [Table("Role")]
    public class Role
    {
        /// <summary>
        /// Sets start empty; with Permission.Roles and User.Roles as collections on the other
        /// sides, EF maps both links as many-to-many.
        /// </summary>
        public Role()
        {
            Permissions = new HashSet<Permission>();
            Users = new HashSet<User>();
        }

        public virtual ICollection<Permission> Permissions { get; set; }

        public Guid RoleID { get; set; }

        [Required]
        [StringLength(100)]
        public string RoleName { get; set; }

        public virtual ICollection<User> Users { get; set; }
    }
}
