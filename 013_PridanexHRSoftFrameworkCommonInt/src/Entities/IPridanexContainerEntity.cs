/*
 * Holds a typed string value that can sit under another container through ParentID, which is
 * nullable.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexContainerEntity : IBaseEntity
    {
        #region Properties

        byte ContainerType { get; set; }

        string ContainerValue { get; set; }

        Guid? ParentID { get; set; }

        #endregion
    }
}
