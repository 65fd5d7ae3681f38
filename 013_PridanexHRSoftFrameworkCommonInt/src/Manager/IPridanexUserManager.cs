namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using Entities;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IPridanexUserManager
    {
        /// <summary>
        /// Exposed read-only, so callers cannot assign the active user directly.
        /// </summary>
        IPridanexUserEntity ActiveUser { get; }

        IPridanexUserEntity CreateUser();

        Task DeleteUserAsync(Guid userID);

        Task<IReadOnlyList<IPridanexUserEntity>> GetAllUsersAsync();

        /// <summary>
        /// Gets the name of the last logged in user.
        /// </summary>
        /// <returns>If exists the user's name, otherwise if not return of the name 'Administrator'.</returns>
        string GetLastLoggedInUserName();

        Task<IPridanexUserEntity> GetUserAsync(Guid userId);

        /// <summary>
        /// Looks up by name; the other overload looks up by ID.
        /// </summary>
        Task<IPridanexUserEntity> GetUserAsync(string userName);

        Task<bool> LoginUserAsync(string userName, string password);

        void LogoutCurrentUser();

        /// <summary>
        /// Returns a success flag, unlike DeleteUserAsync, which returns none.
        /// </summary>
        Task<bool> SaveAsync(IPridanexUserEntity user);
    }
}
