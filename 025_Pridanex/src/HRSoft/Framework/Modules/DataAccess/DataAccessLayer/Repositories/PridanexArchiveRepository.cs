using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using log4net;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer.Repositories
{
    /// <summary>
    /// Implementation of the IPridanexArchiveRepository interface.
    /// </summary>
    public class PridanexArchiveRepository : IPridanexArchiveRepository
    {
        private readonly Database _dbContext;
        private readonly SemaphoreSlim _semaphore;

        // Object Logger
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Everything that uses _dbContext here waits on this semaphore first, so it must allow one
        /// holder at a time. Any other code that shares this context should be given the same
        /// semaphore.
        /// </summary>
        internal PridanexArchiveRepository(Database dbContext, SemaphoreSlim semaphore)
        {
            _dbContext = dbContext;
            _semaphore = semaphore;
        }

        /// <summary>
        /// Returns a collection of every archive in the repository.
        /// </summary>
        /// <returns>Collection of archives</returns>
        public async Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesAsync()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("The program gets all archive entries from the DB");
            // The semaphore is taken after the debug log and before any use of the context. Each
            // release sits in a finally block and runs only after the awaited query has finished,
            // so the next caller never finds the context still busy.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // ToList runs the query synchronously, so Task.Run keeps that blocking work off
                // the caller's thread. The mapping to IPridanexArchiveEntity is done before the
                // lock is released.
                return await Task.Run(() => _dbContext.Archives.ToList().ConvertAll(MapDbArchive2ArchiveEntity)).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Gets the highest tracking ID of all archives.
        /// </summary>
        /// <returns>Highest tracking ID of all archive entries</returns>
        public async Task<String> GetHighestTrackingIdAsync()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Gets the highest trackingID from the DB");
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The tracking ID is a string, so this is a text maximum under the database's
                // comparison rules, not a numeric one: "9" ranks above "10". When there are no
                // archives the result is null.
                return await Task.Run(() => _dbContext.Archives.Max(a => a.TrackingID)).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Gets all archives of a user.
        /// </summary>
        /// <param name="userID">ID of the user</param>
        /// <returns>Collection of all archives from the user</returns>
        public async Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesOfUserAsync(Guid userID)
        {
            if (Logger.IsDebugEnabled)
                Logger.Info($"Getting all archives for the user with the Id '{userID}' from the DB");
            // An empty Guid is rejected here as if it were a missing argument, before the lock is
            // taken.
            if(userID.Equals(Guid.Empty))
                throw new ArgumentNullException(nameof(userID), "User ID must not be empty!");
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await Task.Run(() => _dbContext.Archives.Where(a => a.UserID == userID).ToList().ConvertAll(MapDbArchive2ArchiveEntity)).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Gets the archive with the specified ID.
        /// </summary>
        /// <param name="archiveID">ID of the archive</param>
        /// <returns>Specified archive</returns>
        public async Task<IPridanexArchiveEntity> GetArchiveAsync(Guid archiveID)
        {
            // An empty Guid is rejected before the lookup. An unknown ID gives null, because the
            // mapper passes null through.
            if (archiveID.Equals(Guid.Empty))
                throw new ArgumentNullException(nameof(archiveID), "Archive ID must not be empty!");
            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting the Archive entry with the ArchiveID '" + archiveID + "'");
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return MapDbArchive2ArchiveEntity(
                    await _dbContext.Archives.FindAsync(archiveID).ConfigureAwait(false));
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Returns all archives in a given time span.
        /// </summary>
        /// <param name="from">Start date to search</param>
        /// <param name="to">End date to search</param>
        /// <returns>Collection of archives in a given time span</returns>
        public async Task<IEnumerable<IPridanexArchiveEntity>> GetArchiveByTimeSpanAsync(DateTime from, DateTime to)
        {
            Logger.Debug("Getting the Archive entries within the timespan from: '" +from + "' to: '" +to + "'");
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Both bounds are inclusive. From 1 March 00:00 to 31 March 00:00 includes an
                // entry created at 31 March 00:00 but not one created later that day. When from is
                // after to the result is empty.
                return await Task.Run(() => _dbContext.Archives.Where(a => a.CreationDate >= from && a.CreationDate <= to).ToList().ConvertAll(MapDbArchive2ArchiveEntity)).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Gets the amount of archives within the given time span
        /// </summary>
        /// <param name="from">Start date to search</param>
        /// <param name="to">End date to search</param>
        /// <returns>Amount of archives in the time span</returns>
        public async Task<Int32> GetArchiveCountAsync(DateTime from, DateTime to)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting the Count of all Archive entries within the timespan from: '" + from + "' to: '" + to + "'");
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await Task.Run(() => _dbContext.Archives.Count(x => x.CreationDate >= from && x.CreationDate <= to)).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        } 

        /// <summary>
        /// Returns all archives with the given tracking ID.
        /// </summary>
        /// <param name="trackingID">Tracking ID to search</param>
        /// <returns>Collection of archives with the given tracking ID</returns>
        public async Task<IEnumerable<IPridanexArchiveEntity>> GetArchivesByTrackingIDAsync(String trackingID)
        {
            // A null or blank tracking ID gives an empty list without touching the database.
            if (String.IsNullOrWhiteSpace(trackingID))
                return new List<IPridanexArchiveEntity>();
            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting the Archive entry with the TrackingId '" + trackingID + "'");
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await Task.Run(() => _dbContext.Archives.Where(a => a.TrackingID.Equals(trackingID)).ToList().ConvertAll(MapDbArchive2ArchiveEntity)).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Inserts a new archive into the repository. May throw an <see cref="InvalidDataException"/>
        /// </summary>
        /// <param name="archiveEntity">Archive to insert</param>
        public async Task InsertAsync(IPridanexArchiveEntity archiveEntity)
        {
            if(archiveEntity == null)
                throw new ArgumentNullException(nameof(archiveEntity), "Archive must not be null!");
            if (!archiveEntity.IsValid())
                throw new InvalidDataException("The archive to persist is not valid!");
            if (Logger.IsDebugEnabled)
                Logger.Debug("Inserting a new Archive entry with the ID '" + archiveEntity.ID + "'");
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Nothing is written here; the change is only staged in the context and reaches
                // the database on SaveAsync.
                var theArchiveInDb = await _dbContext.Archives.FindAsync(archiveEntity.ID).ConfigureAwait(false);
                // The mapped copy serves both branches: it is added as the new row, or used as the
                // source of values for the existing one.
                var dbArchive = Mapper.Map<EntityFramework.Entities.Archive>(archiveEntity);

                // Create a new archive if the entry doesnt exist in the db
                if (theArchiveInDb == null)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug("Archive entry with the ID '" + archiveEntity.ID + "' doesnt exist and will be created new");
                    _dbContext.Archives.Add(dbArchive);

                    // Call property for HasChanged on false
                    archiveEntity.HasChanged = false;
                    return;
                }

                if (Logger.IsDebugEnabled)
                    Logger.Debug("Archive entry with the ID '" + archiveEntity.ID + "' already exist and will be updated if it has changes");
                // Only update existing archive if it changed
                if (!archiveEntity.HasChanged)
                    return;
                // Values are copied onto the already-tracked instance rather than attaching
                // dbArchive. Attaching a second object with the same key would make Entity
                // Framework throw, and SetValues marks only the properties that differ as
                // modified.
                _dbContext.Entry(theArchiveInDb).CurrentValues.SetValues(dbArchive);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Removes an archive from the repository.
        /// </summary>
        /// <param name="id">Id of the archive entry remove</param>
        public async Task RemoveAsync(Guid id)
        {
            if (id.Equals(Guid.Empty))
                throw new ArgumentNullException(nameof(id), "Archive ID must not be null!");
            if (Logger.IsDebugEnabled)
                Logger.Debug("Removing the archive entry with the ID '" + id + "'");
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // FindAsync returns null when no archive has this ID.
                var dbItem = await _dbContext.Archives.FindAsync(id).ConfigureAwait(false);
                if (dbItem == null)
                    return;
                await Task.Run(() => _dbContext.Archives.Remove(dbItem)).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Saves the changes in the underlying database
        /// </summary>
        public async Task SaveAsync()
        {
            if(Logger.IsDebugEnabled)
                Logger.Debug("Saving all Changes which were made in the DBContext");
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (DbEntityValidationException ex)
            {
                // Each validation error is wrapped around the previous exception, so the last
                // error is outermost and the original DbEntityValidationException is innermost.
                // With errors A then B the chain is B, then A, then the original.
                Exception raise = ex;
                foreach (DbEntityValidationResult validationErrors in ex.EntityValidationErrors)
                {
                    foreach (DbValidationError validationError in validationErrors.ValidationErrors)
                    {
                        string message = $"{validationErrors.Entry.Entity}:{validationError.ErrorMessage}";
                        raise = new InvalidOperationException(message, raise);
                    }
                }
                throw raise;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Maps a database archive to an IPridanexArchiveEntity
        /// </summary>
        /// <returns>IPridanex archive with mapped values</returns>
        private static IPridanexArchiveEntity MapDbArchive2ArchiveEntity(EntityFramework.Entities.Archive archive)
        {
            // A null archive maps to null, so lookups that find nothing return null instead of
            // throwing.
            return archive == null ? null : Mapper.Map<PridanexArchiveEntity>(archive);
        }
    }
}
