/*
 * Exercises the UI data layer's region helpers, localization service and toolbar service with
 * small in-memory doubles. Region tests build a RegionManager holding one named region and use
 * plain objects as views. Localization tests write real .resources files to a temporary folder and
 * read them through a file-based ResourceManager. Toolbar tests build the service from a Unity
 * container that may or may not hold a role manager, whose permissions come from a string set.
 * Each test builds its own fixtures, so the only shared state is the thread's UI culture, which
 * the localization test restores in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The UI data layer's parts that run without WPF types: the Prism helpers (plain-object views in
    /// the stand-in region manager), the localization service and the toolbar service's rules.
    /// (DialogService, LoadingService, ModuleNavigationService, ResourceService and ToolbarItem need
    /// WPF windows, views, CollectionViewSource or Application: they don't load under Mono.)
    /// </summary>
    public class UIDataTests
    {
        // ---------- helpers ----------

        private class OverlayView : INavigationAware
        {
            /// <summary>
            /// Holds the parameters of the last navigation so a test can read back what
            /// SafeRequestNavigate handed over.
            /// </summary>
            public NavigationParameters Parameters;
            /// <summary>
            /// Returning true tells Prism that an existing instance of this view may handle a
            /// navigation request for it.
            /// </summary>
            public bool IsNavigationTarget(NavigationContext navigationContext) => true;
            public void OnNavigatedTo(NavigationContext navigationContext) => Parameters = navigationContext.Parameters;
            public void OnNavigatedFrom(NavigationContext navigationContext) { }
        }

        /// <summary>
        /// Does not implement INavigationAware; it only gives RemoveByName a second view of a
        /// different type, which must survive the removal.
        /// </summary>
        private class OtherView
        {
        }

        /// <summary>
        /// Builds a manager with exactly one region, named OverlayRegion unless another name is
        /// given; the tests use MainRegion as the name that does not exist.
        /// </summary>
        private static RegionManager Regions(string name = "OverlayRegion")
        {
            var manager = new RegionManager();
            manager.Regions.Add(new Region { Name = name });
            return manager;
        }

        /// <summary>
        /// HasPermission reads only the Allowed set, and every other member throws
        /// NotSupportedException, so a test fails loudly if the toolbar service calls anything
        /// else.
        /// </summary>
        private class RoleManager : IPridanexRoleManager
        {
            public HashSet<string> Allowed = new HashSet<string>();
#pragma warning disable 67
            public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 67
            public IPridanexRoleEntity CreateRole(string roleName) => throw new NotSupportedException();
            public Task<IReadOnlyList<IPridanexRoleEntity>> GetAllRolesAsync() => throw new NotSupportedException();
            public Task<IPridanexRoleEntity> GetRoleAsync(Guid id) => throw new NotSupportedException();
            public Task<IPridanexRoleEntity> GetRoleAsync(string roleName) => throw new NotSupportedException();
            /// <summary>
            /// HashSet's default comparer is ordinal, so the match is exact and case-sensitive.
            /// </summary>
            public bool HasPermission(string permissionName) => Allowed.Contains(permissionName);
        }

        /// <summary>
        /// Toolbar entry reduced to a name and a required permission: Title mirrors Name, and
        /// Command and Icon are null, so the service's name and permission rules are checked on
        /// their own.
        /// </summary>
        private class Item : IToolbarItem
        {
            public Item(string name, string permission)
            {
                Name = name;
                Permission = permission;
            }

            public bool Active { get; set; }
            public ICommand Command => null;
            public object Icon => null;
            public string Name { get; }
            public string Permission { get; }
            public string Title => Name;
            public void HandleEvent(PridanexApplicationLanguageChangedEvent @event) { }
        }

        /// <summary>
        /// Passing null leaves the container with no IPridanexRoleManager registration; the
        /// rejection test uses this to see how the service behaves when none can be resolved.
        /// </summary>
        private static ToolbarService Toolbar(RoleManager roles)
        {
            var container = new UnityContainer();
            if (roles != null)
            {
                container.RegisterInstance<IPridanexRoleManager>(roles);
            }

            return new ToolbarService(container);
        }

        /// <summary>Writes Texts.resources (neutral) and Texts.de.resources into a new folder.</summary>
        private static ResourceManager Texts(string name, Dictionary<string, string> neutral, Dictionary<string, string> german)
        {
            // A new folder named with a GUID for each call keeps resource files from different
            // tests and runs apart.
            var folder = Path.Combine(Path.GetTempPath(), "uidata-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The empty suffix writes the neutral set (name.resources) and ".de" writes the German
            // set (name.de.resources), the naming a file-based ResourceManager uses for culture
            // fallback.
            foreach (var (suffix, texts) in new[] { ("", neutral), (".de", german) })
            {
                // Disposing the writer completes the file before the ResourceManager reads it.
                using (var writer = new ResourceWriter(Path.Combine(folder, name + suffix + ".resources")))
                {
                    foreach (var pair in texts)
                    {
                        writer.AddResource(pair.Key, pair.Value);
                    }
                }
            }

            // Passing null for the ResourceSet type makes the manager read the files with the
            // default ResourceSet.
            return ResourceManager.CreateFileBasedResourceManager(name, folder, null);
        }

        // ---------- PrismHelpers ----------

        [Fact]
        public void SafeRequestNavigate_RegistersTheViewOnceAndActivatesIt()
        {
            var manager = Regions();
            var made = new List<OverlayView>();
            Func<object> create = () => { var v = new OverlayView(); made.Add(v); return v; };

            // Navigating twice to the same view name is the duplicate case: afterwards the region
            // must hold one view, and that view must be the active one.
            manager.SafeRequestNavigate("OverlayRegion", nameof(OverlayView), create);
            manager.SafeRequestNavigate("OverlayRegion", nameof(OverlayView), create);

            var region = manager.Regions["OverlayRegion"];
            Assert.Single(region.Views);
            Assert.Same(region.Views.Single(), region.ActiveViews.Single());
        }

        [Fact]
        public void SafeRequestNavigate_HandsTheParametersToTheView_AndSkipsAMissingRegion()
        {
            var manager = Regions();
            var parameters = new NavigationParameters();
            parameters.Add("Message", "busy");

            // The parameters reach the view through OnNavigatedTo, which stores them in
            // OverlayView.Parameters.
            manager.SafeRequestNavigate("OverlayRegion", nameof(OverlayView), () => new OverlayView(), parameters);
            var view = (OverlayView)manager.Regions["OverlayRegion"].ActiveViews.Single();
            Assert.Equal("busy", view.Parameters["Message"]);

            var called = false;
            // This manager has no MainRegion; the test expects the call to return without running
            // the factory instead of throwing.
            manager.SafeRequestNavigate("MainRegion", nameof(OverlayView), () => { called = true; return new OverlayView(); });
            Assert.False(called);
        }

        [Fact]
        public void RemoveByName_RemovesOnlyTheNamedView_AndIgnoresMissingRegionsAndViews()
        {
            var manager = Regions();
            var region = manager.Regions["OverlayRegion"];
            // Views are added straight to the region, bypassing navigation, so that only removal
            // is under test.
            region.Add(new OverlayView());
            region.Add(new OtherView());

            // The first call removes OverlayView; the repeated call finds no such view and the
            // MainRegion call names a missing region, and both must pass silently.
            manager.RemoveByName("OverlayRegion", nameof(OverlayView));
            manager.RemoveByName("OverlayRegion", nameof(OverlayView));
            manager.RemoveByName("MainRegion", nameof(OtherView));

            Assert.IsType<OtherView>(region.Views.Single());
        }

        // ---------- LocalizationService ----------

        [Fact]
        public void LocalizationService_LooksUpTheRegisteredManagersInTheCurrentUiCulture()
        {
            var service = new LocalizationService();
            // Module is registered before Shell and both define YesButton; the expected values
            // ("Ja" in German, "Yes" in the invariant culture) show Module's entry winning over
            // Shell's.
            service.RegisterLocalizationManager(Texts("Module",
                new Dictionary<string, string> { ["YesButton"] = "Yes" },
                new Dictionary<string, string> { ["YesButton"] = "Ja" }));
            service.RegisterLocalizationManager(Texts("Shell",
                new Dictionary<string, string> { ["YesButton"] = "OK", ["CancelButton"] = "Cancel" },
                new Dictionary<string, string> { ["CancelButton"] = "Abbrechen" }));

            // CurrentUICulture is state of the whole thread that later tests on it may depend on,
            // so it is saved here and restored in finally.
            var previous = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // No de-DE file exists, so lookup falls back from de-DE to the de set and then to
                // the neutral set; CancelButton exists only in Shell, so Shell answers for it.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("Ja", service.GetStringByKey("YesButton"));
                Assert.Equal("Abbrechen", service.GetStringByKey("CancelButton"));

                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                Assert.Equal("Yes", service.GetStringByKey("YesButton"));
                Assert.Equal("Cancel", service.GetStringByKey("CancelButton"));
                // A key found in no registered manager comes back as the key itself.
                Assert.Equal("UnknownKey", service.GetStringByKey("UnknownKey"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }

        // ---------- ToolbarService ----------

        [Fact]
        public void ToolbarService_AddsOnlyPermittedItemsOncePerName()
        {
            var roles = new RoleManager();
            roles.Allowed.Add("ManualModeToolbar");
            var toolbar = Toolbar(roles);

            // All three non-null items return true, yet only the first ends up in ToolbarItems:
            // the second repeats the name "Manual", and the third lacks a granted permission. Only
            // the null item yields false.
            Assert.True(toolbar.AddItem(new Item("Manual", "ManualModeToolbar")));
            Assert.True(toolbar.AddItem(new Item("Manual", "ProfileManagement")));
            Assert.True(toolbar.AddItem(new Item("Profiles", "ProfileManagement")));
            Assert.False(toolbar.AddItem(null));

            // The single remaining item still carries ManualModeToolbar, so the later item with
            // the same name did not replace the first.
            var item = toolbar.ToolbarItems.Single();
            Assert.Equal("Manual", item.Name);
            Assert.Equal("ManualModeToolbar", item.Permission);
        }

        [Fact]
        public void ToolbarService_RejectsItemsWithoutRoleManager_AndEmptyLists()
        {
            var toolbar = Toolbar(null);

            // With no role manager in the container, the item is refused even though its
            // permission name is an ordinary one.
            Assert.False(toolbar.AddItem(new Item("Manual", "ManualModeToolbar")));
            // An empty list and a null list both return false and add nothing.
            Assert.False(toolbar.AddItems(new List<IToolbarItem>()));
            Assert.False(toolbar.AddItems(null));
            Assert.Empty(toolbar.ToolbarItems);
        }

        [Fact]
        public void ToolbarService_RemovesItemsByNameAndAll()
        {
            var roles = new RoleManager();
            // All three permissions are granted, so AddItems accepts every item and returns true.
            roles.Allowed.UnionWith(new[] { "A", "B", "C" });
            var toolbar = Toolbar(roles);
            Assert.True(toolbar.AddItems(new List<IToolbarItem> { new Item("a", "A"), new Item("b", "B"), new Item("c", "C") }));

            // Removing an absent name and a whitespace name leaves the list unchanged; the
            // remaining order a, c shows that removal keeps insertion order.
            toolbar.RemoveItem("b");
            toolbar.RemoveItem("missing");
            toolbar.RemoveItem(" ");
            Assert.Equal(new[] { "a", "c" }, toolbar.ToolbarItems.Select(i => i.Name));

            toolbar.RemoveAllItems();
            Assert.Empty(toolbar.ToolbarItems);
        }
    }
}
