/*
 * Exposes heating-head motion to the UI as Prism async commands: seven fixed distances from 30 to
 * 60 mm, a park move, a stop and a motor reference run. Each command is created on first read,
 * cached, and forwards its action to the injected motion control manager. The constructor
 * subscribes to the manager's MotionControlState. When Connected, IsReferenced or
 * IsMotionControlInitialized changes, every command re-evaluates its enable predicate on the UI
 * thread. Referencing is offered only while the motors are not referenced, and the moves only once
 * they are, so the state enforces the order: connect and initialize, reference, then move.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using log4net;
using Microsoft.Practices.Prism.Commands;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow
{
    internal class FlyoutHeatingHeadPositionsViewModel
    {
        #region Member

        /// <summary>
        /// Logger named after the declaring type; only the finalizer writes to it.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Single source both of the motion calls and of the state flags that gate every command.
        /// </summary>
        private readonly IPridanexMotionControlManager _motionControlManager;

        /// <summary>
        /// Each command backing field stays null until its property is first read. The getter then
        /// builds and caches the command, so repeated reads return the same instance.
        /// </summary>
        private ICommand _distance30Mm;

        private ICommand _distance35Mm;

        private ICommand _distance40Mm;

        private ICommand _distance45Mm;

        private ICommand _distance50Mm;

        private ICommand _distance55Mm;

        private ICommand _distance60Mm;

        /// <summary>
        /// Backs DriveUpcommand, which moves the head to its park position.
        /// </summary>
        private ICommand _parkPostion;

        private ICommand _stopCommand;

        private ICommand _referenceMotorsCommand;

        #endregion

        #region Construction/Deconstruction

        public FlyoutHeatingHeadPositionsViewModel(IPridanexMotionControlManager motionControlManager)
        {
            _motionControlManager = motionControlManager;
            // Without this subscription, bound controls would keep whatever enable state the
            // commands reported when first queried.
            _motionControlManager.MotionControlState.PropertyChanged += MotionControlStateOnPropertyChanged;
        }
        ~FlyoutHeatingHeadPositionsViewModel()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Finalizing {nameof(FlyoutHeatingHeadPositionsViewModel)}......");
            }
            // Detaches the handler added in the constructor. The preceding debug line is written
            // only when debug logging is enabled.
            _motionControlManager.MotionControlState.PropertyChanged -= MotionControlStateOnPropertyChanged;
        }

        #endregion

        #region Command

        public ICommand Distance30Mm
        {
            get
            {
                if (_distance30Mm == null)
                {
                    _distance30Mm = DelegateCommand.FromAsyncHandler(ExecuteDistance30MmAsync, CanExecute);
                }
                return _distance30Mm;
            }
        }

        public ICommand Distance35Mm
        {
            get
            {
                if (_distance35Mm == null)
                {
                    _distance35Mm = DelegateCommand.FromAsyncHandler(ExecuteDistance35MmAsync, CanExecute);
                }
                return _distance35Mm;
            }
        }

        public ICommand Distance40Mm
        {
            get
            {
                if (_distance40Mm == null)
                {
                    _distance40Mm = DelegateCommand.FromAsyncHandler(ExecuteDistance40MmAsync, CanExecute);
                }
                return _distance40Mm;
            }
        }

        public ICommand Distance45Mm
        {
            get
            {
                if (_distance45Mm == null)
                {
                    _distance45Mm = DelegateCommand.FromAsyncHandler(ExecuteDistance45MmAsync, CanExecute);
                }
                return _distance45Mm;
            }
        }

        public ICommand Distance50Mm
        {
            get
            {
                if (_distance50Mm == null)
                {
                    _distance50Mm = DelegateCommand.FromAsyncHandler(ExecuteDistance50MmAsync, CanExecute);
                }
                return _distance50Mm;
            }
        }

        public ICommand Distance55Mm
        {
            get
            {
                if (_distance55Mm == null)
                {
                    _distance55Mm = DelegateCommand.FromAsyncHandler(ExecuteDistance55MmAsync, CanExecute);
                }
                return _distance55Mm;
            }
        }

        public ICommand Distance60Mm
        {
            get
            {
                if (_distance60Mm == null)
                {
                    _distance60Mm = DelegateCommand.FromAsyncHandler(ExecuteDistance60MmAsync, CanExecute);
                }
                return _distance60Mm;
            }
        }

        /// <summary>
        /// Returns the very same instance as Distance60Mm, so placement height and 60 mm share one
        /// command and one enable state.
        /// </summary>
        public ICommand DistancePlacementHeight => Distance60Mm;

        public ICommand DriveUpcommand
        {
            get
            {
                if (_parkPostion == null)
                {
                    // Uses the same predicate as the distance moves, so parking is also
                    // unavailable until the motors are referenced.
                    _parkPostion = DelegateCommand.FromAsyncHandler(ExecuteParkPositionAsync, CanExecute);
                }
                return _parkPostion;
            }
        }

        public ICommand StopCommamd
        {
            get
            {
                if (_stopCommand == null)
                {
                    // Requires Connected and IsMotionControlInitialized but not IsReferenced, so
                    // stop stays enabled while IsReferenced is false, unlike the moves.
                    _stopCommand = DelegateCommand.FromAsyncHandler(ExecuteStopAsync, () => _motionControlManager.MotionControlState.Connected && _motionControlManager.MotionControlState.IsMotionControlInitialized);
                }
                return _stopCommand;
            }
        }

        public ICommand ReferenceMotorsCommand
        {
            get
            {
                if (_referenceMotorsCommand == null)
                {
                    _referenceMotorsCommand = DelegateCommand.FromAsyncHandler(ExecuteReferenceMotorsAsync, CanExecuteReferenceMotorsAsync);
                }
                return _referenceMotorsCommand;
            }
        }

        private bool CanExecuteReferenceMotorsAsync()
        {
            // Example: Connected = true, IsReferenced = false, initialized = true gives true. Once
            // IsReferenced turns true the result is false, and the property change disables this
            // command.
            return _motionControlManager.MotionControlState.Connected && !_motionControlManager.MotionControlState.IsReferenced &&
                   _motionControlManager.MotionControlState.IsMotionControlInitialized;
        }

        private async Task ExecuteReferenceMotorsAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, while the other handlers use
            // false. Nothing follows the await in either case.
            await _motionControlManager.ReferenceMotorsAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// One predicate is shared by every fixed height and park, so all of them enable and
        /// disable together. Stop only needs a connected and initialized machine.
        /// </summary>
        private bool CanExecute()
        {
            // Example: Connected = true, IsReferenced = false gives false, disabling all seven
            // distances and park. Initialization is not checked here.
            return _motionControlManager.MotionControlState.Connected && _motionControlManager.MotionControlState.IsReferenced;
        }

        private async Task ExecuteDistance30MmAsync()
        {
            // Each distance handler differs only in the enum value it passes; 30 mm maps to
            // Distance30mm.
            await MoveHeatingHeadToPositonAsync(PridanexHeaterHeadPositionType.Distance30mm).ConfigureAwait(false);
        }

        private async Task ExecuteDistance35MmAsync()
        {
            await MoveHeatingHeadToPositonAsync(PridanexHeaterHeadPositionType.Distance35mm).ConfigureAwait(false);
        }

        private async Task ExecuteDistance40MmAsync()
        {
            await MoveHeatingHeadToPositonAsync(PridanexHeaterHeadPositionType.Distance40mm).ConfigureAwait(false);
        }

        private async Task ExecuteDistance45MmAsync()
        {
            await MoveHeatingHeadToPositonAsync(PridanexHeaterHeadPositionType.Distance45mm).ConfigureAwait(false);
        }

        private async Task ExecuteDistance50MmAsync()
        {
            await MoveHeatingHeadToPositonAsync(PridanexHeaterHeadPositionType.Distance50mm).ConfigureAwait(false);
        }

        private async Task ExecuteDistance55MmAsync()
        {
            await MoveHeatingHeadToPositonAsync(PridanexHeaterHeadPositionType.Distance55mm).ConfigureAwait(false);
        }

        private async Task ExecuteDistance60MmAsync()
        {
            await MoveHeatingHeadToPositonAsync(PridanexHeaterHeadPositionType.Distance60mm).ConfigureAwait(false);
        }

        private async Task ExecuteParkPositionAsync()
        {
            // Park calls the manager directly rather than going through
            // MoveHeatingHeadToPositonAsync.
            await _motionControlManager.MoveHeatingHeadToParkPositionAsync().ConfigureAwait(false);
        }

        private async Task ExecuteStopAsync()
        {
            // Stop goes straight to the manager's StopAllMotorsAsync without any position
            // argument.
            await _motionControlManager.StopAllMotorsAsync().ConfigureAwait(false);
        }

        #endregion

        #region Event Handler

        private void MotionControlStateOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the property names as literal strings and ignores every other property.
            // Renaming one of these state properties would silently stop command updates.
            if (e.PropertyName == "Connected" || e.PropertyName == "IsReferenced" || e.PropertyName == "IsMotionControlInitialized")
            { 
                try
                {
                    // Invoke runs synchronously on the UI thread, where RaiseCanExecuteChanged
                    // notifies bound controls. The null-conditionals skip the work when there is
                    // no Application or Dispatcher. Reading each property here also creates any
                    // command not yet built. DistancePlacementHeight is the Distance60Mm object,
                    // so that command is raised twice. A TaskCanceledException from Invoke is
                    // swallowed so it does not escape the event handler.
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        ((DelegateCommand)Distance30Mm)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)Distance35Mm)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)Distance40Mm)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)Distance45Mm)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)Distance50Mm)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)Distance55Mm)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)Distance60Mm)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)StopCommamd)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)DistancePlacementHeight)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)DriveUpcommand)?.RaiseCanExecuteChanged();
                        ((DelegateCommand)ReferenceMotorsCommand)?.RaiseCanExecuteChanged();
                    });
                }
                catch (TaskCanceledException) { }
            }
        }

        #endregion

        #region Method

        private async Task MoveHeatingHeadToPositonAsync(PridanexHeaterHeadPositionType position)
        {
            // Awaited so that the command's task completes only when the manager's secure move
            // completes. This lets async command handling observe the move's end.
            await _motionControlManager.MoveHeatingHeadSecureToPositionAsync(position).ConfigureAwait(false);
        }

        #endregion
    }
}
