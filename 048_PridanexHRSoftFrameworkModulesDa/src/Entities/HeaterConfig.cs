/*
 * Maps a HeaterConfig row of heater settings: boost values, fixed flags and enable flags for three
 * bottom zones, top inner and outer zone flags, hot-air, IR and pipette heating switches,
 * byte-sized fan and balance levels, and the TimeZone rows linked to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    [Table("HeaterConfig")]
    public class HeaterConfig
    {
        /// <summary>
        /// Starting with an empty set lets code add time zones to a new instance without a null
        /// check.
        /// </summary>
        public HeaterConfig()
        {
            TimeZones = new HashSet<TimeZone>();
        }

        public int BottomBoostZone1 { get; set; }

        public int BottomBoostZone2 { get; set; }

        public int BottomBoostZone3 { get; set; }

        public bool BottomHeaterFixed1 { get; set; }

        public bool BottomHeaterFixed2 { get; set; }

        public bool BottomHeaterFixed3 { get; set; }

        public bool BottomZone1Enabled { get; set; }

        public bool BottomZone2Enabled { get; set; }

        public bool BottomZone3Enabled { get; set; }

        public int ContactOffset { get; set; }

        /// <summary>
        /// Byte, like HeaterBalance and IR2FanBalance, so values range from 0 to 255.
        /// </summary>
        public byte Fan { get; set; }

        public byte HeaterBalance { get; set; }

        public Guid HeaterConfigID { get; set; }

        public bool HotAirEnabled { get; set; }

        public byte IR2FanBalance { get; set; }

        public bool IREnabled { get; set; }

        public bool PipetteHeatingEnabled { get; set; }

        public virtual ICollection<TimeZone> TimeZones { get; set; }

        public bool TopInnerZoneEnabled { get; set; }

        public bool TopOuterZoneEnabled { get; set; }
    }
}
