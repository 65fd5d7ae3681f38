/*
 * Base for content view-models shown in a standard window. A content sets CloseWindow, a
 * change-notifying flag, to request closing.
 */
using Pridanex.HRSoft.Framework.Common.Common.Base;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow
{
    public class StandardWindowViewModelBase : BaseViewModel
    {
        private bool _closeWindow;

        public bool CloseWindow
        {
            get { return _closeWindow; }
            set
            {
                SetProperty(ref _closeWindow, value); 
            }
        }
    }
}
