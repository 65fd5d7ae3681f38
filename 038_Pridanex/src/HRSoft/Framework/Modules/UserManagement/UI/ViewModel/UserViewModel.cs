/*
 * Drives a user-management screen: it lists users, edits one selected user in place and saves or
 * deletes it through the user, role and profile managers. A clone of the selected user, kept as
 * the original user, is the baseline for change detection, cancel and password comparison.
 * Selecting another user or leaving the view runs HasUserChanges, which may ask the person to
 * save, discard or keep editing, and then says whether the switch may go ahead. Passwords are
 * shown cut to four characters and are hashed with SHA-512 before saving unless the field still
 * matches the stored value. After navigation or an active-user change, a non-administrator sees
 * only their own entry.
 */
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Helpers;
using Pridanex.HRSoft.Framework.Common.IxveFen;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Utils.Conversion.BufferToString;
using Pridanex.HRSoft.Framework.Modules.UserManagement.UI.Properties;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Localization.EnumLocalization;
using Pridanex.HRSoft.Framework.UI.Utils.Commands;
using log4net;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.Modules.UserManagement.UI.ViewModel
{
	/// <summary>
	/// Implements Prism's confirm-navigation hooks and receives active-user change events through
	/// the subscription made in the constructor.
	/// </summary>
	[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Have to be public because of binding to view")]
	internal class UserViewModel : BaseViewModel, IConfirmNavigationRequest, INavigationAware, IEventHandler<PridanexActiveUserChangedEvent>
	{
		#region Private constant fields

		/// <summary>
		/// Number of leading characters that the Password and RepeatPassword getters expose, and
		/// the prefix length GetPasswordToPersist compares to decide whether a password was edited.
		/// </summary>
		private const short CUT_PASSWORD_LENGTH = 4;

		#endregion Private constant fields

		#region Private static fields

		#region Loggers

		private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion Loggers

		#endregion Private static fields

		#region Private fields

		private readonly IDialogService _dialogService;
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// SHA-512 provider created once and reused; only GetPasswordToPersist uses it, to hash a
		/// new password.
		/// </summary>
		private readonly HashAlgorithm _hash;
		private readonly ILocalizationService _localizationService;
		private readonly IPridanexProfileManager _profileManager;
		private readonly IRegionManager _regionManager;
		private readonly IPridanexRoleManager _roleManager;
		private readonly IPridanexUserManager _userManager;
		/// <summary>
		/// ID of the role named "Administrator", resolved once; compared against the active user's
		/// roles to choose between the full list and a one-entry list.
		/// </summary>
		private Guid _adminRoleId;

		private ICommand _cancelCommand;

		private ICommand _deleteUserCommand;

		private ICommand _duplicateUserCommand;

		private ObservableCollection<EnumLocalizationViewModel<PridanexGenderType>> _genderTypeCollection;
		private ICommand _newUserCommand;

		/// <summary>
		/// Clone of the selected user as last loaded or saved. It is the baseline for
		/// HasUserChanged, cancel, the unsaved-change prompt and the password comparison, and is
		/// null when no user is selected.
		/// </summary>
		private IPridanexUserEntity _originalUser;

		/// <summary>
		/// Holds the full confirmation text; the getter exposes only its prefix, while Validate
		/// compares the full value with User.Password.
		/// </summary>
		private string _repeatPassword;

		private ICommand _saveCommand;

		private IPridanexUserEntity _user;

		private ObservableCollection<IPridanexUserEntity> _users;

		#endregion Private fields

		#region Constructor

		/// <summary>
		/// Blocks on Result for the initial user list and the administrator role, so both exist
		/// before the view binds. The role manager must return a role for "Administrator", or the
		/// ID access throws.
		/// </summary>
		public UserViewModel(IRegionManager regionManager, IPridanexUserManager userManager, IPridanexRoleManager roleManager, IDialogService dialogService,
												 ILocalizationService localizationService, IPridanexProfileManager profileManager, IEventAggregator eventAggregator)
		{
			_regionManager = regionManager;
			_userManager = userManager;
			_roleManager = roleManager;
			_dialogService = dialogService;
			_localizationService = localizationService;
			_profileManager = profileManager;
			_eventAggregator = eventAggregator;

			// Registers this instance so HandleEvent receives PridanexActiveUserChangedEvent.
			_eventAggregator.Subscribe(this);

			Users = new ObservableCollection<IPridanexUserEntity>(_userManager.GetAllUsersAsync().Result);
			_adminRoleId = _roleManager.GetRoleAsync("Administrator").Result.ID;
			_hash = new SHA512CryptoServiceProvider();
		}

		#endregion Constructor

		#region Public bind property

		#region Commands

		/// <summary>
		/// Each command is created on first access and cached in its field, so the view keeps
		/// binding to the same instance.
		/// </summary>
		public ICommand CancelCommand => _cancelCommand ??
																		(_cancelCommand = new RelayCommand<object>(ExecuteCancelCommand, CanExecuteCancelCommand));
		public ICommand DeleteUserCommand => _deleteUserCommand ??
																				 (_deleteUserCommand = new RelayCommand<IPridanexUserEntity>(ExecuteDeleteUserCommand));
		public ICommand DuplicateUserCommand => _duplicateUserCommand ??
																						(_duplicateUserCommand = new RelayCommandAsync(ExecuteDuplicateUserCommandAsync,
																																																					 CanDuplicateUserCommand));
		public ICommand NewUserCommand => _newUserCommand ?? (_newUserCommand = new RelayCommand<object>(ExecuteNewUserCommand));
		/// <summary>
		/// Saving is enabled only while a user is selected, differs from its baseline, is valid and
		/// has no validation errors.
		/// </summary>
		public ICommand SaveCommandAsync => _saveCommand ??
																				(_saveCommand = new RelayCommandAsync(ExecuteSaveCommandAsync, CanExecuteSaveCommand));

		#endregion Commands

		#region Properties

		public ObservableCollection<EnumLocalizationViewModel<PridanexGenderType>> GenderTypeCollection
		{
			get
			{
				// Runs on every read and passes the backing field by ref, so the factory can
				// create or refill the localized gender list.
				EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator, ref _genderTypeCollection);
				return _genderTypeCollection;
			}
		}

		[SuppressMessage("ReSharper", "ExplicitCallerInfoArgument", Justification = "Is ok, because OnPropertyChanged notification is for other property")]
		public string Password
		{
			// Exposes at most the first four characters: a stored "secret1234" shows as "secr", a
			// shorter value shows in full, and no selected user gives an empty string.
			get => _user?.Password?.Length >= CUT_PASSWORD_LENGTH ? _user?.Password.Substring(0, CUT_PASSWORD_LENGTH) : _user == null ? string.Empty : _user.Password;
			set
			{
				// Stores the full typed value on the user; GetPasswordToPersist later decides
				// whether it is a new password or the untouched prefix.
				if (_user != null)
					_user.Password = value;

				OnPropertyChanged();

				Validate();
				// RepeatPassword is checked again because its rule compares against this value.
				Validate(nameof(RepeatPassword));
			}
		}

		public string RepeatPassword
		{
			// Same four-character cut as Password, except that null stays null.
			get => _repeatPassword?.Length >= CUT_PASSWORD_LENGTH ? _repeatPassword?.Substring(0, CUT_PASSWORD_LENGTH) : _repeatPassword;

			set
			{
				SetProperty(ref _repeatPassword, value);

				Validate();
			}
		}
		/// <summary>
		/// Fetched from the role manager and blocked on each time the property is read.
		/// </summary>
		public IReadOnlyList<IPridanexRoleEntity> Roles => _roleManager.GetAllRolesAsync().Result;
		public PridanexGenderType SelectedGenderType
		{
			// Falls back to Male when no user is selected, so the gender selector still has a
			// value.
			get => _user?.Gender ?? PridanexGenderType.Male;
			set
			{
				if (_user == null) return;

				_user.Gender = value;

				OnPropertyChanged();
			}
		}
		public IPridanexRoleEntity SelectedRole
		{
			get
			{
				if (_user == null) return null;
				// Only the first role is shown; a user with no roles yields Guid.Empty, which maps
				// to null.
				var roleId = _user.Roles.FirstOrDefault();

				return roleId != Guid.Empty ? _roleManager.GetRoleAsync(roleId).Result : null;
			}
			set
			{
				// A null selection is ignored, so clearing the selector does not strip the user's
				// roles.
				if (_user == null || value == null) return;

				// Copies the IDs first so removal does not change the sequence being enumerated;
				// afterwards the user holds exactly the chosen role.
				foreach (var roleId in _user.Roles.ToList())
				{
					_user.RemoveRole(roleId);
				}

				_user.InsertRole(value.ID);

				OnPropertyChanged();
			}
		}

		[SuppressMessage("ReSharper", "ExplicitCallerInfoArgument", Justification = "Is ok, because the OnPropertyChanged notification is for other property")]
		public IPridanexUserEntity User
		{
			get => _user;
			set
			{
				// HasUserChanges returns false only when the person chose to keep editing an
				// invalid user; the selection then stays. It may also have saved, reverted or
				// replaced _user before returning true.
				if (!HasUserChanges()) return;

				// Assign the user again because of the HasUserChanges method set the user back if it not changed or is invalid
				SetProperty(ref _user, value);

				if (_user != null)
				{
					// The new baseline must exist before UpdateProfiles, which loads profiles into
					// both the user and the baseline.
					_originalUser = _user.Clone() as IPridanexUserEntity;
					UpdateProfiles();
					// Seeds the confirmation with the stored password so the equality rule passes
					// until the password is edited.
					RepeatPassword = _user.Password;
				}
				else
				{
					_originalUser = null;
					RepeatPassword = string.Empty;
				}

				// These properties read through _user, so each needs its own notification after
				// the swap.
				OnPropertyChanged(nameof(UserName));
				OnPropertyChanged(nameof(SelectedGenderType));
				OnPropertyChanged(nameof(Password));
				OnPropertyChanged(nameof(RepeatPassword));
				OnPropertyChanged(nameof(SelectedRole));

				// Refreshes the error state of the three validated fields for the newly selected
				// user.
				Validate(nameof(UserName));
				Validate(nameof(Password));
				Validate(nameof(RepeatPassword));
			}
		}

		public string UserName
		{
			get => _user?.UserName;
			set
			{
				if (_user == null) return;

				_user.UserName = value;

				OnPropertyChanged();

				// Checks that the name is not blank and that no other listed user has it.
				Validate();
			}
		}
		public ObservableCollection<IPridanexUserEntity> Users
		{
			get => _users;
			set => SetProperty(ref _users, value);
		}

		#endregion Properties

		#endregion Public bind property

		#region Public ViewModel function

		/// <summary>
		///   Shows if another view can be navigated by the its region
		/// </summary>
		/// <param name = "navigationContext">Navigation context</param>
		/// <param name = "continuationCallback">Action with boolean result</param>
		public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
		{
			// Navigation proceeds unless HasUserChanges reports that the person is still fixing
			// invalid data; save or discard prompts may appear during this call.
			continuationCallback?.Invoke(HasUserChanges());
		}

		public void HandleEvent(PridanexActiveUserChangedEvent @event)
		{
			// Null events, and events without an active user, leave the list unchanged.
			if (@event?.ActiveUser == null) return;

			// A non-administrator's list is cut down to the active user alone. For an
			// administrator the full list is reloaded into a new collection, which raises a change
			// notification for Users.
			if (@event.ActiveUser.Roles.All(r => r != _adminRoleId))
			{
				Users.Clear();
				Users.Add(@event.ActiveUser);
			}
			else
			{
				Users = new ObservableCollection<IPridanexUserEntity>(_userManager.GetAllUsersAsync().Result);
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("Active user is changed and the user list which the new logged in user edit can is updated.");
			}
		}

		/// <summary>
		///   Indicates whether this instance is the target of navigation
		/// </summary>
		/// <param name = "navigationContext">Navigation context</param>
		/// <returns>True if instance is in navigation process</returns>
		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			// Returning true makes Prism reuse this instance for every navigation to the view.
			return true;
		}

		/// <summary>
		///   Call on navigate to other region or module
		/// </summary>
		/// <param name = "navigationContext">Navigation context</param>
		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
			try
			{
				// When leaving, every view in the header center region is deactivated; nothing
				// happens if that region is not registered.
				if (_regionManager == null || !_regionManager.Regions.ContainsRegionWithName("HeaderCenterRegion")) return;

				foreach (var view in _regionManager.Regions["HeaderCenterRegion"].Views)
				{
					_regionManager.Regions["HeaderCenterRegion"].Deactivate(view);
				}
			}
			catch (KeyNotFoundException knfe)
			{
				// A failed region lookup is logged as a warning instead of propagating out of
				// navigation.
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("KeyNotFoundException occurs in OnNavigatedFrom method of UserViewModel", knfe);
				}
			}
		}

		/// <summary>
		///   Call on navigate to this region or module
		/// </summary>
		/// <param name = "navigationContext">Navigation context</param>
		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			// Applies the non-administrator restriction again because the list may still hold the
			// full set loaded in the constructor; an administrator keeps the current list.
			if (_userManager.ActiveUser.Roles.All(r => r != _adminRoleId))
			{
				Users.Clear();
				Users.Add(_userManager?.ActiveUser);
			}

			if (User == null)
				User = _users.FirstOrDefault();

			// Reloads profiles for both the user and the baseline so their comparison uses the
			// current stored state.
			UpdateProfiles();

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("Application is navigated to user management module, and editable users are filled into the user list.");
			}
		}

		#endregion Public ViewModel function

		#region Private ViewModel function

		/// <summary>
		/// Runs only the rule for the given member, replaces that member's error list and raises
		/// ErrorsChanged. A blank name, or no selected user, returns early without touching
		/// existing errors.
		/// </summary>
		protected override void Validate([CallerMemberName] string memberName = "")
		{
			if (string.IsNullOrWhiteSpace(memberName)) return;
			IList<string> errors = new List<string>();

			if (memberName.Equals(nameof(UserName)))
			{
				if (User == null) return;

				if (string.IsNullOrWhiteSpace(UserName))
				{
					errors.Add(Resources.UserNameIsAMandatoryFieldValidationError);
				}

				// Any other listed entry, meaning a different ID, with an exactly equal name
				// counts as a duplicate.
				if (Users.Any(u => u.UserName == User.UserName && u.ID != User.ID))
				{
					errors.Add(Resources.UserNameHasToBeUniqueValidationError);
				}
			}
			if (memberName.Equals(nameof(RepeatPassword)))
			{
				if (User == null) return;
				// Compares the full stored value, not the four-character text the view shows.
				if (_repeatPassword != User.Password)
				{
					errors.Add(Resources.RepeatedPasswordMustBeEqualErrorMessage);
				}
			}
			if (memberName.Equals(nameof(Password)))
			{
				if (User == null) return;
				if (string.IsNullOrWhiteSpace(User.Password))
				{
					errors.Add(Resources.PasswordMustNotBeEmptyErrorMessage);
				}
			}

			SetErrors(memberName, errors);
			RaiseErrorsChanged(memberName);
		}

		#endregion Private ViewModel function


		#region Help function

		/// <summary>
		/// Duplicating needs only a valid, error-free user, whether or not it has unsaved changes.
		/// </summary>
		private bool CanDuplicateUserCommand(object o)
		{
			return _user != null && 
							_user.IsValid() && 
							!HasErrors;
		}
		/// <summary>
		/// Cancel is enabled only while there is something to revert.
		/// </summary>
		private bool CanExecuteCancelCommand(object obj)
		{
			return User != null &&
			       HasUserChanged();
		}

		private bool CanExecuteSaveCommand(object obj)
		{
			return User != null &&
							HasUserChanged() &&
							User.IsValid() &&
							!HasErrors;
		}

		/// <summary>
		/// Rules: a non-administrator cannot delete anyone else, deleting yourself needs
		/// confirmation, and in every case at least one stored administrator other than the target
		/// must remain. Example: with administrators A and B, deleting B passes because A remains.
		/// </summary>
		private async Task<bool> CheckCanDeleteUserAsync(IPridanexUserEntity user)
		{
			var activeUser = _userManager.ActiveUser;

			// The administrator role is looked up again here instead of reading _adminRoleId.
			var adminRoleId = (await _roleManager.GetRoleAsync("Administrator").ConfigureAwait(false)).ID;
			var users = await _userManager.GetAllUsersAsync().ConfigureAwait(false);
			if (user.ID != activeUser.ID)
			{
				if (activeUser.Roles.All(r => r != adminRoleId))
				{
					_dialogService.ShowWarningViewModel("UserCantBeDeleteTitleKey", "UserHasNotPermissionsToDeleteMessageKey");
					return false;
				}
			}
			else
			{
				if (!_dialogService.ShowConfirmationViewModel("DeleteYourselfTitleKey", "DeleteYourselfMessageKey", "Delete", "Cancel"))
				{
					return false;
				}
			}

			// Check if there are any administrators left
			if (!users.Any(u => u.Roles.Any(r => r == adminRoleId) && u.ID != user.ID))
			{

				if (Logger.IsDebugEnabled)
				{
					Logger.Debug($"Current user '{User.UserName}' is not allowed to delete the last administrator.");
				}

				_dialogService.ShowWarningViewModel("UserCantBeDeleteTitleKey", "CantDeleteLastAdministratorUserMessageKey");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Blocks a save only when no stored user other than this one holds the administrator role
		/// and the edited user's first role differs from the baseline's. For example, a sole
		/// administrator switching to another role is refused, while keeping the role passes. Both
		/// role lists must be non-empty, because First throws on an empty sequence.
		/// </summary>
		private async Task<bool> CheckLastAdministratorAsync(IPridanexUserEntity user)
		{
			var adminRoleId = (await _roleManager.GetRoleAsync("Administrator").ConfigureAwait(false)).ID;
			var users = await _userManager.GetAllUsersAsync().ConfigureAwait(false);
			// Check if there are any administrators left
			if (!users.Any(u => u.Roles.Any(r => r == adminRoleId) && u.ID != user.ID) &&
					(_originalUser.Roles.First()) != user.Roles.First())
			{

				if (Logger.IsDebugEnabled)
				{
					Logger.Debug($"Current user '{User.UserName}' is not allowed to change the user group.");
				}

				_dialogService.ShowWarningViewModel("UserGroupCanNotBeChangedTitleKey", "UserGroupCanotBeChangedMessageKey");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Restores from a fresh clone so the baseline stays untouched, and puts it into the list
		/// slot with the same ID. _user is set directly, which skips the User setter's prompts, so
		/// the notifications are raised by hand.
		/// </summary>
		private void ExecuteCancelCommand(object obj)
		{
			if (_originalUser == null) return;

			_user = _originalUser.Clone() as IPridanexUserEntity;

			var entity = Users.FirstOrDefault(u => u.ID == _originalUser.ID);

			var index = Users.IndexOf(entity);

			if (index >= 0)
			{
				Users[index] = _user;
			}

			// Resets the confirmation to the stored value so it matches again.
			RepeatPassword = _user?.Password;
			OnPropertyChanged(nameof(User));
			OnPropertyChanged(nameof(UserName));
			OnPropertyChanged(nameof(SelectedGenderType));
			OnPropertyChanged(nameof(Password));
			OnPropertyChanged(nameof(RepeatPassword));
			OnPropertyChanged(nameof(SelectedRole));
		}

		/// <summary>
		/// Order: permission checks, removal from the list, deletion from storage, selection of the
		/// first remaining user, then logout if the active user deleted themselves.
		/// </summary>
		[SuppressMessage("ReSharper", "ExplicitCallerInfoArgument", Justification = "Is ok, because OnPropertyChanged notification is for other property")]
		private async void ExecuteDeleteUserCommand(IPridanexUserEntity user)
		{
			if (user == null) return;

			// ConfigureAwait(true) resumes on the captured context, where the bound Users
			// collection is changed next.
			if (!await CheckCanDeleteUserAsync(user).ConfigureAwait(true)) return;

			// First throws unless the parameter's ID is in the list, so the command must be passed
			// a listed user.
			Users.Remove(Users.First(u => u.ID == user.ID));

			await _userManager.DeleteUserAsync(user.ID).ConfigureAwait(true);

			// When the deleted user was the selected one, it is neither stored nor listed now, so
			// NewUserHasChanged returns true and the setter switches without a prompt.
			User = Users.FirstOrDefault();

			if (_userManager.ActiveUser.ID == user.ID)
			{ 
				_userManager.LogoutCurrentUser();
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"User {user.UserName} is deleted.");
			}
		}

		/// <summary>
		/// The clone is selected through the User setter, which first settles pending changes of
		/// the current user, and is then added to the list.
		/// </summary>
		private async Task ExecuteDuplicateUserCommandAsync()
		{
			User = await CloneEntityHelper.CloneUserWithNewIDAsync(User).ConfigureAwait(true);
			if (User != null)
				Users.Add(User);
		}
		private void ExecuteNewUserCommand(object obj)
		{
			var user = _userManager.CreateUser();
			User = user;

			// If the setter kept the previous selection, the created user is neither listed nor
			// selected and is dropped. Adding it only after selection lets NewUserHasChanged treat
			// an unlisted, unstored user as freshly created.
			if (User != user) return;
			Users.Add(User);

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"New user '{user.UserName}' is added.");
			}
		}

		/// <summary>
		/// The persisted password is worked out from the typed value first but written only after
		/// the validity and last-administrator checks pass, so a refused save keeps the typed text.
		/// On success the list entry is replaced and selected again; on failure _user is reverted
		/// to a clone of the list entry with the same ID.
		/// </summary>
		private async Task ExecuteSaveCommandAsync()
		{
			// Must run before User.Password is overwritten, because it compares the typed value
			// with the baseline.
			var passwordToPersist = GetPasswordToPersist(_user.Password);

			if (!User.IsValid()) return;

			if (!await CheckLastAdministratorAsync(User).ConfigureAwait(true)) return;

			User.Password = passwordToPersist;

			try
			{
				var success = await _userManager.SaveAsync(_user).ConfigureAwait(true);

				if (success)
				{
					var entity = Users.FirstOrDefault(u => u.ID == _user.ID);

					if (entity == null) return;

					var index = Users.IndexOf(entity);

					if (index < 0) return;

					// Refreshing the baseline first makes the following User assignment compare
					// against the just-saved state. The setter then clones again, reloads profiles
					// and resets RepeatPassword to the stored value.
					_originalUser = _user.Clone() as IPridanexUserEntity;

					// Tried to add the entity directly after search its index but somehow the existing entity is also replaced.
					// So it will be replaced after the search, and then reselected and assigned to the ViewModel's user.

					Users[index] = _user;
					User = Users[index];
				}
				else
				{
					// Reports the failed save before rolling back the in-memory edits.
					_dialogService.ShowWarningViewModel("UnableToPersistUserTitleKey", "UnableToPersistUserMessageKey");

					// Undo possible changes of association
					_user = Users?.FirstOrDefault(u => u?.ID == _user.ID)?.Clone() as IPridanexUserEntity;

					// With no listed entry for this ID, both the user and its baseline are
					// cleared.
					if (_user == null)
					{
						_originalUser = null;
						return;
					}
					_originalUser = _user.Clone() as IPridanexUserEntity;
				}
			}

			catch (ArgumentNullException ane)
			{
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("ArgumentNullException occurs in ExecuteSaveCommandAsync method of UserViewModel", ane);
				}
			}
			catch (PridanexInvalidDataException ide)
			{
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("PridanexInvalidDataException occurs in ExecuteSaveCommandAsync method of UserViewModel", ide);
				}
				// Invalid data is also shown to the person as a warning, not only logged.
				_dialogService.ShowWarningViewModel("InvalideUserDataTitleKey", "InvalidUserDataMessageKey");
			}
		}

		/// <summary>
		/// Decides whether the field still holds the stored password. When both values have at
		/// least four characters, matching first four characters means the cut prefix shown by the
		/// view was left alone, so the stored value is kept. For example, stored "abcd…" with field
		/// "abcd" keeps it, while "newpw" is hashed. Shorter values must match exactly; anything
		/// else is hashed with SHA-512 and converted to a string.
		/// </summary>
		private string GetPasswordToPersist(string password)
		{
			if (_originalUser?.Password?.Length >= CUT_PASSWORD_LENGTH &&
					password?.Length >= CUT_PASSWORD_LENGTH)
			{
				if (_originalUser?.Password?.Substring(0, CUT_PASSWORD_LENGTH) == password?.Substring(0, CUT_PASSWORD_LENGTH))
				{
					return _originalUser?.Password;
				}
			}
			else if (_originalUser?.Password == password)
			{
				return _originalUser?.Password;
			}

			return Converter.ByteArrayToString(_hash.ComputeHash(Converter.StringToByteArray(password)));
		}

		/// <summary>
		/// Checks the cheap HasChanged flags on the user, its profiles and its settings first, and
		/// deep-compares with the baseline only if a flag is set. If they are equal, the user's
		/// flag is cleared so later calls stop at the first check.
		/// </summary>
		private bool HasUserChanged()
		{
			if (!(User.HasChanged ||
							(User.Profiles != null && User.Profiles.Any(p => p.HasChanged)) ||
							(User.UserSettings != null && User.UserSettings.Any(u => u.HasChanged))))
				return false;

			if (User.IsEqual(_originalUser))
			{
				User.HasChanged = false;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns whether the caller may move on. Unsaved new users and invalid users are handled
		/// by prompts, and other pending edits are saved or discarded. False comes only from
		/// UserIsValid when the person chooses to keep editing.
		/// </summary>
		private bool HasUserChanges()
		{
			if (User == null || _originalUser == null) return true;

			if (NewUserHasChanged()) return true;

			if (!UserIsValid()) return false;

			// The outcome of this prompt does not affect the result; the switch goes ahead after
			// save or discard.
			UserHasUnsavedChanges();

			return true;
		}

		/// <summary>
		/// Applies only to a user that is not in storage. If it is not listed either, it was just
		/// created and true is returned. Otherwise a dialog appears: a false answer removes the
		/// unsaved entry, selects the first remaining user and returns true, while a true answer
		/// returns false so the remaining checks run.
		/// </summary>
		private bool NewUserHasChanged()
		{
			//Changes on new and not saved user
			if (_userManager.GetUserAsync(_user.ID).Result == null)
			{
				if (Users.All(u => u.ID != _user.ID)) return true;

				if (!_dialogService.ShowConfirmationViewModel("NewUserNotChangedTitleKey", "NewUserNotChangedMessageKey", "Save", "Discard"))
				{
					var entity = _users.FirstOrDefault(u => u.ID == _user.ID);

					if (entity != null)
					{
						_users.Remove(entity);
					}

					_user = _users.FirstOrDefault();

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Loads profiles from storage into both the user and the baseline, so profiles alone do
		/// not count as a change; both must be non-null.
		/// </summary>
		private void UpdateProfiles()
		{
			User.Profiles = _profileManager.GetAllProfilesOfUserAsync(_user.ID).Result;
			_originalUser.Profiles = _profileManager.GetAllProfilesOfUserAsync(_originalUser.ID).Result;
			OnPropertyChanged(nameof(User));
		}

		/// <summary>
		/// For a user whose state differs from its baseline: on confirmation it saves with the same
		/// password and last-administrator rules as ExecuteSaveCommandAsync, blocking on each task.
		/// If the save fails, the edits stay on the user. Declining puts a clone of the baseline
		/// back into the list slot.
		/// </summary>
		private void UserHasUnsavedChanges()
		{
			//Changes unsaved in persisted user

			if (_originalUser != null && !_originalUser.IsEqual(User))
			{
				if (_dialogService.ShowConfirmationViewModel("UserHasUnsavedChangesTitleKey", "UserHasUnsavedChangesMessageKey", "Save", "Discard"))
				{
					var passwordToPersist = GetPasswordToPersist(User.Password);
					if (CheckLastAdministratorAsync(User).Result)
					{
						User.Password = passwordToPersist;
						if (_userManager.SaveAsync(User).Result)
						{
							_originalUser = User.Clone() as IPridanexUserEntity;
						}
						else
						{
							_dialogService.ShowWarningViewModel("UnableToPersistUserTitleKey", "UnableToPersistUserMessageKey");
						}
					}
				}
				else
				{
					var entity = Users.FirstOrDefault(u => u.ID == _originalUser.ID);

					var index = Users.IndexOf(entity);
					_user = _originalUser.Clone() as IPridanexUserEntity;
					if (index >= 0)
					{
						Users[index] = _user;
					}
				}
			}
		}

		/// <summary>
		/// For an invalid user, confirming "Change" returns false so editing continues. Otherwise
		/// an unsaved user is removed and the first remaining user is selected, while a stored user
		/// is reset to a baseline clone in its list slot. Valid users pass straight through with
		/// true.
		/// </summary>
		private bool UserIsValid()
		{
			//Changes on new or changed user which are invalid
			if (!User.IsValid())
			{
				if (_dialogService.ShowConfirmationViewModel("UserIsNotValidTitleKey", "UserIsNotValidMessageKey", "Change", "Discard")) return false;

				if (_userManager.GetUserAsync(_user.ID).Result == null)
				{
					var entity = _users.FirstOrDefault(u => u.ID == _user.ID);

					if (entity != null)
					{
						_users.Remove(entity);
					}

					_user = _users.FirstOrDefault();

					return true;
				}
				var originalEntity = Users.FirstOrDefault(u => u.ID == _originalUser.ID);

				var index = Users.IndexOf(originalEntity);
				_user = _originalUser.Clone() as IPridanexUserEntity;
				if (index >= 0)
				{
					Users[index] = _user;
				}
			}

			return true;
		}
		#endregion
	}
}
