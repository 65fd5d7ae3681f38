using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Archive.UI;
using Pridanex.HRSoft.Framework.Modules.Archive.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Localization;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The archive screen (part 028) under WpfStandIn (see AdministrationUITests.cs), which lets its
    /// plain views and the list's collection view load under Mono: the module's entry point shown in
    /// the main region, the list queried from the archive manager, the side panel reached through
    /// the region manager, and the list's date range rules. (ArchiveGraphViewModel builds 009's
    /// profile view models with WPF colours and charts: the chart, its CSV export and the chart side
    /// panel are not run here.)
    /// </summary>
    public class ArchiveUITests
    {
        static ArchiveUITests()
        {
            WpfStandIn.Install();
        }

        // ---------- helpers ----------

        /// <summary>Plain-object stand-in of the side panel view: same type name, a DataContext.</summary>
        private class ArchiveListAdditionalView
        {
            public object DataContext { get; set; }
        }

        private class Archives : IPridanexArchiveManager
        {
            public int Queries;
            public readonly List<Tuple<DateTime, DateTime>> Spans = new List<Tuple<DateTime, DateTime>>();
            public List<IPridanexArchiveEntity> Entries = new List<IPridanexArchiveEntity>();
            public Task<IEnumerable<IPridanexArchiveEntity>> GetArchiveByTimeSpanAsync(DateTime from, DateTime to)
            {
                Queries++;
                Spans.Add(Tuple.Create(from, to));
                return Task.FromResult<IEnumerable<IPridanexArchiveEntity>>(Entries.ToList());
            }
            public Task<int> GetCountAsync(DateTime from, DateTime to) { Queries++; return Task.FromResult(Entries.Count); }
            public Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesAsync() => throw new NotSupportedException();
            public Task InsertAsync(IPridanexProfileEntity profile, Guid userId, string serializedObject) => throw new NotSupportedException();
            public Task RemoveAsync(Guid id) => throw new NotSupportedException();
        }

        private class ArchiveEntry : IPridanexArchiveEntity
        {
            public bool HasChanged { get; set; }
            public Guid ID { get; set; } = Guid.NewGuid();
            public string BoardName { get; set; }
            public string ComponentName { get; set; }
            public DateTime CreationDate { get; set; }
            public IPridanexProfileEntity Profile { get; set; }
            public string ProfileName { get; set; }
            public string Remark { get; set; }
            public byte[] SerializedDocument => null;
            public string SerializedProfile { get; set; }
            public Guid SerializedProfileID { get; set; }
            public string TrackingID { get; set; }
            public Guid? UserID { get; set; }
            public string UserName { get; set; }
            public object Clone() => throw new NotSupportedException();
            public object Deserialize(string serialized) => throw new NotSupportedException();
            public bool IsEqual(IBaseEntity compare) => throw new NotSupportedException();
            public bool IsValid() => throw new NotSupportedException();
            public string Serialize() => throw new NotSupportedException();
        }

        private static IPridanexArchiveEntity Entry() => new ArchiveEntry();

        private static ArchiveListViewModel List(Archives archives, IRegionManager regionManager = null)
        {
            return new ArchiveListViewModel(archives, regionManager, null, null, null, null, null, null, null, null);
        }

        // ---------- the screen through its module ----------

        [Fact]
        public void Module_EntryPoint_ShowsTheListQueriedFromTheArchive_WithItsSidePanel()
        {
            var archives = new Archives { Entries = { Entry(), Entry() } };
            var container = new UnityContainer();
            var regions = new RegionManager();
            foreach (var name in new[] { "MainRegion", "ArchiveMainRegion", "ArchiveAdditionalRegion" })
                regions.Regions.Add(new SingleActiveRegion { Name = name });
            container.RegisterInstance<IRegionManager>(regions);
            container.RegisterInstance<IPridanexArchiveManager>(archives);
            container.RegisterInstance(new AdministrationUITests.Fake<IEventAggregator>().Object);
            container.RegisterInstance(new AdministrationUITests.Fake<IPridanexSettingManager>().Object);
            container.RegisterInstance(new AdministrationUITests.Fake<ISolderManager>().Object);
            container.RegisterInstance(new AdministrationUITests.Fake<ILocalizationService>().Object);
            container.RegisterInstance(new AdministrationUITests.Fake<IPridanexSystemBoardControlManager>().Object);
            container.RegisterInstance(new AdministrationUITests.Fake<IDialogService>().Object);
            container.RegisterInstance(new AdministrationUITests.Fake<IPridanexProfileManager>().Object);
            var entryPoints = new EntryPoints(container, regions);

            new ArchiveModule(container, entryPoints).Initialize();
            var entry = entryPoints.Items.Single();
            Assert.Equal("MainRegion", entry.RegionName);
            Assert.True(entryPoints.Show(entry).Result);

            var listView = regions.Regions["ArchiveMainRegion"].ActiveViews.Single();
            Assert.Equal("ArchiveListView", listView.GetType().Name);
            var list = (ArchiveListViewModel)EntryPoints.DataContext(listView);
            Assert.Equal(archives.Entries, list.ArchiveEntities);
            Assert.Equal(list.DateToFutureOrToday, archives.Spans.Single().Item2);
            var panel = (ArchiveListAdditionalViewModel)EntryPoints.DataContext(regions.Regions["ArchiveAdditionalRegion"].ActiveViews.Single());
            Assert.Same(list, panel.ListViewModel);
        }

        [Fact]
        public void AdditionalRegion_OtherParameterType_FailsTheNavigationAndLeavesThePanelEmpty()
        {
            var region = new SingleActiveRegion { Name = "ArchiveAdditionalRegion" };
            var panel = new ArchiveListAdditionalViewModel();
            region.Add(new ArchiveListAdditionalView { DataContext = panel });
            NavigationResult result = null;

            region.RequestNavigate(new Uri("ArchiveListAdditionalView", UriKind.Relative), r => result = r,
                new NavigationParameters { { "viewModel", "not a list" } });

            Assert.IsType<InvalidCastException>(result.Error);
            Assert.Null(panel.ListViewModel);
        }

        // ---------- list: date range rules ----------

        [Fact]
        public void DateRange_RejectedValuesKeepTheRangeAndQueryNothing()
        {
            var archives = new Archives();
            var list = List(archives);
            var from = list.DateFromPast;
            var to = list.DateToFutureOrToday;

            list.DateFromPast = to.AddMinutes(1);            // start after the end
            list.DateToFutureOrToday = DateTime.Today.AddDays(1); // day after today
            list.DateToFutureOrToday = from.AddDays(-1);     // day before the start day

            Assert.Equal(from, list.DateFromPast);
            Assert.Equal(to, list.DateToFutureOrToday);
            Assert.Equal(0, archives.Queries);
        }

        [Fact]
        public void DateRange_AnEarlierStart_QueriesTheArchiveUpToTenHoursAfterTheEnd()
        {
            var archives = new Archives();
            var list = List(archives);
            archives.Entries.Add(Entry());
            var from = list.DateFromPast.AddDays(-7);

            list.DateFromPast = from;

            Assert.Equal(Tuple.Create(from, list.DateToFutureOrToday.AddHours(10)), archives.Spans.Single());
            Assert.Equal(archives.Entries, list.ArchiveEntities);
            Assert.Same(list.ArchiveEntities, list.SortedArchive.SourceCollection);
        }

        [Fact]
        public void ShowChart_WithoutSelection_CannotExecuteAndIgnoresNull()
        {
            var list = List(new Archives());

            list.SelectedArchiveEntry = null;

            Assert.Null(list.SelectedArchiveEntry);
            Assert.False(list.ShowChartCommand.CanExecute());
        }

        /// <summary>Coming back to the list reloads the same window its count covers: up to 23:59 of the end day.</summary>
        [Fact]
        public void NavigatedTo_ReloadsUpToTheEndOfTheDay_WhichTheCountCovers()
        {
            var archives = new Archives();
            var list = List(archives, new RegionManager());

            list.OnNavigatedTo(null);

            Assert.Equal(list.DateToFutureOrToday.Date.AddHours(23).AddMinutes(59), archives.Spans.Single().Item2);
        }
    }
}
