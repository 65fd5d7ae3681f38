using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AutoMapper;
using log4net;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework;
using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.IxveFen;
using DbEntity = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities.ErrorLog;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer.Repositories
{
    /// <summary>
    /// Represents a Repository with ability to save and receive errorLogs
    /// </summary>
    public class PridanexErrorLogRepository : IPridanexErrorLogRepository
    {
        // --------------------------------------------------
        // Private variables 
        // --------------------------------------------------
        #region Private variables

        private readonly Database _dbContext;

        // The shared Semaphore
        private readonly SemaphoreSlim _semaphore;

        // The static instance of the Logger
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        // --------------------------------------------------
        // Constructors
        // --------------------------------------------------
        #region Constructors
       
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="dbContext">The Databse/dbConext object to use in this repository</param>
        /// <param name="semaphore">The shared Semaphore</param>
        internal PridanexErrorLogRepository(Database dbContext, SemaphoreSlim semaphore)
        {
            // Every member that uses _dbContext waits on this semaphore and releases it in a
            // finally block. A path that skips the release blocks every later call.
            _dbContext = dbContext;
            _semaphore = semaphore;
        }

        #endregion

        // --------------------------------------------------
        // Methods
        // --------------------------------------------------
        #region Methods (Interface)

        /// <summary>
        /// Checks if an errorlog exists in the database
        /// </summary>
        /// <param name="errorId">The ID of the errorlog to check</param>
        /// <returns>Task(true if the errorlog exists; otherwise false)</returns>
        public async Task<bool> ErrorExistsAsync(Guid errorId)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Checking if the Error with the ID '" + errorId + "' exists");

            // This does not wait on the semaphore itself because GetErrorLogAsync does.
            // SemaphoreSlim is not reentrant, so waiting here first would block if the semaphore
            // admits only one holder. An empty ID throws here too, through GetErrorLogAsync.
            return (await GetErrorLogAsync(errorId).ConfigureAwait(false) != null);
        }

        /// <summary>
        /// Gets all errorlogs for an baord
        /// </summary>
        /// <param name="sourceId">The ID of the board</param>
        /// <returns>Task(IList of the errorlogs (no errorlogs returns an empty list))</returns>
        public async Task<IList<IPridanexErrorLogEntity>> GetAllErrorLogsOfBoardAsync(Guid sourceId)
        {
            // An empty GUID counts as missing and is rejected before the semaphore is taken.
            if (sourceId.Equals(Guid.Empty))
                throw new ArgumentNullException("sourceId", "Source ID must not be null!");

            // The guard avoids building the message string when debug logging is off.
            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting the errorlogsr with the sourceID '" + sourceId + "'");

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The synchronous query runs on a pool thread. The semaphore stays held until that
                // task finishes, because the release sits in the awaiting finally block.
                return await Task.Run(() =>
                {
                    var dbData = _dbContext.ErrorLogs
                        .Where(e => e.SourceID == sourceId)
                        .ToList();

                    return dbData.ConvertAll(MapDbData2DataEntity);
                }).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Gets all errorlogs for a device
        /// </summary>
        /// <param name="deviceId">The ID of the device</param>
        /// <returns>Task(IList of the errorlogs (no errorlogs returns an empty list))</returns>
        public async Task<IList<IPridanexErrorLogEntity>> GetAllErrorLogsOfDeviceAsync(Guid deviceId)
        {
            if (deviceId.Equals(Guid.Empty))
                throw new ArgumentNullException("deviceId", "Error ID must not be null!");

            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting the errorlogs with the deviceID '" + deviceId + "'");

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await Task.Run(() =>
                {
                    var dbData = _dbContext.ErrorLogs
                        .Where(e => e.DeviceID == deviceId)
                        .ToList();

                    return dbData.ConvertAll(MapDbData2DataEntity);
                }).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        
        /// <summary>
        /// Gets an errorlog
        /// </summary>
        /// <param name="errorId">The ID of the errorlog to get</param>
        /// <returns>Task(The errorlog (or null if the errorlog does not exist))</returns>
        public async Task<IPridanexErrorLogEntity> GetErrorLogAsync(Guid errorId)
        {
            if (errorId.Equals(Guid.Empty))
                throw new ArgumentNullException("errorId", "Error ID must not be null!");

            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting the errorlog with the errorID '" + errorId + "'");

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Find returns null for an unknown ID, and the mapper passes that null through.
                // Only InvalidOperationException is wrapped in DatabaseAccessException, and other
                // exceptions propagate unchanged.
                return MapDbData2DataEntity(_dbContext.ErrorLogs.Find(errorId));
            }
            catch (InvalidOperationException ex)
            {
                throw new DatabaseAccessException(ex.Message, ex);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Inserts the given errorlog
        /// </summary>
        /// <param name="errorLog">The errorlog to insert</param>
        /// <returns>Task</returns>
        public async Task InsertErrorLogAsync(IPridanexErrorLogEntity errorLog)
        {
            if (errorLog == null)
                throw new ArgumentNullException("errorLog", "ErrorLog must not be null!");

            // Invalid entries are rejected before the semaphore is taken, so nothing is tracked
            // for them.
            if (!errorLog.IsValid())
                throw new PridanexInvalidDataException();

            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting the errorlog with the errorID '" + errorLog.ErrorId + "'");

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // FindAsync checks the entities the context already tracks before it queries. An
                // entry inserted but not yet saved is therefore updated, not added twice.
                var errorLogInDb = await _dbContext.ErrorLogs.FindAsync(errorLog.ID).ConfigureAwait(false);
                var dbData = Mapper.Map<DbEntity>(errorLog);

                // Mapper is the static AutoMapper instance, and a null result is turned into the
                // framework's own mapping exception.
                if (dbData == null)
                    throw new Pridanex.HRSoft.Framework.Common.IxveFen.AutoMapperMappingException();

                // The entry is only tracked in the context here. The row is written when SaveAsync
                // runs, so HasChanged is already false before anything reaches the database.
                if (errorLogInDb == null)
                    _dbContext.ErrorLogs.Add(dbData);
                else
                    _dbContext.Entry(errorLogInDb).CurrentValues.SetValues(errorLog);

                errorLog.HasChanged = false;
            }
            catch (InvalidOperationException ex)
            {
                throw new DatabaseAccessException(ex.Message, ex);
            }
            finally
            {
                _semaphore.Release();
            }
        }

       
        /// <summary>
        /// Inserts all errorlogs of the given list
        /// </summary>
        /// <param name="errorLogs">The errorlogs to insert</param>
        /// <returns>Task</returns>
        public async Task InsertErrorLogsAsync(IList<IPridanexErrorLogEntity> errorLogs)
        {
            if (errorLogs == null)
                throw new ArgumentNullException("errorLogs",
                    "The list of errorLogs to persist must not be null or empty!");

            if (Logger.IsDebugEnabled)
                Logger.Debug("Inserting multiple errorlogs");

            // Each entry takes and releases the semaphore separately, so other calls can
            // interleave between entries. A null or invalid entry throws and stops the loop, and
            // the entries before it stay tracked. An empty list does nothing.
            foreach (var errorLog in errorLogs)
                await InsertErrorLogAsync(errorLog).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the changes of the Database Context
        /// </summary>
        /// <returns>Task</returns>
        public async Task SaveAsync()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Saving all Changes wich were made in the DBContext");

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // This writes everything tracked by the context, including changes queued through
                // other repositories that share it.
                await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public List<IPridanexErrorLogEntity> TakeErrorLogsOfDevice(Guid deviceId, int number)
        {
            if (deviceId.Equals(Guid.Empty))
                throw new ArgumentNullException("deviceId", "Device ID must not be null!");

            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting '" + number + "' errorlogs with the deviceID '" + deviceId + "'");

            // This blocks the calling thread. Do not call it from code that already holds the
            // shared semaphore.
            _semaphore.Wait();
            try
            {
                var count = _dbContext.ErrorLogs.Count(e => e.DeviceID == deviceId);

                // This clamps the request to the rows that exist, e.g. 3 rows and number 10 give
                // Take(3). With no rows, number stays unchanged and the result is empty. A number
                // of 0 also returns an empty list.
                if (count < number && count > 0)
                    number = count;

                // false sorts before true, so active entries come first, each group newest first.
                return _dbContext.ErrorLogs
                    .Where(e => e.DeviceID == deviceId)
                    .OrderBy(e => !e.IsActive)
                    .ThenByDescending(e => e.ErrorOccuredTime)
                    .Take(number)
                    .ToList().ConvertAll(MapDbData2DataEntity); //https://msdn.microsoft.com/en-us/library/bb548892(v=vs.110).aspx)
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<List<IPridanexErrorLogEntity>> TakeErrorOfDeviceAsync(Guid deviceId, int number)
        {
            if (deviceId.Equals(Guid.Empty))
                throw new ArgumentNullException("deviceId", "Error ID must not be null!");

            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting '" + number + "' errors from the device with the ID '" + deviceId + "'");

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await Task.Run(() =>
                {
                    //Get 'the number' newest errors
                    //https://stackoverflow.com/questions/1045876/how-do-i-take-1-10-5-20-from-an-ienumerable-take-returns-the-first-rows
                    var count = _dbContext.ErrorLogs.Count(e => e.DeviceID == deviceId);

                    if (count < number && count > 0)
                        number = count;

                    IQueryable<DbEntity> dbData = _dbContext.ErrorLogs
                        .Where(e => e.DeviceID == deviceId)
                        .OrderBy(e => !e.IsActive)
                        .ThenByDescending(e => e.ErrorOccuredTime)
                        .Take(number);

                    return dbData.ToList().ConvertAll(MapDbData2DataEntity); //https://msdn.microsoft.com/en-us/library/bb548892(v=vs.110).aspx)
                }).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Gets all active errors of a device from the database
        /// </summary>
        /// <param name="deviceId">The ID of the device</param>
        /// <returns>List of the active errors of the device</returns>
        public List<IPridanexErrorLogEntity> GetAllActiveErrorsOfDevice(Guid deviceId)
        {
            if (deviceId.Equals(Guid.Empty))
                throw new ArgumentNullException("deviceId", "Device ID must not be null!");
            
            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting all active errors from the device with the ID '" + deviceId + "'");

            _semaphore.Wait();
            try
            {
                // The filter stays an IQueryable until ToList, so both conditions run in the
                // database.
                var dbData = _dbContext.ErrorLogs
                .Where(e => e.DeviceID == deviceId)
                .Where(e => e.IsActive == true);

                return dbData
                    .ToList()
                    .ConvertAll(MapDbData2DataEntity);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion

        #region Methods (private)

        /// <summary>
        /// Maps the given DB data into an data entity of the type IPridanexErrorLogEntity
        /// </summary>
        /// <param name="data">The errorlog (DB entity) to convert into a data entity</param>
        /// <returns>The mapped data-entity (or null if the errorlog is null)</returns>
        private static IPridanexErrorLogEntity MapDbData2DataEntity(DbEntity data)
        {
            //For syntax-sugar
            return data == null ? null : Mapper.Map<IPridanexErrorLogEntity>(data);
        }       

        #endregion
    }
}
