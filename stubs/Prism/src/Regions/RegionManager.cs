// Stand-in for Prism 5's Microsoft.Practices.Prism.Regions.IRegionManager and RegionManager (with the RegionName attached property).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Holds the regions by name and the views registered for them.
    /// </summary>
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>
        /// Registers a view factory for the region: the region gets its view now if it exists, and
        /// whenever a region of that name is added later.
        /// </summary>
        IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);

        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    public class RegionManager : IRegionManager
    {
        private readonly Dictionary<string, List<Func<object>>> _registeredViews = new Dictionary<string, List<Func<object>>>();
        private readonly ConditionalWeakTable<IRegion, object> _populatedRegions = new ConditionalWeakTable<IRegion, object>();

        public RegionManager()
        {
            Regions = new RegionCollection(this);
        }

        public IRegionCollection Regions { get; }

        /// <summary>Raised before each region lookup, so that regions named in XAML are added or taken out first.</summary>
        internal static event EventHandler UpdatingRegions;

        /// <summary>Names the region that the element hosts (set in XAML as RegionManager.RegionName).</summary>
        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            RegionNameAttachment.SetRegionName(regionTarget, regionName);
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return RegionNameAttachment.GetRegionName(regionTarget);
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            if (!_registeredViews.TryGetValue(regionName, out var factories))
            {
                factories = new List<Func<object>>();
                _registeredViews.Add(regionName, factories);
            }

            factories.Add(getContentDelegate);
            if (Regions.ContainsRegionWithName(regionName))
            {
                Regions[regionName].Add(getContentDelegate());
            }

            return this;
        }

        public void RequestNavigate(string regionName, string source)
        {
            RequestNavigate(regionName, source, result => { }, null);
        }

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
        {
            RequestNavigate(regionName, source, navigationCallback, null);
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            RequestNavigate(regionName, source, result => { }, navigationParameters);
        }

        private void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var target = new Uri(source, UriKind.RelativeOrAbsolute);
            if (Regions.ContainsRegionWithName(regionName))
            {
                Regions[regionName].RequestNavigate(target, navigationCallback, navigationParameters);
            }
            else
            {
                navigationCallback(new NavigationResult(new NavigationContext(target, navigationParameters), false));
            }
        }

        /// <summary>Fills a region with its registered views the first time it is added (a region taken out and added again keeps its views).</summary>
        private void OnRegionAdded(IRegion region)
        {
            if (_populatedRegions.TryGetValue(region, out _))
            {
                return;
            }

            _populatedRegions.Add(region, null);
            if (_registeredViews.TryGetValue(region.Name, out var factories))
            {
                foreach (var factory in factories)
                {
                    region.Add(factory());
                }
            }
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly RegionManager _owner;
            private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

            public RegionCollection(RegionManager owner)
            {
                _owner = owner;
            }

            public IRegion this[string regionName]
            {
                get
                {
                    UpdatingRegions?.Invoke(null, EventArgs.Empty);
                    if (!_regions.TryGetValue(regionName, out var region))
                    {
                        throw new KeyNotFoundException($"The region manager does not contain the {regionName} region.");
                    }

                    return region;
                }
            }

            /// <summary>Adds the region and fills it with the views registered for its name.</summary>
            public void Add(IRegion region)
            {
                if (_regions.ContainsKey(region.Name))
                {
                    throw new ArgumentException($"Region with name '{region.Name}' is already registered.");
                }

                _regions.Add(region.Name, region);
                _owner.OnRegionAdded(region);
            }

            public bool Remove(string regionName)
            {
                return _regions.Remove(regionName);
            }

            public bool ContainsRegionWithName(string regionName)
            {
                UpdatingRegions?.Invoke(null, EventArgs.Empty);
                return _regions.ContainsKey(regionName);
            }

            public IEnumerator<IRegion> GetEnumerator()
            {
                return _regions.Values.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
