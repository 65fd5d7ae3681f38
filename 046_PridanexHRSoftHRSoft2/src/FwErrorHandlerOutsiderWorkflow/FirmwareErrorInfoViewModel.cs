using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.HRSoft2.FwErrorHandlerOutsiderWorkflow
{
    /// <summary>
    /// Firmware error information of the shell: hands the error info manager (error count, highest
    /// severity) to the view.
    /// </summary>
    public class FirmwareErrorInfoViewModel
    {
        public FirmwareErrorInfoViewModel(IPridanexErrorInfoManager errorInfoManager, IDialogService dialogService,
            ILocalizationService localizationService, IEventAggregator eventAggregator)
        {
            ErrorInfoManager = errorInfoManager;
        }

        public IPridanexErrorInfoManager ErrorInfoManager { get; }
    }
}
