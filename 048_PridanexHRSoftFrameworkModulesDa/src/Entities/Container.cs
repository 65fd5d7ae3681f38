using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    /// <summary>
    /// A CLR-Object that represents a row on the container table
    /// </summary>
    [Table("Container")]
    public class Container
    {
        #region Properties

        /// <summary>
        /// Gets or sets the container Id
        /// </summary>
        /// <value>The container-Id</value>
        [Key]
        [Column(Order = 0)]
        public Guid ContainerID { get; set; }

        /// <summary>
        /// Gets or sets ContainerType
        /// </summary>
        /// <value>The container type</value>
        [Key]
        [Column(Order = 1)]
        public byte ContainerType { get; set; }

        /// <summary>
        /// Gets or sets the container value
        /// </summary>
        /// <value>The container value</value>
        public string ContainerValue { get; set; }

        /// <summary>
        /// Gets or sets the ID of the parent
        /// </summary>
        /// <value>The parent ID (GUID)</value>
        public Guid? ParentID { get; set; }
        #endregion Properties
    }
}
