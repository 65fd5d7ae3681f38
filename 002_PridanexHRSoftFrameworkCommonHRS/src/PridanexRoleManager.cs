/*
 * Creates roles in memory, reads and saves them through the role repository of the database
 * manager's unit of work, and answers permission checks for the active user held by the user
 * manager. The manager subscribes itself to the event aggregator when constructed. Whenever the
 * active user changes it raises PropertyChanged with an empty name, so anything bound to it
 * re-reads every property.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{    
    /// <summary>
    ///     This class can be used to manager the Roles of HRSoft-Application
    /// </summary>
    public class PridanexRoleManager : IPridanexRoleManager, IEventHandler<PridanexActiveUserChangedEvent>
    {
        #region Private fields

        private readonly IEventAggregator _eventAggregator;

        private readonly IPridanexRoleRepository _roleRepository;

        private readonly IPridanexUserManager _userManager;

        #endregion

        #region Constructor

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="databaseManager"><see cref="IPridanexDatabaseManager"/></param>
        /// <param name="userManager"><see cref="IPridanexUserManager"/></param>
        /// <param name="eventAggregator"><see cref="IEventAggregator"/></param>
        public PridanexRoleManager(IPridanexDatabaseManager databaseManager, IPridanexUserManager userManager, IEventAggregator eventAggregator)
        {
            if (databaseManager == null) throw new ArgumentNullException(nameof(databaseManager), "Database manager must not be null!");
            // The repository is taken from the unit of work once and kept for the lifetime of this
            // manager.
            if (databaseManager.UnitOfWork.RoleRepository == null) throw new ArgumentNullException(nameof(databaseManager.UnitOfWork.RoleRepository), "Role repository must not be null!");
            if (userManager == null) throw new ArgumentNullException(nameof(userManager), "UserManager must not be null!");

            _userManager = userManager;
            _eventAggregator = eventAggregator;
            // Subscribing in the constructor means active-user changes reach HandleEvent from this
            // point on.
            _eventAggregator.Subscribe(this);
            _roleRepository = databaseManager.UnitOfWork.RoleRepository;
        }

        #endregion

        #region Public properties
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Public methods

        /// <inheritdoc />
        public IPridanexRoleEntity CreateRole(string roleName)
        {
            // Only builds the entity; nothing is stored until SaveAsync is called.
            return new PridanexRoleEntity() { RoleName = roleName };
        }

        /// <inheritdoc />
        public async Task<IReadOnlyList<IPridanexRoleEntity>> GetAllRolesAsync()
        {
            // Copies the result into a read-only list; a null result from the repository is passed
            // on as null.
            return (await _roleRepository.GetAllRolesAsync().ConfigureAwait(false))?.ToList().AsReadOnly();
        }

        /// <inheritdoc />
        public async Task<IPridanexRoleEntity> GetRoleAsync(Guid id)
        {
            return await _roleRepository.GetRoleAsync(id).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async  Task<IPridanexRoleEntity> GetRoleAsync(string roleName)
        {
            return await _roleRepository.GetRoleAsync(roleName).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public bool HasPermission(string permissionName)
        {
            // A missing user manager, active user or role list all end in false below.
            var tempUserRoles = _userManager?.ActiveUser?.Roles?.ToList();

            if (tempUserRoles == null)
            {
                if (Logger.IsDebugEnabled) Logger.Debug($"Current user '{_userManager?.ActiveUser?.UserName}' does not have the permission '{permissionName}'");
                return false;
            }

            // Roles are held as IDs, and each one is looked up in turn by blocking on the async
            // call. The first role that grants the permission ends the loop. For example, with
            // roles A and B where only B grants it, two lookups happen and true is returned.
            foreach (var roleID in tempUserRoles)
            {   
                var tempRole = GetRoleAsync(roleID).Result;

                // Permission names are compared with ordinal, case-sensitive equality.
                if (!tempRole.Permissions.Any(p => p.PermissionName == permissionName)) continue;

                if (Logger.IsDebugEnabled) Logger.Debug($"Current user '{_userManager?.ActiveUser?.UserName}' has the permission '{permissionName}'");
                return true;
            }

            if (Logger.IsDebugEnabled) Logger.Debug($"Current user '{_userManager?.ActiveUser?.UserName}' does not have the permission '{permissionName}'");
            return false;
        }

        /// <inheritdoc />
        public async Task<bool> SaveAsync(IPridanexRoleEntity role)
        {
            // Always inserts and then saves, and returns true whenever neither repository call
            // throws.
            if (role == null) throw new ArgumentNullException(nameof(role), "Role to save must not be null!");

            if (Logger.IsDebugEnabled) Logger.Debug($"Saving the role with id '{role.ID}', name '{role.RoleName}'");

            await _roleRepository.InsertRoleAsync(role).ConfigureAwait(false);

            await _roleRepository.SaveAsync().ConfigureAwait(false);

            return true;
        }
        #endregion

        #region Handle events
        /// <inheritdoc/>
        public void HandleEvent(PridanexActiveUserChangedEvent tempEvent)
        {
            // An empty property name tells listeners that all properties may have changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty)); 
        }
        #endregion

        #region Logger

        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
