// Stand-in for Prism 5's region creation from XAML (RegionManager.RegionName, the ContentControl and ItemsControl region adapters).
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
    /// it is added to the region manager of the service locator when the element is loaded, or at
    /// once for the shell's elements, and taken out again when the element is unloaded.
    /// </summary>
    internal static class RegionNameAttachment
    {
        private static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly DependencyProperty RegionProperty = DependencyProperty.RegisterAttached(
            "Region", typeof(IRegion), typeof(RegionNameAttachment), new PropertyMetadata(null));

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
            if (d is FrameworkElement element)
            {
                element.Loaded -= OnLoaded;
                element.Loaded += OnLoaded;
                element.Unloaded -= OnUnloaded;
                element.Unloaded += OnUnloaded;
                if (element.IsLoaded)
                {
                    Register(element);
                }
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            Register((DependencyObject)sender);
        }

        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var element = (DependencyObject)sender;
            var region = (IRegion)element.GetValue(RegionProperty);
            var regions = ServiceLocator.Current.GetInstance<IRegionManager>().Regions;
            if (region != null && regions.ContainsRegionWithName(region.Name) && regions[region.Name] == region)
            {
                regions.Remove(region.Name);
            }
        }

        private static void Register(DependencyObject element)
        {
            var region = (IRegion)element.GetValue(RegionProperty) ?? CreateRegion(element);
            var regions = ServiceLocator.Current.GetInstance<IRegionManager>().Regions;
            if (!regions.ContainsRegionWithName(region.Name))
            {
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
