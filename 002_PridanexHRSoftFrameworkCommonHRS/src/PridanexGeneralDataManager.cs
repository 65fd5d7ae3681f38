/*
 * Wraps the general-data repository taken from the database manager's unit of work. It reads
 * entries by ID or by name, and it inserts or deletes them, committing each change with an
 * immediate Save. An empty ID, a blank name or a null entity never reaches the repository: reads
 * return null and writes do nothing.
 */
using System;
using log4net;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    public class PridanexGeneralDataManager : IPridanexGeneralDataManager
    {
        private readonly IPridanexGeneralDataRepository _generalDataRepository;

        public PridanexGeneralDataManager(IPridanexDatabaseManager databaseManager)
        {
            if (databaseManager == null) throw new ArgumentNullException(nameof(databaseManager), "Database manager must not be null!");
            // The repository is captured once and used for the manager's whole lifetime.
            _generalDataRepository = databaseManager.UnitOfWork.GeneralDataRepository;
        }

        /// <inheritdoc />
        public IPridanexGeneralDataEntity CreateGeneralData()
        {
            // Returns a new entity that is not stored; it reaches the database only through Save.
            return new PridanexGeneralDataEntity();
        }

        /// <inheritdoc />   
        public void DeleteGeneralData(Guid dataID)
        {
            // Guid.Empty is ignored without error, so neither Remove nor Save runs for it.
            if (dataID.Equals(Guid.Empty))
            {
                return;
            }

            _generalDataRepository.Remove(dataID);
            // Each delete is committed immediately rather than batched with other changes.
            _generalDataRepository.Save();

            if (Logger.IsDebugEnabled) Logger.Debug($"General data with id '{dataID}' is removed from DB.");
        }

        /// <inheritdoc />
        public IPridanexGeneralDataEntity GetGeneralData(Guid dataID)
        {
            if (Logger.IsDebugEnabled) Logger.Debug($"Reading general data with id'{dataID}'");

            // The debug line above is still written for an empty ID that returns null here.
            if (dataID.Equals(Guid.Empty)) return null;
            return _generalDataRepository.GetData(dataID);
        }

        /// <inheritdoc />
        public IPridanexGeneralDataEntity GetGeneralData(string dataName)
        {
            if (Logger.IsDebugEnabled) Logger.Debug($"Reading general data with name'{dataName}'");

            if (string.IsNullOrWhiteSpace(dataName)) return null;
            return _generalDataRepository.GetData(dataName);
        }

        /// <inheritdoc />
        public void Save(IPridanexGeneralDataEntity data)
        {
            if (data == null) return;

            // The insert is committed at once, so each Save call is its own database commit.
            _generalDataRepository.Insert(data);
            _generalDataRepository.Save();

            if (Logger.IsDebugEnabled) Logger.Debug($"General data with id'{data.ID}' is saved into DB.");
        }

        #region Logger

        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
