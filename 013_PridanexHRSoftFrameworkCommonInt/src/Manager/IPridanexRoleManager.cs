namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using Entities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading.Tasks;

    public interface IPridanexRoleManager
    {
        /// <summary>
        /// The interface does not inherit INotifyPropertyChanged; it declares only this event.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        IPridanexRoleEntity CreateRole(string roleName);

        Task<IReadOnlyList<IPridanexRoleEntity>> GetAllRolesAsync();

        Task<IPridanexRoleEntity> GetRoleAsync(Guid id);

        /// <summary>
        /// Get the role entity async
        /// </summary>
        /// <param name="roleName">name of the role</param>
        Task<IPridanexRoleEntity> GetRoleAsync(string roleName);

        /// <summary>
        /// Permission is checked by name string, not by PridanexPermissionName.
        /// </summary>
        bool HasPermission(string permissionName);
    }
}
