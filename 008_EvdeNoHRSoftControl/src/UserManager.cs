/*
 * Manages application users on top of the data manager taken from ManagerFactory during Init. It
 * lists and looks up users, builds default users, checks passwords, logs users in and out,
 * validates, saves, deletes or deprecates them, and answers permission queries from a fixed
 * per-group table. A single lazily created instance is reached through Instance, and Init must
 * succeed before any member that touches the data manager is used. Many failures are reported both
 * as a false or null return and, if handlers are attached, as an ErrorOccurred event carrying a
 * UserManagerErrorDefinition. TreeUser and InspectorUser accounts are treated as built-in and are
 * left out of the editable list and of the last-login lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Enums;
using EvdeNo.HRSoftControl.Interfaces;
using log4net;
using log4net.Config;

namespace EvdeNo.HRSoftControl
{
    public class UserManager : IUserManager
    {        
        private readonly static ILog _logger = LogManager.GetLogger( MethodInfo.GetCurrentMethod().DeclaringType );
       
        private static UserManager _instance;
        // ---------------------------------------        
        private IDataManager _dataManager;

        private UserManager()
        {
        }

        // ---------------------------------------      
        protected internal static UserManager Instance
        {
            get
            {
                // The instance is created on first access and kept for the process. Init is not
                // called here, so the caller must call it before use.
                if ( _instance == null )
                {
                    _logger.Debug( "Create new instance." );
                    _instance = new UserManager();
                }
                return (_instance);
            }
        }

        // ---------------------------------------
        public bool Init()
        {
            _logger.Debug( "Try to init." );

            // The data manager is fetched anew on every Init call, so a later call picks up
            // whatever the factory returns at that time.
            _dataManager = ManagerFactory.Instance.DataManager;
            _logger.Debug( "DataManager=" + ( _dataManager != null ? _dataManager.GetType().ToString() : "<null>") );

            bool success = false;
            if ( _dataManager != null )
            {
                // An already initialized data manager is reused as is, and its Init runs only when
                // IsInitialized is false; a null data manager makes the result false.
                success = _dataManager.IsInitialized;
                if ( success == false )
                {
                    success = _dataManager.Init();
                }
            }

            return (success);
        }

        // ---------------------------------------


        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        // ---------------------------------------       
        public string UserApplicationName
        {
            get
            {
                // Stamped as AppName onto every user made by GetNewUser and by the default-user
                // properties.
                return ("Pridanex-HRSoft");
            }
        }

        // ---------------------------------------  
        public List<IPridanexUser> AllPridanexUsers
        {
            get
            {
                // Returns the data manager's list as given; this throws NullReferenceException if
                // Init left the data manager unset.
                return _dataManager.AllPridanexUsers;
            }
        }

        // ---------------------------------------  
        public List<IPridanexUser> AllEditablePridanexUsers
        {
            get
            {
                // Built-in TreeUser and InspectorUser accounts are filtered out. The result is a
                // new list, so changing it does not change the data manager's list.
                return ( _dataManager.AllPridanexUsers.Where( pridanexUser => pridanexUser.UserGroup != PridanexUserGroupType.TreeUser && pridanexUser.UserGroup != PridanexUserGroupType.InspectorUser ).ToList() );
            }
        }

        // ---------------------------------------  
        public List<PridanexUserGroupType> AllAllowedPridanexUserGroups
        {
            get
            {
                // Builds a new list on each call. InspectorUser and TreeUser are not offered,
                // matching the groups left out of AllEditablePridanexUsers.
                return new List<PridanexUserGroupType>() { PridanexUserGroupType.AdminUser, PridanexUserGroupType.PowerUser, PridanexUserGroupType.StandardUser };                
            }
        }


        // ---------------------------------------  
        public IPridanexUser DefaultAdminUser
        {
            get
            {
                // Each read builds a fresh user from GetNewUser and overrides its dates with the
                // current time, so two reads give two distinct objects.
                var pridanexUser = GetNewUser();
                pridanexUser.Blocked = false;
                pridanexUser.LoggedIn = false;
                pridanexUser.Deprecated = false;
                pridanexUser.AutoArchiv = true;
                pridanexUser.ShowDocs = true;
                pridanexUser.DateCreate = DateTime.Now;
                pridanexUser.DateLastLock = DateTime.Now;
                pridanexUser.LogginCount = 0;
                pridanexUser.UserGroup= PridanexUserGroupType.AdminUser;
                pridanexUser.AppName = UserApplicationName;
                pridanexUser.Name = "Admin";
                pridanexUser.Password = "Admin";
                pridanexUser.Description = "Admin";

                // This attaches a profile tree root holding the name set above and saves the user
                // through the data manager, so reading this property persists an admin account;
                // the success result is not passed on.
                CreateForUserProfilTreeRootNode( pridanexUser );

                return ( pridanexUser );
            }
        }

        // ---------------------------------------  
        public IPridanexUser DefaultInspectorUser
        {
            get
            {
                // Unlike the admin and tree defaults, no profile tree is created here, and
                // SaveUser also skips tree creation for the InspectorUser group.
                var pridanexUser = GetNewUser();
                pridanexUser.Blocked = false;
                pridanexUser.LoggedIn = false;
                pridanexUser.Deprecated = false;
                pridanexUser.AutoArchiv = true;
                pridanexUser.ShowDocs = true;
                pridanexUser.DateCreate = DateTime.Now;
                pridanexUser.DateLastLock = DateTime.Now;
                pridanexUser.LogginCount = 0;
                pridanexUser.UserGroup = PridanexUserGroupType.InspectorUser;
                pridanexUser.AppName = UserApplicationName;
                pridanexUser.Name = "Inspector";
                pridanexUser.Password = "Work4me";
                pridanexUser.Description = "Inspector";

                return (pridanexUser);
            }
        }

        // ---------------------------------------  
        public IPridanexUser DefaultTreeUser
        {
            get
            {
                // Same as DefaultAdminUser apart from group and name, so reading it also saves a
                // user with a new profile tree root.
                var pridanexUser = GetNewUser();
                pridanexUser.Blocked = false;
                pridanexUser.LoggedIn = false;
                pridanexUser.Deprecated = false;
                pridanexUser.AutoArchiv = true;
                pridanexUser.ShowDocs = true;
                pridanexUser.DateCreate = DateTime.Now;
                pridanexUser.DateLastLock = DateTime.Now;
                pridanexUser.LogginCount = 0;
                pridanexUser.UserGroup = PridanexUserGroupType.TreeUser;
                pridanexUser.AppName = UserApplicationName;
                pridanexUser.Name = "TreeUser";
                pridanexUser.Password = "TreeUser";
                pridanexUser.Description = "TreeUser";

                CreateForUserProfilTreeRootNode( pridanexUser );

                return ( pridanexUser );
            }
        }

        // ---------------------------------------  
        public IPridanexUser LastLoggedInUser
        {
            get
            {
                // The search starts from DateTime.MinValue and compares with >=, so the latest
                // DateLastLock wins and ties go to the later user in the list. Example: eligible
                // users with 09:00, 11:00 and 11:00 yield the third one. Returns null when no user
                // is eligible.
                IPridanexUser lastLoggedInUser = null;
                var date = new DateTime();
                var allPridanexUsers = new List<IPridanexUser>();
                // Iterates a copy, so changes to the data manager's list during the loop do not
                // affect it.
                allPridanexUsers.AddRange( AllPridanexUsers );
                foreach ( var pridanexUser in allPridanexUsers )
                {
                    // Built-in groups and deprecated or blocked users are never returned, even if
                    // they logged in last.
                    if ( pridanexUser.UserGroup != PridanexUserGroupType.InspectorUser && pridanexUser.UserGroup != PridanexUserGroupType.TreeUser && !pridanexUser.Deprecated && !pridanexUser.Blocked && pridanexUser.DateLastLock >= date )
                    {
                        lastLoggedInUser = pridanexUser;
                        date = pridanexUser.DateLastLock;

                    }
                }
                return ( lastLoggedInUser );
            }
        }

        // ---------------------------------------  
        public IPridanexUser GetUserByName( string name )
        {
            _logger.Debug( "Try to get user by Name=" + name );

            // Null, empty or whitespace-only names raise NameIsMandatoryField and return null
            // without touching the data manager. Otherwise surrounding spaces are trimmed, so "
            // Admin " is looked up as "Admin".
            if ( string.IsNullOrWhiteSpace( name ) )
            {
                OnErrorOccurred( UserManagerErrorType.NameIsMandatoryField);
                return ( null );
            }

            return (_dataManager.GetUserByName( name.Trim() ) );
        }

        // ---------------------------------------  
        public bool CheckPassword( IPridanexUser pridanexUser, string password )
        {           

            // A null user raises UserWasNull here; when called from TryToLoginUser, a second event
            // follows.
            if ( pridanexUser == null )
            {
                _logger.Debug( "pridanexUser was null!" );
                OnErrorOccurred( UserManagerErrorType.UserWasNull );
                return ( false );
            }

            // Exact, case-sensitive match against the stored password. A user whose stored
            // password is null never matches, even for a null argument.
            if ( pridanexUser.Password != null && pridanexUser.Password.Equals( password ) )
            {
                return ( true );
            }

            _logger.Debug( "Password was not correct!" );
            return ( false );
        }

        // ---------------------------------------  
        public bool TryToLoginUser( string userName, string password )
        {
            // A blank name makes GetUserByName raise NameIsMandatoryField, and the null it returns
            // then also raises UserNotFound, so handlers see two events for that case.
            var pridanexUser = GetUserByName( userName );
            if ( pridanexUser == null )
            {
                _logger.Info( "PridanexUser (" + userName + ") not found." );
                OnErrorOccurred( UserManagerErrorType.UserNotFound );
                return ( false );
            }

            return (TryToLoginUser( pridanexUser, password ));
        }

        // ---------------------------------------  
        public bool TryToLoginUser( IPridanexUser pridanexUser, string password )
        {
            // CheckPassword fails for a null user or a wrong password, so a null user raises
            // UserWasNull followed by UserWasNullOrPasswordIncorrect.
            if ( !CheckPassword( pridanexUser, password ) )
            {
                _logger.Info( "PridanexUser was null or Password was not correct." );
                OnErrorOccurred( UserManagerErrorType.UserWasNullOrPasswordIncorrect );
                return ( false );
            }

            // This is checked only after the password matches, so a wrong password on a blocked
            // account reports the password error, not the blocked one.
            if ( pridanexUser.Blocked || pridanexUser.Deprecated )
            {
                _logger.Info( "PridanexUser " + pridanexUser + " blocked (" + pridanexUser.Blocked + ") or Deprecated (" + pridanexUser.Deprecated + ")" );
                OnErrorOccurred( UserManagerErrorType.UserIsBlockedOrDeleted );
                return ( false );
            }

            // The previous DateLastLock is kept so the in-memory user can be put back if saving
            // fails.
            var lastLoggedIn = pridanexUser.DateLastLock;
            pridanexUser.LogginCount++;
            pridanexUser.LoggedIn = true;
            // Example: a user with LogginCount 4 who logs in successfully is saved with 5,
            // LoggedIn true and DateLastLock set to now.
            pridanexUser.DateLastLock = DateTime.Now;

            // On a failed save the three changed fields are restored, leaving the object as it was
            // before the attempt.
            if ( _dataManager.SaveData( pridanexUser )==false)
            {
                _logger.Error( "Could not save pridanexUser:" + pridanexUser);
                pridanexUser.LogginCount--;
                pridanexUser.LoggedIn = false;
                pridanexUser.DateLastLock = lastLoggedIn;
                OnErrorOccurred( UserManagerErrorType.CouldNotSaveUserData );
                return ( false );
            }

            return ( true );
        }

        // ---------------------------------------  
        public bool TryToLogoutUser( IPridanexUser pridanexUser )
        {
            if ( pridanexUser == null )
            {
                _logger.Debug( "PridanexUser was null." );
                OnErrorOccurred( UserManagerErrorType.UserWasNull );
                return ( false );
            }

            // LoggedIn is cleared before saving and stays false even if SaveData fails.
            pridanexUser.LoggedIn = false;

            if ( _dataManager.SaveData( pridanexUser ) == false)
            {
                _logger.Error( "Could not save pridanexUser:" + pridanexUser );
                OnErrorOccurred( UserManagerErrorType.CouldNotSaveUserData );
                return ( false );
            }

            return ( true );
        }

        // ---------------------------------------  
        public bool CheckPermissionForUser( IPridanexUser pridanexUser, UserPermissionType permission )
        {
            // A null user has no permissions, and no event is raised for it.
            if ( pridanexUser == null )
            {
                return ( false );
            }

            // Looks up the user's group in the fixed table below. StandardUser has an empty list
            // and so always gets false; PowerUser has 6 permissions; AdminUser and TreeUser share
            // the same 13; InspectorUser has 11, including SetSernumber and ShowDiagnose but not
            // ServiceMode. A group without an entry makes the indexer throw KeyNotFoundException.
            return ( _goupPermissions[pridanexUser.UserGroup].Contains( permission ) );
        }

        // ---------------------------------------  
        internal readonly Dictionary<PridanexUserGroupType, List<UserPermissionType>> _goupPermissions =
                                          new Dictionary<PridanexUserGroupType, List<UserPermissionType>>()                                           
                                           {
                                             {PridanexUserGroupType.StandardUser, new List<UserPermissionType>()},
                                             {PridanexUserGroupType.PowerUser, new List<UserPermissionType>()
                                                 {
                                                 UserPermissionType.EditProfil,
                                                 UserPermissionType.ChangeOptions,

                                                 UserPermissionType.SaveStatusPosition,
                                                 UserPermissionType.CalFunction,
                                                UserPermissionType.ShowArchiv,
                                                 UserPermissionType.AdminAxisPositions                                            
                                                 }
                                             },                                           
                                             {PridanexUserGroupType.AdminUser, new List<UserPermissionType>()
                                                 {
                                                 UserPermissionType.EditProfil,
                                                 UserPermissionType.ChangeOptions,

                                                 UserPermissionType.SaveStatusPosition,
                                                 UserPermissionType.CalFunction,
                                                 UserPermissionType.ShowArchiv,
                                                 UserPermissionType.AdminAxisPositions,
                                                 UserPermissionType.FirmwareUpdate,
                                                 UserPermissionType.ServiceMode,

                                                 UserPermissionType.TemperaturCal,
                                                 UserPermissionType.DatabaseAdmin,
                                                 UserPermissionType.AdminUser,
                                                UserPermissionType.AdminPlacerCalibration,
                                                 UserPermissionType.ExtraControls                                            
                                                 }
                                              },
                                             {PridanexUserGroupType.InspectorUser, new List<UserPermissionType>()
                                                 {
                                                 UserPermissionType.FirmwareUpdate,       
                                                 UserPermissionType.EditProfil,
                                                 UserPermissionType.ChangeOptions,
                                                 UserPermissionType.SaveStatusPosition,
                                                 UserPermissionType.CalFunction,
                                                 UserPermissionType.ShowArchiv,
                                                 UserPermissionType.AdminAxisPositions,
                                                 UserPermissionType.SetSernumber,
                                                 UserPermissionType.SetWorkHours,
                                                 UserPermissionType.ShowVoltageCurve,
                                                 UserPermissionType.ShowDiagnose,
                                                 }
                                              },
                                               {PridanexUserGroupType.TreeUser, new List<UserPermissionType>()
                                                 {
                                                 UserPermissionType.EditProfil,
                                                 UserPermissionType.ChangeOptions,

                                                 UserPermissionType.SaveStatusPosition,
                                                 UserPermissionType.CalFunction,
                                                 UserPermissionType.ShowArchiv,
                                                 UserPermissionType.AdminAxisPositions,
                                                 UserPermissionType.FirmwareUpdate,
                                                 UserPermissionType.ServiceMode,

                                                 UserPermissionType.TemperaturCal,
                                                 UserPermissionType.DatabaseAdmin,
                                                 UserPermissionType.AdminUser,
                                                UserPermissionType.AdminPlacerCalibration,
                                                 UserPermissionType.ExtraControls                                            
                                                 }
                                              }
                                           };

        #region irgendwas
        // ---------------------------------------  
        public IPridanexUser GetNewUser()
        {
            // Every new user starts with the fixed application name, a creation time of now and a
            // DateLastLock of midnight today; the default-user properties then overwrite both
            // dates with the current time.
            var pridanexUser = _dataManager.NewUser;
            pridanexUser.AppName = UserApplicationName;
            pridanexUser.DateCreate = DateTime.Now;
            pridanexUser.DateLastLock = DateTime.Today;

            return (pridanexUser);
        }

        // ---------------------------------------  
        public bool CreateForUserProfilTreeRootNode( IPridanexUser pridanexUser) 
        {
            _logger.Debug( "Try to create new ProfilTreeNode for " + pridanexUser );
                        
            if ( pridanexUser == null )
            {
                _logger.Error( "Parameter pridanexUser was null" );
                OnErrorOccurred( UserManagerErrorType.UserWasNull );
                return false;
            }

            // An existing tree is kept and nothing is saved; true is returned at once.
            if ( pridanexUser.ProfilTree != null )
            {
                _logger.Debug( "pridanexUser " + pridanexUser + " has allready a ProfilTreeNodeRoot" );
                return true;
            }

            // The root node is a UserNameNode whose Data is the user's name at this moment, so the
            // name should be set beforehand, as the default-user properties do.
            pridanexUser.ProfilTree              = _dataManager.NewProfileTreeNode;
            pridanexUser.ProfilTree.NodeType     = PridanexProfileTreeNodeType.UserNameNode;
            pridanexUser.ProfilTree.Data         = pridanexUser.Name;

            _logger.Debug( "Try to save user data.");

            return ( _dataManager.SaveData(pridanexUser) );            
        }

        // ---------------------------------------  
        public bool CheckIfUserDataAreValid( IPridanexUser pridanexUser )
        {
            // Field validity is decided by the user's own HasValidData. The duplicate check is
            // left to the data manager and runs only for users that pass it.
            if ( pridanexUser == null || pridanexUser.HasValidData == false )
            {
                OnErrorOccurred( UserManagerErrorType.UserHasOneOrMoreInvalidFields );
                return false;
            }

            if ( _dataManager.CheckIfDublicateAllreadyExists( pridanexUser ) )
            {
                OnErrorOccurred( UserManagerErrorType.UserDublicateFound );
                return false;
            }

            return ( true );
        }

        // ---------------------------------------  
        public IPridanexUser ReloadUser( IPridanexUser pridanexUser )
        {
            // Finds the matching user in the data manager's current list using the user's Equals.
            // Returns null if none matches, without raising an event.
            return ( AllPridanexUsers.FirstOrDefault( user => user.Equals( pridanexUser ) ) );
        }

        // ---------------------------------------  
        public bool SaveUser( IPridanexUser pridanexUser )
        {
            // An invalid user raises two events: the specific one from CheckIfUserDataAreValid and
            // then UserDataNotValid.
            if ( CheckIfUserDataAreValid( pridanexUser ) == false )
            {
                _logger.Debug( "Data for " + pridanexUser + " are not valid." );

                OnErrorOccurred( UserManagerErrorType.UserDataNotValid );

                return ( false );
            }

            // Non-inspector users get a profile tree root before saving.
            // CreateForUserProfilTreeRootNode saves on its own, so such a user is saved twice and
            // the result of the first save is not checked.
            if ( pridanexUser.ProfilTree == null && pridanexUser.UserGroup != PridanexUserGroupType.InspectorUser )
            {
                CreateForUserProfilTreeRootNode( pridanexUser );
            }

            return _dataManager.SaveData( pridanexUser );
        }

        // ---------------------------------------  
        public bool DeleteUser( IPridanexUser pridanexUser )
        {
            // This removes the record through the data manager, whereas MarkUserForDelete only
            // sets Deprecated, which blocks login and hides the user from LastLoggedInUser.
            if ( pridanexUser == null )
            {
                OnErrorOccurred( UserManagerErrorType.UserWasNull );
                return false;
            }
            return ( _dataManager.Delete( pridanexUser ) );
        }

        // ---------------------------------------  
        public bool MarkUserForDelete( IPridanexUser pridanexUser )
        {
            if ( pridanexUser == null )
            {
                OnErrorOccurred( UserManagerErrorType.UserWasNull );
                return false;
            }

            // Deprecated stays set on the object even when saving fails.
            pridanexUser.Deprecated = true;

            return _dataManager.SaveData( pridanexUser ) == true;
        }

       

       
      
        // ---------------------------------------  
        private void OnErrorOccurred( UserManagerErrorType errorType )
        {
            // Without subscribers, this method does not report the error anywhere.
            if ( ErrorOccurred != null )
            {
                ErrorOccurred( this, new PridanexErrorEventArgs( new UserManagerErrorDefinition( errorType ) ) );
            }
        }
        #endregion
    }
}
