/*
 * Maps a Document row: a required binary payload, an optional thumbnail and comment, a type string
 * of up to 30 characters and the Guid of its profile.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    [Table("Document")]
    public class Document
    {
        [StringLength(1000)]
        public string Comment { get; set; }

        public DateTime? CreationDate { get; set; }

        /// <summary>
        /// C# bars a member named after its own class, so this maps Document1 to the Document
        /// column.
        /// </summary>
        [Column("Document")]
        [Required]
        public byte[] Document1 { get; set; }

        public Guid DocumentID { get; set; }

        [Required]
        [StringLength(30)]
        public string DocumentType { get; set; }

        [StringLength(50)]
        public string Name { get; set; }

        public Guid ProfileID { get; set; }

        public byte[] Thumbnail { get; set; }
    }
}
