/*
 * Holds the ArchiveListViewModel handed over in the viewModel navigation parameter and raises
 * change notification when it is replaced. Because IsNavigationTarget always returns true, Prism
 * reuses an existing instance for navigation to it, and leaving does nothing.
 */
using Microsoft.Practices.Prism.Regions;
using Pridanex.HRSoft.Framework.Common.Common;
using Pridanex.HRSoft.Framework.Common.Common.Base;

namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.ViewModel
{
    public class ArchiveListAdditionalViewModel : BaseViewModel, INavigationAware
    {
        private ArchiveListViewModel _listViewModel;

        public ArchiveListViewModel ListViewModel
        {
            get
            {
                return _listViewModel;
            }    
            set
            {
                SetProperty(ref _listViewModel, value);
            }
        }


        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The cast assumes the parameter holds an ArchiveListViewModel.
            ListViewModel= (ArchiveListViewModel)navigationContext.Parameters["viewModel"];
        }
    }
}
