/*
 * Maps a Permission row: a required name of up to 50 characters, an optional description, a
 * HasPermission flag and the roles that hold it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    [Table("Permission")]
    public class Permission
    {
        /// <summary>
        /// Empty set so roles can be added to a new instance without a null check.
        /// </summary>
        public Permission()
        {
            Roles = new HashSet<Role>();
        }

        public string Description { get; set; }

        public bool HasPermission { get; set; }

        public Guid PermissionID { get; set; }

        [Required]
        [StringLength(50)]
        public string PermissionName { get; set; }

        public virtual ICollection<Role> Roles { get; set; }
    }
}
