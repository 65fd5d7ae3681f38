/*
 * Keeps the graph view model handed over by navigation so the side panel can bind to it; because
 * IsNavigationTarget accepts every request, one instance is reused and each navigation replaces
 * the graph view model.
 */
using Microsoft.Practices.Prism.Regions;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;

namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.ViewModel
{
    /// <summary>
    /// Side panel view model of the chart. It exposes the graph view model passed to it under "viewModel".
    /// </summary>
    public class ArchiveGraphAdditionalViewModel : BaseViewModel, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private ArchiveGraphViewModel _graphViewModel;

        public ArchiveGraphAdditionalViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public ArchiveGraphViewModel GraphViewModel
        {
            get
            {
                return _graphViewModel;
            }
            set
            {
                SetProperty(ref _graphViewModel, value);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Accepting every request makes Prism reuse an existing instance of this view instead
            // of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The cast throws if the "viewModel" parameter holds another type.
            GraphViewModel = (ArchiveGraphViewModel)navigationContext.Parameters["viewModel"];
        }
    }
}
