/*
 * Declares user administration: lookup by name, password checks, login and logout, permission
 * checks, and creating, validating, reloading, saving and deleting users, with an ErrorOccurred
 * event. Default admin, inspector and tree users and the last logged-in user are exposed
 * read-only. Allowed user groups are listed as PridanexUserGroupType values.
 */
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Enums;
using System;
using System.Collections.Generic;

namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface IUserManager
    {
        string UserApplicationName { get; }
        List<IPridanexUser> AllPridanexUsers { get; }
        /// <summary>
        /// Editable users are a separate list from AllPridanexUsers.
        /// </summary>
        List<IPridanexUser> AllEditablePridanexUsers { get; }
        List<PridanexUserGroupType> AllAllowedPridanexUserGroups { get; }
        IPridanexUser DefaultAdminUser { get; }
        IPridanexUser DefaultInspectorUser { get; }
        IPridanexUser DefaultTreeUser { get; }
        IPridanexUser LastLoggedInUser { get; }

        bool Init();
        event EventHandler<PridanexErrorEventArgs> ErrorOccurred;
        IPridanexUser GetUserByName(string name);
        bool CheckPassword(IPridanexUser pridanexUser, string password);
        /// <summary>
        /// TryToLoginUser has two overloads, one by user name and one by user object, and both take
        /// the password as a plain string.
        /// </summary>
        bool TryToLoginUser(string userName, string password);
        bool TryToLoginUser(IPridanexUser pridanexUser, string password);
        bool TryToLogoutUser(IPridanexUser pridanexUser);
        bool CheckPermissionForUser(IPridanexUser pridanexUser, UserPermissionType permission);
        IPridanexUser GetNewUser();
        bool CreateForUserProfilTreeRootNode(IPridanexUser pridanexUser);
        bool CheckIfUserDataAreValid(IPridanexUser pridanexUser);
        /// <summary>
        /// ReloadUser returns an IPridanexUser rather than a bool, unlike the neighbouring save and
        /// delete methods.
        /// </summary>
        IPridanexUser ReloadUser(IPridanexUser pridanexUser);
        bool SaveUser(IPridanexUser pridanexUser);
        /// <summary>
        /// DeleteUser and MarkUserForDelete are declared as two separate operations on a user.
        /// </summary>
        bool DeleteUser(IPridanexUser pridanexUser);
        bool MarkUserForDelete(IPridanexUser pridanexUser);
    }
}
