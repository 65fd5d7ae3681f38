// Stand-in for Prism 5's region creation from XAML (RegionManager.RegionName, the ContentControl and ItemsControl region adapters).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Kept apart from <see cref="RegionManager"/> so that regions work without WPF. An element that
    /// names a region gets one (a ContentControl shows the active view, an ItemsControl all views);
    /// it is added to the region manager of the service locator at once for the shell's elements,
    /// else at the next region lookup while the element is in a window's logical tree, and taken
    /// out again at a lookup when it no longer is.
    /// </summary>
    internal static class RegionNameAttachment
    {
        private static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly DependencyProperty RegionProperty = DependencyProperty.RegisterAttached(
            "Region", typeof(IRegion), typeof(RegionNameAttachment), new PropertyMetadata(null));

        private static readonly HashSet<DependencyObject> Elements = new HashSet<DependencyObject>();

        internal static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        internal static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        /// <summary>Registers the regions named in the shell's logical tree (the bootstrapper calls this after CreateShell).</summary>
        internal static void RegisterRegions(DependencyObject root)
        {
            if (GetRegionName(root) != null)
            {
                Register(root);
            }

            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                RegisterRegions(child);
            }
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            lock (Elements)
            {
                Elements.Add(d);
            }

            RegionManager.UpdatingRegions -= OnUpdatingRegions;
            RegionManager.UpdatingRegions += OnUpdatingRegions;
        }

        /// <summary>Before a region lookup: takes out the regions of elements that left the window's tree, then adds those of elements in it.</summary>
        private static void OnUpdatingRegions(object sender, EventArgs e)
        {
            List<DependencyObject> elements;
            lock (Elements)
            {
                elements = Elements.Where(element => element.CheckAccess()).OrderBy(IsHosted).ToList();
            }

            var regions = ServiceLocator.Current.GetInstance<IRegionManager>().Regions;
            foreach (var element in elements)
            {
                var region = (IRegion)element.GetValue(RegionProperty);
                if (IsHosted(element))
                {
                    Register(element);
                }
                else if (region != null && regions.Contains(region))
                {
                    regions.Remove(region.Name);
                }
            }
        }

        private static bool IsHosted(DependencyObject element)
        {
            var parent = LogicalTreeHelper.GetParent(element);
            return parent == null ? element is Window : IsHosted(parent);
        }

        private static void Register(DependencyObject element)
        {
            var region = (IRegion)element.GetValue(RegionProperty) ?? CreateRegion(element);
            var regions = ServiceLocator.Current.GetInstance<IRegionManager>().Regions;
            if (!regions.Contains(region))
            {
                // Another region of the same name is refused (Add throws), as in Prism.
                regions.Add(region);
            }
        }

        private static IRegion CreateRegion(DependencyObject element)
        {
            Region region;
            if (element is ContentControl contentControl)
            {
                region = new SingleActiveRegion { Name = GetRegionName(element) };
                region.ActiveViews.CollectionChanged += (s, e) => contentControl.Content = region.ActiveViews.FirstOrDefault();
                region.Views.CollectionChanged += (s, e) =>
                {
                    if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                    {
                        region.Activate(e.NewItems[0]);
                    }
                };
            }
            else
            {
                region = new Region { Name = GetRegionName(element) };
                if (element is ItemsControl itemsControl)
                {
                    itemsControl.ItemsSource = region.Views;
                }
            }

            element.SetValue(RegionProperty, region);
            return region;
        }
    }
}
