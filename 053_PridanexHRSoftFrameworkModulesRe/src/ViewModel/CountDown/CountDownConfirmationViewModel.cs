/*
 * Drives a confirmation popup that counts down once per second after a gradient error. Confirming
 * stops the timer, closes the window and reports the error as active to the system board, so
 * heating goes on. Cancelling, or letting the count reach zero, stops the timer, closes the window
 * and publishes two events on a background thread: one that cancels the rework workflow and one
 * that carries an error hint. The two paths use different localized texts. The timer starts in the
 * constructor, so the countdown runs from construction, not from when the window is shown.
 */
namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.CountDown
{
    using Common.Common.Events;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Manager;
    using Common.Interfaces.Services;
    using log4net;
    using Microsoft.Practices.Prism.Commands;
    using Pridanex.HRSoft.Framework.UI.Data.Events;
    using Pridanex.HRSoft.Framework.UI.Localization;
    using Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow;
    using System;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using System.Windows.Threading;

    public class CountDownConfirmationViewModel : StandardWindowViewModelBase
    {
        /// <summary>
        /// Logger obj
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private int _countDownTime;
        private readonly ILocalizationService _localizationService;

        public CountDownConfirmationViewModel(IPridanexSystemBoardControlManager systemBoardControlManager, IEventAggregator eventAggregator, ILocalizationService localizationService)
        {
            _systemBoardControlManager = systemBoardControlManager;
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;

            //initial to 4, because the first result is 3
            CountDownTime = 4;

            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            // FromAsyncHandler wraps the async method so the command can start it.
            ConfirmCommand = DelegateCommand.FromAsyncHandler(ExecuteConfirmCommandAsync);

            // DispatcherTimer raises Tick on the dispatcher thread, so the handler can update the
            // bound CountDownTime directly.
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += TimerOnTick;

            _timer.Start();
        }

        #region Private Methods

        private async Task ExecuteConfirmCommandAsync()
        {
            // The timer is stopped first so that a tick arriving later cannot cancel the workflow
            // after the user has confirmed.
            _timer.Stop();
            CloseWindow = true;

            //send the status to system board 
            _systemBoardControlManager.SetGradientErrorActiveStatusAsync();

            if (Logger.IsDebugEnabled) Logger.Debug("Gradient error popup is shown and the user confirmed and heating process goes on further.");
        }

        private void ExecuteCancelCommand()
        {
            // Same stop-then-close order as confirm, so the countdown cannot publish a second
            // cancellation.
            _timer.Stop();
            CloseWindow = true;

            //cancel the whole rework workflow
            _eventAggregator.Publish(new CancelReworkWorkflowEvent(), PublicationThread.BackgroundThread);
            // The hint key differs from the timeout path, so the user can see whether the cancel
            // was manual or caused by the timer.
            _eventAggregator.Publish(new WorkflowProcessInformationEvent(_localizationService.GetStringByKey("GradientErrorOccuredCancelReworkHintText"), PridanexWorkFlowStepNotificationType.Error), PublicationThread.BackgroundThread);
            if (Logger.IsDebugEnabled) Logger.Debug("Gradient error popup is shown and the cancel command is executed so that the heating process will be stopped.");
        }

        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            // The decrement goes through the property setter, so each tick raises PropertyChanged
            // and the popup shows the new number.
            CountDownTime--;
            // The check uses <= rather than ==, so the cancel still runs even if the value has
            // already dropped below zero.
            if (CountDownTime <= 0)
            {
                _timer.Stop();
                CloseWindow = true;

                //cancel the whole rework workflow
                _eventAggregator.Publish(new CancelReworkWorkflowEvent(), PublicationThread.BackgroundThread);
                _eventAggregator.Publish(new WorkflowProcessInformationEvent(_localizationService.GetStringByKey("GradientErrorCounterCancelReworkHintText"), PridanexWorkFlowStepNotificationType.Error), PublicationThread.BackgroundThread);
            }
        }

        #endregion PrivateMethods

        public ICommand CancelCommand { get; set; }

        public DelegateCommand ConfirmCommand { get; set; }

        public int CountDownTime
        {
            get { return _countDownTime; }
            set { SetProperty(ref _countDownTime, value); }
        }

        public string Message { get; set; }

        public bool Result { get; private set; }
    }
}
