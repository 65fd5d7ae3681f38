/*
 * Runs a profile management screen. It keeps an observable list of the profiles whose ProfileType
 * is Profile, shows them through a sorted collection view, and lets the view's current item drive
 * selection. A change of selection rebuilds the temperature and image-processing child view models
 * for the new profile. Commands create a profile from a template, copy, delete and save profiles,
 * and edit user assignments. A save goes through the profile manager, then updates the list on the
 * dispatcher and publishes a profile-changed event. Leaving the screen, or switching profiles with
 * pending edits, asks the user whether to save or discard them.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Helpers;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel;
using Pridanex.HRSoft.Framework.UI.Utils.Commands;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel
{
    /// <summary>
    /// The suppression covers the whole class, including the calls that notify other properties by
    /// their names.
    /// </summary>
    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument", Justification = "Reviewed. Update other properties")]
    public class ManagementViewModel : BaseProfilesViewModel, INavigationAware
    {
        #region Fields

        /// <summary>
        /// The logger is named after the declaring type. Every debug message is built only when
        /// IsDebugEnabled is true.
        /// </summary>
        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ILocalizationService _localizationService;
        private readonly IUnityContainer _unityContainer;
        private readonly IPridanexUserManager _userManager;
        /// <summary>
        /// This is the backing field for SelectedProfile. The getter fills it lazily when it is
        /// null.
        /// </summary>
        private IPridanexProfileEntity _selectedProfile;
        private IPridanexSettingManager _settingManager;
        private IPridanexSystemBoardControlManager _systemBoardControlManager;

        #endregion

        #region Ctor and Dtor

        /// <summary>
        /// Most services go to the base class. Only the user manager, localization service and
        /// container are kept here.
        /// </summary>
        public ManagementViewModel(IPridanexProfileManager profileManager, IPridanexUserManager userManager, ISolderManager solderManager,
            IPridanexSettingManager settingManager, IEventAggregator eventAggregator, ILocalizationService localizationService,
            IDialogService dialogService, IPridanexSystemBoardControlManager systemBoardControlManager, IUnityContainer unityContainer) :
            base(profileManager, solderManager, eventAggregator, localizationService, dialogService, settingManager, systemBoardControlManager)
        {
            _userManager = userManager;
            _localizationService = localizationService;
            _unityContainer = unityContainer;

            // The list is a snapshot taken once. Afterwards the commands add and remove entries
            // directly rather than reloading them from the manager.
            ProfileEntities = new ObservableCollection<IPridanexProfileEntity>(profileManager.Profiles.Where(p => p.ProfileType == ProfileType.Profile).ToList());
            // The default view is shared by every binding to ProfileEntities, so they all share
            // one current item and one sort.
            Profiles = CollectionViewSource.GetDefaultView(ProfileEntities);
            // The finalizer removes these handlers again.
            Profiles.CurrentChanging += BeforeSelectedProfileChanged;
            Profiles.CurrentChanged += SelectedProfileChanged;
            // The sort affects only the view. ProfileEntities stays in insertion order, and the
            // index used in SaveProfileAsync refers to that order, not to the sorted one.
            Profiles.SortDescriptions.Add(new SortDescription("ProfileName", ListSortDirection.Ascending));
            Profiles.MoveCurrentToFirst();

            InitializeFilter();
            NewProfileCommand = new DelegateCommand(ExecuteNewProfileCommand);
            // Copy, delete and save run asynchronously and have enable checks. New profile and
            // assigned users are always enabled.
            CopyProfileCommand = new RelayCommandAsync(ExecuteCopyProfileCommandAsync, CanExecuteCopyProfileCommand);
            DeleteProfileCommand = new RelayCommandAsync(ExecuteDeleteProfileCommandAsync, CanExecuteDeleteProfileCommand);
            SaveProfileCommand = new RelayCommandAsync(ExecuteSaveProfileCommandAsync, CanExecuteSaveProfileCommand);
            ChangeAssignedUsersCommand = new DelegateCommand(ExecuteChangeAssignedUsersCommand);
            DeleteUserCommand = new RelayCommand<IPridanexUserEntity>(ExecuteDeleteUsersCommand);
        }

        /// <summary>
        /// The collection view's handlers point at this instance, so the finalizer can only run
        /// once the view is unreachable too.
        /// </summary>
        ~ManagementViewModel()
        {
            if(Logger.IsDebugEnabled)
            {
                Logger.Debug("Finalizing profile management View Model......");
            }

            EventAggregator?.Unsubscribe(this);
            Profiles.CurrentChanging -= BeforeSelectedProfileChanged;
            Profiles.CurrentChanged -= SelectedProfileChanged;
        }

        #endregion

        #region Properties

        public ICommand ChangeAssignedUsersCommand { get; set; }

        public ICommand CopyProfileCommand { get; set; }

        public ICommand DeleteProfileCommand { get; set; }

        public ICommand DeleteUserCommand { get; set; }

        public ICommand NewProfileCommand { get; set; }

        public ICommand SaveProfileCommand { get; set; }

        public override IPridanexProfileEntity SelectedProfile
        {
            // When nothing is cached, this reads the first entity in insertion order, not sorted
            // order, and caches it. A read can therefore change the field.
            get => _selectedProfile ?? (_selectedProfile = ProfileEntities?.FirstOrDefault());
            protected set
            {
                if(_selectedProfile != null)
                {
                    // The clone is taken from the outgoing profile before the field is replaced.
                    SelectedProfileOriginal = _selectedProfile.Clone() as IPridanexProfileEntity;
                }

                _selectedProfile = value;

                if(_selectedProfile != null)
                {
                    // The old temperature view model is disposed before a new one is built for the
                    // incoming profile.
                    TemperatureProfile?.Dispose();
                    TemperatureProfile = new TemperatureProfileViewModel(new ProfileViewModel(_selectedProfile, EventAggregator,
                        SettingManager, _localizationService), EventAggregator, SettingManager, SolderManager, LocalizationService, false,
                        TemperatureGraphSelection.Both);
                    ImageProcessingParameterViewModel = new ImageProcessingParameterViewModel(_selectedProfile, SettingManager,
                        SystemBoardControlManager, EventAggregator, null);
                }
                else
                {
                    // With a null value, the view moves to its first item and both child view
                    // models are cleared.
                    Profiles.MoveCurrentToFirst();
                    ImageProcessingParameterViewModel = null;
                    TemperatureProfile?.Dispose();
                    TemperatureProfile = null;
                }

                OnPropertyChanged(() => SelectedProfile);
                // Moving the view's current item keeps it in step with the property. If it
                // differs, this can raise CurrentChanged and so run SelectedProfileChanged again.
                Profiles.MoveCurrentTo(_selectedProfile);
                DetailViewModel.Profile = _selectedProfile;
                UpdateBindings();
            }
        }

        /// <summary>
        /// Each read waits synchronously for the full user list. It then keeps the users whose ID
        /// appears in SelectedProfile.Users, and returns null when nothing is selected.
        /// </summary>
        public IEnumerable<IPridanexUserEntity> UsersOfProfile => SelectedProfile == null
            ? null
            : _userManager.GetAllUsersAsync().Result.Where(u => SelectedProfile.Users.Contains(u.ID));

        #endregion

        #region Methods

        /// <summary>
        /// All changed profiles get a single confirmation. If the user declines, only a debug line
        /// is written and the edited objects are left as they are.
        /// </summary>
        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);

            var profiles2Save = ProfileEntities.Where(p => p.HasChanged).ToList();
            if(profiles2Save.Any())
            {
                if(DialogService.ShowConfirmationViewModel("UnsavedProfileChangesKey", "UnsavedProfileChangesMessageKey"))
                {
                    foreach(var profile in profiles2Save)
                    {
                        // Saves run one after another. After the first save the loop may continue
                        // off the UI thread, which SaveProfileAsync handles by marshalling list
                        // updates through the dispatcher.
                        await SaveProfileAsync(profile).ConfigureAwait(false);
                    }

                    if(Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            "User made changes to profiles in profile management module, and he/she saved these changes before leaving profile management module.");
                    }
                }
                else
                {
                    if(Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            "User made changes to profiles in profile management module, and he/she discarded these changes before leaving profile management module.");
                    }
                }
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
        }

        /// <summary>
        /// This runs when the view's current item changes. An invalid profile is reverted to its
        /// original. A changed, valid profile leads to a save-or-discard prompt.
        /// </summary>
        protected override async void SelectedProfileChanged(object sender, EventArgs e)
        {
            HandleEvent(null);

            if(SelectedProfile != null
               && !IsProfileValid())
            {
                ReplaceProfileWorkCopyByOriginal();
            }
            else if(SelectedProfile != null
                    && HasProfileChanged())
            {
                if(DialogService.ShowConfirmationViewModel("Profileunsavedchanges", "ProfileUnsavedChangesMessage", "SaveChangesButtonKey",
                    "DiscardChangesButtonKey"))
                {
                    // ConfigureAwait(true) resumes on the UI thread, because the next lines touch
                    // the search text and the collection view.
                    await SaveProfileAsync(SelectedProfile).ConfigureAwait(true);
                    ProfileSearchText = string.Empty;
                    // After a save the view moves back to SelectedProfile. The return then skips
                    // the base handler for this change.
                    Profiles.MoveCurrentTo(SelectedProfile);
                    if(Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Changes are made to the selected profile'{SelectedProfile.ProfileName}' and are saved when the user tried to select another profile.");
                    }

                    return;
                }
                else
                {
                    ReplaceProfileWorkCopyByOriginal();
                    if(Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Changes are made to the selected profile '{SelectedProfile.ProfileName}'and are discarded when the user tried to select another profile.");
                    }
                }
            }

            // A current item that is not a profile entity makes the view refresh and fall back to
            // its first item.
            if(Profiles?.CurrentItem != null && !(Profiles.CurrentItem is IPridanexProfileEntity))
            {
                Profiles.Refresh();
                Profiles.MoveCurrentToFirst();
            }

            base.SelectedProfileChanged(sender, e);
        }

        private bool CanExecuteCopyProfileCommand(object param) => SelectedProfile != null;

        private bool CanExecuteDeleteProfileCommand(object param) => SelectedProfile != null;

        /// <summary>
        /// Save is enabled only for a changed and valid profile. After saving,
        /// ExecuteSaveProfileCommandAsync forces WPF to re-query this check.
        /// </summary>
        private bool CanExecuteSaveProfileCommand(object param) => HasProfileChanged() && IsProfileValid();

        /// <summary>
        /// The profile is deleted from the store first, then from the list. If no entity has the
        /// ID, Remove receives null and the list is unchanged.
        /// </summary>
        private async Task DeleteProfileAsync(Guid id)
        {
            await ProfileManager.DeleteAsync(id).ConfigureAwait(true);

            //Remove profile from UI
            ProfileEntities.Remove(ProfileEntities.FirstOrDefault(p => p.ID == id));
            Profiles?.MoveCurrentToFirst();

            if(Logger.IsDebugEnabled)
            {
                Logger.Debug($"Profile with id '{id}' is deleted.");
            }
        }

        /// <summary>
        /// A modal dialog is opened with all users. Afterwards the active user's profiles of type
        /// Profile are reloaded. Missing ones are added only when the counts differ, and entries no
        /// longer returned are not removed.
        /// </summary>
        private async void ExecuteChangeAssignedUsersCommand()
        {
            var viewModel = new AssignUsers2ProfileViewModel(ProfileManager, SelectedProfile, (await _userManager.GetAllUsersAsync().ConfigureAwait(false)).ToList(), _localizationService);
            DialogService?.ShowModalStandardWindowViewModel(viewModel, "AssignUserToProfile");

            //Changed assigned users.
            var newPofiles = (await ProfileManager.GetAllProfilesOfUserAsync(_userManager.ActiveUser.ID).ConfigureAwait(false))
                .Where(p => p.ProfileType == ProfileType.Profile).ToList();
            if(ProfileEntities.Count != newPofiles.Count)
            {
                foreach(var profile in newPofiles)
                {
                    if(ProfileEntities.Any(p => p.ID == profile.ID) == false)
                    {
                        // The awaits use ConfigureAwait(false), so this code may be on a pool
                        // thread. The bound collection is therefore changed through the UI
                        // dispatcher.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ProfileEntities.Add(profile);
                        });
                    }
                }
            }
            OnPropertyChanged(nameof(UsersOfProfile));
        }

        /// <summary>
        /// A clone with a new ID is named after the highest existing copy number plus one. A null
        /// clone aborts the copy. The regex matches a trailing run of letters, or '|' characters,
        /// with optional whitespace and a parenthesised number at the end.
        /// </summary>
        private async Task ExecuteCopyProfileCommandAsync()
        {
            var clone = await SelectedProfile.CloneProfileWithNewIDAsync().ConfigureAwait(true);
            if(clone is null)
            {
                return;
            }

            var regex = new Regex($"[a-z|A-Z]*\\s?\\([0-9]*\\)\\z");
            //Update profile name according to copy number loop to get max copy number and increase by 1.
            var copyNumber = 0;
            foreach(var p in ProfileEntities)
            {
                // Substring drops the last four characters of the clone's name, or all of them for
                // shorter names. The shortened name is matched as a substring of every existing
                // name.
                if(p.ProfileName.Contains(clone.ProfileName.Substring(0, System.Math.Max(0, clone.ProfileName.Length - 4)))
                   && regex.IsMatch(p.ProfileName))
                {
                    // Splitting on both brackets puts the digits at index 1, e.g. "Reflow Copy
                    // (3)" gives "3". When parsing fails the value is 0, which never raises the
                    // maximum.
                    int.TryParse(p.ProfileName.Split('(', ')')[1], out var tempCopyNumber);
                    if(tempCopyNumber > copyNumber)
                    {
                        copyNumber = tempCopyNumber;
                    }
                }
            }

            // Example: cloning "Reflow" while "Reflow Copy (1)" and "Reflow Copy (3)" exist. The
            // shortened name is "Re", both names match, the maximum is 3 and copyNumber becomes 4.
            // With no match it becomes 1 and takes the branch below.
            copyNumber++;
            if(copyNumber == 1)
            {
                // The suffix is appended from localized strings, so with "Copy", "(" and ")" a
                // first copy of "Reflow" becomes "Reflow Copy (1)".
                clone.ProfileName += " " + _localizationService.GetStringByKey("Copy") + " " +
                                     _localizationService.GetStringByKey("RoundBracketOpen") + copyNumber +
                                     _localizationService.GetStringByKey("RoundBracketClose");
            }
            else
            {
                var replacementString = _localizationService.GetStringByKey("Copy") + " " +
                                        _localizationService.GetStringByKey("RoundBracketOpen") + copyNumber +
                                        _localizationService.GetStringByKey("RoundBracketClose");
                // Replaces only the trailing "word (n)" part, e.g. with a highest number of 3,
                // "Reflow Copy (1)" becomes "Reflow Copy (4)". If the name has no such ending, the
                // suffix is appended.
                clone.ProfileName = regex.IsMatch(clone.ProfileName)
                    ? regex.Replace(clone.ProfileName, replacementString)
                    : clone.ProfileName + " " + replacementString;
            }

            //Save cloned profile
            await ProfileManager.SaveAsync(clone).ConfigureAwait(true);

            //Add cloned profile
            ProfileEntities.Add(clone);
            // The clone is saved, listed, and added to the active user's profiles. Moving the view
            // to it then makes it the selection through the change handlers.
            _userManager.ActiveUser.InsertProfile(clone);
            Profiles.MoveCurrentTo(clone);

            if(Logger.IsDebugEnabled)
            {
                Logger.Debug($"A profile '{clone.ProfileName}' is cloned.");
            }
        }

        /// <summary>
        /// This deletes the view's current item, not SelectedProfile. It returns quietly when that
        /// item is not a profile entity.
        /// </summary>
        private async Task ExecuteDeleteProfileCommandAsync()
        {
            if(!(Profiles?.CurrentItem is IPridanexProfileEntity currentItem))
            {
                return;
            }

            await DeleteProfileAsync(currentItem.ID).ConfigureAwait(true);
            // The event carries null because no profile remains to report.
            EventAggregator.Publish(new PridanexProfileChangedEvent(null), PublicationThread.UIThread);
            if(Logger.IsDebugEnabled)
            {
                Logger.Debug($"The profile'{currentItem?.ProfileName}' is deleted.");
            }
        }

        private void ExecuteDeleteUsersCommand(IPridanexUserEntity user)
        {
            // The user ID is removed from the profile in memory only. Nothing is saved here.
            SelectedProfile.RemoveUser(user.ID);
            OnPropertyChanged("UsersOfProfile");
            if(Logger.IsDebugEnabled)
            {
                Logger.Debug($"The relationship between the profile '{SelectedProfile.ProfileName}' and the user '{user.UserName}' is deleted.");
            }
        }

        /// <summary>
        /// The template dialog leaves NewProfile null when no profile was chosen. A new profile is
        /// only listed and added to the active user, not saved.
        /// </summary>
        private void ExecuteNewProfileCommand()
        {
            var viewModel = new ShowProfileTemplatesViewModel(ProfileManager, _userManager);
            DialogService?.ShowModalStandardWindowViewModel(viewModel, "SelectAProfileTemplate");
            var profile = viewModel.NewProfile;
            if(profile is null)
            {
                return;
            }

            //Add new profile to UI
            ProfileEntities.Add(profile);
            _userManager.ActiveUser.InsertProfile(profile);
            // Refresh applies the sort to the new entry before it is selected.
            Profiles.Refresh();
            Profiles.MoveCurrentTo(profile);

            if(Logger.IsDebugEnabled)
            {
                Logger.Debug($"New profile '{profile.ProfileName}' is added.");
            }
        }

        private async Task ExecuteSaveProfileCommandAsync()
        {
            await SaveProfileAsync(SelectedProfile).ConfigureAwait(true);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// This returns false only for a null profile, otherwise true. The profile is saved, then
        /// read back from the manager. Afterwards the list is updated and a changed event is
        /// published on the UI thread.
        /// </summary>
        private async Task<bool> SaveProfileAsync(IPridanexProfileEntity profile)
        {
            if(profile is null)
            {
                return false;
            }

            await ProfileManager.SaveAsync(profile).ConfigureAwait(false);

            // Reload profile to refresh the internal database id
            var profileFromDb = ProfileManager.GetProfile(profile.ID);

            var listedProfile = ProfileEntities.FirstOrDefault(p => p.ID == profile.ID);

            int index = ProfileEntities.IndexOf(listedProfile);

            try
            {
                // If Application.Current is null the list is left untouched. An existing entry is
                // replaced by the saved instance, while a profile not yet listed is added in its
                // reloaded form.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    // If inserted
                    if(index >= 0)
                    {
                        ProfileEntities[index] = profile;
                        Profiles.MoveCurrentTo(profile);
                    }
                    else // if created
                    {
                        ProfileEntities.Add(profileFromDb);
                        Profiles.MoveCurrentTo(profileFromDb);
                    }
                });
            }
            catch (TaskCanceledException)
            { }

            EventAggregator.Publish(new PridanexProfileChangedEvent(profile), PublicationThread.UIThread);
            if(Logger.IsDebugEnabled)
            {
                Logger.Debug($"Changes to the profile'{profile.ProfileName}' is saved");
            }

            return true;
        }

        private void UpdateBindings()
        {
            // These notifications make bindings re-read state that depends on the selected
            // profile, including the user list.
            OnPropertyChanged("IsInspectionActive");
            OnPropertyChanged("IsPlacementActive");
            OnPropertyChanged("IsSolveInActive");
            OnPropertyChanged("IsSolveOutActive");
            OnPropertyChanged("IsBeforeSolderInspectionActive");
            OnPropertyChanged("UsersOfProfile");
        }

        #endregion
    }
}
