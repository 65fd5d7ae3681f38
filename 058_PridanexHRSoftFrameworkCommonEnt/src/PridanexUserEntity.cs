/*
 * Models a user account: first and last name, gender, user name, password, creation date, two
 * preference flags, and lists of profiles, user settings and role IDs. Scalar values go through
 * SetProperty, and the four text fields are validated again only when SetProperty returns true.
 * The constructor validates all four up front, so a new user starts with an error recorded for
 * each. The three lists are exposed only as read-only views and change through whole-list setters
 * or Insert and Remove methods that mark HasChanged. Inserting a profile or settings object writes
 * this user's ID into it, and role changes also raise a Roles notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Entities.Properties;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Utils;

namespace Pridanex.HRSoft.Framework.Common.Entities
{
    /// <summary>
    /// The KnownType list names the concrete types the serializer may meet behind the
    /// interface-typed list fields.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexUserEntity))]
    [KnownType(typeof(PridanexArchiveEntity))]
    [KnownType(typeof(PridanexRoleEntity))]
    [KnownType(typeof(PridanexUserSettingsEntity))]
    [KnownType(typeof(PridanexProfileEntity))]
    public class PridanexUserEntity : BaseEntity, IPridanexUserEntity
    {
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Fields
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        [DataMember]
        private bool _rememberMe;

        /// <summary>
        /// Unlike the problem entity, the creation date here has a public setter, so it can be
        /// overwritten after construction.
        /// </summary>
        [DataMember]
        private DateTime _creationDate;

        [DataMember]
        private string _firstName;

        [DataMember]
        private PridanexGenderType _gender;

        [DataMember]
        private string _lastName;

        /// <summary>
        /// The password is a data member, so it appears in Serialize output and in clones exactly
        /// as assigned.
        /// </summary>
        [DataMember]
        private string _password;

        [DataMember]
        private List<IPridanexProfileEntity> _profiles;

        private Guid _role;

        /// <summary>
        /// Roles are held only as Guids, not as role entities, so membership is tracked by ID
        /// alone.
        /// </summary>
        [DataMember]
        private List<Guid> _roles;

        [DataMember]
        private bool _showAssemblyHints;

        [DataMember]
        private string _userName;

        [DataMember]
        private List<IPridanexUserSettingsEntity> _userSettings;

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Properties
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- RememberMe

        public bool RememberMe
        {
            get => _rememberMe;
            // RememberMe and ShowAssemblyHints default to true; the constructor sets them, not
            // this declaration.
            set => SetProperty(ref _rememberMe, value, nameof(RememberMe));
        }

        #endregion

        #region -------------------- CreationDate

        public DateTime CreationDate
        {
            get => _creationDate;
            set => SetProperty(ref _creationDate, value, nameof(CreationDate));
        }

        #endregion

        #region -------------------- FirstName

        public string FirstName
        {
            get => _firstName;
            set
            {
                // Validation depends on SetProperty returning true, so assigning the same value
                // again does not re-run Validate. LastName, Password and UserName follow the same
                // pattern.
                if (SetProperty(ref _firstName, value, nameof(FirstName)))
                    Validate(nameof(FirstName));
            }
        }

        #endregion

        #region -------------------- Gender

        public PridanexGenderType Gender
        {
            get => _gender;
            set => SetProperty(ref _gender, value, nameof(Gender));
        }

        #endregion

        #region -------------------- LastName

        public string LastName
        {
            get => _lastName;
            set
            {
                if (SetProperty(ref _lastName, value, nameof(LastName)))
                    Validate(nameof(LastName));
            }
        }

        #endregion

        #region -------------------- Password

        public string Password
        {
            get => _password;
            set
            {
                if (SetProperty(ref _password, value, nameof(Password)))
                    Validate(nameof(Password));
            }
        }

        #endregion

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- Profiles

        public IReadOnlyList<IPridanexProfileEntity> Profiles
        {
            // A read-only view over the live list, so later inserts and removals show through it.
            get => _profiles.AsReadOnly();
            set
            {
                // Copies the given sequence without calling InsertUser on the profiles, unlike
                // InsertProfile; a null value throws from the List constructor.
                _profiles = new List<IPridanexProfileEntity>(value);
                HasChanged = true;
            }
        }

        #endregion

        #region -------------------- Roles

        public IReadOnlyList<Guid> Roles
        {
            get => _roles.AsReadOnly();
            set
            {
                _roles = new List<Guid>(value);
                // Roles is the only list whose setter raises a property-changed notification;
                // Profiles and UserSettings set HasChanged alone.
                OnPropertyChanged(nameof(Roles));
                HasChanged = true;
            }
        }

        #endregion

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- ShowAssemblyHints

        public bool ShowAssemblyHints
        {
            get => _showAssemblyHints;
            set => SetProperty(ref _showAssemblyHints, value, nameof(ShowAssemblyHints));
        }

        #endregion

        #region -------------------- UserName

        public string UserName
        {
            get => _userName;
            set
            {
                if (SetProperty(ref _userName, value, nameof(UserName)))
                    Validate(nameof(UserName));
            }
        }

        #endregion

        #region -------------------- UserSettings

        public IReadOnlyList<IPridanexUserSettingsEntity> UserSettings
        {
            get => _userSettings.AsReadOnly();
            set
            {
                // As with Profiles, the settings are copied in without their UserID being set.
                _userSettings = new List<IPridanexUserSettingsEntity>(value);
                HasChanged = true;
            }
        }

        #endregion

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Constructor(s)
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- PridanexUserEntity()

        public PridanexUserEntity()
        {
            // Fields are assigned directly, bypassing SetProperty, so construction raises no
            // property-changed events for these defaults.
            _creationDate = DateTime.Now;
            _showAssemblyHints = true;
            _rememberMe = true;

            // The lists must exist before any getter or insert runs, because the getters call
            // AsReadOnly on them.
            _userSettings = new List<IPridanexUserSettingsEntity>();
            _profiles = new List<IPridanexProfileEntity>();
            _roles = new List<Guid>();

            // Every text field is still null here, so each of the four Validate calls records its
            // empty-field message.
            ValidateProperties();
        }

        #endregion

        #region -------------------- PridanexUserEntity(Guid id)

        /// <summary>
        /// Validation has already run through this() by the time the ID is set.
        /// </summary>
        public PridanexUserEntity(Guid id) : this()
        {
            ID = id;
        }

        #endregion

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Methods
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- Clone()

        public override object Clone()
        {
            // A round trip through the serializer, so profiles and settings in the clone are new
            // objects built from the text. _role has no DataMember and is not carried over.
            return Deserialize(Serialize());
        }

        #endregion

        #region -------------------- Deserialize(string serialized)

        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexUserEntity>(serialized);
        }

        #endregion

        //*********************************************************************

        #region -------------------- InsertProfile(IPridanexProfileEntity profile)

        public bool InsertProfile(IPridanexProfileEntity profile)
        {
            if (profile == null)
                return false;

            // The profile gets this user's ID before the list check, so both the add path and the
            // replace path link it.
            profile.InsertUser(ID);

            // Matching is by ID. With [P1], inserting another object with P1's ID replaces it at
            // that index, while a new ID is appended. Both paths set HasChanged and return true.
            if (_profiles.FirstOrDefault(p => p.ID.Equals(profile.ID)) == null)
            {
                _profiles.Add(profile);
            }
            else
            {
                var index = _profiles.FindIndex(p => p.ID.Equals(profile.ID));

                if (index < 0)
                    return false;

                _profiles[index] = profile;
            }

            HasChanged = true;
            return true;
        }

        #endregion

        #region -------------------- InsertRole(Guid role)

        public bool InsertRole(Guid role)
        {
            // Guid.Empty is rejected with false and nothing changes.
            if (role.Equals(Guid.Empty))
                return false;

            // A role already present returns true without touching the list, HasChanged or the
            // notification, so repeated calls do nothing further.
            if (_roles.Contains(role))
                return true;

            _roles.Add(role);
            OnPropertyChanged(nameof(Roles));
            HasChanged = true;
            return true;
        }

        #endregion

        #region -------------------- InsertUserSettings(IPridanexUserSettingsEntity userSettings)

        public bool InsertUserSettings(IPridanexUserSettingsEntity userSettings)
        {
            if (userSettings == null)
                return false;

            // The argument is changed before the list check, so its UserID is overwritten with
            // this user's ID on both the add path and the replace path.
            userSettings.UserID = ID;

            // Same replace-or-append rule as InsertProfile, tested here with Any rather than
            // FirstOrDefault.
            if (_userSettings.Any(us => us.ID.Equals(userSettings.ID)) == false)
            {
                _userSettings.Add(userSettings);
            }
            else
            {
                var index = _userSettings.FindIndex(us => us.ID.Equals(userSettings.ID));

                if (index < 0)
                    return false;

                _userSettings[index] = userSettings;
            }

            HasChanged = true;
            return true;
        }

        #endregion

        #region -------------------- IsEqual(IBaseEntity compare)

        public override bool IsEqual(IBaseEntity compare)
        {
            return ComparisonHelper.IsEqual(this, compare);
        }

        #endregion

        #region -------------------- IsValid()

        public override bool IsValid()
        {
            // Uses IsNullOrWhiteSpace for all four fields, matching Validate, so a value made only
            // of spaces fails both.
            return base.IsValid() && !string.IsNullOrWhiteSpace(_userName) && !string.IsNullOrWhiteSpace(_password) &&
                   !string.IsNullOrWhiteSpace(_firstName) && !string.IsNullOrWhiteSpace(_lastName);
        }

        #endregion

        //*********************************************************************

        #region -------------------- RemoveProfile(Guid id)

        public void RemoveProfile(Guid id)
        {
            // Nothing is called on the removed profile, so any user link that InsertProfile
            // recorded in it stays as it was.
            var index = _profiles.FindIndex(p => p.ID.Equals(id));

            // An unknown ID returns without setting HasChanged.
            if (index < 0)
                return;

            _profiles.RemoveAt(index);
            HasChanged = true;
        }

        #endregion

        #region -------------------- RemoveRole(Guid id)

        public void RemoveRole(Guid id)
        {
            // List.Remove returns false for an absent ID, but the notification and HasChanged
            // follow regardless.
            _roles.Remove(id);
            OnPropertyChanged(nameof(Roles));
            HasChanged = true;
        }

        #endregion

        #region -------------------- RemoveUserSettings(Guid id)

        public void RemoveUserSettings(Guid id)
        {
            // The removed settings object keeps the UserID that InsertUserSettings wrote into it.
            var index = _userSettings.FindIndex(us => us.ID.Equals(id));

            if (index < 0)
                return;

            _userSettings.RemoveAt(index);
            HasChanged = true;
        }

        #endregion

        //*********************************************************************

        #region -------------------- Serialize()

        public override string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }

        #endregion

        #region -------------------- Validate(string memberName)

        protected override void Validate([CallerMemberName] string memberName = "")
        {
            // A blank member name returns before any error state is touched.
            if (string.IsNullOrWhiteSpace(memberName))
                return;

            IList<string> errorsToAdd = new List<string>();

            // The else-if chain handles exactly one member per call; any other name, such as
            // Gender, gets an empty error list passed to SetErrors.
            if (memberName.Equals(nameof(FirstName)))
            {
                if (string.IsNullOrWhiteSpace(_firstName))
                    errorsToAdd.Add(Resources.PridanexUserEntity_FirstName_Empty_Message);
            }
            else if (memberName.Equals(nameof(LastName)))
            {
                if (string.IsNullOrWhiteSpace(_lastName))
                    errorsToAdd.Add(Resources.PridanexUserEntity_LastName_Empty_Message);
            }
            else if (memberName.Equals(nameof(UserName)))
            {
                if (string.IsNullOrWhiteSpace(_userName))
                    errorsToAdd.Add(Resources.PridanexUserEntity_UserName_Empty_Message);
            }
            else if (memberName.Equals(nameof(Password)))
            {
                if (string.IsNullOrWhiteSpace(_password))
                    errorsToAdd.Add(Resources.PridanexUserEntity_Password_Empty_Message);
            }

            // SetErrors receives the list even when it is empty, and RaiseErrorsChanged fires
            // every time, so listeners hear about the member after each check.
            SetErrors(memberName, errorsToAdd);
            RaiseErrorsChanged(memberName);
        }

        private void ValidateProperties()
        {
            // The order of these four calls decides only the order of the ErrorsChanged events;
            // each member's errors are set independently.
            Validate(nameof(FirstName));
            Validate(nameof(LastName));
            Validate(nameof(UserName));
            Validate(nameof(Password));
        }

        #endregion

        //*********************************************************************
    }
}
