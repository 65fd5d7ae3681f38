/*
 * Maps an ErrorLog row that ties an error number, an error name and a source type to a source and
 * a device by Guid, with optional occurrence and disappearance times and active and confirmed
 * flags.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    [Table("ErrorLog")]
    public class ErrorLog
    {
        [Key]
        public Guid ErrorLogID { get; set; }

        [Required]
        public Guid SourceID { get; set; }

        [Required]
        public Guid DeviceID { get; set; }

        [Required]
        public PridanexFwErrorNumber Error { get; set; }

        /// <summary>
        /// Nullable, like ErrorOccuredTime, so a row may be saved with neither time set.
        /// </summary>
        public DateTime? ErrorDisappearedTime { get; set; }

        public FwErrorName ErrorName { get; set; }

        public DateTime? ErrorOccuredTime { get; set; }

        [Required]
        public PridanexErrorSourceType ErrorSource { get; set; }

        public bool IsActive { get; set; }

        public bool IsConfirmed { get; set; }
    }
}
