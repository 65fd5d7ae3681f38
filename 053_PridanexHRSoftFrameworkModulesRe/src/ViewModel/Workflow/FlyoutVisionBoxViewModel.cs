/*
 * Backs a vision-box panel with two toggle commands for a green and a red LED on the system board,
 * sent through IPridanexSystemBoardControlManager. Each command reads both current LED flags from
 * SystemBoardState, inverts its own flag and resends the pair, so pressing one leaves the other
 * unchanged. Both commands are enabled only while the board reports Connected. IsGreenLedOn and
 * IsRedLedOn are set only from the state's PropertyChanged events, and a Connected change makes
 * both commands re-query on the application dispatcher.
 */
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using log4net;
using Microsoft.Practices.Prism.Commands;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow
{
    internal class FlyoutVisionBoxViewModel : BaseViewModel
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;

        /// <summary>
        /// Backs IsGreenLedOn and is written only through the state change handler, never by the
        /// commands.
        /// </summary>
        private bool _isGreedLedOn;

        private bool _isRedLedOn;

        /// <summary>Backing field for <see cref="VisionBoxLedGreenCommand" />.</summary>
        private ICommand _visionBoxLedGreenCommand;

        /// <summary>Backing field for <see cref="VisionBoxLedRedCommand" />.</summary>
        private ICommand _visionBoxLedRedCommand;

        #endregion

        #region Constructor

        public FlyoutVisionBoxViewModel(IPridanexSystemBoardControlManager systemBoardControlManager)
        {
            _systemBoardControlManager = systemBoardControlManager;
            _systemBoardControlManager.SystemBoardState.PropertyChanged += SystemBoardStateOnPropertyChanged;
        }

        /// <summary>
        /// Logs at debug level and detaches the handler attached in the constructor.
        /// </summary>
        ~FlyoutVisionBoxViewModel()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Finalizing FlyoutVisionBoxViewModel......");
            }

            _systemBoardControlManager.SystemBoardState.PropertyChanged -= SystemBoardStateOnPropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Mirrors SystemBoardState.IsLedGreenActive as reported by the board, not the value a
        /// command requested; until the first IsLedGreenActive notification arrives, it stays
        /// false.
        /// </summary>
        public bool IsGreenLedOn
        {
            get { return _isGreedLedOn; }
            set { SetProperty(ref _isGreedLedOn, value); }
        }

        public bool IsRedLedOn
        {
            get { return _isRedLedOn; }
            set { SetProperty(ref _isRedLedOn, value); }
        }

        public ICommand VisionBoxLedGreenCommand
        {
            get
            {
                return _visionBoxLedGreenCommand ??
                       (_visionBoxLedGreenCommand = DelegateCommand.FromAsyncHandler(ExecuteLedGreenAsync, CanExecuteSystemBoardCommands));
            }
        }

        public ICommand VisionBoxLedRedCommand
        {
            get
            {
                return _visionBoxLedRedCommand ?? (_visionBoxLedRedCommand = DelegateCommand.FromAsyncHandler(ExecuteLedRedAsync, CanExecuteSystemBoardCommands));
            }
        }

        #endregion

        #region ViewCommands

        /// <summary>
        /// The same predicate serves both LED commands.
        /// </summary>
        private bool CanExecuteSystemBoardCommands()
        {
            return _systemBoardControlManager.SystemBoardState.Connected;
        }

        /// <summary>
        /// Example: with green off and red on, this sends (true, true, 100, 100). Both commands
        /// pass the two 100 arguments unchanged.
        /// </summary>
        private async Task ExecuteLedGreenAsync()
        {
            await
                _systemBoardControlManager.SetVisionBoxLedAsync(!_systemBoardControlManager.SystemBoardState.IsLedGreenActive,
                    _systemBoardControlManager.SystemBoardState.IsLedRedActive, 100, 100).ConfigureAwait(false);
        }

        private async Task ExecuteLedRedAsync()
        {
            await
                _systemBoardControlManager.SetVisionBoxLedAsync(_systemBoardControlManager.SystemBoardState.IsLedGreenActive,
                    !_systemBoardControlManager.SystemBoardState.IsLedRedActive, 100, 100).ConfigureAwait(false);
        }

        #endregion

        #region Events

        /// <summary>
        /// Property names are compared as plain strings. The LED properties are set on whatever
        /// thread raises the event, while only the command re-query is sent to the dispatcher.
        /// </summary>
        private void SystemBoardStateOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLedGreenActive")
            {
                IsGreenLedOn = _systemBoardControlManager.SystemBoardState.IsLedGreenActive;
            }
            if (e.PropertyName == "IsLedRedActive")
            {
                IsRedLedOn = _systemBoardControlManager.SystemBoardState.IsLedRedActive;
            }

            if (e.PropertyName == "Connected")
            {
                // Dispatcher.Invoke can throw TaskCanceledException when the dispatcher is
                // shutting down; here it is logged as a warning rather than rethrown.
                try
                {
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        ((DelegateCommand)VisionBoxLedRedCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)VisionBoxLedGreenCommand)?.RaiseCanExecuteChanged();
                    });
                }
                catch (TaskCanceledException ex)
                {
                   if (Logger.IsWarnEnabled)
                    {
                     Logger.Warn("TaskCanceledException occurs in SystemBoardStateOnPropertyChanged of FlyoutVisionBoxViewModel.", ex);
                    }
                }
            }
        }

        #endregion
    }
}
