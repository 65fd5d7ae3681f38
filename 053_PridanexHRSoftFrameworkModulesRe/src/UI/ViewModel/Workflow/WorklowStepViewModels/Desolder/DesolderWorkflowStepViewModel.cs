/*
 * Backs the desolder step of a rework workflow. The constructor subscribes to the event
 * aggregator. On navigation in, it hooks change handlers on the active profile and its time zones
 * and builds a temperature chart for it. Each profile edit then writes the profile to the system
 * board one write at a time, archives the graphs and starts the run. Sensor and expected-curve
 * events adjust the chart while it exists. Navigation out archives the graphs, unhooks the
 * handlers and disposes the chart, and Dispose unsubscribes from the aggregator.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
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
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Desolder;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Model.SensorInfo;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using log4net;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.Desolder
{
    [DataContract]
    public class DesolderWorkflowStepViewModel : BaseWorkflowStepViewModel
        , IEventHandler<PridanexActiveProfileChangedEvent>
        , IEventHandler<PridanexSensorInfoChangedEvent>
        , IEventHandler<ExpectedTemperatureCurveShowChangedEvent>
        , IEventHandler<ApplicationShutDownEvent>
    {
        #region Properties
        
        private readonly IPridanexErrorInfoManager _errorInfoManager;
        private readonly IPridanexCamera _pridanexRpcImageProcessing;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ISolderManager _solderManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        /// <summary>
        /// Created with a count of one, so only one profile write to the board runs at a time.
        /// </summary>
        private readonly SemaphoreSlim _writeToDeviceSemaphoreSlim;
        private IPridanexProfileEntity _activeProfile;
        
        private bool _disposed; // To detect redundant calls
        /// <summary>
        /// Clone of the last profile the board accepted; it is cleared on each navigation in, so
        /// the first edit after entering always writes.
        /// </summary>
        private IPridanexProfileEntity _lastWrittenProfile;

        /// <summary>
        /// Set only between OnNavigatedTo and OnNavigatedFrom and null otherwise, so every handler
        /// that touches it checks for null first.
        /// </summary>
        private TemperatureProfileViewModel _temperatureProfile;
        
        #endregion

        #region Constructor

        public DesolderWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel, ISolderManager solderManager,
            IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexSettingManager settingManager,
            IEventAggregator eventAggregator, IPridanexProfileEntity profile, IPridanexCamera pridanexRpcImageProcessing, ILocalizationService localizationService, IPridanexErrorInfoManager errorInfoManager)
            : base(sideBarViewModel)
        {
            _solderManager = solderManager;
            _systemBoardControlManager = systemBoardControlManager;
            _settingManager = settingManager;
            _eventAggregator = eventAggregator;
            // Subscribing here means events reach this instance even while the step is not shown;
            // only Dispose(true) unsubscribes it.
            _eventAggregator.Subscribe(this);
            _activeProfile = profile;
            _pridanexRpcImageProcessing = pridanexRpcImageProcessing;
            _localizationService = localizationService;
            _errorInfoManager = errorInfoManager;
            
            AdditionalViewModel = new DesolderWorkflowStepAdditionalViewModel(_activeProfile, _systemBoardControlManager, _pridanexRpcImageProcessing, _settingManager, _eventAggregator, _localizationService) { IsDesolder = true };
            _writeToDeviceSemaphoreSlim = new SemaphoreSlim(1, 1);
        }

        #endregion

        #region Getter/Setter

        public TemperatureProfileViewModel TemperatureProfile
        {
            get { return _temperatureProfile; }
            set
            {
                SetProperty(ref _temperatureProfile, value);
            }
        }
        
        #endregion

        #region IDisposable Support
        
        /// <summary>
        /// Delegates to Dispose(true), which releases the additional view model and the event
        /// subscription.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// A null event leaves the current profile and its handlers untouched.
        /// </summary>
        public void HandleEvent(PridanexActiveProfileChangedEvent @event)
        {
            if (@event == null)
            {
                return;
            }
            // The change handlers wired in OnNavigatedTo come off the replaced profile and its
            // zones. The new profile is watched, and the chart rebuilt for it, on the next
            // navigation here.
            if (_activeProfile != null)
            {
                _activeProfile.PropertyChanged -= ProfileChangedEventHandler;
            }

            _activeProfile?.TimeZones?.ForEach(tz => { tz.PropertyChanged -= ProfileChangedEventHandler; });
            // The new profile is stored without handlers, so its edits trigger no writes until
            // OnNavigatedTo hooks it.
            _activeProfile = @event.Profile;
          
        }

        /// <summary>
        /// Events whose value is not a sensor model, and any event arriving while no chart exists,
        /// are ignored.
        /// </summary>
        public void HandleEvent(PridanexSensorInfoChangedEvent @event)
        {
            var sensorModel = @event.Value as PridanexSensorModel;
            if (sensorModel == null || TemperatureProfile?.ActualGraphs == null)
            {
                return;
            }

            var sensorName = @event.Key;
            // The expected-curve toggle is applied here and also published, so every subscriber to
            // that event, this class included, gets the same show state.
            if (sensorName == @"ExpectedChart")
            {
                TemperatureProfile.ExpectedCurveShow = sensorModel.Show;
                _eventAggregator.Publish(
                    new ExpectedTemperatureCurveShowChangedEvent(sensorModel.Show));
                return;
            }

            // UpdateChart returns unless the model's chart type matches, so at most one of these
            // calls changes a graph; a chart type not listed here is never updated.
            UpdateChart(sensorModel, PridanexChartType.TC1);
            UpdateChart(sensorModel, PridanexChartType.TC2);
            UpdateChart(sensorModel, PridanexChartType.TC3);
            UpdateChart(sensorModel, PridanexChartType.TC4);
            UpdateChart(sensorModel, PridanexChartType.TC5);
            UpdateChart(sensorModel, PridanexChartType.U1);
            UpdateChart(sensorModel, PridanexChartType.Um1);
            UpdateChart(sensorModel, PridanexChartType.IEx);
            UpdateChart(sensorModel, PridanexChartType.P);
            UpdateChart(sensorModel, PridanexChartType.AirFlow1);
            UpdateChart(sensorModel, PridanexChartType.AirFlow2);
            UpdateChart(sensorModel, PridanexChartType.AirFlow3);
            UpdateChart(sensorModel, PridanexChartType.AirFlow4);
            UpdateChart(sensorModel, PridanexChartType.VacuumLevel);
        }

        /// <summary>
        /// Updates both the chart flag and the profile's desolder target graph, so the two stay in
        /// sync.
        /// </summary>
        public void HandleEvent(ExpectedTemperatureCurveShowChangedEvent @event)
        {
            if (TemperatureProfile == null)
            {
                return;
            }

            TemperatureProfile.ExpectedCurveShow = @event.Show;
            TemperatureProfile.Profile.DesolderTargetGraph.Show = @event.Show;
        }

        /// <summary>
        /// The graphs are archived first, while the chart still exists; if the step was never
        /// entered, the published graph collection is null.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator?.Publish(new ArchiveSaveGraphEvent(TemperatureProfile?.ActualGraphs, TemperatureGraphSelection.DesolderGraph));

            if (_activeProfile != null)
            {
                _activeProfile.PropertyChanged -= ProfileChangedEventHandler;
            }

            _activeProfile?.TimeZones?.ForEach(tz => { tz.PropertyChanged -= ProfileChangedEventHandler; });

            // The chart is disposed before the reference is cleared, so a pending write sees null
            // rather than a disposed chart.
            TemperatureProfile?.Dispose();
            TemperatureProfile = null;

            // The additional view model gets a null context, as in OnNavigatedTo.
            AdditionalViewModel?.OnNavigatedFrom(null);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Application is navigated away from desolder workflow viewmodel.");
            }
        }

        /// <summary>
        /// The last-written snapshot is reset before the handlers are hooked, so no edit can be
        /// compared against a profile from an earlier visit.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            AdditionalViewModel.OnNavigatedTo(null);
            _lastWrittenProfile = null;

            if (_activeProfile == null)
            {
                return;
            }

            _activeProfile.PropertyChanged += ProfileChangedEventHandler;
            // Unlike the unhook paths, TimeZones is used here without a null check, so the active
            // profile must have a zone collection.
            _activeProfile.TimeZones.ForEach(tz => { tz.PropertyChanged += ProfileChangedEventHandler; });
            // Only the desolder target curve can be visible here; its show state follows the
            // additional view model's flag.
            var model = new ProfileViewModel(_activeProfile,_eventAggregator, _settingManager, _localizationService) { SolderTargetGraph = { Show = false }, DesolderTargetGraph = { Show = ((DesolderWorkflowStepAdditionalViewModel)AdditionalViewModel).ExpectedCurveShow } };
 
            // Disposes any chart left over from an earlier visit before replacing it.
            TemperatureProfile?.Dispose();
            TemperatureProfile = new TemperatureProfileViewModel(model,_eventAggregator, _settingManager, _solderManager, _localizationService, true,TemperatureGraphSelection.DesolderGraph) { ExpectedCurveShow = ((DesolderWorkflowStepAdditionalViewModel)AdditionalViewModel).ExpectedCurveShow };
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Application is navigated to desolder workflowviewmodel");
            }

        }

        /// <summary>
        /// The log line is written on every call, but the release work runs once; with disposing
        /// false the instance is only marked disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing DesolderWorkflowStepViewModel......");
            }

            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                AdditionalViewModel.Dispose();
                _eventAggregator.Unsubscribe(this);
            }

            _disposed = true;
        }
        
        #endregion

        #region Private Members

        /// <summary>
        /// Fires for any property change on the profile or on one of its zones. Waits up to 10000
        /// ms for the semaphore and drops the change if it cannot enter. Changes in a burst queue
        /// one after another; once the first write succeeds, the rest find the profile equal to the
        /// snapshot and return early.
        /// </summary>
        private async void ProfileChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            var isEnter = await _writeToDeviceSemaphoreSlim.WaitAsync(10000).ConfigureAwait(false);

            if (!isEnter)
            {
                return;
            }

            try
            {
                // Compares against a clone, so later edits to the same profile object do not
                // change the snapshot.
                if (_lastWrittenProfile != null && _activeProfile.IsEqual(_lastWrittenProfile))
                {
                    return;
                }
                var result = await _systemBoardControlManager.WriteProfileToSystemBoardAsync(_activeProfile, true).ConfigureAwait(false);

                

                    // If the write fails, the snapshot stays as it was and the next edit tries
                    // again; the archive events and the start below run either way.
                    if (result)
                    {
                        _lastWrittenProfile = _activeProfile.Clone() as IPridanexProfileEntity;
                    }


                    // Read once: leaving the step sets the chart to null while this write awaits.
                    var actualGraphs = TemperatureProfile?.ActualGraphs;
                    if (actualGraphs != null)
                    {
                        _eventAggregator.Publish(new ArchiveSaveGraphEvent(actualGraphs, TemperatureGraphSelection.DesolderGraph));
                    }
                    _eventAggregator.Publish(new ArchiveDataSaveEvent(string.Empty));

                    // Starts the run only after the write call and the archive events have
                    // completed.
                    await _systemBoardControlManager.StartSolderAsync().ConfigureAwait(false);
                
            }
            finally
            {
                // Runs on every path, including the early return when nothing changed, so later
                // edits can enter.
                _writeToDeviceSemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Callers must make sure the chart and its graphs exist. Only the first graph of the given
        /// type is changed: visibility always, and color only when the flyout holds a color picker
        /// with a selected element.
        /// </summary>
        private void UpdateChart(PridanexSensorModel model, PridanexChartType chartType)
        {
            if (model.ChartType != chartType)
            {
                return;
            }

            var actual = TemperatureProfile.ActualGraphs.FirstOrDefault(g => g.ChartType == chartType);

            if (actual == null)
            {
                return;
            }

            actual.Show = model.Show;

            if (model.FlyoutColorPickerItem?.FlyoutContent == null)
            {
                return;
            }

            var colorPicker = model.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel;

            if (colorPicker?.SelectedColorPickerElement == null)
            {
                return;
            }

            actual.Color = colorPicker.SelectedColorPickerElement.BackgroundColor;
        }

        #endregion

        #region Logger

        /// <summary>
        /// One logger per declaring type, shared by all instances.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        /// <summary>
        /// Archives only while a chart exists, that is, while this step is shown.
        /// </summary>
        public void HandleEvent(ApplicationShutDownEvent @event)
        {
            if (TemperatureProfile?.ActualGraphs != null)
            {
                _eventAggregator.Publish(new ArchiveSaveGraphEvent(TemperatureProfile.ActualGraphs, TemperatureGraphSelection.DesolderGraph));
                _eventAggregator.Publish(new ArchiveDataSaveEvent(string.Empty));
            }
        }
    }
}
