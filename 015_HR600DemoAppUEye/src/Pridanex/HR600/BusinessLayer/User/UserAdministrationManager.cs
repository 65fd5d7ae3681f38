/*
 * Keeps track of the application's current user and answers permission and option questions about
 * that user, converting between AppUser data objects and the framework's user objects through the
 * shared DataLayerToFramework wrapper and its IUserManager. A session starts with
 * GetUserByCredentials(name, password) or GetTreeUserByCredentials, which set CurrentUser only for
 * a valid, unblocked, undeleted user; LogInUser and LogOutUser then pass that user's id to the
 * user manager. Permission checks resolve CurrentUser to a framework user on every call, while
 * option and status queries read the cached AppUser flags. ReadAllUserList must run before
 * GetUserDataFromListByIndex, because the index refers to the list it builds. EditUser(string)
 * parses a pipe-separated record and either adds or updates a user, and InitializeDefaultUser
 * makes sure the inspector, admin and tree users exist and are not flagged as deleted.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using GarneVo.Basic;
using LanreRia.DataObjects;
using Pridanex.HR600.BusinessLayer.Wrapper;
using EvdeNo.Common.Enums;
using EvdeNo.HRSoftControl.Enums;
using EvdeNo.HRSoftControl.Interfaces;
using EvdeNo.Common.Interfaces;
using log4net;

#endregion // Using Directives

namespace Pridanex.HR600.BusinessLayer.User {
    /// <summary>
    /// Instance hands out one lazily created shared object; the wrapper, user manager and logger
    /// are static, while the current user and the cached user list belong to each instance.
    /// </summary>
    public class UserAdministrationManager {
        /// <summary>
        /// Stays null until a credentials check succeeds. Many members branch on null: permission
        /// checks return false, the two option checks return true, and IsUserBlocked and
        /// IsUserDeprecated return true.
        /// </summary>
        private AppUser _currentUser;
        /// <summary>
        /// Filled only by ReadAllUserList. Positions used by GetUserDataFromListByIndex stay valid
        /// only until the next ReadAllUserList call clears and refills it.
        /// </summary>
        private readonly List<AppUser> _userlist = new List<AppUser>();
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly DataLayerToFramework _dataWrapper = DataLayerToFramework.Instance;
        /// <summary>
        /// Static field initializers run in textual order, so _dataWrapper is already set when
        /// UserManager is read here. Placing this field above _dataWrapper would read UserManager
        /// from a null reference during type initialization.
        /// </summary>
        private static readonly IUserManager _userManager = _dataWrapper.UserManager;
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode runs the factory once, on the first access to
        /// Instance, even when several threads access it at the same time.
        /// </summary>
        private static readonly Lazy<UserAdministrationManager> _mySingleton = new Lazy<UserAdministrationManager>(
            () => new UserAdministrationManager());

        // currentUser-handling
        private AppUser CurrentUser {
            get { return _currentUser; }
            // The setter reads value.sUserName for logging, so only non-null users can be
            // assigned. The single assignment in this class passes a user it has already checked
            // for null.
            set { _currentUser = value; _logger.Debug("CurrentUser.sUserName=" + _currentUser.sUserName); }
        }

        public static UserAdministrationManager Instance {
            get {
                return _mySingleton.Value;
            }
        }

        /// <summary>
        /// Each Has...Permission method follows the same pattern: with no current user it answers
        /// false; otherwise it looks up the framework user that matches the cached AppUser data and
        /// asks the user manager about one UserPermissionType. A permission change in storage is
        /// therefore seen on the next call, without logging in again.
        /// </summary>
        public bool HasUserEditProfilPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.EditProfil);
        }
        public bool HasUserChangeOptionsPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.ChangeOptions);
        }
        public bool HasUserFirmwareUpdatePermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.FirmwareUpdate);
        }
        public bool HasUserServiceModePermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.ServiceMode);
        }
        public bool HasUserAdminUserPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.AdminUser);
        }
        public bool HasUserDatabaseAdminPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.DatabaseAdmin);
        }
        public bool HasUserSetSernumberPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.SetSernumber);
        }
        public bool HasUserSetWorkHoursPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.SetWorkHours);
        }
        public bool HasUserShowVoltageCurvePermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.ShowVoltageCurve);
        }
        public bool HasUserAdminAxisPositionsPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.AdminAxisPositions);
        }
        public bool HasUserAdminPlacerCalibrationPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.AdminPlacerCalibration);
        }
        public bool HasUserExtraControlsPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.ExtraControls);
        }
        public bool HasUserSaveStatusPositionPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.SaveStatusPosition);
        }
        public bool HasUserShowDiagnosePermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.ShowDiagnose);
        }
        public bool HasUserShowArchivPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.ShowArchiv);
        }
        public bool HasUserCalFunctionPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.CalFunction);
        }
        /// <summary>
        /// This method checks UserPermissionType.TemperaturCal, even though its name says TECal.
        /// </summary>
        public bool HasUserTECalPermission() {
            if (this.CurrentUser == null)
                return false;
            var ersauser = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return _userManager.CheckPermissionForUser(ersauser, UserPermissionType.TemperaturCal);
        }
        
        /// <summary>
        /// Unlike the permission checks, this defaults to true when nobody is logged in. It reads
        /// the flag from the cached AppUser, so the value is the one present when CurrentUser was
        /// assigned.
        /// </summary>
        public bool HasUserShowInstructionsOption() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null)
                return true;
            _logger.Debug("CurrentUser.bUserShowDocs=" + this.CurrentUser.bUserShowDocs);
            return this.CurrentUser.bUserShowDocs;
        }
        /// <summary>
        /// Like the instructions option, this returns true when there is no current user and
        /// otherwise returns the cached bAutoArchiv flag.
        /// </summary>
        public bool HasUserAutoArchivOption() {
            if (this.CurrentUser == null)
                return true;
            return this.CurrentUser.bAutoArchiv;
        }

        #region // BL-API

        /// <summary>
        /// Returns 0 when the user is null or cannot be converted to a framework object. After a
        /// successful save, the local reference is replaced by a fresh copy of the saved object, so
        /// the returned id is the saved one. If the save fails, the input's own id is returned,
        /// which is 0 for the new users that EditUser(string) passes in.
        /// </summary>
        private uint AddNewUser(int nTransActionId, AppUser user) {
            _logger.Debug("nTransActionId=" + nTransActionId + ", user.sUserName=" + (user != null ? user.sUserName : "[null]"));
            if (user == null) {
                _logger.Error("Parameter user was null!");
                return 0;
            }

            var pridanexUser = _dataWrapper.CreateEvdeNoObjectByCommonDataObject(user);
            if (pridanexUser == null) {
                _logger.Error("No PridanexUser found!");
                return 0;
            }
            var result = _userManager.SaveUser(pridanexUser);
            _logger.Debug("Result was " + result + " and user.nUserId=" + user.nUserId);
            if (result) {
                // copy relevant data back to common object
                user = _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexUser);
            }
            return user.nUserId;
        }
        /// <summary>
        /// Returns null when the user manager reports no last logged-in user; otherwise returns a
        /// converted copy.
        /// </summary>
        private AppUser GetLastLoggedUser(int nTransActionId) {
            _logger.Debug("nTransActionId=" + nTransActionId);
            var pridanexUser = _userManager.LastLoggedInUser;
            if (pridanexUser == null) {
                _logger.Debug("No User found!");
                return null;
            }
            return _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexUser);
        }
        /// <summary>
        /// First looks the user up by name, then checks the password. Both failures return null,
        /// and only the log tells them apart. sPassword must not be null, because its Length is
        /// logged before the lookup.
        /// </summary>
        private AppUser GetUserByCredentials(int nTransActionId, string sName, string sPassword) {
            _logger.Debug("nTransActionId=" + nTransActionId + ", sName='" + sName + "', sPassword.Length=" + sPassword.Length);
            var pridanexUser = _userManager.GetUserByName(sName);
            if (pridanexUser == null) {
                _logger.Debug("User '" + sName + "' not found!"); 
                return null;
            }
            if (!_userManager.CheckPassword(pridanexUser, sPassword)) {
                _logger.Debug("User '" + pridanexUser.Name + "' found, but password not correct!"); 
                return null;
            }
            return _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexUser);
        }
        /// <summary>
        /// The lookup goes through the wrapper by numeric id instead of by name, so it also finds
        /// users whose names have changed.
        /// </summary>
        private AppUser GetUserById(int nTransActionId, uint nId) {
            _logger.Debug("nTransActionId=" + nTransActionId + ", nId=" + nId);
            var pridanexUser = _dataWrapper.GetUserById(nId);
            if (pridanexUser == null) {
                _logger.Debug("User with Id=" + nId + " not found!");
                return null;
            }
            return _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexUser);
        }
        private AppUser GetUserByName(int nTransActionId, string sName) {
            _logger.Debug("nTransActionId=" + nTransActionId + ", sName='" + sName + "'");
            var pridanexUser = _userManager.GetUserByName(sName);
            if (pridanexUser == null) {
                _logger.Debug("User '" + sName + "' not found!");
                return null;
            }
            return _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexUser);
        }
        /// <summary>
        /// The framework user's own stored password is passed to TryToLoginUser, so this step does
        /// not check user input. Credentials must already have been verified by
        /// GetUserByCredentials before CurrentUser was set.
        /// </summary>
        private bool LoggInUser(int nTransActionId, uint userId) {
            _logger.Debug("nTransActionId=" + nTransActionId + ", userId=" + userId);
            var pridanexUser = _dataWrapper.GetUserById(userId);
            if (pridanexUser == null) {
                _logger.Debug("User with Id=" + userId + " not found!");
                return false;
            }
            return _userManager.TryToLoginUser(pridanexUser, pridanexUser.Password);
        }
        private bool LoggOutUser(int nTransActionId, uint userId) {
            _logger.Debug("nTransActionId=" + nTransActionId + ", userId=" + userId);
            var pridanexUser = _dataWrapper.GetUserById(userId);
            if (pridanexUser == null) {
                _logger.Debug("User with Id=" + userId + " not found!");
                return false;
            }
            return _userManager.TryToLogoutUser(pridanexUser);
        }
        /// <summary>
        /// Returns false when no framework user matches the given AppUser data; otherwise it
        /// returns the result of SaveUser on that framework object.
        /// </summary>
        private bool EditUser(int nTransActionId, AppUser user) {
            _logger.Debug("nTransActionId=" + nTransActionId + ", user.sUserName=" + (user != null ? user.sUserName : "[null]"));
            var pridanexUser = _dataWrapper.GetUserByAppUserData(user);
            if (pridanexUser == null) {
                _logger.Error("No PridanexUser found!");
                return false;
            }
            return _userManager.SaveUser(pridanexUser);
        }
        /// <summary>
        /// This is a soft delete: the record stays and is only flagged Deprecated, so
        /// RemoveDeleteFlagByUserId can reverse it. ReadAllUserList and the credentials check both
        /// skip flagged users.
        /// </summary>
        private bool DeleteUserById(int nTransActionId, uint nId) {
            _logger.Debug("nTransActionId=" + nTransActionId + ", nId=" + nId);
            var pridanexUser = _dataWrapper.GetUserById(nId);
            if (pridanexUser == null) {
                _logger.Debug("User with Id=" + nId + " not found!");
                return false;
            }
            pridanexUser.Deprecated = true;
            return _userManager.SaveUser(pridanexUser);
        }
        /// <summary>
        /// Returns nothing, so neither an unknown id nor a failed save reaches the caller.
        /// </summary>
        private void RemoveDeleteFlagByUserId(int nTransActionId, uint nId) {
            _logger.Debug("nTransActionId=" + nTransActionId + ", nId=" + nId);
            var pridanexUser = _dataWrapper.GetUserById(nId);
            if (pridanexUser == null) {
                _logger.Debug("User with Id=" + nId + " not found!");
                return;
            }
            pridanexUser.Deprecated = false;
            _userManager.SaveUser(pridanexUser);
        }

        /// <summary>
        /// Makes sure every active user (not deprecated, not blocked, not the tree user) has a
        /// profile tree root node, and creates any that are missing. It stops at the first user
        /// whose creation fails and returns false; root nodes created before that point stay, and
        /// later users are not processed. With no matching users it returns true.
        /// </summary>
        public bool CheckUserToProfilTreeConsistence() {
            _logger.Debug("[no parameter]");

            var result = new List<IPridanexUser>();
            // AddRange enumerates the deferred LINQ query at once, so the loop works on this
            // snapshot instead of querying AllPridanexUsers again while root nodes are being
            // created.
            result.AddRange(from pridanexUser in _userManager.AllPridanexUsers
                            where (pridanexUser.Deprecated == false) && (pridanexUser.Blocked == false) && (pridanexUser.UserGroup != PridanexUserGroupType.TreeUser)
                            select pridanexUser);

            foreach (var pridanexUser in result) {
                if (pridanexUser.ProfilTree == null) {
                    if (!_userManager.CreateForUserProfilTreeRootNode(pridanexUser)) {
                        _logger.Error("Can't create a ProfilTreeRootNode for pridanexUser " + pridanexUser);
                        // done here
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Handles the inspector, admin and tree users in that order. A user counts as missing when
        /// the lookup returns null, an empty name or id 0, and is then created from the user
        /// manager's default object; an existing user flagged as deleted gets the flag cleared. The
        /// results of the create calls are ignored, and 0 is used as the transaction id for these
        /// internal calls.
        /// </summary>
        public void InitializeDefaultUser() {
            _logger.Debug("Try to initialize default users.");
            var user = GetUserByName(0, UserGroups.InspectorName);
            if ((user == null) || string.IsNullOrEmpty(user.sUserName) || (user.nUserId == 0)) {
                CreateInspectorUser();
            } else if (user.bUserDeprecated) {
                RemoveDeleteFlagByUserId(0, user.nUserId);
            }
            user = GetUserByName(0, UserGroups.AdminName);
            if ((user == null) || string.IsNullOrEmpty(user.sUserName) || (user.nUserId == 0)) {
                CreateAdminUser();
            } else if (user.bUserDeprecated) {
                RemoveDeleteFlagByUserId(0, user.nUserId);
            }
            user = GetUserByName(0, Pridanex.HR600.BusinessLayer.User.UserGroups.TreeUserName);
            if ((user == null) || string.IsNullOrEmpty(user.sUserName) || (user.nUserId == 0)) {
                CreateTreeUser();
            } else if (user.bUserDeprecated) {
                RemoveDeleteFlagByUserId(0, user.nUserId);
            }
        }
        /// <summary>
        /// Saves the user manager's DefaultAdminUser object as it is and returns whether the save
        /// succeeded; the other two Create methods do the same with their default objects.
        /// </summary>
        public bool CreateAdminUser() {
            _logger.Debug("Try to create a Admin-User.");
            return _userManager.SaveUser(_userManager.DefaultAdminUser);
        }
        public bool CreateInspectorUser() {
            _logger.Debug("Try to create a Inspector-User.");
            return _userManager.SaveUser(_userManager.DefaultInspectorUser);
        }
        public bool CreateTreeUser() {
            _logger.Debug("Try to create a Tree-User.");
            return _userManager.SaveUser(_userManager.DefaultTreeUser);
        }

        /// <summary>
        /// Uses the stored tree user, or the default tree user if none is stored, and then goes
        /// through the normal credentials path with that user's Name and Password. On success the
        /// tree user becomes CurrentUser.
        /// </summary>
        public bool GetTreeUserByCredentials() {
            _logger.Debug("Try to get TreeUser");
            var treeUser = _userManager.GetUserByName(Pridanex.HR600.BusinessLayer.User.UserGroups.TreeUserName);
            if (treeUser == null) {
                _logger.Debug("No TreeUser found. Use DefaultTreeUser!");
                treeUser = _userManager.DefaultTreeUser;
            } else {
                _logger.Debug("Existing TreeUser found.");
            }
            return GetUserByCredentials(treeUser.Name, treeUser.Password);
        }
        /// <summary>
        /// CurrentUser is replaced only when the user has an id above 0 and is neither deleted nor
        /// blocked. A failed attempt leaves any previous current user in place.
        /// </summary>
        public bool GetUserByCredentials(string sName, string sPassword) {
            _logger.Debug("sName='" + sName + "', sPassword.Length=" + sPassword.Length);
            var user = GetUserByCredentials(0, sName, sPassword);
            if ((user != null) && (user.nUserId > 0) && (!user.bUserDeprecated) && (!user.bUserBlocked)) {
                CurrentUser = user;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Requires a current user with a nonzero id, so a credentials method has to succeed first.
        /// Both this method and LogOutUser leave the cached CurrentUser object unchanged.
        /// </summary>
        public bool LogInUser() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null)
                return false;
            if (this.CurrentUser.nUserId == 0)
                return false;
            return LoggInUser(0, this.CurrentUser.nUserId);
        }
        public bool LogOutUser() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null)
                return false;
            if (this.CurrentUser.nUserId == 0)
                return false;
            return LoggOutUser(0, this.CurrentUser.nUserId);
        }
        /// <summary>
        /// Returns an empty string when there is no last user, when that user is in the inspector
        /// or tree group, when it is blocked or deleted, or when its name is empty; otherwise it
        /// returns the user name.
        /// </summary>
        public string GetLastLoggedUser() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            var user = GetLastLoggedUser(0);
            if ((user == null) || UserGroups.IsInspectorUser(user.nUserGroup) || UserGroups.IsTreeUser(user.nUserGroup)) {
                return "";
            } 
            if (user.bUserBlocked || user.bUserDeprecated) {
                return "";
            }
            if (!string.IsNullOrEmpty(user.sUserName)) {
                return user.sUserName;
            }
            return "";
        }
        /// <summary>
        /// A null user and an empty name both produce an empty string, so callers never receive
        /// null.
        /// </summary>
        public string GetCurrentUserName() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null) {
                return "";
            } 
            if (string.IsNullOrEmpty(this.CurrentUser.sUserName)) {
                return "";
            }
            return this.CurrentUser.sUserName;
        }
        /// <summary>
        /// With no current user, this counts as blocked.
        /// </summary>
        public bool IsUserBlocked() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null) {
                return true;
            }
            return this.CurrentUser.bUserBlocked;
        }
        /// <summary>
        /// With no current user, this counts as deprecated, matching IsUserBlocked.
        /// </summary>
        public bool IsUserDeprecated() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null) {
                return true;
            }
            return this.CurrentUser.bUserDeprecated;
        }
        /// <summary>
        /// Unlike the flag queries, this looks up the framework user again and compares its
        /// UserGroup, so a group changed in storage is seen at once.
        /// </summary>
        public bool IsStandardUser() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null) {
                return false;
            }
            var user = _dataWrapper.GetUserByAppUserData(this.CurrentUser);
            return (user != null && user.UserGroup == PridanexUserGroupType.StandardUser);
        }
        /// <summary>
        /// Returns 0 when there is no current user, the same value used for a user that has not
        /// been saved yet.
        /// </summary>
        public uint GetUserId() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null) {
                return 0;
            }
            return this.CurrentUser.nUserId;
        }
        /// <summary>
        /// Returns the cached bUserLoggedIn flag as it was when CurrentUser was assigned; LogInUser
        /// and LogOutUser do not reassign CurrentUser.
        /// </summary>
        public bool IsUserLockedIn() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null) {
                return false;
            }
            return this.CurrentUser.bUserLoggedIn;
        }
        /// <summary>
        /// Returns false when there is no user, or when the user is already logged in, blocked or
        /// deprecated, checked in that order. Each helper call writes its own debug log line.
        /// </summary>
        public bool CanUserLogIn() {
            _logger.Debug("CurrentUser.sUserName=" + (this.CurrentUser != null ? this.CurrentUser.sUserName : "[null]"));
            if (this.CurrentUser == null) {
                return false;
            }
            if (IsUserLockedIn()) {
                return false;
            }
            if (IsUserBlocked()) {
                return false;
            }
            if (IsUserDeprecated()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the cache from all framework users. It leaves out the tree and inspector
        /// groups, conversions that return null, and deprecated users; blocked users are kept. The
        /// count it returns is the upper bound callers use for indexes.
        /// </summary>
        public uint ReadAllUserList() {
            _logger.Debug("Try to read all users. _userlist.Count=" + _userlist.Count);
            _userlist.Clear();
            foreach (var pridanexUser in _userManager.AllPridanexUsers) {
                if (pridanexUser.UserGroup != PridanexUserGroupType.TreeUser && pridanexUser.UserGroup != PridanexUserGroupType.InspectorUser) {
                    var user = _dataWrapper.CreateCommonDataObjectByEvdeNoObject(pridanexUser);
                    if ((user != null) && (!user.bUserDeprecated)) {
                        _userlist.Add(user);
                    }
                }
            }
            _logger.Debug("Done: _userlist.Count=" + _userlist.Count);
            return (uint)_userlist.Count;
        }

        /// <summary>
        /// Builds 13 fields in a fixed order: name, password, description, app name, id, group,
        /// login count, blocked, logged in, show docs, creation date, last lock date and auto
        /// archive. Booleans become "1" or "0", and dates use day and month without leading zeros,
        /// a four-digit year and 24-hour time. A null user returns null, while the index and id
        /// lookups below return an empty string.
        /// </summary>
        public string GetUserDataToken(AppUser user) {
            _logger.Debug("user.sUserName=" + (user != null ? user.sUserName : "[null]"));
            if (user != null) {
                var list = new List<string> {user.sUserName, user.sPassword, user.sDescription, user.sAppName, Convert.ToString(user.nUserId), Convert.ToString(user.nUserGroup), Convert.ToString(user.nLogginCount),
                    user.bUserBlocked ? "1" : "0", user.bUserLoggedIn ? "1" : "0", user.bUserShowDocs ? "1" : "0", string.Format("{0:d.M.yyyy HH:mm}", user.dateCreate), string.Format("{0:d.M.yyyy HH:mm}", user.dateLastLock), user.bAutoArchiv ? "1" : "0"  };
                var result = InterfaceFunctions.GetParameterArray(list);
                _logger.Debug("result.Length=" + (result != null ? result.Length : 0));
                return result;
            }
            return null;
        }
        /// <summary>
        /// Any index outside 0 to Count - 1 returns an empty string, including every index when the
        /// list has not been read yet.
        /// </summary>
        public string GetUserDataFromListByIndex(int index) {
            _logger.Debug("index=" + index + ", _userlist.Count=" + _userlist.Count);
            if (index < 0 || index >= _userlist.Count) {
                return "";
            }
            var user = _userlist[index];
            if (user == null) {
                _logger.Debug("user not found!");
                return "";
            }
            _logger.Debug("user.sUserName=" + user.sUserName);
            return GetUserDataToken(user);
        }

        /// <summary>
        /// Returns an empty string for an unknown id; otherwise it returns the same token format as
        /// the list lookup.
        /// </summary>
        public string GetUserDataById(uint nId) {
            _logger.Debug("nId='" + nId + "'");
            var user = GetUserById(0, nId);
            if (user == null) {
                return "";
            }
            return GetUserDataToken(user);
        }
        /// <summary>
        /// data must not be null, because it is split at once. The expected fields are id, name,
        /// password, description, blocked, show docs, group and auto archive, which is a different
        /// order from GetUserDataToken. Missing trailing fields take defaults, a boolean is true
        /// when its field is present and not "0", and a non-numeric id or group makes
        /// Convert.ToUInt32 throw. For example, "5|guest|pw|desc|1" gives id 5, blocked true, show
        /// docs false, group 0 and auto archive false.
        /// </summary>
        public uint EditUser(string data)  {
            _logger.Debug("data.Length=" + (data != null ? data.Length : 0));
            var dataArray = data.Split('|');
            var user = new AppUser {
                nUserId = (dataArray.Length > 0) ? Convert.ToUInt32(dataArray[0]) : 0,
                sUserName = (dataArray.Length > 1) ? dataArray[1].Trim() : "",
                sPassword = (dataArray.Length > 2) ? dataArray[2].Trim() : "",
                sDescription = (dataArray.Length > 3) ? dataArray[3].Trim() : "",
                bUserBlocked = (dataArray.Length > 4) && (dataArray[4].Trim() != "0"),
                bUserShowDocs = (dataArray.Length > 5) && (dataArray[5].Trim() != "0"),
                nUserGroup = (dataArray.Length > 6) ? Convert.ToUInt32(dataArray[6].Trim()) : 0,
                bAutoArchiv = (dataArray.Length > 7) && (dataArray[7].Trim() != "0")
            };
            // Id 0 means a new user: the login state, both dates, the login count, the application
            // name and the deleted flag are filled in here, and AddNewUser returns the saved id or
            // 0.
            if (user.nUserId == 0) {
                user.bUserLoggedIn = false;
                user.dateCreate = DateTime.Now;
                user.dateLastLock = DateTime.Now;
                user.nLogginCount = 0;
                user.sAppName = _userManager.UserApplicationName;
                user.bUserDeprecated = false;
                return AddNewUser(0, user);
            }
            // For an existing id, success returns that same id and failure returns 0, so 0 signals
            // failure on both paths.
            bool result = EditUser(0, user);
            if (result) {
                return user.nUserId;
            }
            return 0;
        }
        /// <summary>
        /// This is the public entry for the soft delete, using 0 as the transaction id.
        /// </summary>
        public bool DeleteUserById(uint nId) {
            _logger.Debug("nId=" + nId);
            return DeleteUserById(0, nId);
        }
        #endregion // BL-API
    }
 }
