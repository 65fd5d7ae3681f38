using System.Collections.ObjectModel;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.HR550.UI.ViewModel.SystemStatus
{
    /// <summary>
    /// Shows the error logs the error info manager holds to show, newest first. The list is read
    /// again whenever the manager publishes UpdateErrorListEvent.
    /// </summary>
    public class ErrorLogsViewModel : BaseViewModel, IEventHandler<UpdateErrorListEvent>
    {
        private readonly IPridanexErrorInfoManager _errorInfoManager;
        private ObservableCollection<IPridanexErrorLogEntity> _errorLogs;

        public ErrorLogsViewModel(IEventAggregator eventAggregator,
                                  ILocalizationService localizationService,
                                  IPridanexErrorInfoManager errorInfoManager)
        {
            _errorInfoManager = errorInfoManager;
            eventAggregator.Subscribe(this);
            UpdateErrorLogs();
        }

        public ObservableCollection<IPridanexErrorLogEntity> ErrorLogs
        {
            get { return _errorLogs; }
            set { SetProperty(ref _errorLogs, value); }
        }

        public void HandleEvent(UpdateErrorListEvent @event)
        {
            UpdateErrorLogs();
        }

        /// <summary>
        /// The manager replaces its bag on every rebuild, so the list is copied from the current
        /// bag and handed to the view as a new collection.
        /// </summary>
        private void UpdateErrorLogs()
        {
            ErrorLogs = new ObservableCollection<IPridanexErrorLogEntity>(
                _errorInfoManager.ErrorsToShow.OrderByDescending(e => e.ErrorOccuredTime));
        }
    }
}
