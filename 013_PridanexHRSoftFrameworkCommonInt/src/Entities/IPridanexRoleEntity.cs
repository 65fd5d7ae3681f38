using System;
using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexRoleEntity : IBaseEntity
    {
        #region Properties

        /// <summary>
        /// Holds permission entities, while IPridanexPermissionEntity.Roles holds only role IDs; the
        /// link is stored on both sides.
        /// </summary>
        IReadOnlyList<IPridanexPermissionEntity> Permissions { get; set; }

        string RoleName { get; set; }

        #endregion

        #region Methods
        
        /// <summary>
        /// Inserts a permission to the list of permissions.
        /// </summary>
        /// <param name="permission">Permission to be added.</param>
        /// <returns>True for successful insert.</returns>
        bool InsertPermission(IPridanexPermissionEntity permission);
        
        /// <summary>
        /// Removes a permission from the list of permissions.
        /// </summary>
        /// <param name="permissionID">Permission ID.</param>
        void RemovePermission(Guid permissionID);

        #endregion
    }
}
