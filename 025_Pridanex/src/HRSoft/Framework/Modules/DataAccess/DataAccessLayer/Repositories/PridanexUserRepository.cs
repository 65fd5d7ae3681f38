#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.IxveFen;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities;
using log4net;
using Microsoft.Practices.ObjectBuilder2;
using Database = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Database;

#endregion

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer.Repositories
{
    /// <summary>
    /// Represents a object for accessing all data of the user-object.
    /// </summary>
    internal class PridanexUserRepository : IPridanexUserRepository
    {
        #region Constants and Fields

        /// <summary>
        /// Gets or sets the <see cref="PridanexProfileRepository"/> object for accessing the profiles.
        /// </summary>
        public PridanexProfileRepository ProfileRepository { get; set; }

        /// <summary>
        /// The logger object for error logging.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The <see cref="Database" /> object for accessing the data store in which the user are saved.
        /// </summary>
        private readonly Database _dbContext;

        /// <summary>
        /// The <see cref="SemaphoreSlim"/> object for ensuring that only one thread is writing to the <see cref="_dbContext"/>.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initialises a new <see cref="PridanexUserRepository" /> object.
        /// </summary>
        /// <param name="dbContext">The <see cref="Database" /> object for accessing the data store.</param>
        /// <param name="semaphore">The <see cref="SemaphoreSlim"/> object to ensure that only one thread is accessing the <see cref="_dbContext"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dbContext" /> must not be <c>null</c>!</exception>
        internal PridanexUserRepository(Database dbContext, SemaphoreSlim semaphore)
        {
            // The semaphore is supplied by the caller rather than created here, so whoever builds
            // the repository decides which instances share it.
            if (dbContext == null)
            {
                throw new ArgumentNullException("dbContext", "Database context must not be <null>");
            }

            _dbContext = dbContext;
            _semaphore = semaphore;
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Retrieves the entities of all user.
        /// </summary>
        /// <returns>An <see cref="Task{TResult}"/> object for awaiting the operation. The result will be the <see cref="IEnumerable{T}"/> of <see cref="IPridanexUserEntity"/>.</returns>
        public async Task<IEnumerable<IPridanexUserEntity>> GetAllUsersAsync()
        {
            List<IPridanexUserEntity> userEntities;
            try
            {
                // The guard skips the log call when debug logging is off.
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Getting all users asnyc");
                }

                await _semaphore.WaitAsync()
                                .ConfigureAwait(false);
                List<User> users = await _dbContext.Users
                                                   .Include(u => u.Profiles)
                                                   .Include(u => u.Roles)
                                                   .Include(u => u.UserSettings)
                                                   .ToListAsync()
                                                   .ConfigureAwait(false);

                // Each stored user goes through MapDbUser2UserEntity, which throws on a null
                // element.
                userEntities = users.ConvertAll(MapDbUser2UserEntity);
            }
            finally
            {
                _semaphore.Release();
            }

            foreach (IPridanexUserEntity u in userEntities)
            {
                u.Profiles = new List<IPridanexProfileEntity>(await ProfileRepository.GetAllProfilesOfUserAsync(u.ID)
                                                                   .ConfigureAwait(false));
                u.HasChanged = false;
            }

            return userEntities;
        }

        /// <summary>
        /// Retrieves the <see cref="IPridanexUserEntity" /> with the given <paramref name="id" />.
        /// </summary>
        /// <param name="id">The ID of the user to retrieve.</param>
        /// <returns>
        /// An <see cref="Task{TResult}" /> object for awaiting the operation. The result will be the
        /// <see cref="IPridanexUserEntity" /> to look for or <c>null</c> if there isn´t a user with the specified ID.
        /// </returns>
        public async Task<IPridanexUserEntity> GetUserAsync(Guid id)
        {
            // An empty GUID is rejected before any semaphore is taken.
            if (id.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("id", "User ID must not be empty!");
            }

            User user = null;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting the user with the ID '" + id + "'");
            }

            // Every acquisition is released before the next call that acquires the semaphore
            // again. SemaphoreSlim is not reentrant, so waiting on it twice while holding it never
            // returns.
            await _semaphore.WaitAsync()
                            .ConfigureAwait(false);
            try
            {
                user = await _dbContext.Users.Include(u => u.Profiles)
                                       .Include(u => u.Roles)
                                       .Include(u => u.UserSettings)
                                       .FirstOrDefaultAsync(u => u.UserID == id)
                                       .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

            // The semaphore has already been released here, so the mapping and the profile lookup
            // below run outside it.
            if (user == null)
            {
                return null;
            }

            IPridanexUserEntity userEntity = MapDbUser2UserEntity(user);

            // Profiles come from the profile repository rather than from the Include above.
            userEntity.Profiles = new List<IPridanexProfileEntity>(await ProfileRepository.GetAllProfilesOfUserAsync(id)
                                                                       .ConfigureAwait(false));

            // A freshly loaded entity counts as unchanged, so the flag set while its properties
            // were filled is cleared.
            userEntity.HasChanged = false;

            return userEntity;
        }

        /// <summary>
        /// Retrieves the <see cref="IPridanexUserEntity" /> with the given <paramref name="userName" />.
        /// </summary>
        /// <param name="userName">The username of the user to retrieve.</param>
        /// <returns>
        /// An <see cref="Task{TResult}" /> object for awaiting the operation. The result will be the
        /// <see cref="IPridanexUserEntity" /> to look for or <c>null</c> if there isn´t a user with the specified username.
        /// </returns>
        public async Task<IPridanexUserEntity> GetUserByUserNameAsync(String userName)
        {
            // Null, empty and whitespace-only names are rejected before the store is queried.
            if (String.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentNullException("userName", "Username must not be null or empty!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting the user with the userName '" + userName + "'");
            }

            await _semaphore.WaitAsync()
                            .ConfigureAwait(false);
            User dbUser;

            try
            {
                dbUser = await _dbContext.Users.Include(u => u.Profiles)
                                         .Include(u => u.Roles)
                                         .Include(u => u.UserSettings)
                                         .FirstOrDefaultAsync(u => u.Username == userName)
                                         .ConfigureAwait(false);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            finally
            {
                _semaphore.Release();
            }

            if (dbUser == null)
            {
                return null;
            }

            IPridanexUserEntity user = MapDbUser2UserEntity(dbUser);

            user.Profiles = new List<IPridanexProfileEntity>(await ProfileRepository.GetAllProfilesOfUserAsync(dbUser.UserID)
                                                                       .ConfigureAwait(false));
            user.HasChanged = false;

            return user;
        }

        /// <summary>
        /// Inserts the given <paramref name="user" />, so this settings could be persisted by the
        /// <see cref="IPridanexDataStorage" />-object.
        /// </summary>
        /// <param name="user">The <see cref="IPridanexUserEntity" /> to insert.</param>
        /// <returns>An <see cref="Task" /> object for awaiting the operation to complete</returns>
        /// <exception cref="ArgumentNullException"><paramref name="user" /> must not be <c>null</c>!</exception>
        /// <exception cref="PridanexInvalidDataException">
        /// <paramref name="user" /> must be in a valid state. Use <see cref="IBaseEntity.IsValid" /> to check if entity is in a
        /// valid state.
        /// </exception>
        public async Task InsertAsync(IPridanexUserEntity user)
        {
            // Validation runs before any semaphore is taken. A null user, an invalid user, profile
            // or setting stops the insert before anything is tracked.
            CheckIsValid(user);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Inserting the user with the ID '" + user.ID + "'");
            }

            await _semaphore.WaitAsync()
                            .ConfigureAwait(false);
            User dbUser;

            try
            {
                dbUser = await _dbContext.Users.Include(u => u.Profiles)
                                         .Include(u => u.Roles)
                                         .Include(u => u.UserSettings)
                                         .FirstOrDefaultAsync(u => u.UserID == user.ID)
                                         .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

            // A null result from the mapper is treated as a mapping configuration failure.
            User mappedUser = Mapper.Map<User>(user);
            if (mappedUser == null)
            {
                throw new AutoMapperConfigurationException("Unexpected error during mapping process.");
            }

            if (dbUser == null)
            {
                // Profiles are resolved before the user is marked Added, so the user refers to
                // stored profile instances wherever one exists.
                await AddProfileToUserAsync(mappedUser)
                    .ConfigureAwait(false);
                user.Profiles.ForEach(profile => profile.InsertUser(user.ID));
                await ProfileRepository.InsertAsync(user.Profiles)
                                       .ConfigureAwait(false);

                // Resolves every role ID to a stored Role. A missing role throws here, before the
                // user is marked Added.
                await UpdateRolesAsync(user, mappedUser)
                    .ConfigureAwait(false);

                await _semaphore.WaitAsync()
                                .ConfigureAwait(false);

                try
                {
                    // Only marks the user for insertion. Nothing reaches the store until
                    // SaveAsync.
                    _dbContext.Entry(mappedUser).State = EntityState.Added;
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            else
            {
                await _semaphore.WaitAsync()
                                .ConfigureAwait(false);

                try
                {
                    // CurrentValues.SetValues copies only scalar properties. Profiles, roles and
                    // settings of the stored user are reconciled in InsertExistingUserAsync.
                    _dbContext.Entry(dbUser).CurrentValues.SetValues(mappedUser);
                }
                finally
                {
                    _semaphore.Release();
                }

                // Loads the user again by ID. The context is tracking it after the lookup above,
                // so the changed values copied here are still on it.
                await InsertExistingUserAsync(user)
                    .ConfigureAwait(false);
            }

            // The flag is reset even though the data is only written by a later SaveAsync.
            user.HasChanged = false;
        }

        /// <summary>
        /// Removes the user with the given <paramref name="userID" />.
        /// </summary>
        /// <param name="userID">The ID of the user to remove.</param>
        /// <returns>An <see cref="Task" /> object for awaiting the operation to complete.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="userID" /> must not be <see cref="Guid.Empty"/>!</exception>
        public async Task RemoveAsync(Guid userID)
        {
            if (userID.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("userID", "User ID must not be empty!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Removing the user with the ID '" + userID + "'");
            }

            await _semaphore.WaitAsync()
                            .ConfigureAwait(false);

            try
            {
                // If no user has this ID, nothing is removed and no error is raised.
                User user = await _dbContext.Users.FirstOrDefaultAsync(u => u.UserID == userID)
                                            .ConfigureAwait(false);

                if (user != null)
                {
                    _dbContext.Users.Remove(user);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Saves all the changes which made to the underlying <see cref="DbContext"/> object.
        /// </summary>
        /// <returns>An <see cref="Task"/> object for awaiting the operation to complete.</returns>
        public async Task SaveAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Saving all the changes which werde made to the dbContext");
            }

            await _semaphore.WaitAsync()
                            .ConfigureAwait(false);

            try
            {
                // The only place in this class that writes to the store. All other methods only
                // change what the context tracks.
                await _dbContext.SaveChangesAsync()
                                .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Retrieves the stored <see cref="User" />-object with the given <paramref name="id" />.
        /// </summary>
        /// <param name="id">The ID of the object to ger.</param>
        /// <returns>
        /// An <see cref="Task{TResult}" /> object for awaiting the operation which will return the stored
        /// <see cref="User" />-object or <c>null</c> if there isn´t a matching one.
        /// </returns>
        internal async Task<User> GetDbUserAsync(Guid id)
        {
            if (id.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("id", "User ID must not be empty!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting the user with the ID '" + id + "'");
            }

            await _semaphore.WaitAsync()
                            .ConfigureAwait(false);

            try
            {
                return await _dbContext.Users.Include(u => u.Profiles)
                                       .Include(u => u.Roles)
                                       .Include(u => u.UserSettings)
                                       .FirstOrDefaultAsync(u => u.UserID == id)
                                       .ConfigureAwait(false);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Maps the <see cref="User"/>-object stored in the dataStore into a <see cref="IPridanexUserEntity"/> object via <see cref="Mapper"/>.
        /// </summary>
        /// <param name="user">The <see cref="User"/> to map.</param>
        /// <returns>The <see cref="IPridanexUserEntity"/> to map.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="user"/> must not be <c>null</c>!</exception>
        private static IPridanexUserEntity MapDbUser2UserEntity(User user)
        {
            // Also used as the Converter for List.ConvertAll, where a null element surfaces as
            // ArgumentNullException.
            if (user == null)
            {
                throw new ArgumentNullException("user", "User to convert must not be <null>!");
            }

            return Mapper.Map<PridanexUserEntity>(user);
        }

        /// <summary>
        /// Removes the connection between the given <paramref name="dbUser"/> and the given <paramref name="user"/>.
        /// </summary>
        /// <param name="dbUser">The <see cref="User"/> to disconnect.</param>
        /// <param name="user">The <see cref="User"/> which tells which profile to remove from the <paramref name="dbUser"/>.</param>
        private static void RemoveProfileFromUser(User dbUser, User user)
        {
            // ToList fixes the set to remove before the loop, because the loop body shrinks
            // dbUser.Profiles. Only the link between user and profile is removed, from both sides;
            // the profile itself stays in the context.
            foreach (Profile profile in dbUser.Profiles.Where(p => user.Profiles.Any(a => a.ProfileID.Equals(p.ProfileID)) == false)
                                              .ToList())
            {
                profile.Users.Remove(dbUser);
                dbUser.Profiles.Remove(profile);
            }
        }

        /// <summary>
        /// Removes all roles from the given <paramref name="dbUser"/> which are not part of the given <paramref name="userEntity"/>.
        /// </summary>
        /// <param name="userEntity">The user that define all the user have to get.</param>
        /// <param name="dbUser">The <see cref="User"/> which represents all the roles stored in the data store.</param>
        private static void RemoveRoles(IPridanexUserEntity userEntity, User dbUser)
        {
            // With stored roles {R1, R2, R3} and entity roles {R1, R3}, only R2 is unlinked. The
            // role entity is not removed from the context.
            dbUser.Roles.Where(r => userEntity.Roles.Contains(r.RoleID) == false)
                  .ToList()
                  .ForEach(r =>
                  {
                      r.Users.Remove(dbUser);
                      dbUser.Roles.Remove(r);
                  });
        }

        /// <summary>
        /// Add the <see cref="Profile"/>-objects from the given <see cref="User"/> to the given user. 
        /// If a <see cref="Profile"/> is not stored in the dataStore it gets persisted.
        /// </summary>
        /// <param name="mappedUser">The <see cref="User"/> which contains the profiles to add to the given <paramref name="dbUser"/>.</param>
        /// <param name="dbUser">The <see cref="User"/> which represents the entity in the dataStore.</param>
        private async Task AddProfileToUserAsync(User mappedUser, User dbUser)
        {
            // Only dbUser.Profiles and the profiles' user lists change inside this loop, so
            // mappedUser.Profiles can be walked directly without copying it first.
            foreach (Profile profile in mappedUser.Profiles)
            {
                Profile dbProfile = await ProfileRepository.GetDbProfileAsync(profile.ProfileID)
                                                           .ConfigureAwait(false);

                await _semaphore.WaitAsync()
                                .ConfigureAwait(false);

                try
                {
                    if (dbProfile == null)
                    {
                        _dbContext.Profiles.Add(profile);
                        dbUser.Profiles.Add(profile);
                        profile.Users.Add(dbUser);
                    }
                    else
                    {
                        // Copies the incoming profile's scalar values onto the stored profile,
                        // then links the stored instance to the user instead of the mapped one.
                        _dbContext.Entry(dbProfile)
                                  .CurrentValues.SetValues(profile);
                        dbUser.Profiles.Remove(profile);
                        dbUser.Profiles.Add(dbProfile);
                        dbProfile.Users.Add(dbUser);
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Add the <see cref="Profile"/>-objects from the given <see cref="User"/> to connect them with the user. 
        /// If a <see cref="Profile"/> is not stored in the dataStore it gets persisted.
        /// </summary>
        /// <param name="mappedUser">The <see cref="User"/> which contains the profiles to persist and connect to the user.</param>
        private async Task AddProfileToUserAsync(User mappedUser)
        {
            // The list is copied because the loop removes and adds entries of mappedUser.Profiles,
            // and changing a collection while a foreach walks it throws InvalidOperationException.
            List<Profile> oldProfiles = new List<Profile>(mappedUser.Profiles);
            foreach (Profile profile in oldProfiles)
            {
                Profile dbProfile = await ProfileRepository.GetDbProfileAsync(profile.ProfileID)
                                                           .ConfigureAwait(false);

                if (dbProfile == null)
                {
                    await _semaphore.WaitAsync()
                                    .ConfigureAwait(false);

                    try
                    {
                        _dbContext.Profiles.Add(profile);
                    }
                    finally
                    {
                        _semaphore.Release();
                    }

                    mappedUser.Profiles.Add(profile);
                    profile.Users.Add(mappedUser);
                }
                else
                {
                    // The mapped profile is swapped for the instance the profile repository
                    // returned, so the user refers to the stored profile rather than to a second
                    // copy with the same ProfileID.
                    mappedUser.Profiles.Remove(profile);
                    mappedUser.Profiles.Add(dbProfile);
                    dbProfile.Users.Add(mappedUser);
                }
            }
        }

        /// <summary>
        /// Checks if the given <paramref name="user"/> is in a valid state. If not throw an <see cref="PridanexInvalidDataException"/>.
        /// </summary>
        /// <param name="user">The <see cref="IPridanexUserEntity"/> to check.</param>
        /// <exception cref="ArgumentNullException"><paramref name="user"/> must not be <c>null</c>!</exception>
        /// <exception cref="PridanexInvalidDataException"><paramref name="user"/> or a object held by it is not in a valid state!</exception>
        private void CheckIsValid(IPridanexUserEntity user)
        {
            // Checks run in a fixed order: the user first, then its profiles, then its settings.
            // The first failure throws.
            if (user == null)
            {
                throw new ArgumentNullException("user", "User must not be null!");
            }

            if (user.IsValid() == false)
            {
                throw new PridanexInvalidDataException("The user to persist is not valide!");
            }

            if (user.Profiles.Any(p => p.IsValid() == false))
            {
                throw new PridanexInvalidDataException("One or more profiles to persist are not valide!");
            }

            if (user.UserSettings.Any(u => u.IsValid() == false))
            {
                throw new PridanexInvalidDataException("One or more user settings to persist are not valide!");
            }
        }

        /// <summary>
        /// Maps all the presen properties of the given <paramref name="userEntity"/> to the corresponding properties of the stored user.
        /// </summary>
        /// <param name="userEntity">The <see cref="IPridanexUserEntity"/> to map with.</param>
        /// <returns>An <see cref="Task"/> object for awaiting tp operation.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="userEntity"/> must not be <c>null</c>!</exception>
        private async Task InsertExistingUserAsync(IPridanexUserEntity userEntity)
        {
            // Returns quietly when no user with the entity's ID is stored, so no profiles,
            // settings or roles are touched.
            if (userEntity == null)
            {
                throw new ArgumentNullException("userEntity", "User must not be null!");
            }

            await _semaphore.WaitAsync()
                            .ConfigureAwait(false);

            User dbUser;
            try
            {
                dbUser = await _dbContext.Users.Include(u => u.Profiles)
                                         .Include(u => u.Roles)
                                         .Include(u => u.UserSettings)
                                         .FirstOrDefaultAsync(u => u.UserID == userEntity.ID)
                                         .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

            if (dbUser == null)
            {
                return;
            }

            User mappedUser = Mapper.Map<User>(userEntity);

            // Profiles are added and updated first, then links to profiles missing from the entity
            // are dropped. With stored profiles {A, B} and incoming {B, C}, the user holds {A, B,
            // C} after the add step and {B, C} after the removal.
            await UpdateProfilesAsync(userEntity, dbUser, mappedUser)
                .ConfigureAwait(false);

            // Compares by ProfileID against mappedUser, which is built from the same entity as the
            // profiles added above, so nothing just added is removed again.
            RemoveProfileFromUser(dbUser, mappedUser);

            // Settings and roles follow the same order as profiles: add or update, then remove
            // whatever the entity no longer holds.
            await UpdateUserSettingsAsync(userEntity, dbUser)
                .ConfigureAwait(false);

            RemoveUserSettings(userEntity, dbUser);

            await UpdateRolesAsync(userEntity, dbUser)
                .ConfigureAwait(false);

            RemoveRoles(userEntity, dbUser);
        }

        /// <summary>
        /// Removes all the old <see cref="UserSetting"/> which are not part of the user entity.
        /// </summary>
        /// <param name="userEntity">The <see cref="IPridanexUserEntity"/> to check for the current <see cref="UserSetting"/>.</param>
        /// <param name="dbUser">The <see cref="User"/> which contains the old <see cref="UserSetting"/> to remove.</param>
        private void RemoveUserSettings(IPridanexUserEntity userEntity, User dbUser)
        {
            // A null user means there are no stored settings to compare against.
            if (dbUser == null)
            {
                return;
            }

            // Unlike profiles and roles, settings missing from the entity are removed from the
            // context, not just unlinked from the user. Matching is by entity ID against
            // SettingsID.
            foreach (UserSetting setting in dbUser.UserSettings.Where(d => userEntity.UserSettings.Any(a => a.ID.Equals(d.SettingsID)) == false)
                                                  .ToList())
            {
                // Synchronous Wait: the calling thread blocks until the semaphore is free.
                _semaphore.Wait();
                try
                {
                    dbUser.UserSettings.Remove(setting);
                    _dbContext.UserSettings.Remove(setting);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Connects the <see cref="Profile"/>-objects of <paramref name="mappedUser"/> with the <paramref name="dbUser"/> and persists the profiles of <paramref name="userEntity"/>.
        /// </summary>
        /// <param name="userEntity">The <see cref="IPridanexUserEntity"/> with all the profiles to stay.</param>
        /// <param name="dbUser">The <see cref="User"/> which represents the connected <see cref="Profile"/>-objects from the dataStore.</param>
        /// <param name="mappedUser">The <see cref="User"/> which contains the <see cref="Profile"/>-objects to insert into the dataStore.</param>
        /// <returns>An <see cref="Task"/> object for awaiting the operation.</returns>
        private async Task UpdateProfilesAsync(IPridanexUserEntity userEntity, User dbUser, User mappedUser)
        {
            // Links the stored user to stored or new profiles first, then hands the entity's
            // profiles to the profile repository for insertion.
            await AddProfileToUserAsync(mappedUser, dbUser)
                .ConfigureAwait(false);

            await ProfileRepository.InsertAsync(userEntity.Profiles)
                                   .ConfigureAwait(false);
        }

        /// <summary>
        /// Adds all the new roles which existed in <paramref name="userEntity"/> to the <paramref name="dbUser"/>.
        /// </summary>
        /// <param name="userEntity">The <see cref="IPridanexUserEntity"/> which contains all the roles to add.</param>
        /// <param name="dbUser">The <see cref="User"/> to add the roles to.</param>
        /// <returns>An <see cref="Task"/> object for awaiting the operation.</returns>
        private async Task UpdateRolesAsync(IPridanexUserEntity userEntity, User dbUser)
        {
            // Every role must already be stored. A missing one throws InvalidOperationException
            // with its ID under Data["ID"], and roles before it in the loop stay attached.
            foreach (Guid role in userEntity.Roles)
            {
                await _semaphore.WaitAsync()
                                .ConfigureAwait(false);

                Role dbRole;
                try
                {
                    dbRole = await _dbContext.Roles.Include(r => r.Users)
                                             .Include(r => r.Permissions)
                                             .FirstOrDefaultAsync(r => r.RoleID == role)
                                             .ConfigureAwait(false);
                }
                finally
                {
                    _semaphore.Release();
                }

                if (dbRole == null)
                {
                    throw new InvalidOperationException("The role to add to user doesn´t exists!") { Data = { { "ID", role } } };
                }

                // Guards against linking the same role twice. Duplicate IDs in userEntity.Roles
                // are caught here as well, because the first one has already been added when the
                // second is checked.
                if (dbUser.Roles.Any(r => r.RoleID.Equals(dbRole.RoleID)) == false)
                {
                    dbUser.Roles.Add(dbRole);
                }
            }
        }

        /// <summary>
        /// Map all data from the <paramref name="userEntity"/> to the corresponding <paramref name="dbUser"/> settings.
        /// </summary>
        /// <param name="userEntity">The <see cref="IPridanexUserEntity"/> to map the data from.</param>
        /// <param name="dbUser">The <see cref="User"/> to update.</param>
        /// <returns>An <see cref="Task"/> object for awaiting the operation.</returns>
        private async Task UpdateUserSettingsAsync(IPridanexUserEntity userEntity, User dbUser)
        {
            // Only settings flagged HasChanged are written. If none are flagged, the method
            // returns without touching the semaphore.
            List<IPridanexUserSettingsEntity> changedSettings = userEntity.UserSettings.Where(d => d.HasChanged)
                                                                      .ToList();

            if (changedSettings.Count == 0)
            {
                return;
            }

            foreach (IPridanexUserSettingsEntity changedSettingsEntity in changedSettings)
            {
                await _semaphore.WaitAsync()
                                .ConfigureAwait(false);

                try
                {
                    // FindAsync looks at entities the context already tracks before it queries the
                    // store.
                    UserSetting setting = await _dbContext.UserSettings.FindAsync(changedSettingsEntity.ID)
                                                    .ConfigureAwait(false);
                    UserSetting mappedSetting = Mapper.Map<UserSetting>(changedSettingsEntity);

                    if (setting == null)
                    {
                        // A new setting is attached through the user's navigation collection, so
                        // it becomes part of the user's graph instead of being added to the
                        // context directly.
                        dbUser.UserSettings.Add(mappedSetting);
                    }
                    else
                    {
                        _dbContext.Entry(setting)
                                  .CurrentValues.SetValues(mappedSetting);
                    }
                }
                finally
                {
                    _semaphore.Release();
                }

                // The flag is cleared only after the setting has been applied and the semaphore
                // released.
                changedSettingsEntity.HasChanged = false;
            }
        }

        #endregion
    }
}
