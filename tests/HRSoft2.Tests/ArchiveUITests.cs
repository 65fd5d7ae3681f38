using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Regions;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Modules.Archive.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The archive UI view models (part 028) where they run without WPF types: the side panel reached
    /// through the stand-in region manager with a plain-object view, and the list's date range rules.
    /// (ArchiveViewModel and ArchiveGraphViewModel build WPF views in their constructors, the list's
    /// accepted dates, OnNavigatedTo and search filter use CollectionViewSource, and an archive entry
    /// carries a profile entity with a WPF BitmapSource: they don't load under Mono. So the chart, its
    /// CSV export, the chart side panel and the selection-dependent flags are not run here.)
    /// The list view model holds fields of the part's WPF view types, so where PresentationFramework
    /// cannot be loaded an empty UserControl of that name is made at run time (no view is ever built);
    /// on .NET Framework the real one loads.
    /// </summary>
    public class ArchiveUITests
    {
        private static Assembly _presentationFramework;

        static ArchiveUITests()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                if (!args.Name.StartsWith("PresentationFramework,")) return null;
                if (_presentationFramework == null)
                {
                    var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                    assembly.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.Controls.UserControl", TypeAttributes.Public).CreateType();
                    _presentationFramework = assembly;
                }
                return _presentationFramework;
            };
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
            public Task<IEnumerable<IPridanexArchiveEntity>> GetArchiveByTimeSpanAsync(DateTime from, DateTime to)
            {
                Queries++;
                return Task.FromResult(Enumerable.Empty<IPridanexArchiveEntity>());
            }
            public Task<int> GetCountAsync(DateTime from, DateTime to) { Queries++; return Task.FromResult(0); }
            public Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesAsync() => throw new NotSupportedException();
            public Task InsertAsync(IPridanexProfileEntity profile, Guid userId, string serializedObject) => throw new NotSupportedException();
            public Task RemoveAsync(Guid id) => throw new NotSupportedException();
        }

        private static ArchiveListViewModel List(Archives archives, IRegionManager regionManager = null)
        {
            return new ArchiveListViewModel(archives, regionManager, null, null, null, null, null, null, null, null);
        }

        // ---------- side panel through region navigation ----------

        [Fact]
        public void AdditionalRegion_HandsTheListViewModelToTheSidePanel()
        {
            var regionManager = new RegionManager();
            regionManager.Regions.Add(new SingleActiveRegion { Name = "ArchiveAdditionalRegion" });
            var panel = new ArchiveListAdditionalViewModel();
            var list = List(new Archives(), regionManager);

            // As ArchiveListViewModel.OnNavigatedTo navigates, with a plain-object view.
            regionManager.SafeRequestNavigate("ArchiveAdditionalRegion", "ArchiveListAdditionalView",
                () => new ArchiveListAdditionalView { DataContext = panel },
                new NavigationParameters { { "viewModel", list } });

            Assert.Same(list, panel.ListViewModel);
            Assert.Single(regionManager.Regions["ArchiveAdditionalRegion"].ActiveViews);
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
        public void ShowChart_WithoutSelection_CannotExecuteAndIgnoresNull()
        {
            var list = List(new Archives());

            list.SelectedArchiveEntry = null;

            Assert.Null(list.SelectedArchiveEntry);
            Assert.False(list.ShowChartCommand.CanExecute());
        }
    }
}
