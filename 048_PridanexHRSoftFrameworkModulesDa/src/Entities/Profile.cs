/*
 * Maps one profile: board and component names, temperatures, head, pipette, lens and sensor
 * settings stored as bytes, a board position and a calibration value. It links to one
 * image-processing parameter set and one placer position, and to collections of documents, time
 * zones and users; Document.ProfileID and TimeZone.ProfileID share its key name. With no Table
 * attribute, its table name comes from the context's conventions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    public class Profile
    {
        /// <summary>
        /// Each collection starts empty so a new profile can gather documents, time zones and users
        /// before it is saved, with no null checks.
        /// </summary>
        public Profile()
        {
            Documents = new HashSet<Document>();
            TimeZones = new HashSet<TimeZone>();
            Users = new HashSet<User>();
        }

        public byte Adapter { get; set; }

        [StringLength(100)]
        public string BoardName { get; set; }

        public int CalibrationValue { get; set; }

        public int CircuitBoardPosX { get; set; }

        public int CircuitBoardPosY { get; set; }

        [StringLength(100)]
        public string ComponentName { get; set; }

        public byte DesolderProfile { get; set; }

        public virtual ICollection<Document> Documents { get; set; }

        public byte HeadPosition { get; set; }

        public byte HeaterHeadType { get; set; }

        public virtual ImageProcessingParameter ImageProcessingParameter { get; set; }

        public int InitialTemperature { get; set; }

        public bool IsSynchronized { get; set; }

        public int MaxTemperature { get; set; }

        public byte ObjectLensType { get; set; }

        public byte Orientation { get; set; }

        public byte PipetteType { get; set; }

        public byte ComponentSupplyType { get; set; }

        public virtual PlacerPosition PlacerPosition { get; set; }

        public byte ProcessSteps { get; set; }

        public Guid ProfileID { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only names; StringLength caps them at 100
        /// characters.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string ProfileName { get; set; }

        public byte ProfileType { get; set; }

        public byte Sensor { get; set; }

        public int TemperaturLiquid { get; set; }

        public int TempraturePipette { get; set; }

        public virtual ICollection<TimeZone> TimeZones { get; set; }

        public virtual ICollection<User> Users { get; set; }
    }
}
