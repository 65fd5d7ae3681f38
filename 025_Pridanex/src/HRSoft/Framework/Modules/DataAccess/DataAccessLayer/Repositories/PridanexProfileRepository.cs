/*
 * Reads and writes profiles through an Entity Framework context, together with their time zones,
 * heater configurations, documents, image processing parameters, placer position and users, and
 * maps between database entities and profile entities with AutoMapper. Every use of the context
 * sits between Wait and Release on a semaphore that is handed in with the context, and the lock is
 * released before any call to another method that takes it. Reads all load the same set of related
 * data and map the result. Inserts validate the profile and then either add it as new or copy
 * changed values onto the tracked database profile and reconcile each child collection. Removals
 * only stage a delete, and nothing is written to the database until SaveAsync runs.
 */
namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer.Repositories
{
    #region Using Directives (18)

    using AutoMapper;
    using DataAccess.EntityFramework;
    using DataAccess.EntityFramework.Entities;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;
    using Microsoft.Practices.ObjectBuilder2;
    using Pridanex.HRSoft.Framework.Common.IxveFen;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
    using Database = DataAccess.EntityFramework.Database;
    using Profile = DataAccess.EntityFramework.Entities.Profile;
    using TimeZone = DataAccess.EntityFramework.Entities.TimeZone;

    #endregion

    /// <summary>
    /// Write methods here only stage changes in the shared context, and SaveAsync must be called
    /// afterwards to write them to the database. Each staged part has its HasChanged flag cleared
    /// as soon as it is staged, so a second insert of an unchanged graph stages no value updates.
    /// </summary>
    internal class PridanexProfileRepository : IPridanexProfileRepository
    {
        #region Fields (3)

        /// <summary>
        /// GetCurrentMethod runs inside the static initializer, so DeclaringType resolves to this
        /// class and every instance shares one logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Database _dbContext;
        /// <summary>
        /// SemaphoreSlim does not track which caller owns it, so a nested Wait counts as a second
        /// entry. If the instance admits one holder, calling a method that takes it while it is
        /// already held would wait forever, which is why every method here releases it before
        /// delegating.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        #endregion

        #region Constructors (1)

        /// <summary>
        /// Both arguments are stored as given. Any other code holding the same semaphore is
        /// serialized with this repository's use of the context.
        /// </summary>
        internal PridanexProfileRepository(Database dbContext, SemaphoreSlim semaphore)
        {
            _dbContext = dbContext;
            _semaphore = semaphore;
        }

        #endregion

        #region Properties (1)

        /// <summary>
        /// Used to resolve user IDs into database users when a profile is persisted. It must be
        /// assigned before any profile that has users is inserted, or the call on it throws
        /// NullReferenceException.
        /// </summary>
        public PridanexUserRepository UserRepository { get; set; }

        #endregion Properties

        #region Methods (24)

        // Public Methods (10) 

        public IEnumerable<IPridanexProfileEntity> GetAllProfiles()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting all profiles");
            }

            // The lock covers only the query. ConvertAll runs on the materialized list, so mapping
            // never touches the context while another caller holds it.
            _semaphore.Wait();

            try
            {
                // Time zones, their heater configs, documents, image parameters, users and placer
                // position are all eager-loaded, so the mapper finds every navigation property
                // filled. Every read in this class uses the same include set.
                return
                    _dbContext.Profiles.Include(p => p.TimeZones)
                        .Include(p => p.TimeZones.Select(tz => tz.HeaterConfig))
                        .Include(p => p.Documents)
                        .Include(p => p.ImageProcessingParameter)
                        .Include(p => p.Users)
                        .Include(p => p.PlacerPosition)
                        .ToList()
                        .ConvertAll(MapDbProfile2PridanexProfile);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Same query and mapping as GetAllProfiles. The lock is awaited rather than blocked on,
        /// and ConfigureAwait(false) lets the continuations run without the caller's
        /// synchronization context.
        /// </summary>
        public async Task<IEnumerable<IPridanexProfileEntity>> GetAllProfilesAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting all profiles Async");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return (await
                    _dbContext.Profiles.Include(p => p.TimeZones)
                        .Include(p => p.TimeZones.Select(tz => tz.HeaterConfig))
                        .Include(p => p.Documents)
                        .Include(p => p.ImageProcessingParameter)
                        .Include(p => p.Users)
                        .Include(p => p.PlacerPosition)
                        .ToListAsync().ConfigureAwait(false)).ConvertAll(MapDbProfile2PridanexProfile); 
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Returns only the profiles whose Users collection contains the given ID, with the same
        /// related data as the other reads. A user with no profiles yields an empty sequence.
        /// </summary>
        public async Task<IEnumerable<IPridanexProfileEntity>> GetAllProfilesOfUserAsync(Guid userID)
        {
            // Guid.Empty is rejected with ArgumentNullException before the lock is taken.
            if (userID.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("userID", "User ID must not be empty!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting all profiles of the user with the ID '" + userID + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return (await _dbContext.Profiles.Where(p => p.Users.Any(u => u.UserID.Equals(userID)))
                    .Include(p => p.TimeZones)
                    .Include(p => p.TimeZones.Select(tz => tz.HeaterConfig))
                    .Include(p => p.Documents)
                    .Include(p => p.ImageProcessingParameter)
                    .Include(p => p.Users)
                    .Include(p => p.PlacerPosition)
                    .ToListAsync().ConfigureAwait(false)).ConvertAll(MapDbProfile2PridanexProfile); 
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public IPridanexProfileEntity GetProfile(Guid id)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting the profile with the ID '" + id + "'");
            }

            _semaphore.Wait();

            // Declared outside the try block so the result survives the finally that releases the
            // lock. Mapping then happens unlocked.
            Profile profile;
            try
            {
                profile =
                    _dbContext.Profiles.Include(p => p.TimeZones)
                        .Include(p => p.TimeZones.Select(tz => tz.HeaterConfig))
                        .Include(p => p.Documents)
                        .Include(p => p.ImageProcessingParameter)
                        .Include(p => p.Users)
                        .Include(p => p.PlacerPosition)
                        .FirstOrDefault(p => p.ProfileID == id);
            }
            finally
            {
                _semaphore.Release();
            }

            // A missing ID gives null instead of an exception.
            return profile == null ? null : MapDbProfile2PridanexProfile(profile);
        }

        /// <summary>
        /// Async twin of GetProfile. It returns null when no profile has the given ID.
        /// </summary>
        public async Task<IPridanexProfileEntity> GetProfileAsync(Guid id)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting the profile with the ID '" + id + "' async");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);

            Profile profile;
            try
            {
                profile =
                    await _dbContext.Profiles.Include(p => p.TimeZones)
                        .Include(p => p.TimeZones.Select(tz => tz.HeaterConfig))
                        .Include(p => p.Documents)
                        .Include(p => p.ImageProcessingParameter)
                        .Include(p => p.Users)
                        .Include(p => p.PlacerPosition)
                        .FirstOrDefaultAsync(p => p.ProfileID == id).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

            return profile == null ? null : MapDbProfile2PridanexProfile(profile);
        }

        public async Task InsertAsync(IPridanexProfileEntity profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile", "The profile to persist must not be null!");
            }

            // Validation runs before any lock or context access, so an invalid profile throws
            // without staging anything.
            CheckIsValid(profile);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Inserting the profile with the ID '" + profile.ID + "' and the profilename '" + profile.ProfileName + "'");
            }

            // This only stages the add or update. SaveAsync must follow for it to reach the
            // database.
            await PersistProfileAsync(profile).ConfigureAwait(false);
        }

        /// <summary>
        /// Profiles are inserted one after another, each through the single-profile overload with
        /// its own validation. If one throws, the earlier ones stay staged in the context and the
        /// later ones are skipped. An empty list does nothing, and only null throws.
        /// </summary>
        public async Task InsertAsync(IReadOnlyList<IPridanexProfileEntity> profiles)
        {
            if (profiles == null)
            {
                throw new ArgumentNullException("profiles", "The list of profiles to persist must not be null or empty!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Inserting the a list of profiles");
            }

            foreach (var profile in profiles)
            {
                await InsertAsync(profile).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only profile.ID is used. Its other values are ignored.
        /// </summary>
        public async Task RemoveAsync(IPridanexProfileEntity profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile", "The profile to remove must not be null!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Removing the profile with the ID '" + profile.ID + "' and the profilename '" + profile.ProfileName + "'");
            }

            await RemoveAsync(profile.ID).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes by ID. An unknown ID is silently ignored, and a found profile is only marked for
        /// removal until SaveAsync runs.
        /// </summary>
        public async Task RemoveAsync(Guid profileID)
        {
            if (profileID == Guid.Empty)
            {
                throw new ArgumentNullException("profileID", "The ID of the profile to remove must not be empty!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Removing the profile with the ID '" + profileID + "'");
            }

            // The profile is loaded with the full include set so that its related entities are
            // tracked when Remove is called.
            await _semaphore.WaitAsync().ConfigureAwait(false);

            Profile profile;
            try
            {
                profile =
                    await _dbContext.Profiles.Include(p => p.TimeZones)
                        .Include(p => p.TimeZones.Select(tz => tz.HeaterConfig))
                        .Include(p => p.Documents)
                        .Include(p => p.ImageProcessingParameter)
                        .Include(p => p.Users)
                        .Include(p => p.PlacerPosition)
                        .FirstOrDefaultAsync(p => p.ProfileID == profileID).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

            // The lock is taken twice, once for the lookup and once for Remove. Another caller can
            // use the context in between.
            if (profile != null)
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    _dbContext.Profiles.Remove(profile);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Writes every change staged by the insert and remove methods, and by anything else using
        /// the same context, in one SaveChangesAsync call. Exceptions from the save propagate after
        /// the lock is released.
        /// </summary>
        public async Task SaveAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Saving all changes which were made to the dbContext");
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

        /// <summary>
        /// Returns the tracked database entity, not a mapped copy, so callers can change it in
        /// place. The result is null when the ID is unknown. It takes and releases the lock itself,
        /// so callers must not hold it.
        /// </summary>
        internal async Task<Profile> GetDbProfileAsync(Guid id)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Getting the profile with the ID '" + id + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await _dbContext.Profiles
                        .Include(p => p.TimeZones)
                        .Include(p => p.TimeZones.Select(tz => tz.HeaterConfig))
                        .Include(p => p.Documents)
                        .Include(p => p.ImageProcessingParameter)
                        .Include(p => p.Users)
                        .Include(p => p.PlacerPosition)
                        .FirstOrDefaultAsync(p => p.ProfileID == id).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        // Private Methods (13) 

        private static void CheckIsValid(IPridanexProfileEntity profile)
        {
            // Checks run in this order: the profile, its image parameters, its placer position,
            // each document, each time zone, then each non-null heater config. The first failure
            // decides the message. ImageProcessingParameter, PlacerPosition, Documents and
            // TimeZones are dereferenced without null checks, while a time zone may have no
            // HeaterConfig.
            if (profile.IsValid() == false)
            {
                throw new PridanexInvalidDataException("The profile to persist is not valid!");
            }

            if (profile.ImageProcessingParameter.IsValid() == false)
            {
                throw new PridanexInvalidDataException("The Image Processing Parameter to persist is not valid!");
            }

            if (profile.PlacerPosition.IsValid() == false)
            {
                throw new PridanexInvalidDataException("The Placer Position to persist is not valid!");
            }

            if (profile.Documents.Any(d => d.IsValid() == false))
            {
                throw new PridanexInvalidDataException("One or more documents are not valid!");
            }

            if (profile.TimeZones.Any(d => d.IsValid() == false))
            {
                throw new PridanexInvalidDataException("One or more timezones are not valid!");
            }

            if (profile.TimeZones.Any(d => d.HeaterConfig != null && d.HeaterConfig.IsValid() == false))
            {
                throw new PridanexInvalidDataException("One or more heater configurations are not valid!");
            }
        }

        /// <summary>
        /// Uses the static AutoMapper configuration, so a map from Profile to IPridanexProfileEntity
        /// must be registered.
        /// </summary>
        private static IPridanexProfileEntity MapDbProfile2PridanexProfile(Profile profile)
        {
            return Mapper.Map<IPridanexProfileEntity>(profile);
        }

        /// <summary>
        /// Drops from the database profile every user whose ID is not in the entity's Users. For
        /// example, database users {A, B, C} against entity users {A, C} remove B. ToList snapshots
        /// the collection, because removing from it while enumerating it directly would throw. The
        /// context is not touched here, so no lock is taken.
        /// </summary>
        private static void RemoveUsers(IPridanexProfileEntity profileEntity, Profile dbProfile)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Removing users from the profile with the profileId '" + profileEntity.ID + "' and the profileName '" + profileEntity.ProfileName + "'");
            }

            dbProfile.Users.ToList().ForEach(u =>
            {
                if (profileEntity.Users.Contains(u.UserID) == false)
                {
                    dbProfile.Users.Remove(u);
                }
            });
        }

        /// <summary>
        /// Reconciles one image parameter set with the database: an existing row with changes gets
        /// its values copied, an existing unchanged row is marked Unchanged, and an unknown ID is
        /// added as a new row.
        /// </summary>
        private async Task PersistImageProcessingParametersAsync(ICalnoMexParametersEntity imageParamsEntity)
        {
            if (imageParamsEntity == null)
            {
                throw new ArgumentNullException("imageParamsEntity", "The image parameters to persist must not be null!");
            }

            if (imageParamsEntity.IsValid() == false)
            {
                throw new PridanexInvalidDataException("The image parameters to persist are not valid!");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Saving the imageParams with the ID '" + imageParamsEntity.ID + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var dbImageProcessingParameter =
                    await _dbContext.ImageProcessingParameters.Include(p => p.Profile).FirstOrDefaultAsync(img => img.ImageProcessingParametersID == imageParamsEntity.ID).ConfigureAwait(false);
                // The row is looked up by ID across the whole set, not through the profile, and
                // Include loads its Profile navigation alongside.
                if (dbImageProcessingParameter != null)
                {
                    if (imageParamsEntity.HasChanged)
                    {
                        var updatedEntry = Mapper.Map<ImageProcessingParameter>(imageParamsEntity);
                        _dbContext.Entry(dbImageProcessingParameter).CurrentValues.SetValues(updatedEntry);
                    }
                    else
                    {
                        // Explicitly marks the loaded entry as Unchanged, so the row gets no
                        // update for these parameters from this call.
                        _dbContext.Entry(dbImageProcessingParameter).State = EntityState.Unchanged; 
                    }
                }
                else
                {
                    var mappedImageParams = Mapper.Map<ImageProcessingParameter>(imageParamsEntity);
                    _dbContext.ImageProcessingParameters.Add(mappedImageParams);
                }
            }
            finally
            {
                _semaphore.Release();
            }
            // The flag is cleared only after the lock is released and the staging succeeded. If
            // anything above throws, it stays set and a later insert retries the part.
            imageParamsEntity.HasChanged = false;
        }

        /// <summary>
        /// Same three-way reconcile as the image parameters, applied to the placer position: update
        /// when changed, mark Unchanged otherwise, or add when the ID is not in the database.
        /// </summary>
        private async Task PersistPlacerPositionAsync(IPridanexPlacerPositionEntity placerPositionEntity)
        {
            if (placerPositionEntity == null)
            {
                throw new ArgumentNullException("placerPositionEntity", "The placer position to persist must not be null!");
            }

            if (placerPositionEntity.IsValid() == false)
            {
                throw new PridanexInvalidDataException("The placer position to persist is not valid");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Saving the placerPosition with the ID '" + placerPositionEntity.ID + "'");
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var dbPlacerPos =
                    await _dbContext.PlacerPositions.Include(p => p.Profile).FirstOrDefaultAsync(p => p.PlacerPosID == placerPositionEntity.ID).ConfigureAwait(false);
                if (dbPlacerPos != null)
                {
                    if (placerPositionEntity.HasChanged)
                    {
                        var updatedEntry = Mapper.Map<PlacerPosition>(placerPositionEntity);
                        _dbContext.Entry(dbPlacerPos).CurrentValues.SetValues(updatedEntry);
                    }
                    else
                    {
                        _dbContext.Entry(dbPlacerPos).State = EntityState.Unchanged;
                    }
                }
                else
                {
                    var mappedPlacerPosition = Mapper.Map<PlacerPosition>(placerPositionEntity);
                    _dbContext.PlacerPositions.Add(mappedPlacerPosition);
                }
            }
            finally
            {
                _semaphore.Release();
            }

            // This is not inside the finally block, so an exception leaves HasChanged set.
            placerPositionEntity.HasChanged = false;
        }

        /// <summary>
        /// Decides between a new profile and an existing one by looking up the ID in the database.
        /// </summary>
        private async Task PersistProfileAsync(IPridanexProfileEntity profileEntity)
        {
            if (profileEntity == null)
            {
                throw new ArgumentNullException("profileEntity", "The profile to persist must not be null!");
            }

            // GetDbProfileAsync takes and releases the lock itself, so this call is made before
            // this method takes it.
            var dbProfile = await GetDbProfileAsync(profileEntity.ID).ConfigureAwait(false);

            // The entity is mapped on both paths. For a new profile this object is what gets
            // added, and for an existing one it only supplies values to copy.
            var mappedProfile = Mapper.Map<Profile>(profileEntity);

            // When a profile is new, its mapped object is added to the context. Only the users are
            // attached here from the repository. The sub-object reconcile steps are not run on
            // this path.
            if (dbProfile == null)
            {
                /*
                    * Usually the changed flag is set to false when the profile is persisted to the
                    * DataBase. But since this profile is new, it doesn't exist in the DataBase, therefore
                    * the flag isn't reset and needs to be resetted manually.
                    */
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Saving the profileEntity with the ID '" + profileEntity.ID + "' and the profileEntityName '" +
                                 profileEntity.ProfileName + "'");
                }

                await _semaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    _dbContext.Profiles.Add(mappedProfile);
                }
                finally
                {
                    _semaphore.Release();
                }

                // Each user ID is resolved to a database user outside the lock, because the user
                // repository call may itself use the shared context.
                foreach (var user in profileEntity.Users)
                {
                    mappedProfile.Users.Add(await UserRepository.GetDbUserAsync(user).ConfigureAwait(false));
                }

                // Clears every flag in the new graph (profile, placer position, each time zone and
                // its heater config, image parameters), so that a later insert of the same entity
                // takes the update path without reapplying unchanged values.
                profileEntity.HasChanged = false;
                profileEntity.PlacerPosition.HasChanged = false;
                profileEntity.TimeZones.ForEach(tz =>
                {
                    tz.HasChanged = false;
                    if (tz.HeaterConfig != null)
                    {
                        tz.HeaterConfig.HasChanged = false;
                    }
                });
                profileEntity.ImageProcessingParameter.HasChanged = false;
            }
            else
            {
                // SetValues on the entry copies the mapped profile's property values onto the
                // tracked row. Navigation collections are handled separately by
                // PersistSubObjectsAsync.
                await _semaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    if (profileEntity.HasChanged)
                    {
                        _dbContext.Entry(dbProfile).CurrentValues.SetValues(mappedProfile);
                    }
                }
                finally
                {
                    _semaphore.Release();
                }

                // Child objects are reconciled even when the profile itself has not changed,
                // because each child carries its own HasChanged flag.
                await PersistSubObjectsAsync(profileEntity, dbProfile, mappedProfile).ConfigureAwait(false);
            }
            // This runs on both paths. If a sub-object step throws, it is skipped and the
            // profile's flag stays set.
            profileEntity.HasChanged = false;
        }


        /// <summary>
        /// Reconciles every child of an existing profile in a fixed order: image parameters, placer
        /// position, documents (update then remove), time zones (update then remove), users, and
        /// finally heater configs. Updates run before removals so that newly added children already
        /// appear in the collection that the removal step filters.
        /// </summary>
        private async Task PersistSubObjectsAsync(IPridanexProfileEntity profileEntity,
            Profile dbProfile, Profile mappedProfile)
        {
            // With no database profile, the mapped profile stands in, so the steps below always
            // receive a profile to add children to.
            if (dbProfile == null)
            {
                dbProfile = mappedProfile;
            }

            // Both single-object steps throw if their object is null or invalid, which stops the
            // remaining steps.
            await PersistImageProcessingParametersAsync(profileEntity.ImageProcessingParameter).ConfigureAwait(false);

            await PersistPlacerPositionAsync(profileEntity.PlacerPosition).ConfigureAwait(false);

            await UpdateDocumentsAsync(profileEntity, dbProfile).ConfigureAwait(false);
            RemoveDocuments(profileEntity, dbProfile);

            await UpdateTimeZonesAsync(profileEntity, dbProfile).ConfigureAwait(false);
            RemoveTimeZone(profileEntity, dbProfile);

            if (dbProfile != null)
            {
                await UpdateUsersAsync(profileEntity, dbProfile).ConfigureAwait(false);
                RemoveUsers(profileEntity, dbProfile);
            }
            else
            {
                foreach (var user in profileEntity.Users)
                {
                    mappedProfile.Users.Add(await UserRepository.GetDbUserAsync(user).ConfigureAwait(false));
                }
            }

            // Heater configs are handled after the time zones that reference them have been
            // staged.
            await UpdateHeaterConfigsAsync(profileEntity).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes documents that are on the database profile but whose IDs are no longer among the
        /// entity's documents. For example, database {D1, D2} against entity {D1} removes D2. Each
        /// one is taken out of the navigation collection and also removed from the Documents set,
        /// so the row itself is deleted.
        /// </summary>
        private void RemoveDocuments(IPridanexProfileEntity profileEntity, Profile dbProfile)
        {
            if (dbProfile != null)
            {
                // The filtered list is materialized first, because the lambda changes the
                // collection being filtered.
                dbProfile.Documents.Where(
                    d => profileEntity.Documents.Any(a => a.ID.Equals(d.DocumentID)) == false)
                    .ToList()
                    .ForEach(
                        d =>
                        {
                            dbProfile.Documents.Remove(d);
                            // The lock is taken per document and only around the context call. The
                            // navigation collection change above happens unlocked.
                            _semaphore.Wait();
                            try
                            {
                                _dbContext.Documents.Remove(d);
                            }
                            finally
                            {
                                _semaphore.Release();
                            }
                        });
            }
        }

        /// <summary>
        /// Deletes time zones that are on the database profile but no longer on the entity, using
        /// the same snapshot-and-remove pattern as RemoveDocuments.
        /// </summary>
        private void RemoveTimeZone(IPridanexProfileEntity profileEntity, Profile dbProfile)
        {
            if (dbProfile != null)
            {
                dbProfile.TimeZones.Where(
                    d => profileEntity.TimeZones.Any(a => a.ID.Equals(d.TimeZoneID)) == false)
                    .ToList()
                    .ForEach(
                        d =>
                        {
                            dbProfile.TimeZones.Remove(d);
                            _semaphore.Wait();
                            try
                            {
                                _dbContext.TimeZones.Remove(d);
                                // Removes the time zone's heater config only when the TimeZones
                                // set, as queried here, has no row with that HeaterConfigID. This
                                // query runs while the lock is held.
                                if (_dbContext.TimeZones.All(t => !t.HeaterConfigID.Equals(d.HeaterConfigID)))
                                {
                                    _dbContext.HeaterConfigs.Remove(d.HeaterConfig);
                                }
                            }
                            finally
                            {
                                _semaphore.Release();
                            }
                        }); 
            }
        }

        /// <summary>
        /// Only documents flagged HasChanged are touched. An existing row gets its values copied,
        /// and an unknown ID is added to the profile's Documents collection. Documents that are
        /// merely absent are left to RemoveDocuments.
        /// </summary>
        private async Task UpdateDocumentsAsync(IPridanexProfileEntity profileEntity, Profile dbProfile)
        {
            if (profileEntity.Documents.Any(d => d.IsValid() == false))
            {
                throw new PridanexInvalidDataException("One or more documents to persist are not valide");
            }

            // When nothing has changed, the method returns before taking any lock.
            var changedDocumentEntities = profileEntity.Documents.Where(d => d.HasChanged).ToList();
            if (changedDocumentEntities.Count == 0)
            {
                return;
            }

            foreach (var changedDocumentEntity in changedDocumentEntities)
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    // FindAsync looks up documents the context already tracks before querying, so
                    // a document added earlier in the same unit of work is found too.
                    var changedDocumentDbEntity = await _dbContext.Documents.FindAsync(changedDocumentEntity.ID).ConfigureAwait(false);
                    var documentToMap = Mapper.Map<Document>(changedDocumentEntity);

                    if (changedDocumentDbEntity != null)
                    {
                        _dbContext.Entry(changedDocumentDbEntity).CurrentValues.SetValues(documentToMap);
                    }
                    else
                    {
                        // New documents are attached through the profile's collection, so they
                        // belong to that profile when saved.
                        dbProfile.Documents.Add(documentToMap);
                    }
                }
                finally
                {
                    _semaphore.Release();
                }

                // The flag is cleared only after the document is staged and the lock is released.
                changedDocumentEntity.HasChanged = false;
            }              
        }

        /// <summary>
        /// Stages the heater config of every time zone that has one. A known config is updated only
        /// when flagged changed, and an unknown config is added. Several time zones can refer to
        /// the same config ID, so the code makes sure a single instance per ID is added.
        /// </summary>
        private async Task UpdateHeaterConfigsAsync(IPridanexProfileEntity profileEntity)
        {
            // Variable to immediately persist newly created HeaterConfigs for the next TimeZoneObject
            // to get an already persisted HeaterConfig when the HeaterConfig are the same in the different TZ Objects
            HeaterConfig newDbHeaterConfig = null;

            // Every time zone is visited, not only changed ones, because a new config must be
            // added even if its time zone's flag was already cleared by UpdateTimeZonesAsync.
            foreach (var timeZone in profileEntity.TimeZones)
            {
                if (timeZone.HeaterConfig != null)
                {
                    await _semaphore.WaitAsync().ConfigureAwait(false);

                    try
                    {
                        var mappedHeaterConfig = Mapper.Map<HeaterConfig>(timeZone.HeaterConfig);

                        var dbHeaterConfig = await _dbContext.HeaterConfigs.Include(h => h.TimeZones)
                        .FirstOrDefaultAsync(h => h.HeaterConfigID == timeZone.HeaterConfig.ID)
                        .ConfigureAwait(false);

                        // An existing config that is not flagged changed is left as the context
                        // already has it.
                        if (dbHeaterConfig != null)
                        {
                            if (timeZone.HeaterConfig.HasChanged)
                            {
                                _dbContext.Entry(dbHeaterConfig).CurrentValues.SetValues(mappedHeaterConfig);
                            }
                        }
                        else
                        {
                            /*
                             * if all TimeZones share the new HeaterConfig, the instance created
                             * for the first of them is reused for the others
                             */
                            if (profileEntity.TimeZones.All(
                                tz =>
                                    tz.HeaterConfig != null && tz.HeaterConfig.ID == timeZone.HeaterConfig.ID))
                            {
                                // Example: three time zones share new config H. On the first pass
                                // the mapped H is kept in newDbHeaterConfig. On the second and
                                // third passes that same instance replaces their freshly mapped
                                // copies.
                                if (newDbHeaterConfig == null)
                                {
                                    newDbHeaterConfig = mappedHeaterConfig;
                                }
                                else
                                {
                                    mappedHeaterConfig = newDbHeaterConfig;
                                }
                            }

                            // Local holds entities the context already tracks, including the ones
                            // added on earlier passes of this loop. A match here is reused, so
                            // configs that are shared by only some of the time zones also yield
                            // one instance.
                            var stagedHeaterConfig = _dbContext.HeaterConfigs.Local.FirstOrDefault(h => h.HeaterConfigID == timeZone.HeaterConfig.ID);
                            if (stagedHeaterConfig != null)
                            {
                                mappedHeaterConfig = stagedHeaterConfig;
                            }
                            
                            // When the instance is one added on an earlier pass, Add is called
                            // again with that same tracked object, rather than with a second
                            // object carrying the same key.
                            _dbContext.HeaterConfigs.Add(mappedHeaterConfig);
                        }
                    }
                    finally
                    {
                        _semaphore.Release();
                    }
                    // Cleared for every time zone that has a config, whether it was updated, added
                    // or left alone.
                    timeZone.HeaterConfig.HasChanged = false;
                }
            }
        }

        /// <summary>
        /// Validates all time zones, then stages only those flagged HasChanged. An existing row
        /// gets its values copied, and an unknown ID is added to the profile's TimeZones
        /// collection.
        /// </summary>
        private async Task UpdateTimeZonesAsync(IPridanexProfileEntity profileEntity, Profile dbProfile)
        {
            if (profileEntity.TimeZones.Any(t => t.IsValid() == false))
            {
                throw new PridanexInvalidDataException("One or more time zones to persist are not valide!");
            }
                    
            // Unlike UpdateDocumentsAsync there is no early return, so an empty list simply skips
            // the loop.
            var changedTimeZoneEntities = profileEntity.TimeZones.Where(t => t.HasChanged).ToList();
            
            foreach (var timeZone in changedTimeZoneEntities)
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    var changedTimeZoneDbEntity = await _dbContext.TimeZones.Include(t => t.HeaterConfig)
                        .FirstOrDefaultAsync(t => t.TimeZoneID == timeZone.ID)
                        .ConfigureAwait(false);

                    var changedTimeZoneMapped = Mapper.Map<TimeZone>(timeZone);

                    if (changedTimeZoneDbEntity != null)
                    {
                        _dbContext.Entry(changedTimeZoneDbEntity).CurrentValues.SetValues(changedTimeZoneMapped);
                    }
                    else
                    {
                        // The null-conditional means that without a profile a new time zone is
                        // mapped but not attached, yet its flag is still cleared below.
                        dbProfile?.TimeZones.Add(changedTimeZoneMapped);
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
                timeZone.HasChanged = false; 
            }                      
        }

        /// <summary>
        /// Adds to the database profile every user ID that the entity has but the profile lacks.
        /// Together with RemoveUsers, this leaves the profile's users equal to the entity's. For
        /// example, database {A} against entity {A, B} adds B.
        /// </summary>
        private async Task UpdateUsersAsync(IPridanexProfileEntity profileEntity, Profile dbProfile)
        {
            foreach (var u in profileEntity.Users)
            {
                // The comparison is by UserID, so an ID already present is not added twice. A
                // duplicate ID in the entity's list is resolved and added on both occurrences,
                // because dbProfile.Users only gains the user after the add.
                if (dbProfile.Users.All(user => user.UserID != u))
                {
                    dbProfile.Users.Add(await UserRepository.GetDbUserAsync(u).ConfigureAwait(false));
                }
            }
        }

        #endregion
    }
}
