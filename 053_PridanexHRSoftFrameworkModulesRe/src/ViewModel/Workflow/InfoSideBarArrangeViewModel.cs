/*
 * Builds and maintains the manual-mode sidebar of toggle buttons and flyouts for the system board,
 * motion control and image capture. CreateSidebarItems fills InfoSidebarItems from the current
 * board state and localized texts, and runs again whenever a language-change event arrives. The
 * command handlers only send requests to the managers. An item's IsActive or enabled state changes
 * later, when the managers' state objects raise PropertyChanged and the two handlers turn that
 * into item updates and CanExecute re-queries, going through the UI dispatcher where needed. The
 * builder and those handlers share the item fields, so the handlers always update the newest
 * items.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Rework.Model.InfoSideBar;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.InfoSideBar;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;

#endregion

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow
{
    /// <summary>
    /// Implements IEventHandler so that, once the constructor subscribes this instance, the event
    /// aggregator can deliver language changes to HandleEvent.
    /// </summary>
    public class InfoSideBarArrangeViewModel : BindableBase, IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        #region Constants

        /// <summary>
        /// Used as both the Key and the StringValue of the general data record whose presence marks
        /// standby as on; StandbyCommandAsync looks the record up, then deletes or creates it.
        /// </summary>
        private const string STANDBYDATAKEY = "StandbyKey";

        #endregion

        #region Private

        private readonly IEventAggregator _eventAggregator;
        private readonly ICalnoMexControlManager _imageProcessingControlManager;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexGeneralDataManager _generalDataManager;
        private readonly IPridanexMotionControlManager _motionControlManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;

        /// <summary>
        /// CreateSidebarItems overwrites each item field; the state handlers read these fields, so
        /// after a rebuild they update the new items, not the ones first shown.
        /// </summary>
        private CommandInfoSidebarItem _captureImageSidebarItem;
        private object _content;
        private CommandInfoSidebarItem _coolingSidebarItem;
        private CommandInfoSidebarItem _fumeExtractionSidebarItem;
        private FlyoutInfoSidebarItem _heatingHeadMotorActionsFlyoutItem;
        private ObservableCollection<IInfoSidebarItem> _infoSideBarItems;
        private CommandInfoSidebarItem _laserSidebarItem;
        private bool _manualModeOpen;
        private FlyoutInfoSidebarItem _pipetteMotorActionsFlyoutItem;
        private CommandInfoSidebarItem _smokeExtractionSidebarItem;
        private bool _systemBoardCommandsCanExecute;
        private CommandInfoSidebarItem _vacuumSidebarItem;
        private CommandInfoSidebarItem _standbySidebarItem;
        private FlyoutInfoSidebarItem _visionBoxLightFlyoutItem;
        /// <summary>
        /// Resolves the declaring type by reflection, giving one static logger named after this
        /// class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Construction

        public InfoSideBarArrangeViewModel(IPridanexSystemBoardControlManager systemBoardControlManager,
            IPridanexMotionControlManager motionControlManager, ICalnoMexControlManager imageProcessingControlManager, IEventAggregator eventAggregator,
            ILocalizationService localizationService, IPridanexGeneralDataManager generalDataManager)
        {
            _systemBoardControlManager = systemBoardControlManager;
            _motionControlManager = motionControlManager;
            _imageProcessingControlManager = imageProcessingControlManager;
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;
            _generalDataManager = generalDataManager;

            // Ensure subscription on events
            _eventAggregator.Subscribe(this);

            // Subscribe for change on boards and systems
            _systemBoardControlManager.SystemBoardState.PropertyChanged += SystemBoardStateChangedEventHandler;
            // Both handlers are detached only in the finalizer below.
            _motionControlManager.MotionControlState.PropertyChanged += MotionControlStateChandeEventHandler;

            // Create button collection
            CreateSidebarItems();

            // Starts with the manual mode items visible; the setter raises PropertyChanged through
            // SetProperty.
            ManualModeOpen = true;
        }

        /// <summary>
        /// Detaches both PropertyChanged handlers when the garbage collector finalizes the
        /// instance, logging first if debug output is on.
        /// </summary>
        ~InfoSideBarArrangeViewModel()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Finalizing InfoSideBarArrangeViewModel......");
            _systemBoardControlManager.SystemBoardState.PropertyChanged -= SystemBoardStateChangedEventHandler;
            _motionControlManager.MotionControlState.PropertyChanged -= MotionControlStateChandeEventHandler;
        }

        #endregion

        #region Public

        /// <summary>
        /// Holds an arbitrary bindable object; SetProperty raises PropertyChanged only when the new
        /// value differs from the stored one.
        /// </summary>
        public object Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        /// <summary>
        ///     Gets or sets the list of buttons that can appear in the manual mode screen.
        /// </summary>
        public ObservableCollection<IInfoSidebarItem> InfoSidebarItems
        {
            get => _infoSideBarItems;
            set => SetProperty(ref _infoSideBarItems, value);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the control manual
        ///     mode items shall be visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the control manual mode items shall be visible;
        ///     otherwise, <c>false</c>.
        /// </value>
        public bool ManualModeOpen
        {
            get => _manualModeOpen;
            set => SetProperty(ref _manualModeOpen, value);
        }

        /// <summary>
        ///     Gets or sets the status of the state of the VCI
        /// </summary>
        public bool SystemBoardCommandsCanExecute
        {
            get => _systemBoardCommandsCanExecute;
            set => SetProperty(ref _systemBoardCommandsCanExecute, value);
        }

        #endregion


        #region IEventHandler<PridanexApplicationLanguageChangedEvent> - implementation

        /// <inheritdoc />
        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event) => CreateSidebarItems();

        #endregion

        #region Private

        /// <summary>
        /// Smoke extraction needs both a connected system board and a connected extraction unit;
        /// SystemBoardStateChangedEventHandler re-queries this when either Connected or
        /// IsSmokeExtractionConnected changes.
        /// </summary>
        private bool CanExecuteSmokeExtractionCommand() 
            => _systemBoardControlManager.SystemBoardState.Connected                    
                    && _systemBoardControlManager.SystemBoardState.IsSmokeExtractionConnected;              

        /// <summary>
        /// Shared CanExecute for the laser, standby, vacuum and cooling commands: true exactly
        /// while the system board reports Connected.
        /// </summary>
        private bool CanExecuteSystemBoardCommands() => _systemBoardControlManager.SystemBoardState.Connected;

        /// <summary>
        /// Enables image capture only while the vision box is in ActivePosition; board connection
        /// is not checked here.
        /// </summary>
        private bool CanExecuteCaptureImageCommand()
        {            
            if (_systemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.ActivePosition)
                return true;
            return false;                                
        }       

        /// <summary>
        /// Clears the capture button's active flag before starting the capture and returns the
        /// manager's task without awaiting it, so the command completes when that task does.
        /// </summary>
        private Task CaptureImageCommandAsync()
        {
            _captureImageSidebarItem.IsActive = false;
            return _imageProcessingControlManager.CaptureImageAsync();
        }

        private async Task CoolingCommandAsync()
        {
            // Toggles by requesting the opposite of the cooler state read now; the button's
            // IsActive changes only when the board later raises IsCoolerActive.
            await _systemBoardControlManager.SetCoolerAsync(!_systemBoardControlManager.SystemBoardState.IsCoolerActive).ConfigureAwait(false);          
        }

        /// <summary>
        /// Runs again on every language change. It replaces the whole collection and its items, so
        /// bindings to old items or the old collection stop updating. The flyout view models hold
        /// no texts and stay subscribed to the long-lived states, so the first ones are kept.
        /// </summary>
        private void CreateSidebarItems()
        {
            // Assigning through the property raises PropertyChanged, so views rebind to the new
            // collection; the Adds below go through the backing field, which now holds this same
            // collection.
            InfoSidebarItems = new ObservableCollection<IInfoSidebarItem>();
            _laserSidebarItem = new CommandInfoSidebarItem
            {
                Command = DelegateCommand.FromAsyncHandler(LaserCommandAsync, CanExecuteSystemBoardCommands),
                Icon = Application.Current.TryFindResource(@"LaserActiveIcon"),
                IsActive = _systemBoardControlManager.SystemBoardState.IsLaserActive,
                ToolTip = _localizationService.GetStringByKey(@"LaserToolTipKey"),
                ToolTipDescription = _localizationService.GetStringByKey(@"LaserToolTipDescriptionKey")
            };

            _standbySidebarItem = new CommandInfoSidebarItem
            {
                Command = DelegateCommand.FromAsyncHandler(StandbyCommandAsync, CanExecuteSystemBoardCommands),
                Icon = Application.Current.TryFindResource(@"TemperatureIcon"),
                IsActive = _systemBoardControlManager.SystemBoardState.IsStandbyActive,
                ToolTip = _localizationService.GetStringByKey(@"StandbyToolTipKey"),
                ToolTipDescription = _localizationService.GetStringByKey(@"StandbyToolTipDescriptionKey")
            };

            _vacuumSidebarItem = new CommandInfoSidebarItem
            {
                Command = DelegateCommand.FromAsyncHandler(VacuumCommandAsync, CanExecuteSystemBoardCommands),
                Icon = Application.Current.TryFindResource(@"VacuumIcon"),
                IsActive = _systemBoardControlManager.SystemBoardState.IsVacuumActive,
                ToolTip = _localizationService.GetStringByKey(@"VacuumToolTipKey"),
                ToolTipDescription = _localizationService.GetStringByKey(@"VacuumToolTipDescriptionKey")
            };

            _coolingSidebarItem = new CommandInfoSidebarItem
            {
                Command = DelegateCommand.FromAsyncHandler(CoolingCommandAsync, CanExecuteSystemBoardCommands),
                Icon = Application.Current.TryFindResource(@"CoolerActiveIcon"),
                IsActive = _systemBoardControlManager.SystemBoardState.IsCoolerActive,
                ToolTip = _localizationService.GetStringByKey(@"CoolerToolTipKey"),
                ToolTipDescription = _localizationService.GetStringByKey(@"CoolerToolTipDescriptionKey")
            };

            // Capture has no lasting on state, so IsActive starts false instead of mirroring a
            // board flag.
            _captureImageSidebarItem = new CommandInfoSidebarItem
            {
                Command = DelegateCommand.FromAsyncHandler(CaptureImageCommandAsync, CanExecuteCaptureImageCommand),
                Icon = Application.Current.TryFindResource(@"ImageIcon"),
                IsActive = false,
                ToolTip = _localizationService.GetStringByKey(@"TakeImageToolTipKey"),
                ToolTipDescription = _localizationService.GetStringByKey(@"TakeImageToolTipDescriptionKey")
            };

            _smokeExtractionSidebarItem = new CommandInfoSidebarItem
            {
                Command = DelegateCommand.FromAsyncHandler(SmokeExtractionCommandAsync,
                    CanExecuteSmokeExtractionCommand),
                Icon = Application.Current.TryFindResource(@"FumeActiveIcon"),
                IsActive = _systemBoardControlManager.SystemBoardState.IsSmokeExtractionActive,
                ToolTip = _localizationService.GetStringByKey(@"SmokeExtractionToolTipKey"),
                ToolTipDescription = _localizationService.GetStringByKey(@"SmokeExtractionToolTipDescriptionKey")
            };

            // Created first but added last, so it becomes the bottom entry; its IsEnabled follows
            // the motion controller, not the system board.
            _heatingHeadMotorActionsFlyoutItem = new FlyoutInfoSidebarItem
            {
                IsEnabled = _motionControlManager.MotionControlState.Connected,
                FlyoutContent = _heatingHeadMotorActionsFlyoutItem?.FlyoutContent ?? new FlyoutHeatingHeadPositionsViewModel(_motionControlManager),
                Icon = Application.Current.TryFindResource(@"HeatingHeadMovementIcon"),
                ToolTip = _localizationService.GetStringByKey(@"HeatingHeadMovementToolTipKey"),
                ToolTipDescription = _localizationService.GetStringByKey(@"HeatingHeadToolTipDescriptionKey")
            };

            // Enabled from the system board's Connected flag; the Connected branch of
            // SystemBoardStateChangedEventHandler keeps it in step afterwards.
            _visionBoxLightFlyoutItem = new FlyoutInfoSidebarItem
            {
                IsEnabled = _systemBoardControlManager.SystemBoardState.Connected,
                FlyoutContent = _visionBoxLightFlyoutItem?.FlyoutContent ?? new FlyoutVisionBoxViewModel(_systemBoardControlManager),
                Icon = Application.Current.TryFindResource(@"VisionBoxIcon"),
                ToolTip = _localizationService.GetStringByKey(@"VisionBoxLightingToolTipKey"),
                ToolTipDescription = _localizationService.GetStringByKey(@"VisionBoxLightingToolTipDescriptionKey")
            };

            _pipetteMotorActionsFlyoutItem = new FlyoutInfoSidebarItem
            {
                IsEnabled = _motionControlManager.MotionControlState.Connected,
                FlyoutContent = _pipetteMotorActionsFlyoutItem?.FlyoutContent ?? new FlyoutMotionControlViewModel(_motionControlManager, _eventAggregator),
                Icon = Application.Current.TryFindResource(@"PipetteIcon"),
                ToolTip = _localizationService.GetStringByKey(@"MotorMovementToolTipKey"),
                ToolTipDescription = _localizationService.GetStringByKey(@"MotorMovementToolTipDescriptionKey")
            };        
                        
            // Display order is the Add order: laser, vacuum, cooling, capture, smoke extraction,
            // vision box, pipette, heating head.
            _infoSideBarItems.Add(_laserSidebarItem);            
            _infoSideBarItems.Add(_vacuumSidebarItem);
            _infoSideBarItems.Add(_coolingSidebarItem);
            _infoSideBarItems.Add(_captureImageSidebarItem);
            _infoSideBarItems.Add(_smokeExtractionSidebarItem);
            _infoSideBarItems.Add(_visionBoxLightFlyoutItem);
            _infoSideBarItems.Add(_pipetteMotorActionsFlyoutItem);
            _infoSideBarItems.Add(_heatingHeadMotorActionsFlyoutItem);

            if (Logger.IsDebugEnabled)
                Logger.Debug("All the info side bar items (manual mode functional components) are initialized.");
        }

        private async Task StandbyCommandAsync()
        {
            // The stored record decides the direction, not the board's IsStandbyActive flag: a
            // record present means standby is on and gets switched off, no record means it gets
            // switched on.
            var generalDataEntity = _generalDataManager.GetGeneralData(STANDBYDATAKEY);
            if (generalDataEntity != null)
            {
                // Removes the marker first, then publishes StandbyChangedEvent with null on a
                // background thread, then asks the board to leave standby.
                _generalDataManager.DeleteGeneralData(generalDataEntity.ID);
                _eventAggregator.Publish(new StandbyChangedEvent(null), PublicationThread.BackgroundThread);
                await _systemBoardControlManager.SetStandbyAsync(false).ConfigureAwait(false);
            }
            else
            {
                // Persists a new marker record before publishing true and asking the board to
                // enter standby, so the next press finds the record and turns standby off.
                generalDataEntity = _generalDataManager.CreateGeneralData();
                generalDataEntity.StringValue = STANDBYDATAKEY;
                generalDataEntity.Key = STANDBYDATAKEY;
                _generalDataManager.Save(generalDataEntity);

                _eventAggregator.Publish(new StandbyChangedEvent(true), PublicationThread.BackgroundThread);
                await _systemBoardControlManager.SetStandbyAsync(true).ConfigureAwait(false);
            }           
        }

        private async Task LaserCommandAsync()
        {
            // Same toggle pattern as cooling: requests the opposite of IsLaserActive, and the
            // button follows only when the board reports the change.
            await  _systemBoardControlManager.SetLaserAsync(!_systemBoardControlManager.SystemBoardState.IsLaserActive).ConfigureAwait(false);           
        }

        private void MotionControlStateChandeEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Connected changes matter here. Both motion flyouts are enabled or disabled
            // together on the UI thread through Dispatcher.Invoke, which blocks this handler until
            // the update is done. With no application or dispatcher, the null-conditional calls do
            // nothing. A TaskCanceledException from Invoke is swallowed.
            if (e.PropertyName == @"Connected")
                try
                {
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        _heatingHeadMotorActionsFlyoutItem.IsEnabled = _motionControlManager.MotionControlState.Connected;
                        _pipetteMotorActionsFlyoutItem.IsEnabled = _motionControlManager.MotionControlState.Connected;
                    });
                }
                catch (TaskCanceledException)
                {
                }
        }

        private async Task SmokeExtractionCommandAsync()
        {
            // Toggles fume extraction to the opposite of IsSmokeExtractionActive; the button
            // follows when the board raises that property.
            await _systemBoardControlManager.ActivateFumeExtractionAsync(!_systemBoardControlManager.SystemBoardState.IsSmokeExtractionActive).ConfigureAwait(false);
        }

        private void SystemBoardStateChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any vision box position change makes the capture command re-query
            // CanExecuteCaptureImageCommand; for example, moving out of ActivePosition disables
            // the capture button.
            if (e.PropertyName == @"VisionBoxPosition")
            {
                if (_systemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.ActivePosition)
                    ((DelegateCommand) _captureImageSidebarItem.Command).RaiseCanExecuteChanged();
                else
                    ((DelegateCommand) _captureImageSidebarItem.Command).RaiseCanExecuteChanged();
            }

            // These IsActive updates run on whatever thread raised the event, without the
            // dispatcher, unlike the branches further down.
            if (e.PropertyName == @"IsLaserActive")
                _laserSidebarItem.IsActive = _systemBoardControlManager.SystemBoardState.IsLaserActive;

            if (e.PropertyName == @"IsVacuumActive")
                _vacuumSidebarItem.IsActive = _systemBoardControlManager.SystemBoardState.IsVacuumActive;           
            
            if (e.PropertyName == @"IsCoolerActive")
                _coolingSidebarItem.IsActive = _systemBoardControlManager.SystemBoardState.IsCoolerActive;

            // Refreshes IsActive on either smoke property, so a change in connection also re-syncs
            // the button with IsSmokeExtractionActive.
            if (e.PropertyName == @"IsSmokeExtractionActive" ||
                e.PropertyName == @"IsSmokeExtractionConnected")
                _smokeExtractionSidebarItem.IsActive = _systemBoardControlManager.SystemBoardState.IsSmokeExtractionActive;

            // A change in the extraction unit's connection changes
            // CanExecuteSmokeExtractionCommand, so the command is re-queried on the UI thread; a
            // cancelled Invoke is logged as a warning instead of propagating.
            if (e.PropertyName == @"IsSmokeExtractionConnected")
            {
                try
                {
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        ((DelegateCommand)_smokeExtractionSidebarItem.Command).RaiseCanExecuteChanged();
                    });
                }
                catch (TaskCanceledException ex)
                {
                    if (Logger.IsWarnEnabled)
                        Logger.Warn("TaskCanceledException occurs in SystemBoardStateChangedEventHandler of infoSidebararrageviewmodel.", ex);
                }
            }

            // A board connection change re-evaluates the vision box flyout's IsEnabled and the
            // CanExecute of laser, vacuum, cooling, smoke extraction and capture, all in one
            // dispatcher call.
            if (e.PropertyName == @"Connected")
            {
                try
                {
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        _visionBoxLightFlyoutItem.IsEnabled = _systemBoardControlManager.SystemBoardState.Connected;
                        ((DelegateCommand)_laserSidebarItem.Command).RaiseCanExecuteChanged();
                        ((DelegateCommand)_vacuumSidebarItem.Command).RaiseCanExecuteChanged();
                        ((DelegateCommand)_coolingSidebarItem.Command).RaiseCanExecuteChanged();
                        ((DelegateCommand)_smokeExtractionSidebarItem.Command).RaiseCanExecuteChanged();
                        ((DelegateCommand)_captureImageSidebarItem.Command).RaiseCanExecuteChanged();
                    });
                }
                catch (TaskCanceledException ex)
                {
                    if (Logger.IsWarnEnabled)
                        Logger.Warn("TaskCanceledException occurs in SystemBoardStateChangedEventHandler of infoSidebararrageviewmodel.", ex);
                }
            }
        }       

        private async Task VacuumCommandAsync()
        {
            // Reads the current state and asks for the opposite; for example, vacuum on gives
            // setVacuum false.
            bool setVacuum = !_systemBoardControlManager.SystemBoardState.IsVacuumActive;
            // The vacuum request starts here but is not awaited yet, so it runs alongside the
            // valve sequence below.
            var setVacuumRequest = _systemBoardControlManager.SetVacuumAsync(setVacuum).ConfigureAwait(false);
            // Only when switching off: the valve is set true, held for 2000 ms, then set false,
            // while the vacuum-off request may still be running.
            if (!setVacuum)
            {
                await _systemBoardControlManager.SetValveAsync(true).ConfigureAwait(false);
                await Task.Delay(2000).ConfigureAwait(false);
                await _systemBoardControlManager.SetValveAsync(false).ConfigureAwait(false);                
            }
            // Awaited last, so the command finishes only after both the valve pulse and the vacuum
            // request; an exception from the vacuum request surfaces here.
            await setVacuumRequest;
        }

        #endregion
    }
}
