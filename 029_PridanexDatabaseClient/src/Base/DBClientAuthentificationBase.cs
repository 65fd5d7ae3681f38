using System.IO;
using Pridanex.Database.Client.ComInterface;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Interfaces;

namespace Pridanex.Database.Client.Base
{
    /// <summary>
    /// Base class for PRIDANEX database client handling.
    /// </summary>
    public class DBClientAuthentificationBase : DBClientSettingManagerBase, IDbClientAuthentificationInterface
    {
        /// <summary>
        /// Add new user.
        /// </summary>
        /// <returns>Index of new user entry, zero otherwise.</returns>
        public uint AddNewUser(int nTransActionId, AppUser user)
        {
            // When the host is unavailable no call is made and zero is returned, so a caller
            // cannot tell an unreachable host from a rejected insert. The cast throws if MyHost
            // does not implement IAuthentificationInterface.
            if (IsHostAvailable())
            {
                return ((IAuthentificationInterface)MyHost).AddNewUser(nTransActionId, user);
            }
            return 0;
        }

        /// <summary>
        /// Get user by last login attempt.
        /// </summary>
        /// <returns>Matching AppUser object, otherwise null.</returns>
        public AppUser GetLastLoggedUser(int nTransActionId)
        {
            // Null covers both an unavailable host and a host that found no matching user.
            return IsHostAvailable() ? ((IAuthentificationInterface)MyHost).GetLastLoggedUser(nTransActionId) : null;
        }

        /// <summary>
        /// Get AppUser by user name and password.
        /// </summary>
        /// <returns>Matching AppUser object, otherwise null.</returns>
        public AppUser GetUserByCredentials(int nTransActionId, string sName, string sPassword)
        {
            return IsHostAvailable() ? ((IAuthentificationInterface)MyHost).GetUserByCredentials(nTransActionId, sName, sPassword) : null;
        }

        /// <summary>
        /// Returns null when the host is unavailable, like the other user lookups.
        /// </summary>
        public AppUser GetUserById(int nTransActionId, uint nId)
        {
            return IsHostAvailable() ? ((IAuthentificationInterface)MyHost).GetUserById(nTransActionId, nId) : null;
        }

        public AppUser GetUserByName(int nTransActionId, string sName)
        {
            return IsHostAvailable() ? ((IAuthentificationInterface)MyHost).GetUserByName(nTransActionId, sName) : null;
        }

        /// <summary>
        /// Login user.
        /// </summary>
        public bool LoggInUser(int nTransActionId, uint userId)
        {
            // The host is only called when available, so false means either unavailable or
            // refused.
            return IsHostAvailable() && ((IAuthentificationInterface)MyHost).LoggInUser(nTransActionId, userId);
        }

        /// <summary>
        /// Logout user.
        /// </summary>
        public bool LoggOutUser(int nTransActionId, uint userId)
        {
            return IsHostAvailable() && ((IAuthentificationInterface)MyHost).LoggOutUser(nTransActionId, userId);
        }

        /// <summary>
        /// Edit user.
        /// </summary>
        public bool EditUser(int nTransActionId, AppUser user)
        {
            return IsHostAvailable() && ((IAuthentificationInterface)MyHost).EditUser(nTransActionId, user);
        }

        /// <summary>
        /// Delete User.
        /// </summary>
        public bool DeleteUserById(int nTransActionId, uint nId)
        {
            return IsHostAvailable() && ((IAuthentificationInterface)MyHost).DeleteUserById(nTransActionId, nId);
        }

        /// <summary>
        /// Removes delete flag from user entry.
        /// </summary>
        public bool RemoveDeleteFlagByUserId(int nTransActionId, uint nId)
        {
            return IsHostAvailable() && ((IAuthentificationInterface)MyHost).RemoveDeleteFlagByUserId(nTransActionId, nId);
        }

        /// <summary>
        /// Returns null, not an empty array, when the host is unavailable, so check before
        /// iterating.
        /// </summary>
        public AppUser[] GetUserList(int nTransActionId, string sFilter)
        {
            return IsHostAvailable() ? ((IAuthentificationInterface)MyHost).GetUserList(nTransActionId, sFilter) : null;
        }

        /// <summary>
        /// Zero is returned both for an unavailable host and for an empty user table.
        /// </summary>
        public uint GetUserCount(int nTransActionId)
        {
            return IsHostAvailable() ? ((IAuthentificationInterface)MyHost).GetUserCount(nTransActionId) : 0;
        }

        /// <summary>
        /// This method is for testing purpose in general.
        /// </summary>
        public Stream GetTestStream()
        {
            // Null when the host is unavailable.
            return IsHostAvailable() ? ((IAuthentificationInterface)MyHost).GetTestStream() : null;
        }

        public bool CheckUserToProfilTreeConsistence()
        {
            return IsHostAvailable() && ((IAuthentificationInterface)MyHost).CheckUserToProfilTreeConsistence();
        }
    }
}
