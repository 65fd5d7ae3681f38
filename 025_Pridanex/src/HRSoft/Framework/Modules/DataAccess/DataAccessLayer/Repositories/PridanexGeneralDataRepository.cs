/*
 * Reads, stages and saves rows of the GeneralData set, and each method wraps its context access in
 * Wait and Release of the SemaphoreSlim handed to the constructor. Reads find a row by ID or by
 * key and map it through AutoMapper to an IPridanexGeneralDataEntity, or return null when no row
 * matches. The semaphore is the only guard this class puts around the context, so other code that
 * uses the same context needs the same semaphore.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using AutoMapper;
using log4net;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities;
using Database = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Database;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer.Repositories
{
    /// <summary>
    /// Repository over the Entity Framework context for the general key-value data. Insert and
    /// remove only stage changes in the context; nothing reaches the database until Save runs.
    /// </summary>
    internal class PridanexGeneralDataRepository : IPridanexGeneralDataRepository
    {
        #region Private Fields

        /// <summary>
        /// The context and the semaphore come from the creator, and this class never disposes
        /// either of them.
        /// </summary>
        private readonly Database _dbContext;
        private readonly SemaphoreSlim _semaphore;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructors

        internal PridanexGeneralDataRepository(Database dbContext, SemaphoreSlim semaphore)
        {
            _dbContext = dbContext;
            _semaphore = semaphore;
        }

        #endregion

        #region Public Methods

        public IPridanexGeneralDataEntity GetData(Guid id)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting the general data with the ID '" + id + "'");

            // DbSet.Find first checks the entities the context already tracks, so it also returns
            // inserts that are staged but not yet saved.
            _semaphore.Wait();
            try
            {
                return MapDbData2DataEntity(_dbContext.GeneralData.Find(id));
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public IPridanexGeneralDataEntity GetData(string key)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Getting the general data with the key '" + key + "'");

            _semaphore.Wait();
            try
            {
                // This query runs against the database, so an added but unsaved row is not found
                // by its key, and with duplicate keys the first row the query returns is used.
                return MapDbData2DataEntity(_dbContext.GeneralData.FirstOrDefault(d => d.Key == key));
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Adds the data when its ID is unknown, otherwise updates the stored row if the data has
        /// changed. Invalid data is not staged and gives false.
        /// </summary>
        public bool Insert(IPridanexGeneralDataEntity dataEntity)
        {
            if (dataEntity == null)
                throw new ArgumentNullException(nameof(dataEntity), "General data must not be null!");

            if (!dataEntity.IsValid())
            {
                if (Logger.IsWarnEnabled)
                    Logger.Warn("The general data with the ID '" + dataEntity.ID + "' is not valid");
                return false;
            }

            if (Logger.IsDebugEnabled)
                Logger.Debug("Inserting the general data with the key '" + dataEntity.Key + "'");

            _semaphore.Wait();
            try
            {
                // The tracked row is looked up first, so an existing entity is updated in place
                // and not attached a second time.
                var dbData = _dbContext.GeneralData.Find(dataEntity.ID);
                var mappedData = Mapper.Map<GeneralData>(dataEntity);

                // An existing row whose entity has HasChanged false stays untouched, even if its
                // fields differ from the stored ones.
                if (dbData == null)
                    _dbContext.GeneralData.Add(mappedData);
                else if (dataEntity.HasChanged)
                    _dbContext.Entry(dbData).CurrentValues.SetValues(mappedData);
            }
            finally
            {
                _semaphore.Release();
            }

            // The flag is reset after staging and before Save, so a second Insert of the same
            // unchanged entity stages nothing.
            dataEntity.HasChanged = false;
            return true;
        }

        public void Remove(Guid dataID)
        {
            // Guid.Empty counts as a missing ID and raises ArgumentNullException.
            if (dataID.Equals(Guid.Empty))
                throw new ArgumentNullException(nameof(dataID), "General data ID must not be empty!");

            if (Logger.IsDebugEnabled)
                Logger.Debug("Removing the general data with the ID '" + dataID + "'");

            _semaphore.Wait();
            try
            {
                // An unknown ID is ignored.
                var dbData = _dbContext.GeneralData.Find(dataID);
                if (dbData != null)
                    _dbContext.GeneralData.Remove(dbData);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public void Save()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Saving all Changes which were made in the DBContext");

            _semaphore.Wait();
            try
            {
                // If SaveChanges throws, the exception propagates after the semaphore is released,
                // and the staged changes stay in the context.
                _dbContext.SaveChanges();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion

        #region Private Methods

        private static IPridanexGeneralDataEntity MapDbData2DataEntity(GeneralData data)
        {
            // A null result passes through as null and never reaches AutoMapper.
            return data == null ? null : Mapper.Map<IPridanexGeneralDataEntity>(data);
        }

        #endregion
    }
}
