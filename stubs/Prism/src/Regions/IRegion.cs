// Stand-in for Prism 5's region interfaces (Microsoft.Practices.Prism.Regions: IRegion, IViewsCollection, IRegionCollection).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>The views of a region; raises CollectionChanged when views come or go.</summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    /// <summary>
    /// A named place that holds views (any objects), some of them active, and navigates between them.
    /// </summary>
    public interface IRegion
    {
        string Name { get; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);

        /// <summary>Navigates to the view named by <paramref name="target"/> and reports the outcome to <paramref name="navigationCallback"/>.</summary>
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    /// <summary>The regions of a region manager, by name.</summary>
    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        bool Remove(string regionName);

        bool ContainsRegionWithName(string regionName);
    }
}
