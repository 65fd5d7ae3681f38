/*
 * Maps a TimeZone row: a numbered, typed step with a temperature, a time value and a required
 * name, tied by Guid to a heater config and a profile.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    [Table("TimeZone")]
    public class TimeZone
    {
        public virtual HeaterConfig HeaterConfig { get; set; }

        /// <summary>
        /// Named like HeaterConfig's key, so EF takes it as the foreign key for the navigation
        /// above.
        /// </summary>
        public Guid HeaterConfigID { get; set; }

        public Guid ProfileID { get; set; }

        public int Temperature { get; set; }

        public int TimeValue { get; set; }

        public Guid TimeZoneID { get; set; }

        [Required]
        [StringLength(50)]
        public string TimeZoneName { get; set; }

        public int TimeZoneNumber { get; set; }

        public byte TimeZoneType { get; set; }
    }
}
