/*
 * Maps the numeric user group codes 0 to 4 to their kinds and to permission values from
 * UserPermissions. It also holds the names and default passwords of the built-in admin, inspector
 * and tree accounts, which UserAdministrationManager looks up by name.
 */
#region Using Directives

using System.Collections.Generic;
using System.Globalization;
using System.Linq;

#endregion // Using Directives

namespace Pridanex.HR600.BusinessLayer.User {
    public static class UserGroups {
        public const string AdminName = "Admin";
        public const string AdminPassword = "Admin";
        public const string InspectorName = "Inspector";
        public const string InspectorPassword = "Work4me";
        public const string TreeUserName = "TreeUser";
        public const string TreeUserPassword = "TreeUser";

        /// <summary>
        /// Codes as carried in AppUser.nUserGroup and accepted in the group field of
        /// EditUser(string).
        /// </summary>
        private const uint StandardGroup = 0;
        private const uint PowerGroup = 1;
        private const uint AdminGroup = 2;
        private const uint InspectorGroup = 3;
        private const uint TreeGroup = 4;

        /// <summary>
        /// Lists only groups 0, 1 and 2, giving "0|1|2" and leaving out the inspector and tree
        /// groups. Invariant culture keeps the digits independent of locale.
        /// </summary>
        public static string GetGeneralUserTypesToken() {
            var standardUserTypes = new List<uint> { StandardGroup, PowerGroup, AdminGroup };
            return string.Join("|", standardUserTypes.Select(n => n.ToString(CultureInfo.InvariantCulture)).ToArray());
        }
        /// <summary>
        /// Tests the five groups in turn. Any other code falls back to standard permissions, so 7
        /// gives the same value as 0.
        /// </summary>
        public static uint GetPermissionForUserGroup(uint usergroup) {
            if (IsStandardUser(usergroup)) {
                return UserPermissions.GetStandardUserPermissions();
            }
            if (IsPowerUser(usergroup)) {
                return UserPermissions.GetPowerUserPermissions();
            }
            if (IsAdminUser(usergroup)) {
                return UserPermissions.GetAdminUserPermissions();
            }
            if (IsInspectorUser(usergroup)) {
                return UserPermissions.GetInspectorUserPermissions();
            }
            if (IsTreeUser(usergroup)) {
                return UserPermissions.GetTreeProfilUserPermissions();
            }
            return UserPermissions.GetStandardUserPermissions();
        }
        public static bool IsStandardUser(uint usergroup) {
            return usergroup == StandardGroup;
        }
        public static bool IsPowerUser(uint usergroup) {
            return usergroup == PowerGroup;
        }
        public static bool IsAdminUser(uint usergroup) {
            return usergroup == AdminGroup;
        }
        public static bool IsInspectorUser(uint usergroup) {
            return usergroup == InspectorGroup;
        }
        public static bool IsTreeUser(uint usergroup) {
            return usergroup == TreeGroup;
        }
    }
}
