/*
 * Declares asynchronous data access for user entities: list all, fetch by Guid ID or by user name,
 * insert, remove by ID, and a separate SaveAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess
{
    public interface IPridanexUserRepository
    {
        #region Methods

        Task<IEnumerable<IPridanexUserEntity>> GetAllUsersAsync();

        Task<IPridanexUserEntity> GetUserAsync(Guid id);

        Task<IPridanexUserEntity> GetUserByUserNameAsync(string userName);

        Task InsertAsync(IPridanexUserEntity user);

        Task RemoveAsync(Guid userID);

        Task SaveAsync();

        #endregion
    }
}
