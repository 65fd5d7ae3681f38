/*
 * Reads and writes roles and permissions through an Entity Framework context and converts between
 * the stored entities and the framework's role and permission entities with AutoMapper's static
 * Mapper. Every public method waits on the semaphore passed to the constructor before touching the
 * context and releases it in a finally block, so only one call at a time uses the context. Insert
 * and remove methods only change what the context tracks; nothing reaches the database until
 * SaveAsync calls SaveChangesAsync. Inserting a role either adds a new role or merges the incoming
 * one into the stored role, so that the stored role's permissions end up as the incoming list.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities;
using log4net;
using AutoMapper;
using Database = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Database;
using Permission = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities.Permission;
using Role = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities.Role;

#endregion

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer.Repositories
{
    /// <summary>
    /// Callers obtain it through IPridanexRoleRepository; the constructor is internal, so only code
    /// in the same assembly can create one.
    /// </summary>
    internal class PridanexRoleRepository : IPridanexRoleRepository
    {
        #region Private Fields

        /// <summary>
        /// Changes tracked here build up across calls until SaveAsync writes them together.
        /// </summary>
        private readonly Database _dbContext;
        /// <summary>
        /// Supplied by the caller, so it may also guard the same context elsewhere. SemaphoreSlim
        /// is not reentrant, so code that runs while it is held must not wait on it again.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        /// <summary>
        /// The logger is named after this class through the declaring type of the running static
        /// initializer.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Constructors

        /// <summary>
        /// Neither argument is checked for null; a null one fails on first use.
        /// </summary>
        internal PridanexRoleRepository(Database dbContext, SemaphoreSlim semaphore)
        {
            _dbContext = dbContext;
            _semaphore = semaphore;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Async method to get all permissions
        /// </summary>
        /// <returns>A list of all permission entities</returns>
        public async Task<IEnumerable<IPridanexPermissionEntity>> GetAllPermissionsAsync()
        {
            // Checking IsDebugEnabled first skips building the message when debug logging is off;
            // the other methods follow the same pattern.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Gets all Permissions");
            }

            // ConfigureAwait(false) lets the rest of the method continue on any thread instead of
            // the captured context.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            List<Permission> dbPermissions;
            try
            {
                dbPermissions = await _dbContext.Permissions.ToListAsync().ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

            // Mapping runs after the semaphore is released because it only touches the already
            // loaded list.
            return dbPermissions.ConvertAll(MapDbPermission2PermissionEntity);
        }

        /// <summary>
        /// Gets all roles
        /// </summary>
        /// <returns>A list of all IPridanexRoleEntity objects</returns>
        public async Task<IEnumerable<IPridanexRoleEntity>> GetAllRolesAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Gets all Roles");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The return sits inside try, so the finally block releases the semaphore only
                // after both the query and the mapping have finished.
                return
                (await _dbContext.Roles.ToListAsync().ConfigureAwait(false)).ConvertAll(MapDbRole2RoleEntity);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Gets the permission asynchronous.
        /// </summary>
        /// <param name="permissionID">The permission identifier.</param>
        /// <returns>The PermissionEntity in case of finding the specified Permission in the database. Otherwise nulls</returns>
        public async Task<IPridanexPermissionEntity> GetPermissionAsync(Guid permissionID)
        {
            // An empty Guid is rejected with ArgumentNullException; it derives from
            // ArgumentException, so handlers for either type catch it.
            if (permissionID.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("permissionID", "Permission ID must not be empty!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Gets all Permissions with the permissionID '" + permissionID + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);
            Permission dbPermission;
            try
            {
                // FindAsync looks among the entities the context already tracks before querying by
                // key, and yields null when neither has the ID.
                dbPermission = await _dbContext.Permissions.FindAsync(permissionID).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

            // A missing permission passes null to the mapper, so the result for an unknown ID
            // depends on how Mapper treats a null source.
            return MapDbPermission2PermissionEntity(dbPermission);
        }

        public async Task<IPridanexRoleEntity> GetRoleAsync(Guid roleID)
        {
            if (roleID.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("roleID", "Role must not be empty");
            }

            Role dbRole = null;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Gets the Role with the roleID '" + roleID + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Include loads the role's permissions in the same query, so the returned entity
                // carries them; the lookup by name below has no Include.
                dbRole = await _dbContext.Roles.Include(r => r.Permissions).FirstOrDefaultAsync(r => r.RoleID == roleID).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

            return MapDbRole2RoleEntity(dbRole);
        }

        public async Task<IPridanexRoleEntity> GetRoleAsync(string roleName)
        {
            // Whitespace-only names are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException("roleName", "Name of role must not be null or empty!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting the Role with the roleName '" + roleName + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);

            Role dbRole;
            try
            {
                dbRole = await _dbContext.Roles
                    .FirstOrDefaultAsync(r => r.RoleName == roleName).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

            return MapDbRole2RoleEntity(dbRole);
        }

        public async Task InsertPermissionAsync(IPridanexPermissionEntity permission)
        {
            if (permission == null)
            {
                throw new ArgumentNullException("permission", "Permission must not be null!");
            }

            if (!permission.IsValid())
            {
                // Validity is checked and logged before the semaphore is taken, so an invalid
                // permission never holds the lock.
                Logger.Fatal("The permission isnt valid");
                throw new InvalidDataException("Permission to persist is not valide!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Inserting the permission with the permissionName '" + permission.PermissionName + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The method works as an upsert: if the ID is already known, SetValues copies the
                // incoming values onto the tracked permission by matching property names and
                // leaves its roles unchanged. Returning inside try still releases the semaphore.
                Permission dbPermission = await _dbContext.Permissions.FindAsync(permission.ID).ConfigureAwait(false);

                if (dbPermission != null)
                {
                    _dbContext.Entry(dbPermission).CurrentValues.SetValues(permission);
                    return;
                }

                // A new permission is mapped with its roles attached and added, so the context
                // inserts it on the next SaveAsync.
                Permission perm = await MapPermissionEntity2DbPermissionAsync(permission);
                _dbContext.Permissions.Add(perm);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Inserts the role asynchronous.
        /// </summary>
        /// <param name="role">The role.</param>
        /// <returns>Task.</returns>
        /// <exception cref="System.ArgumentNullException">role;Role must not be null!</exception>
        public async Task InsertRoleAsync(IPridanexRoleEntity role)
        {
            if (role == null)
            {
                throw new ArgumentNullException("role", "Role must not be null!");
            }

            if (!role.IsValid())
            {
                throw new InvalidDataException("The role to persist is not valide!");
            }

            // Every permission in the role must be valid, and role.Permissions must not be null
            // here.
            if (role.Permissions.Any(p => !p.IsValid()))
            {
                throw new InvalidDataException("One or more permissions to persist are not valide!");
            }

            // Mapping happens before the lock and produces a detached Role whose Permission
            // objects are separate from any the context tracks.
            Role mappedRole = Mapper.Map<Role>(role);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Inserting the role with the roleName '" + role.RoleName + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Any queries the database, so a role that was added to the context but not yet
                // saved does not count as existing here.
                if (!_dbContext.Roles.Any(r => r.RoleID.Equals(role.ID)))
                {

                    // Existing permissions are exchanged for their tracked instances before the
                    // role is marked Added.
                    await UpdatePermissionsAsync(mappedRole);

                    _dbContext.Entry(mappedRole).State = EntityState.Added;
                }
                else
                {

                    // If FindAsync returns null, the method returns inside try, which also skips
                    // resetting HasChanged below.
                    Role dbRole = await _dbContext.Roles.FindAsync(role.ID).ConfigureAwait(false);
                    if (dbRole == null)
                    {
                        return;
                    }

                    // role.IsValid() was already required above, so HasChanged decides whether the
                    // role's own values are copied; permissions are merged either way.
                    if (role.HasChanged && role.IsValid())
                    {
                        _dbContext.Entry(dbRole).CurrentValues.SetValues(mappedRole);
                    }
                    // The merge comes first, so every incoming permission is linked to dbRole
                    // before the removal step runs.
                    await UpdatePermissionsAsync(mappedRole, dbRole).ConfigureAwait(false);

                    // The removal then drops any linked permission whose ID is not in the incoming
                    // list, so dbRole's permissions match that list.
                    RemovePermissionsFromRole(role.Permissions, dbRole);
                }
            }
            finally
            {
                _semaphore.Release();
            }
            // HasChanged is cleared only when the whole update completed; an exception leaves it
            // set.
            role.HasChanged = false;
        }

        /// <summary>
        /// Removes a permission by its permissionID asynchronous from the database.
        /// </summary>
        /// <param name="permissionID">The permission identifier.</param>
        /// <returns>Task.</returns>
        public async Task RemovePermissionAsync(Guid permissionID)
        {
            if (permissionID.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("permissionID", "Permission ID must not be empty");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Removing the role with the roleName '" + permissionID + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                Permission permission = await _dbContext.Permissions.FindAsync(permissionID).ConfigureAwait(false);
                // Remove only marks the permission as deleted; the row goes away on SaveAsync.
                _dbContext.Permissions.Remove(permission);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Removes an role by its roleID asynchronous from the database.
        /// </summary>
        /// <param name="roleID">The role identifier.</param>
        /// <returns>Task.</returns>
        public async Task RemoveRoleAsync(Guid roleID)
        {
            if (roleID.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("roleID", "Role ID must not be empty");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Removing the role with the roleID '" + roleID + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                Role role = await _dbContext.Roles.FindAsync(roleID).ConfigureAwait(false);
                // As with permissions, the role is deleted from the database only when SaveAsync
                // runs.
                _dbContext.Roles.Remove(role);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Writes every pending change from earlier Insert and Remove calls in one SaveChangesAsync
        /// call; without it those changes stay in the context.
        /// </summary>
        public async Task SaveAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Saving all Changes which were made in the DBContext");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps the database permission 2 permission entity.
        /// </summary>
        /// <param name="permission">The permission.</param>
        /// <returns>IPridanexPermissionEntity.</returns>
        private static IPridanexPermissionEntity MapDbPermission2PermissionEntity(Permission permission)
        {
            // Relies on a Permission to PridanexPermissionEntity map being configured on the
            // static Mapper before first use.
            return Mapper.Map<PridanexPermissionEntity>(permission);
        }

        /// <summary>
        /// Maps the database role 2 role entity.
        /// </summary>
        /// <param name="role">The role.</param>
        /// <returns>IPridanexRoleEntity.</returns>
        private static IPridanexRoleEntity MapDbRole2RoleEntity(Role role)
        {
            return Mapper.Map<PridanexRoleEntity>(role);
        }

        private static void RemovePermissionsFromRole(IEnumerable<IPridanexPermissionEntity> permissions, Role dbRole)
        {
            // Example: dbRole holds permissions A, B and C and the incoming list holds A and C, so
            // only B is selected. Each stored permission is checked against the whole incoming
            // list.
            List<Permission> dbPermissionsToRemove =
                dbRole.Permissions.Where(p => !permissions.Any(a => a.ID.Equals(p.PermissionID))).ToList();

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Removing a list of permissions for the role '" + dbRole.RoleName + "'");
            }
            // Both sides of the many-to-many link are updated so the tracked object graph stays
            // consistent when the context saves.
            dbPermissionsToRemove.ForEach(p =>
            {
                dbRole.Permissions.Remove(p);
                p.Roles.Remove(dbRole);
            });
        }

        private async Task<Permission> MapPermissionEntity2DbPermissionAsync(IPridanexPermissionEntity permissionEntity)
        {
            // If the mapper yields null, the method returns null without looking up any roles.
            Permission permission = Mapper.Map<Permission>(permissionEntity);

            if (permission == null)
            {
                return null;
            }

            // Roles holds role IDs. IDs with no matching role are skipped. Runs inside the
            // caller's lock, which SemaphoreSlim does not let it take again.
            foreach (Guid role in permissionEntity.Roles)
            {
                Role dbRole = await _dbContext.Roles.FindAsync(role).ConfigureAwait(false);

                if (dbRole != null)
                {
                    permission.Roles.Add(dbRole);
                }
            }
            return permission;
        }

        /// <summary>
        /// Used for a role that is not stored yet; after the loop the role refers to the tracked
        /// instance of every permission the context can find.
        /// </summary>
        private async Task UpdatePermissionsAsync(Role mappedRole)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Updating permissions for the mappedRole '" + mappedRole + "'");
            }

            // The list is copied because the loop changes mappedRole.Permissions. Runs inside the
            // caller's lock, which SemaphoreSlim does not let it take again.
            foreach (Permission permission in mappedRole.Permissions.ToList())
            {
                Permission dbPermission = await _dbContext.Permissions.FindAsync(permission.PermissionID).ConfigureAwait(false);
                if (dbPermission == null)
                {
                    mappedRole.Permissions.Add(permission);
                    continue;
                }
                // SetValues copies the incoming values onto the tracked permission, so saving the
                // role also updates that permission.
                _dbContext.Entry(dbPermission).CurrentValues.SetValues(permission);

                // The detached copy is exchanged for the tracked one so the role points at the
                // single instance the context tracks for that key.
                mappedRole.Permissions.Remove(permission);
                mappedRole.Permissions.Add(dbPermission);
            }
        }

        /// <summary>
        /// Merges the permissions asynchronous.
        /// </summary>
        /// <param name="mappedRole">The mapped role.</param>
        /// <param name="dbRole">The database role.</param>
        private async Task UpdatePermissionsAsync(Role mappedRole, Role dbRole)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Updating permissions for the mappedRole '" + mappedRole + "' and the dbRole '" + dbRole + "'");
            }

            // Runs inside the caller's lock, which SemaphoreSlim does not let it take again.
            foreach (Permission permission in mappedRole.Permissions.ToList())
            {
                Permission dbPermission = await _dbContext.Permissions.FindAsync(permission.PermissionID).ConfigureAwait(false);
                if (dbPermission == null)
                {
                    // A permission the context cannot find is linked as a new object, so the
                    // context inserts it along with the link on save.
                    dbRole.Permissions.Add(permission);
                    continue;
                }

                // Known permissions get their values updated from the incoming copy before dbRole
                // is pointed at the tracked instance.
                _dbContext.Entry(dbPermission).CurrentValues.SetValues(permission);

                dbRole.Permissions.Remove(permission);
                dbRole.Permissions.Add(dbPermission);
            }
        }

        #endregion
    }
}
