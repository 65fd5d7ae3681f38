/*
 * Maps one user setting: a required key of up to 100 characters and a required string value, tied
 * by UserID to User.UserSettings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    public class UserSetting
    {
        [Required]
        [StringLength(100)]
        public string Key { get; set; }

        [Key]
        public Guid SettingsID { get; set; }

        [Required]
        public string StringValue { get; set; }

        public Guid UserID { get; set; }
    }
}
