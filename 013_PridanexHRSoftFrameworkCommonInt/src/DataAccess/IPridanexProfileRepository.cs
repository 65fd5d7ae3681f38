/*
 * Declares data access for profile entities. Reads of all profiles and of one profile come in both
 * synchronous and asynchronous forms, and there is a per-user query. Inserts and removals are
 * overloaded: insert one profile or a read-only list, and remove by entity or by ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess
{
    public interface IPridanexProfileRepository
    {
        #region Methods

        IEnumerable<IPridanexProfileEntity> GetAllProfiles();
        Task<IEnumerable<IPridanexProfileEntity>> GetAllProfilesAsync();
        Task<IEnumerable<IPridanexProfileEntity>> GetAllProfilesOfUserAsync(Guid userID);

        IPridanexProfileEntity GetProfile(Guid id);

        Task<IPridanexProfileEntity> GetProfileAsync(Guid id);
        Task InsertAsync(IPridanexProfileEntity profile);
        Task InsertAsync(IReadOnlyList<IPridanexProfileEntity> profiles);
        Task RemoveAsync(IPridanexProfileEntity profile);
        Task RemoveAsync(Guid profileID);
        Task SaveAsync();

        #endregion
    }
}
