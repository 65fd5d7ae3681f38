/*
 * Maps a GeneralData row: a required key of up to 100 characters, optional string and binary
 * values, a type label of up to 50 characters and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    [Table("GeneralData")]
    public class GeneralData
    {
        public byte[] BinaryValue { get; set; }

        public DateTime CreationTime { get; set; }

        [StringLength(50)]
        public string DataType { get; set; }

        public Guid GeneralDataID { get; set; }

        [Required]
        [StringLength(100)]
        public string Key { get; set; }

        public string StringValue { get; set; }
    }
}
