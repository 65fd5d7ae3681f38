/*
 * Describes one archive entry: board, component and profile names, creation date, remark, tracking
 * ID, an optional user, and the profile held both as an object and serialized with its ID.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexArchiveEntity : IBaseEntity
    {
        #region Properties

        string BoardName { get; set; }
        string ComponentName { get; set; }
        DateTime CreationDate { get; set; }

        IPridanexProfileEntity Profile { get; set; }

        string ProfileName { get; set; }

        string Remark { get; set; }

        /// <summary>
        /// Read-only here, while IPridanexDocumentEntity lets SerializedDocument be set.
        /// </summary>
        byte[] SerializedDocument { get; }

        string SerializedProfile { get; set; }
        Guid SerializedProfileID { get; set; }

        string TrackingID { get; set; }

        Guid? UserID { get; set; }

        string UserName { get; set; }
        #endregion
    }
}
