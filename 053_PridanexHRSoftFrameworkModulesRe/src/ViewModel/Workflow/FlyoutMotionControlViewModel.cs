/*
 * Turns the flyout's button presses into calls on a motion control manager. Press commands start a
 * move; release commands and the stop command call StopAllMotorsAsync. Each move handler tries a
 * one-slot semaphore without waiting, so a press that arrives while another move is running is
 * dropped, not queued. Release and stop handlers skip the semaphore and can run while a move holds
 * it. Whether a command can run comes from the flags on the manager's MotionControlState, and
 * changes to Connected or IsReferenced make every command re-query that on the UI dispatcher.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using log4net;
using Microsoft.Practices.Prism.Commands;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow
{
    /// <summary>
    /// Motion flyout: homing, heating-head and pipette jogging, move to contact and stop all. Every
    /// command except homing and stop needs a connected, initialized and referenced machine.
    /// </summary>
    internal class FlyoutMotionControlViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Supplies every move and stop operation, and the MotionControlState whose flags gate all
        /// the commands.
        /// </summary>
        private readonly IPridanexMotionControlManager _motionControlManager;

        private readonly IEventAggregator _eventAggregator;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _flag;


        /// <summary>Backing field for <see cref="HeatingHeadDownMouseDownCommand" />.</summary>
        private ICommand _heatingHeadDownMouseDownCommand;

        /// <summary>Backing field for <see cref="HeatingHeadDownMouseUpCommand" />.</summary>
        private ICommand _heatingHeadDownMouseUpCommand;

        /// <summary>Backing field for <see cref="HeatingHeadUpMouseDownCommand" />.</summary>
        private ICommand _heatingHeadUpMouseDownCommand;

        /// <summary>Backing field for <see cref="HeatingHeadUpMouseUpCommand" />.</summary>
        private ICommand _heatingHeadUpMouseUpCommand;

        /// <summary>Backing field for <see cref="MoveToContact" />.</summary>
        private ICommand _moveToContact;

        /// <summary>Backing field for <see cref="PipetteDownMouseDownCommand" />.</summary>
        private ICommand _pipetteDownMouseDownCommand;

        /// <summary>Backing field for <see cref="PipetteDownMouseUpCommand" />.</summary>
        private ICommand _pipetteDownMouseUpCommand;

        /// <summary>Backing field for <see cref="PipetteUpMouseDownCommand" />.</summary>
        private ICommand _pipetteUpMouseDownCommand;

        /// <summary>Backing field for <see cref="PipetteUpMouseUpCommand" />.</summary>
        private ICommand _pipetteUpMouseUpCommand;

        /// <summary>Backing field for <see cref="StopMotorCommand" />.</summary>
        private ICommand _stopMotorCommand;

        /// <summary>
        /// One slot shared by all move handlers, taken with a zero timeout. The first press drops
        /// the count from 1 to 0. A second press during that move gets false at once and does
        /// nothing, and the finally block restores the count to 1.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>Backing field for <see cref="IsEnabled" />.</summary>
        private bool _isEnabled;

        /// <summary>Backing field for <see cref="ReferenceMotorsCommand" />.</summary>
        private ICommand _referenceMotorsCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// Both dependencies must be non-null: the constructor dereferences the aggregator and the
        /// manager's state at once.
        /// </summary>
        public FlyoutMotionControlViewModel(IPridanexMotionControlManager motionControlManager, IEventAggregator eventAggregator)
        {
            _motionControlManager = motionControlManager;
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            // Keeps the manager's state holding a reference to this instance through the handler
            // until it is detached.
            _motionControlManager.MotionControlState.PropertyChanged += MotionControlStateOnPropertyChanged;
        }

        /// <summary>
        /// Detaches the state handler attached in the constructor when the finalizer runs.
        /// </summary>
        ~FlyoutMotionControlViewModel()
        {
            _motionControlManager.MotionControlState.PropertyChanged -= MotionControlStateOnPropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Written as a side effect of every CanExecute evaluation, so a binding to it shows the
        /// result of the latest re-query, not a value refreshed on its own.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public ICommand HeatingHeadDownMouseDownCommand
        {
            get
            {
                // Each command is built lazily on first read and then cached.
                // MotionControlStateOnPropertyChanged depends on this, because its casts to
                // DelegateCommand hold only for the instances these getters create.
                return _heatingHeadDownMouseDownCommand ??
                       (_heatingHeadDownMouseDownCommand = DelegateCommand.FromAsyncHandler(ExecuteHeatingHeadDownMouseDownAsync,
                           CanExecute));
            }
        }

        public ICommand HeatingHeadDownMouseUpCommand
        {
            get
            {
                return _heatingHeadDownMouseUpCommand ??
                       (_heatingHeadDownMouseUpCommand = DelegateCommand.FromAsyncHandler(ExecuteHeatingHeadDownMouseUpAsync,
                           CanExecute));
            }
        }

        public ICommand HeatingHeadUpMouseDownCommand
        {
            get
            {
                return _heatingHeadUpMouseDownCommand ??
                       (_heatingHeadUpMouseDownCommand = DelegateCommand.FromAsyncHandler(ExecuteHeatingHeadUpMouseDownAsync,
                           CanExecute));
            }
        }

        public ICommand HeatingHeadUpMouseUpCommand
        {
            get
            {
                return _heatingHeadUpMouseUpCommand ??
                       (_heatingHeadUpMouseUpCommand = DelegateCommand.FromAsyncHandler(ExecuteHeatingHeadUpMouseUpAsync, CanExecute));
            }
        }

        public ICommand MoveToContact
        {
            get { return _moveToContact ?? (_moveToContact = DelegateCommand.FromAsyncHandler(ExecuteMoveToContactAsync, CanExecute)); }
        }

        public ICommand PipetteDownMouseDownCommand
        {
            get
            {
                return _pipetteDownMouseDownCommand ??
                       (_pipetteDownMouseDownCommand = DelegateCommand.FromAsyncHandler(ExecutePipetteDownMouseDownAsync, CanExecute));
            }
        }

        public ICommand PipetteDownMouseUpCommand
        {
            get
            {
                return _pipetteDownMouseUpCommand ??
                       (_pipetteDownMouseUpCommand = DelegateCommand.FromAsyncHandler(ExecutePipetteDownMouseUpAsync, CanExecute));
            }
        }

        public ICommand PipetteUpMouseDownCommand
        {
            get
            {
                return _pipetteUpMouseDownCommand ??
                       (_pipetteUpMouseDownCommand = DelegateCommand.FromAsyncHandler(ExecutePipetteUpMouseDownAsync, CanExecute));
            }
        }

        public ICommand PipetteUpMouseUpCommand
        {
            get
            {
                return _pipetteUpMouseUpCommand ??
                       (_pipetteUpMouseUpCommand = DelegateCommand.FromAsyncHandler(ExecutePipetteUpMouseUpAsync, CanExecute));
            }
        }

        /// <summary>
        /// Stop only needs a connected and initialized machine, so it is also available while the
        /// motors are being referenced.
        /// </summary>
        public ICommand StopMotorCommand
        {
            // Unlike CanExecute, this leaves out IsReferenced, so with Connected true, initialized
            // true and IsReferenced false, stop is enabled and every jog command is disabled.
            get { return _stopMotorCommand ?? (_stopMotorCommand = DelegateCommand.FromAsyncHandler(ExecuteStopMotorAsync, () => _motionControlManager.MotionControlState.Connected && _motionControlManager.MotionControlState.IsMotionControlInitialized)); }
        }


        /// <summary>
        /// Gated by CanExecuteReferenceMotorsAsync, the opposite of CanExecute on IsReferenced, so
        /// homing and jogging are never enabled together.
        /// </summary>
        public ICommand ReferenceMotorsCommand
        {
            get
            {
                return _referenceMotorsCommand ?? (_referenceMotorsCommand = DelegateCommand.FromAsyncHandler(ExecuteReferenceMotorsAsync,
                    CanExecuteReferenceMotorsAsync));
            }
        }

        #endregion Properties

        #region ViewCommands

        private bool CanExecuteReferenceMotorsAsync()
        {
            // Example: Connected true, initialized true and IsReferenced false gives true. Once
            // the manager reports IsReferenced true, the next re-query disables homing.
            return !_motionControlManager.MotionControlState.IsReferenced && _motionControlManager.MotionControlState.Connected && _motionControlManager.MotionControlState.IsMotionControlInitialized;
        }

        /// <summary>
        /// Uses the same semaphore as the jog handlers, so homing cannot start while a jog move
        /// holds it, and no jog can start during homing.
        /// </summary>
        private async Task ExecuteReferenceMotorsAsync()
        {
            // WaitAsync(0) returns at once. A false result means another move holds the slot, and
            // the method ends without touching the manager.
            var semaphoreAquired = await _semaphore.WaitAsync(0).ConfigureAwait(false);
            if (semaphoreAquired)
            {
                try
                {
                    await _motionControlManager.ReferenceMotorsAsync().ConfigureAwait(true);
                }
                finally
                {
                    // Release gets its own try so that a SemaphoreFullException is logged as a
                    // warning instead of leaving the finally block and replacing the exception
                    // from the awaited move.
                    try
                    {
                        _semaphore.Release();
                    }
                    catch (SemaphoreFullException ex)
                    {
                        if (Logger.IsWarnEnabled)
                        {
                            Logger.Warn("SemaphoreFullException occurs in ExecuteReferenceMotorsAsync of FlyoutMotionControlViewModel.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared can-execute for all jog, contact and release commands. All three flags must be
        /// true, and the result is also pushed into IsEnabled through SetProperty.
        /// </summary>
        private bool CanExecute()
        {
            IsEnabled = _motionControlManager.MotionControlState.Connected && _motionControlManager.MotionControlState.IsReferenced && _motionControlManager.MotionControlState.IsMotionControlInitialized;
            return IsEnabled;
        }

        /// <summary>
        /// Press handler for the heating-head down button. It holds the semaphore for as long as
        /// the manager's move task runs.
        /// </summary>
        private async Task ExecuteHeatingHeadDownMouseDownAsync()
        {
            var semaphoreAquired = await _semaphore.WaitAsync(0).ConfigureAwait(false);
            if (semaphoreAquired)
            {
                try
                {
                    // Pressing down sends the head to the lowest distance (30 mm), and the up button sends it to the park
                    // position.
                    await _motionControlManager.MoveHeatingHeadToPositionAsync(PridanexHeaterHeadPositionType.Distance30mm).ConfigureAwait(true);
                }
                finally
                {
                    try
                    {
                        _semaphore.Release();
                    }
                    catch (SemaphoreFullException ex)
                    {
                        if (Logger.IsWarnEnabled)
                        {
                            Logger.Warn("SemaphoreFullException occurs in ExecuteHeatingHeadDownMouseDownAsync of FlyoutMotionControlViewModel.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Release handler. It takes no semaphore, so it can reach StopAllMotorsAsync while the
        /// press handler is still awaiting its move.
        /// </summary>
        private async Task ExecuteHeatingHeadDownMouseUpAsync()
        {
            await _motionControlManager.StopAllMotorsAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Press handler for the heating-head up button. Like the down press, it returns without
        /// action if another move holds the semaphore.
        /// </summary>
        private async Task ExecuteHeatingHeadUpMouseDownAsync()
        {
            var semaphoreAquired = await _semaphore.WaitAsync(0).ConfigureAwait(false);
            if (semaphoreAquired)
            {
                try
                {
                    await _motionControlManager.MoveHeatingHeadToParkPositionAsync().ConfigureAwait(false);
                }
                finally
                {
                    try
                    {
                        _semaphore.Release();
                    }
                    catch (SemaphoreFullException ex)
                    {
                        if (Logger.IsWarnEnabled)
                        {
                            Logger.Warn("SemaphoreFullException occurs in ExecuteHeatingHeadUpMouseDownAsync of FlyoutMotionControlViewModel.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Release of the up button stops all motors, not just the heating head.
        /// </summary>
        private async Task ExecuteHeatingHeadUpMouseUpAsync()
        {
            await _motionControlManager.StopAllMotorsAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Single-click contact move. There is no matching release command, so it runs until the
        /// manager's task finishes or stop is pressed.
        /// </summary>
        private async Task ExecuteMoveToContactAsync()
        {
            var semaphoreAquired = await _semaphore.WaitAsync(0).ConfigureAwait(false);
            if (semaphoreAquired)
            {
                try
                {
                    await _motionControlManager.ManualModeMovePipetteToContactAsync().ConfigureAwait(false);
                }
                finally
                {
                    try
                    {
                        _semaphore.Release();
                    }
                    catch (SemaphoreFullException ex)
                    {
                        if (Logger.IsWarnEnabled)
                        {
                            Logger.Warn("SemaphoreFullException occurs in ExecuteMoveToContactAsync of FlyoutMotionControlViewModel.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Press handler for pipette down. It passes a fixed target value to the manager's
        /// manual-mode position move.
        /// </summary>
        private async Task ExecutePipetteDownMouseDownAsync()
        {
            var semaphoreAquired = await _semaphore.WaitAsync(0).ConfigureAwait(false);
            if (semaphoreAquired)
            {
                try
                {
                    await _motionControlManager.ManualModeMovePipetteToPositionAsync(59).ConfigureAwait(false);
                }
                finally
                {
                    try
                    {
                        _semaphore.Release();
                    }
                    catch (SemaphoreFullException ex)
                    {
                        if (Logger.IsWarnEnabled)
                        {
                            Logger.Warn("SemaphoreFullException occurs in ExecutePipetteDownMouseDownAsync of FlyoutMotionControlViewModel.", ex);
                        }
                    }   
                }
            }
        }

        /// <summary>
        /// Release handler for pipette down. Like the other release handlers, it is not guarded by
        /// the semaphore.
        /// </summary>
        private async Task ExecutePipetteDownMouseUpAsync()
        {
            // Waits 20 ms before requesting the stop, so the stop call comes at least that long
            // after the release fires.
            await Task.Delay(20).ConfigureAwait(false);
            await _motionControlManager.StopAllMotorsAsync().ConfigureAwait(false);

        }

        /// <summary>
        /// Press handler for pipette up. Unlike pipette down, it calls the motor-step variant of
        /// the move with a fixed step count.
        /// </summary>
        private async Task ExecutePipetteUpMouseDownAsync()
        {
            var semaphoreAquired = await _semaphore.WaitAsync(0).ConfigureAwait(false);
            if (semaphoreAquired)
            {
                try
                {
                    await _motionControlManager.MovePipetteToPositionByMotorStepsAsync(1000).ConfigureAwait(false);
                }
                finally
                {
                    try
                    {
                        _semaphore.Release();
                    }
                    catch (SemaphoreFullException ex)
                    {
                        if (Logger.IsWarnEnabled)
                        {
                            Logger.Warn("SemaphoreFullException occurs in ExecutePipetteUpMouseDownAsync of FlyoutMotionControlViewModel.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Release handler for pipette up. It stops every motor, the same as the other release
        /// handlers.
        /// </summary>
        private async Task ExecutePipetteUpMouseUpAsync()
        {
            await _motionControlManager.StopAllMotorsAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Backs StopMotorCommand. It has no semaphore, so it runs even while homing or a jog move
        /// holds the slot.
        /// </summary>
        private async Task ExecuteStopMotorAsync()
        {
            await _motionControlManager.StopAllMotorsAsync().ConfigureAwait(false);
        }

        #endregion

        #region Events

        /// <summary>
        /// Runs on whatever thread the manager's state raises PropertyChanged. The work is
        /// therefore marshalled onto the application dispatcher.
        /// </summary>
        private void MotionControlStateOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only these two property names trigger a re-query. Changes to
            // IsMotionControlInitialized alone leave the command states as they were until one of
            // these fires.
            if (propertyChangedEventArgs.PropertyName == "Connected" || propertyChangedEventArgs.PropertyName == "IsReferenced")
            {
                try
                {
                    // Invoke runs synchronously on the UI thread and blocks the raising thread
                    // until all eleven commands have raised CanExecuteChanged. If there is no
                    // current Application or dispatcher, the null-conditionals skip the call. A
                    // TaskCanceledException from the dispatcher is swallowed, so it does not reach
                    // the code raising PropertyChanged.
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        ((DelegateCommand)HeatingHeadDownMouseDownCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)HeatingHeadDownMouseUpCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)HeatingHeadUpMouseDownCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)HeatingHeadUpMouseUpCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)MoveToContact)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)PipetteDownMouseDownCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)PipetteDownMouseUpCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)PipetteUpMouseUpCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)StopMotorCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)PipetteUpMouseDownCommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)ReferenceMotorsCommand)?.RaiseCanExecuteChanged();
                    });
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        #endregion



    }
}
