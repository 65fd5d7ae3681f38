/*
 * Declares asynchronous data access for roles and permissions in one repository. Each can be
 * listed, fetched by ID, inserted and removed, and a role can also be fetched by name. A single
 * SaveAsync serves both kinds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess
{
    public interface IPridanexRoleRepository
    {
        #region Methods
        Task<IEnumerable<IPridanexPermissionEntity>> GetAllPermissionsAsync();
        Task<IEnumerable<IPridanexRoleEntity>> GetAllRolesAsync();
        Task<IPridanexPermissionEntity> GetPermissionAsync(Guid permissionID);

        Task<IPridanexRoleEntity> GetRoleAsync(Guid roleID);

        /// <summary>
        /// Matches against RoleName on IPridanexRoleEntity.
        /// </summary>
        Task<IPridanexRoleEntity> GetRoleAsync(string roleName);

        Task InsertPermissionAsync(IPridanexPermissionEntity permission);
        Task InsertRoleAsync(IPridanexRoleEntity role);
        Task RemovePermissionAsync(Guid permissionID);
        /// <summary>
        /// Removal takes only an ID here, unlike the profile repository, which also accepts the
        /// entity.
        /// </summary>
        Task RemoveRoleAsync(Guid roleID);
        Task SaveAsync();

        #endregion
    }
}
