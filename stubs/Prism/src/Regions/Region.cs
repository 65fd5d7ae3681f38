// Stand-in for Prism 5's Microsoft.Practices.Prism.Regions.Region, SingleActiveRegion and region navigation.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A region whose views are plain objects (WPF elements or view models); any number may be active.
    /// </summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();

        public string Name { get; set; }

        public IViewsCollection Views => _views;

        public IViewsCollection ActiveViews => _activeViews;

        public void Add(object view)
        {
            if (!_views.Contains(view))
            {
                _views.Add(view);
            }
        }

        public void Remove(object view)
        {
            _activeViews.Remove(view);
            _views.Remove(view);
        }

        public virtual void Activate(object view)
        {
            if (_views.Contains(view) && !_activeViews.Contains(view))
            {
                _activeViews.Add(view);
            }
        }

        public void Deactivate(object view)
        {
            _activeViews.Remove(view);
        }

        /// <summary>
        /// Asks the active views and their view models (IConfirmNavigationRequest) in turn; then calls
        /// OnNavigatedFrom on them, takes the view whose type name is the target (an existing one that
        /// agrees through IsNavigationTarget, else a new one resolved by that name through the service
        /// locator), activates it and calls its OnNavigatedTo, view first, then view model.
        /// </summary>
        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var context = new NavigationContext(target, navigationParameters);
            var reported = false;
            Action<NavigationResult> report = result =>
            {
                reported = true;
                navigationCallback(result);
            };

            try
            {
                ConfirmNavigation(ActiveViews.ToList(), 0, context, canNavigate =>
                {
                    if (!canNavigate)
                    {
                        report(new NavigationResult(context, false));
                        return;
                    }

                    Navigate(context);
                    report(new NavigationResult(context, true));
                });
            }
            catch (Exception ex) when (!reported)
            {
                report(new NavigationResult(context, ex));
            }
        }

        private static void ConfirmNavigation(IList<object> views, int index, NavigationContext context, Action<bool> done)
        {
            if (index == views.Count * 2)
            {
                done(true);
                return;
            }

            // Even steps ask a view, odd steps its view model.
            var view = views[index / 2];
            var confirm = (index % 2 == 0 ? view : DataContextOf(view)) as IConfirmNavigationRequest;
            if (confirm == null)
            {
                ConfirmNavigation(views, index + 1, context, done);
                return;
            }

            confirm.ConfirmNavigationRequest(context, canNavigate =>
            {
                if (canNavigate)
                {
                    ConfirmNavigation(views, index + 1, context, done);
                }
                else
                {
                    done(false);
                }
            });
        }

        private void Navigate(NavigationContext context)
        {
            foreach (var activeView in ActiveViews.ToList())
            {
                ForViewAndViewModel(activeView, navigationAware => navigationAware.OnNavigatedFrom(context));
            }

            var contract = context.Uri.OriginalString;
            var view = Views.Where(v => v.GetType().Name == contract || v.GetType().FullName == contract)
                            .FirstOrDefault(v => IsNavigationTarget(v, context));
            if (view == null)
            {
                view = ServiceLocator.Current.GetInstance(typeof(object), contract);
                if (view == null || view.GetType() == typeof(object))
                {
                    throw new InvalidOperationException($"No view is registered under the name '{contract}'.");
                }

                Add(view);
            }

            Activate(view);
            ForViewAndViewModel(view, navigationAware => navigationAware.OnNavigatedTo(context));
        }

        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            var viewAware = view as INavigationAware;
            var viewModelAware = DataContextOf(view) as INavigationAware;
            return (viewAware == null || viewAware.IsNavigationTarget(context))
                && (viewModelAware == null || viewModelAware.IsNavigationTarget(context));
        }

        private static void ForViewAndViewModel(object view, Action<INavigationAware> action)
        {
            if (view is INavigationAware viewAware)
            {
                action(viewAware);
            }

            if (DataContextOf(view) is INavigationAware viewModelAware)
            {
                action(viewModelAware);
            }
        }

        /// <summary>The view's DataContext (its view model) if it has one; read by name so that regions run without WPF.</summary>
        private static object DataContextOf(object view)
        {
            return view?.GetType().GetProperty("DataContext")?.GetValue(view);
        }

        private sealed class ViewsCollection : ObservableCollection<object>, IViewsCollection
        {
        }
    }

    /// <summary>
    /// A region with at most one active view (a ContentControl's): activating a view deactivates the others.
    /// </summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            foreach (var activeView in ActiveViews.Where(v => v != view).ToList())
            {
                Deactivate(activeView);
            }

            base.Activate(view);
        }
    }
}
