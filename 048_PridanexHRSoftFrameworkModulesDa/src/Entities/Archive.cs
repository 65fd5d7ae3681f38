using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    /// <summary>
    /// A CLR-Object that represents a row on the archive table
    /// </summary>
    [Table("Archive")]
    public class Archive
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Archive ID
        /// </summary>
        /// <value>The Archive ID</value>
        public Guid ArchiveID { get; set; }

        /// <summary>
        /// Gets or sets the name of the Board
        /// </summary>
        /// <value>The name of the Board</value>
        [StringLength(100)]
        public string BoardName { get; set; }

        /// <summary>
        /// Gets or sets the Name of the component
        /// </summary>
        /// <value>The name of the component</value>
        [StringLength(100)]
        public string ComponentName { get; set; }

        /// <summary>
        /// Gets or sets the DateTime when the profile has been finished
        /// </summary>
        /// <value>The timestamp</value>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the Name for the Profile
        /// </summary>
        [StringLength(100)]
        public string ProfileName { get; set; }

        /// <summary>
        /// Gets or sets a remarkt of the finishing profile wrtitted by the user
        /// </summary>
        /// <value>A remark</value>
        public string Remark { get; set; }

        /// <summary>
        /// Gets or sets the serialized document file
        /// </summary>
        /// <value>The document</value>
        public byte[] SerializedDocument { get; set; }

        /// <summary>
        /// Gets or sets the serialized profile data
        /// </summary>
        [Required]
        public string SerializedProfile { get; set; }

        /// <summary>
        /// Gets or sets the primary key (GUID) of the Profile
        /// </summary>
        /// <value>The GUID</value>
        public Guid SerializedProfileID { get; set; }

        /// <summary>
        /// Gets or sets the tracking id of the archive item
        /// </summary>
        /// <value>The tracking id</value>
        [Required]
        [StringLength(100)]
        public string TrackingID { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the user that ended/archived the profile
        /// </summary>
        /// <value>The ID of the User</value>
        public Guid? UserID { get; set; }

        #endregion Properties
    }
}
