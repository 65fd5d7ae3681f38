using System;
using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexPermissionEntity : IBaseEntity
    {
        #region Properties

        string Description { get; set; }

        /// <summary>
        /// HasPermission is a settable flag on the permission itself.
        /// </summary>
        bool HasPermission { get; set; }

        string PermissionName { get; set; }

        /// <summary>
        /// Holds role IDs, not role objects, whereas IPridanexRoleEntity holds permission objects;
        /// the two sides are kept in separate lists.
        /// </summary>
        IReadOnlyList<Guid> Roles { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Inserts a role ID to the list of roles of this permission.
        /// </summary>
        /// <param name="roleID">Role ID to be added.</param>
        /// <returns>True for successful insert.</returns>
        bool InsertRole(Guid roleID);
        
        /// <summary>
        /// Removes a role from the list of roles.
        /// </summary>
        /// <param name="roleID">Role ID.</param>
        void RemoveRole(Guid roleID);

        #endregion
    }
}
