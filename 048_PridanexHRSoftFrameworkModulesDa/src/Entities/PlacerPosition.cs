/*
 * Maps a PlacerPosition row tied to one Profile, holding X, Y and Z coordinates, a slow-down
 * height and two byte mode values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    [Table("PlacerPosition")]
    public class PlacerPosition
    {
        public byte PlaceDipMode { get; set; }

        public byte PlacerMode { get; set; }

        /// <summary>
        /// Key is needed because PlacerPosID is not the class name plus ID.
        /// </summary>
        [Key]
        public Guid PlacerPosID { get; set; }

        public int? PlacerPosX { get; set; }

        public int? PlacerPosY { get; set; }

        public int PlacerPosZ { get; set; }

        public int? PlacerSlowDownHeight { get; set; }

        public virtual Profile Profile { get; set; }
    }
}
