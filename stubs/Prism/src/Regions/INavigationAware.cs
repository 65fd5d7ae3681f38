// Stand-in for Prism 5's Microsoft.Practices.Prism.Regions.INavigationAware and IConfirmNavigationRequest.
using System;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A view or view model that takes part in region navigation.
    /// </summary>
    public interface INavigationAware
    {
        /// <summary>Whether this existing view may be reused for the navigation request.</summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>
    /// An active view or view model that may veto navigating away from it.
    /// </summary>
    public interface IConfirmNavigationRequest : INavigationAware
    {
        /// <summary>Calls <paramref name="continuationCallback"/> with true to let the navigation go on, false to stop it.</summary>
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }
}
