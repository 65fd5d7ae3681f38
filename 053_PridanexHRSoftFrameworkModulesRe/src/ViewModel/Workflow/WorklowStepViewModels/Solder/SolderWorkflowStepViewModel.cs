/*
 * View model for the solder step of a rework workflow. Entering the step hooks change handlers
 * onto the active profile and each of its time zones, builds a temperature chart view model and
 * subscribes to the event aggregator. Each later profile edit writes the profile to the system
 * board, archives the chart and starts soldering; a semaphore lets only one such write run at a
 * time. Sensor, expected-curve and shutdown events adjust or archive the chart, and leaving the
 * step unhooks the profile handlers and disposes the chart.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Desolder;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Model.SensorInfo;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using log4net;
using Microsoft.Practices.ObjectBuilder2;
using ProfileViewModel = Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel.ProfileViewModel;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Solder
{
    /// <summary>
    /// Handles four aggregator events, but it only receives them after OnNavigatedTo has subscribed
    /// it.
    /// </summary>
    public class SolderWorkflowStepViewModel : BaseWorkflowStepViewModel,
        IEventHandler<PridanexActiveProfileChangedEvent>,
        IEventHandler<PridanexSensorInfoChangedEvent>,
        IEventHandler<ExpectedTemperatureCurveShowChangedEvent>,
        IEventHandler<ApplicationShutDownEvent>
    {
        #region constructor

        /// <summary>
        /// The additional view model gets the same profile instance and is set to solder mode with
        /// IsDesolder false.
        /// </summary>
        public SolderWorkflowStepViewModel(
            InfoSideBarArrangeViewModel sideBarViewModel,
            IPridanexProfileEntity profile,
            IPridanexSystemBoardControlManager systemBoardControlManager, IEventAggregator eventAggregator,
            IPridanexSettingManager settingManager, ISolderManager solderManager,
            IPridanexCamera pridanexRpcImageProcessing, ILocalizationService localizationService,
            IPridanexErrorInfoManager errorInfoManager) : base(sideBarViewModel)
        {
            _activeProfile = profile;
            _systemBoardControlManager = systemBoardControlManager;
            _eventAggregator = eventAggregator;
            _settingManager = settingManager;
            _solderManager = solderManager;
            _pridanexRpcImageProcessing = pridanexRpcImageProcessing;
            _localizationService = localizationService;
            _errorInfoManager = errorInfoManager;
            AdditionalViewModel = new DesolderWorkflowStepAdditionalViewModel(_activeProfile,
                _systemBoardControlManager, _pridanexRpcImageProcessing, _settingManager, _eventAggregator,
                _localizationService)
            {
                IsDesolder = false
            };
            // Initial and maximum count of 1 make this a mutex across overlapping async handler
            // calls, so profile writes to the board never run concurrently.
            _writeToDeviceSemaphoreSlim = new SemaphoreSlim(1, 1);
        }

        #endregion

        #region prop

        /// <summary>
        /// Set only once, in the constructor; OnNavigatedTo, OnNavigatedFrom and Dispose forward to
        /// it.
        /// </summary>
        public DesolderWorkflowStepAdditionalViewModel AdditionalViewModel
        {
            get { return _additionalViewModel; }
            private set { SetProperty(ref _additionalViewModel, value); }
        }

        /// <summary>
        /// Null before the first navigation to the step and again after leaving it, so each handler
        /// checks it before use.
        /// </summary>
        public TemperatureProfileViewModel TemperatureProfile
        {
            get { return _temperatureProfile; }
            set { SetProperty(ref _temperatureProfile, value); }
        }

        #endregion

        #region public methods

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // Delegates to the guarded overload, which disposes the additional view model at most
            // once.
            Dispose(true);
        }

        public void HandleEvent(PridanexActiveProfileChangedEvent @event)
        {
            // Change handlers are attached only in OnNavigatedTo, so the replaced profile and its
            // zones lose them here. A profile replaced here is watched only after the next
            // navigation to this step.
            if (@event == null)
                return;
            if (_activeProfile != null)
                _activeProfile.PropertyChanged -= ProfileChangedEventHandler;
            _activeProfile?.TimeZones?.ForEach(tz => { tz.PropertyChanged -= ProfileChangedEventHandler; });
            _activeProfile = @event.Profile;
        }

        /// <summary>
        /// Only one graph can change per event, because UpdateChart acts only when the sensor's own
        /// chart type matches the type it is given.
        /// </summary>
        public void HandleEvent(PridanexSensorInfoChangedEvent @event)
        {
            var key = @event.Key;
            var sensorInfo = @event.Value as PridanexSensorModel;
            if (sensorInfo == null || TemperatureProfile?.ActualGraphs == null)
                return;

            // A sensor keyed "ExpectedChart" toggles the target curve instead of an actual graph.
            if (key == "ExpectedChart")
            {
                TemperatureProfile.ExpectedCurveShow = sensorInfo.Show;
                // This class also handles that event (see the handler below), so the solder target
                // graph's visibility follows the same Show value.
                _eventAggregator.Publish(new ExpectedTemperatureCurveShowChangedEvent(sensorInfo.Show),
                    PublicationThread.UIThread);
                return;
            }
            // Fourteen chart types are tried; a sensor whose chart type is not among them changes
            // nothing.
            UpdateChart(sensorInfo, PridanexChartType.Temperature);
            UpdateChart(sensorInfo, PridanexChartType.PowerUp);
            UpdateChart(sensorInfo, PridanexChartType.PowerDown);
            UpdateChart(sensorInfo, PridanexChartType.Temperature_Ind1);
            UpdateChart(sensorInfo, PridanexChartType.Temperature_Ind2);
            UpdateChart(sensorInfo, PridanexChartType.Temperature_Ind3);
            UpdateChart(sensorInfo, PridanexChartType.Temperature_Ind4);
            UpdateChart(sensorInfo, PridanexChartType.Temperature_Ind5);
            UpdateChart(sensorInfo, PridanexChartType.Temperature_Ind6);
            UpdateChart(sensorInfo, PridanexChartType.Temperature_Ind7);
            UpdateChart(sensorInfo, PridanexChartType.UpperPyrometer_pos_1);
            UpdateChart(sensorInfo, PridanexChartType.UpperPyrometer_pos_2);
            UpdateChart(sensorInfo, PridanexChartType.UpperPyrometer_pos_3);
            UpdateChart(sensorInfo, PridanexChartType.UpperPyrometer_pos_4);
        }

        /// <summary>
        /// Reached both from other publishers and from this class's own republication in the sensor
        /// handler; it keeps the chart flag and the profile's solder target graph in step.
        /// </summary>
        public void HandleEvent(ExpectedTemperatureCurveShowChangedEvent @event)
        {
            if (TemperatureProfile == null)
                return;
            TemperatureProfile.ExpectedCurveShow = @event.Show;
            TemperatureProfile.Profile.SolderTargetGraph.Show = @event.Show;
        }

        /// <summary>
        /// On shutdown the current graphs are archived as solder graphs, followed by a data save
        /// with an empty string; with no chart, nothing is published.
        /// </summary>
        public void HandleEvent(ApplicationShutDownEvent @event)
        {
            if (TemperatureProfile?.ActualGraphs != null)
            {
                _eventAggregator.Publish(
                    new ArchiveSaveGraphEvent(TemperatureProfile.ActualGraphs,
                        TemperatureGraphSelection.SolderGraph),
                    PublicationThread.UIThread);
                _eventAggregator.Publish(new ArchiveDataSaveEvent(string.Empty), PublicationThread.UIThread);
            }
        }

        /// <summary>
        /// Archives the graphs with the DesolderGraph selection, then unhooks the profile handlers
        /// so that later edits no longer write to the board.
        /// </summary>
        public override void OnNavigatedFrom(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            if (TemperatureProfile?.ActualGraphs != null)
                _eventAggregator?.Publish(
                    new ArchiveSaveGraphEvent(TemperatureProfile.ActualGraphs,
                        TemperatureGraphSelection.DesolderGraph),
                    PublicationThread.UIThread);
            
            if (_activeProfile != null)
                _activeProfile.PropertyChanged -= ProfileChangedEventHandler;
            _activeProfile?.TimeZones?.ForEach(tz => { tz.PropertyChanged -= ProfileChangedEventHandler; });
            // The chart is disposed and set to null, which the event handlers and the profile
            // handler treat as "no chart".
            TemperatureProfile?.Dispose();
            TemperatureProfile = null;
            AdditionalViewModel?.OnNavigatedFrom(null);
            if (Logger.IsDebugEnabled)
                Logger.Debug("Application is navigated away from solderworkflowViewModel");
        }

        /// <summary>
        /// The additional view model is entered first because its ExpectedCurveShow value is read
        /// below. Without an active profile the method returns early, leaving no chart and no
        /// subscription.
        /// </summary>
        public override void OnNavigatedTo(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            AdditionalViewModel.OnNavigatedTo(null);

            if (_activeProfile == null)
                return;
            // Clearing the last-written copy makes the first profile change after each entry
            // always write to the board.
            _lastWrittenProfile = null;
            _activeProfile.PropertyChanged += ProfileChangedEventHandler;
            // A change on any time zone triggers the same write path as a change on the profile
            // itself.
            _activeProfile.TimeZones.ForEach(tz => { tz.PropertyChanged += ProfileChangedEventHandler; });
            // Only the solder target curve can be visible in this step; its visibility comes from
            // the additional view model, and the desolder target is hidden.
            var profileViewModel = new ProfileViewModel(_activeProfile,
                _eventAggregator, _settingManager, _localizationService)
            {
                SolderTargetGraph = {Show = AdditionalViewModel.ExpectedCurveShow},
                DesolderTargetGraph = {Show = false}
            };
            // Disposes any chart left from an earlier entry before it is replaced.
            TemperatureProfile?.Dispose();
            TemperatureProfile = new TemperatureProfileViewModel(profileViewModel, _eventAggregator,
                _settingManager, _solderManager, _localizationService, true, TemperatureGraphSelection.DesolderGraph)
            {
                ExpectedCurveShow = AdditionalViewModel.ExpectedCurveShow
            };

            // Subscription happens on every entry, so no events arrive before the step is first
            // shown.
            _eventAggregator.Subscribe(this);

            if (Logger.IsDebugEnabled)
                Logger.Debug("Application is navigated to solderworkflowViewModel.");
        }

        #endregion

        #region public/protected methods

        /// <summary>
        /// The _disposed flag makes repeated calls harmless; with disposing false only the flag is
        /// set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Disposing SolderWorkflowStepViewModel......");
            if (!_disposed)
            {
                if (disposing)
                {
                    AdditionalViewModel.Dispose();
                }
                _disposed = true;
            }
        }

        #endregion

        #region IDisposable Support

        private bool _disposed;

        #endregion

        #region private fields

        private readonly IPridanexErrorInfoManager _errorInfoManager;
        private readonly IPridanexCamera _pridanexRpcImageProcessing;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ISolderManager _solderManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private readonly SemaphoreSlim _writeToDeviceSemaphoreSlim;

        #endregion

        #region private fields

        private IPridanexProfileEntity _activeProfile;
        private DesolderWorkflowStepAdditionalViewModel _additionalViewModel;

        /// <summary>
        /// Snapshot of the last profile the board accepted, used to skip writes when nothing has
        /// changed.
        /// </summary>
        private IPridanexProfileEntity _lastWrittenProfile;

        private TemperatureProfileViewModel _temperatureProfile;

        #endregion

        #region private methods

        /// <summary>
        /// Waits up to 10000 ms for the semaphore and drops this change if it times out. For
        /// example, if two edits arrive quickly, the second waits, then compares the profile with
        /// the snapshot the first one stored.
        /// </summary>
        private async void ProfileChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            var entered = await _writeToDeviceSemaphoreSlim.WaitAsync(10000).ConfigureAwait(false);
            if (!entered)
                return;
            try
            {
                // An early return still releases the semaphore in the finally block.
                if (_lastWrittenProfile != null && _activeProfile.IsEqual(_lastWrittenProfile))
                    return;
                var bResult =
                    await
                        _systemBoardControlManager.WriteProfileToSystemBoardAsync(_activeProfile, false)
                            .ConfigureAwait(false);
                if (bResult)
                {
                    // The snapshot is updated only on success, so a failed write is tried again on
                    // the next change; if Clone returns another type, the "as" cast stores null
                    // and the next change writes regardless.
                    _lastWrittenProfile = _activeProfile.Clone() as IPridanexProfileEntity;
                }
                // After ConfigureAwait(false) this runs off the UI thread, hence the UIThread
                // publication. Archiving and the start command run whether or not the write
                // succeeded. The chart is read once: leaving the step sets it to null.
                var actualGraphs = TemperatureProfile?.ActualGraphs;
                if (actualGraphs != null)
                    _eventAggregator.Publish(
                        new ArchiveSaveGraphEvent(actualGraphs,
                            TemperatureGraphSelection.SolderGraph),
                        PublicationThread.UIThread);
                _eventAggregator.Publish(new ArchiveDataSaveEvent(string.Empty), PublicationThread.UIThread);

                // Starting the solder happens while the semaphore is still held, so the next write
                // waits until this start completes.
                await _systemBoardControlManager.StartSolderAsync().ConfigureAwait(false);
            }
            finally
            {
                _writeToDeviceSemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Acts only on the first actual graph of the matching type. Visibility is applied even
        /// when no colour can be taken, and the colour changes only if the flyout holds a
        /// FlyoutColorPickerViewModel with a selected element.
        /// </summary>
        private void UpdateChart(PridanexSensorModel model, PridanexChartType chartType)
        {
            if (model.ChartType == chartType)
            {
                var actualGraph = TemperatureProfile.ActualGraphs.FirstOrDefault(g => g.ChartType == chartType);
                if (actualGraph != null)
                {
                    actualGraph.Show = model.Show;
                    if (model.FlyoutColorPickerItem?.FlyoutContent == null)
                        return;
                    var colorPickerViewModel = model.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel;
                    if (colorPickerViewModel?.SelectedColorPickerElement == null)
                        return;
                    actualGraph.Color = colorPickerViewModel.SelectedColorPickerElement.BackgroundColor;
                }
            }
        }

        #endregion

        #region statics fields

        /// <summary>
        /// The logger is named after this declaring type; debug messages are built only when debug
        /// logging is enabled.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
