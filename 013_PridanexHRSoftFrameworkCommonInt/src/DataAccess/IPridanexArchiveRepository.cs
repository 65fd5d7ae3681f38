/*
 * Declares asynchronous data access for archive entries: reading all of them, one user's, one by
 * ID, those in a date window, or those with a given tracking ID, plus counting, inserting and
 * removing them. SaveAsync is a separate member from InsertAsync and RemoveAsync.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess
{
    public interface IPridanexArchiveRepository
    {
        #region Methods

        Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesAsync();
        Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesOfUserAsync(Guid userID);
        /// <summary>
        /// Returned as a string, the same type as TrackingID on IPridanexArchiveEntity.
        /// </summary>
        Task<string> GetHighestTrackingIdAsync();
        Task<IPridanexArchiveEntity> GetArchiveAsync(Guid archiveID);

        Task<IEnumerable<IPridanexArchiveEntity>> GetArchiveByTimeSpanAsync(DateTime from, DateTime to);

        /// <summary>
        /// Takes the same from/to pair as GetArchiveByTimeSpanAsync, but returns only how many
        /// archives match.
        /// </summary>
        Task<int> GetArchiveCountAsync(DateTime from, DateTime to);
        Task<IEnumerable<IPridanexArchiveEntity>> GetArchivesByTrackingIDAsync(string trackingID);
        Task InsertAsync(IPridanexArchiveEntity archiveEntity);
        Task RemoveAsync(Guid id);
        Task SaveAsync();

        #endregion
    }
}
