using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Practices.Prism.Regions;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The profile management view models (part 009) that run without WPF types: the profile base
    /// (shared with 028 and 053) and the template dialog's commands. ManagementViewModel (a WPF
    /// CollectionViewSource) and everything that needs a profile entity (IPridanexProfileEntity
    /// carries a WPF BitmapSource: the template confirm, AssignUsers2ProfileViewModel, the filter
    /// and profile field rules) do not load under Mono.
    /// </summary>
    public class ProfileManagementTests
    {
        // ---------- helpers ----------

        private class Profiles : BaseProfilesViewModel
        {
            public Profiles(IEventAggregator eventAggregator, IPridanexSettingManager settingManager)
                : base(null, null, eventAggregator, null, null, settingManager, null)
            {
            }

            public override IPridanexProfileEntity SelectedProfile { get; protected set; }
        }

        private class Settings : IPridanexSettingManager
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public void DeleteSetting(string key) => throw new NotSupportedException();
            public object GetSetting(string key) => Values.TryGetValue(key, out var value) ? value : null;
            public bool SaveSetting(string key, object settings, bool saveInDb = true) => throw new NotSupportedException();
        }

        private class ProfileManager : IPridanexProfileManager
        {
            public IPridanexProfileEntity ActiveProfile => null;
            public IReadOnlyList<IPridanexProfileEntity> Profiles { get; } = new List<IPridanexProfileEntity>();
            public IPridanexProfileEntity CreateProfile() => throw new NotSupportedException();
            public IPridanexTimeZoneEntity CreateTimeZone() => throw new NotSupportedException();
            public System.Threading.Tasks.Task DeleteAsync(Guid profileID) => throw new NotSupportedException();
            public System.Threading.Tasks.Task<IReadOnlyList<IPridanexProfileEntity>> GetAllProfilesOfUserAsync(Guid userID) => throw new NotSupportedException();
            public IPridanexProfileEntity GetProfile(Guid id) => throw new NotSupportedException();
            public System.Threading.Tasks.Task<IPridanexProfileEntity> GetProfileAsync(Guid id) => throw new NotSupportedException();
            public System.Threading.Tasks.Task SaveAsync(IPridanexProfileEntity profile) => throw new NotSupportedException();
            public void SetActiveProfile(IPridanexProfileEntity profile) => throw new NotSupportedException();
        }

        /// <summary>Counts what the search filter asks of the profile list.</summary>
        private class ProfileList : ICollectionView
        {
            public int Refreshed, MovedToFirst;
#pragma warning disable 67
            public event NotifyCollectionChangedEventHandler CollectionChanged;
            public event CurrentChangingEventHandler CurrentChanging;
            public event EventHandler CurrentChanged;
#pragma warning restore 67
            public void Refresh() => Refreshed++;
            public bool MoveCurrentToFirst() { MovedToFirst++; return false; }
            public bool CanFilter => true;
            public bool CanGroup => false;
            public bool CanSort => false;
            public CultureInfo Culture { get; set; }
            public object CurrentItem => null;
            public int CurrentPosition => -1;
            public Predicate<object> Filter { get; set; }
            public System.Collections.ObjectModel.ObservableCollection<GroupDescription> GroupDescriptions => null;
            public System.Collections.ObjectModel.ReadOnlyObservableCollection<object> Groups => null;
            public bool IsCurrentAfterLast => false;
            public bool IsCurrentBeforeFirst => true;
            public bool IsEmpty => true;
            public SortDescriptionCollection SortDescriptions => null;
            public IEnumerable SourceCollection => new object[0];
            public bool Contains(object item) => false;
            public IDisposable DeferRefresh() => throw new NotSupportedException();
            public IEnumerator GetEnumerator() => new object[0].GetEnumerator();
            public bool MoveCurrentTo(object item) => false;
            public bool MoveCurrentToLast() => false;
            public bool MoveCurrentToNext() => false;
            public bool MoveCurrentToPosition(int position) => false;
            public bool MoveCurrentToPrevious() => false;
        }

        private static NavigationContext Navigation()
        {
            var parameters = new NavigationParameters();
            parameters.Add("Source", "Toolbar");
            return new NavigationContext(new Uri("ManagementView", UriKind.Relative), parameters);
        }

        // ---------- profile base: time zone selection while navigated to ----------

        [Fact]
        public void SelectedTimeZone_OpensHeaterConfigTabOnlyWhileNavigatedTo()
        {
            var vm = new Profiles(new EventAggregator(), null);
            var zone = new PridanexTimeZoneEntity(Guid.NewGuid()) { HeaterConfig = new PridanexHeaterConfigEntity(Guid.NewGuid()) };
            Assert.True(vm.IsNavigationTarget(Navigation()));

            vm.OnNavigatedTo(Navigation());
            vm.SelectedTimeZone = zone;
            Assert.Equal(1, vm.SelectedTab);
            Assert.Same(zone.HeaterConfig, vm.HeaterConfigurationViewModel.HeaterConfig);
            Assert.True(vm.IsHeaterConfigEnabled);

            vm.SelectedTimeZone = null;
            Assert.Equal(0, vm.SelectedTab);
            Assert.Null(vm.HeaterConfigurationViewModel.HeaterConfig);
            Assert.False(vm.IsHeaterConfigEnabled);

            // after leaving, the published selection no longer comes back
            vm.OnNavigatedFrom(Navigation());
            vm.SelectedTimeZone = zone;
            Assert.Equal(0, vm.SelectedTab);
            Assert.True(vm.IsHeaterConfigEnabled);
        }

        [Fact]
        public void ThresholdBoundaries_ComeFromNumericSettingsOnly()
        {
            var settings = new Settings();
            settings.Values["ThresholdBoundaryRed"] = "180";
            settings.Values["ThresholdBoundaryGreen"] = "n/a";

            var vm = new Profiles(new EventAggregator(), settings);

            Assert.Equal(180d, vm.BoundaryThresholdRed);
            Assert.Equal(0d, vm.BoundaryThresholdGreen);
        }

        [Fact]
        public void SearchText_RefreshesTheListAndSelectsTheFirstProfile()
        {
            var list = new ProfileList();
            var vm = new Profiles(new EventAggregator(), null) { Profiles = list };

            vm.ProfileSearchText = "tab";
            vm.ProfileSearchText = "tab";
            vm.SelectedTab = 1;

            Assert.Equal(1, list.Refreshed);
            Assert.Equal(1, list.MovedToFirst);
            Assert.True(vm.CanSearch);
        }

        // ---------- template dialog ----------

        [Fact]
        public void Templates_ConfirmNeedsASelectionAndAbortClosesWithoutProfile()
        {
            var vm = new ShowProfileTemplatesViewModel(new ProfileManager(), null);

            Assert.False(vm.ConfirmCommand.CanExecute(null));

            vm.AbortCommand.Execute(null);
            Assert.True(vm.CloseWindow);
            Assert.Null(vm.NewProfile);
        }
    }
}
