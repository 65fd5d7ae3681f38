/*
 * Drives a live temperature chart for a soldering profile. It builds one plotted graph per sensor
 * or heater output from the HRSoft2 chart settings, then appends points as measurement events
 * arrive while soldering is active. Control-sensor readings go through ProcessMeasurementData on
 * the UI task factory. Satellite and output readings are added directly on the dispatcher, and
 * both paths use the time stamp the solder manager last reported. Solder state changes decide
 * which readings are plotted and reset a one-second timer that writes elapsed section times into
 * the current-state indicator. Setting, sensor-info and language events restyle or relabel the
 * existing graphs, while Profile supplies the axis limits and the process length that caps plotted
 * times.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.TemperatureEvents;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Model.SensorInfo;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel;
using Pridanex.HRSoft.Framework.UI.Utils;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Prism.Commands;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel
{
	using ProfileViewModel = Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel.ProfileViewModel;

	/// <summary>
	/// Each IEventHandler interface receives its event through the aggregator subscription made in
	/// the constructor. Dispose removes that subscription together with the solder manager
	/// handlers.
	/// </summary>
	public class TemperatureProfileViewModel : BaseViewModel,
		IEventHandler<PridanexSettingChangedEvent>,
		IEventHandler<TemperatureControlSensorChangedEvent>,
		IEventHandler<TemperatureSatelliteChangedEvent>,
		IEventHandler<PridanexSensorInfoChangedEvent>,
		IEventHandler<PridanexApplicationLanguageChangedEvent>,
		IDisposable
	{
		#region Constants

		private const int MAX_TIME_OFFSET = 10;

		#endregion

		#region Construction

		/// <summary>
		/// Sets up the state every instance needs: the UI task factory, event subscriptions,
		/// default axis ranges and the section timer. Graphs stay empty until IsLiveMode is set to
		/// true.
		/// </summary>
		public TemperatureProfileViewModel(IEventAggregator eventAggregator, IPridanexSettingManager settingManager,
			ISolderManager solderManager, ILocalizationService localizationService)
		{
			try
			{
				// The factory is created inside the dispatcher so that
				// FromCurrentSynchronizationContext captures the UI context, and tasks started
				// through it then run on the UI thread. Without a running Application the factory
				// stays null.
				Application.Current?.Dispatcher?.Invoke(
					() => { _uiTaskFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext()); });
			}
			catch (TaskCanceledException exception)
			{
				// got fast dispatched and task factory is null
			}

			_eventAggregator = eventAggregator;
			_eventAggregator.Subscribe(this);
			_settingManager = settingManager;
			_solderManager = solderManager;
			_localizationService = localizationService;
			_solderManager.SolderStateChanged += SolderStateChangedEventHandler;
			_solderManager.SolderTimeStampChanged += SolderManagerOnSolderTimeStampChanged;
			// No profile is set yet, so CalculateTimeOffset returns its 180-second default.
			MaxTime = CalculateTimeOffset();
			MinTime = 0;
			MinTemperature = 0;
			// MaxTemperature scales its input to 110 percent, so this stores 330.
			MaxTemperature = 300;

			_isCombinedSelected = true;
			Selection = TemperatureGraphSelection.Both;
			// Dispose cancels this source, so queued measurement tasks that have not yet started
			// are dropped.
			_chartTaskCancellationTokenSource = new CancellationTokenSource();

			ActualGraphs = new ObservableCollection<IActualGraph>();
			SelectBorderCommand =
				new DelegateCommand<ITargetTemperatureChartItem>(ExecuteSelectBorderCommand);
			_isIndicatorInitialized = false;
			_initialTemperatureReached = false;
			SolderStarted = false;
			_processSectionStartTime = DateTime.MinValue;
			// Ticks every 1000 ms, but the timer only runs while SolderStarted is true.
			_processSectionTimer = new System.Timers.Timer(1000);
			_processSectionTimer.Elapsed += ProcessSectionTimerOnElapsed;
		}

		public TemperatureProfileViewModel(ProfileViewModel profileViewModel, IEventAggregator eventAggregator,
			IPridanexSettingManager settingManager, ISolderManager solderManager, ILocalizationService localizationService,
			bool isLiveMode = false, TemperatureGraphSelection graph = TemperatureGraphSelection.Both) :
			this(eventAggregator, settingManager, solderManager, localizationService)
		{
			_eventAggregator = eventAggregator;
			_eventAggregator.Subscribe(this);
			_localizationService = localizationService;
			// Profile is assigned before IsLiveMode because setting IsLiveMode runs
			// InitActualGraphs, which must already see the profile's control sensor to thicken its
			// graph.
			Profile = profileViewModel;
			IsLiveMode = isLiveMode;
			// Selection forwards the chosen graph to the profile, which is set by now.
			Selection = graph;
			if (Profile != null)
			{
				Profile.PropertyChanged += ProfileWrapperOnChanged;
			}
		}

		~TemperatureProfileViewModel()
		{
			Dispose(false);
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised through SelectBorderCommand with the chart item the view passes as the command
		/// parameter.
		/// </summary>
		public event EventHandler<ITargetTemperatureChartItem> SelectedChartItemChangedEvent;

		#endregion

		#region Properties

		public ObservableCollection<IActualGraph> ActualGraphs
		{
			get { return _actualGraphs; }

			set { SetProperty(ref _actualGraphs, value); }
		}

		public ICurrentStateIndicator CurrentStateIndicator
		{
			get { return _currentStateIndicator; }

			set
			{
				SetProperty(ref _currentStateIndicator, value);
				OnPropertyChanged();
			}
		}

		public bool ExpectedCurveShow
		{
			get { return _expectedCurveShow; }
			set { SetProperty(ref _expectedCurveShow, value); }
		}

		/// <summary>
		/// The three selection flags act as a radio group kept in step with Selection. Setting one
		/// to true sets Selection and clears the other two. Setting the only true flag to false
		/// puts its field back to true, so one flag stays set.
		/// </summary>
		public bool IsCombinedSelected
		{
			get { return _isCombinedSelected; }

			set
			{
				SetProperty(ref _isCombinedSelected, value);
				if (_isCombinedSelected)
				{
					Selection = TemperatureGraphSelection.Both;
					IsSolderSelected = false;
					IsDesolderSelected = false;
				}
				else
				{
					if (!_isDesolderSelected && !_isSolderSelected)
					{
						_isCombinedSelected = true;
					}
				}
			}
		}

		public bool IsDesolderSelected
		{
			get { return _isDesolderSelected; }

			set
			{
				SetProperty(ref _isDesolderSelected, value);

				if (_isDesolderSelected)
				{
					Selection = TemperatureGraphSelection.DesolderGraph;
					IsSolderSelected = false;
					IsCombinedSelected = false;
				}
				else
				{
					if (!_isSolderSelected && !_isCombinedSelected)
					{
						_isDesolderSelected = true;
					}
				}
			}
		}

		/// <summary>
		/// Switching on builds the graphs and resets the indicator, and switching off empties and
		/// removes them. SetProperty runs first, so InitActualGraphs already sees IsLiveMode as
		/// true when it computes each graph's Show.
		/// </summary>
		public bool IsLiveMode
		{
			get { return _isLiveMode; }

			set
			{
				SetProperty(ref _isLiveMode, value);
				if (_isLiveMode)
				{
					ActivateLiveMode();
				}
				else
				{
					DeactivateLiveMode();
				}
			}
		}

		public bool IsSolderSelected
		{
			get { return _isSolderSelected; }

			set
			{
				SetProperty(ref _isSolderSelected, value);

				if (_isSolderSelected)
				{
					Selection = TemperatureGraphSelection.SolderGraph;
					IsDesolderSelected = false;
					IsCombinedSelected = false;
				}
				else
				{
					if (!_isDesolderSelected && !_isCombinedSelected)
					{
						_isSolderSelected = true;
					}
				}
			}
		}

		public int MaxTemperature
		{
			get { return _maxTemperature; }

			set
			{
				try
				{
					// Stores 110 percent of the input so the axis ends above the given
					// temperature; for example, 250 becomes 275. A scaled result beyond the int
					// range, such as from int.MaxValue, is held at int.MaxValue.
					SetProperty(ref _maxTemperature, Convert.ToInt32(Convert.ToDouble(value) / 100 * 110));
				}
				catch (OverflowException overflowException)
				{
					SetProperty(ref _maxTemperature, int.MaxValue);
				}
			}
		}

		public int MaxTime
		{
			get { return _maxTime; }

			set
			{
				try
				{
					SetProperty(ref _maxTime, value);
				}
				catch (OverflowException overflowException)
				{
					SetProperty(ref _maxTime, int.MaxValue);
				}
			}
		}

		public int MinTemperature
		{
			get { return _minTemperature; }

			set { SetProperty(ref _minTemperature, value); }
		}

		public int MinTime
		{
			get { return _minTime; }

			set { SetProperty(ref _minTime, value); }
		}

		public ProfileViewModel Profile
		{
			get { return _profileViewModel; }

			set
			{
				// The old profile is unhooked before the swap so its changes no longer move the
				// axis limits. A null profile returns early and leaves MaxTemperature and MaxTime
				// at their last values.
				if (_profileViewModel != null)
				{
					_profileViewModel.PropertyChanged -= ProfileWrapperOnChanged;
				}
				SetProperty(ref _profileViewModel, value);

				if (_profileViewModel == null)
				{
					return;
				}

				_profileViewModel.PropertyChanged += ProfileWrapperOnChanged;
				// Both limits are recomputed from the new profile, and ProfileWrapperOnChanged
				// repeats this on each of the profile's property changes.
				MaxTemperature = _profileViewModel.MaxTemperature;
				MaxTime = CalculateTimeOffset();
			}
		}

		public DelegateCommand<ITargetTemperatureChartItem> SelectBorderCommand
		{
			get { return _selectBorderCommand; }
			set { SetProperty(ref _selectBorderCommand, value); }
		}

		public TemperatureGraphSelection Selection
		{
			get { return _graphSelection; }
			set
			{
				// The early return on equal values ends the loop between this setter and the flag
				// setters, which call back into Selection.
				if (_graphSelection == value)
				{
					return;
				}
				SetProperty(ref _graphSelection, value);
				if (value == TemperatureGraphSelection.DesolderGraph)
				{
					IsCombinedSelected = false;
					IsDesolderSelected = true;
					IsSolderSelected = false;
				}
				else if (value == TemperatureGraphSelection.SolderGraph)
				{
					IsCombinedSelected = false;
					IsDesolderSelected = false;
					IsSolderSelected = true;
				}
				else
				{
					IsCombinedSelected = true;
					IsDesolderSelected = false;
					IsSolderSelected = false;
				}
				// The profile is told of each new selection; with no profile set, only the flags
				// change.
				_profileViewModel?.SelectionChanged(_graphSelection);
			}
		}

		private bool SolderStarted
		{
			get { return _solderStarted; }

			// ProcessMeasurementData sets this to true on every valid sample, so the equality
			// guard lets only the first one start the timer. Starting also arms
			// _ignoreFirstTimeStamp, and stopping resets the start time to DateTime.MinValue.
			set
			{
				if (_solderStarted == value)
				{
					return;
				}
				_solderStarted = value;
				if (_solderStarted)
				{
					_ignoreFirstTimeStamp = true;
					_processSectionStartTime = DateTime.Now;
					_processSectionTimer.Start();
				}
				else
				{
					_processSectionTimer.Stop();
					_processSectionStartTime = DateTime.MinValue;
				}
			}
		}

		#endregion

		#region Public

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Relabels each existing graph from the localization service using the same keys
		/// InitActualGraphs uses. Chart types not listed here keep their label, and with no
		/// localization service every matched label becomes null.
		/// </summary>
		public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
		{
			foreach (var chart in ActualGraphs)
			{
				if (chart.ChartType == PridanexChartType.TC1)
				{
					chart.Label = _localizationService?.GetStringByKey("TC1Label");
				}
				else if (chart.ChartType == PridanexChartType.TC2)
				{
					chart.Label = _localizationService?.GetStringByKey("TC2Label");
				}
				else if (chart.ChartType == PridanexChartType.TC3)
				{
					chart.Label = _localizationService?.GetStringByKey("Tc3Label");
				}
				else if (chart.ChartType == PridanexChartType.IRS)
				{
					chart.Label = _localizationService?.GetStringByKey("IRLabel");
				}
				else if (chart.ChartType == PridanexChartType.IRTop)
				{
					chart.Label = _localizationService?.GetStringByKey("IRTopLabel");
				}
				else if (chart.ChartType == PridanexChartType.TCHotAir)
				{
					chart.Label = _localizationService?.GetStringByKey("TCHotAirLabel");
				}
				else if (chart.ChartType == PridanexChartType.TCUSTR)
				{
					chart.Label = _localizationService?.GetStringByKey("TCUSTRLabel");
				}
				else if (chart.ChartType == PridanexChartType.TCChannelEnd)
				{
					chart.Label = _localizationService?.GetStringByKey("TCChannelEndLabel");
				}
				else if (chart.ChartType == PridanexChartType.BottomLeft)
				{
					chart.Label = _localizationService?.GetStringByKey("LeftBottomheaterLabel");
				}
				else if (chart.ChartType == PridanexChartType.BottomCenter)
				{
					chart.Label = _localizationService?.GetStringByKey("CenterBottomheaterLabel");
				}
				else if (chart.ChartType == PridanexChartType.BottomRight)
				{
					chart.Label = _localizationService?.GetStringByKey("RightBottomheaterLabel");
				}
				else if (chart.ChartType == PridanexChartType.HotAirOutput)
				{
					chart.Label = _localizationService?.GetStringByKey("HotAirOutputLabel");
				}
				else if (chart.ChartType == PridanexChartType.IRErmitter)
				{
					chart.Label = _localizationService?.GetStringByKey("IREmitterLabel");
				}
				else if (chart.ChartType == PridanexChartType.FanRotation)
				{
					chart.Label = _localizationService?.GetStringByKey("FanRotationKey");
				}
			}
		}

		public void HandleEvent(TemperatureControlSensorChangedEvent @event)
		{
			// Work is queued only while live, while soldering is active and while a profile with
			// its inner Profile exists. ProcessMeasurementData runs on the UI task factory, so
			// graph collections are changed on the UI thread.
			if (IsLiveMode && _solderManager != null && _solderManager.IsSolderingActive &&
			    Profile?.Profile != null)
			{
				_uiTaskFactory.StartNew(ProcessMeasurementData, @event, _chartTaskCancellationTokenSource.Token);
			}
		}

		/// <summary>
		/// Unlike the control-sensor path this needs no profile, and it runs synchronously on the
		/// dispatcher with the latest time stamp from the solder manager.
		/// </summary>
		public void HandleEvent(TemperatureSatelliteChangedEvent @event)
		{
			if (!_isLiveMode || _solderManager == null || !_solderManager.IsSolderingActive)
			{
				return;
			}

			try
			{
				// An aborted dispatcher call surfaces as TaskCanceledException and is ignored.
				Application.Current?.Dispatcher.Invoke(
					() => { AddSatelliteSensorsToGraphs(_solderTimeStamp, @event); });
			}
			catch (TaskCanceledException taskCanceledException)
			{
				//ignored
			}
		}

		public void HandleEvent(PridanexSensorInfoChangedEvent @event)
		{
			// Applies a sensor's show flag, thickness and picked color to the graph whose chart
			// type matches the key. A key with no graph, or a value that is not a
			// PridanexSensorModel, changes nothing. Each branch returns early when there is no
			// color picker content, which skips only the color because the branches exclude each
			// other.
			var key = @event.Key;
			var value = @event.Value as PridanexSensorModel;
			if (value == null || ActualGraphs == null)
			{
				return;
			}

			if (key == "ExpectedChart")
			{
				// ExpectedChart has no graph of its own; it only toggles ExpectedCurveShow.
				ExpectedCurveShow = value.Show;
			}
			else if (key == "TC1")
			{
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TC1);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					if (Profile?.Profile?.Sensor == PridanexSensorType.TC1)
					{
						// This is the same +2 rule as in InitActualGraphs, so the control sensor
						// keeps its heavier line after the user changes its thickness. Without
						// Profile.Profile the setting's thickness applies.
						tempCtrlSensorGraph.Thickness = value.Thickness + 2;
					}
					else
					{
						tempCtrlSensorGraph.Thickness = value.Thickness;
					}

					if(value?.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;

					// The color changes only when the picker has a selected element; otherwise the
					// graph keeps its current color.
					if ((value?.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value?.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			
			else if (key == "TC2")
			{
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TC2);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					if (Profile?.Profile?.Sensor == PridanexSensorType.TC2)
					{
						tempCtrlSensorGraph.Thickness = value.Thickness + 2;
					}
					else
					{
						tempCtrlSensorGraph.Thickness = value.Thickness;
					}
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "TC3")
			{
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TC3);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					if (Profile?.Profile?.Sensor == PridanexSensorType.TC3)
					{
						tempCtrlSensorGraph.Thickness = value.Thickness + 2;
					}
					else
					{
						tempCtrlSensorGraph.Thickness = value.Thickness;
					}
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "IRS")
			{
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.IRS);

				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;

					if (Profile?.Profile?.Sensor == PridanexSensorType.IRS)
					{
						tempCtrlSensorGraph.Thickness = value.Thickness + 2;
					}
					else
					{
						tempCtrlSensorGraph.Thickness = value.Thickness;
					}
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "IRTop")
			{
				// From here on the graphs are not control sensors, so the setting's thickness is
				// used as is.
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.IRTop);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "TcHotAir")
			{
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TCHotAir);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "TCChannelEnd")
			{
				var tempCtrlSensorGraph =
					ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TCChannelEnd);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "TCUSTR")
			{
				var tempCtrlSensorGraph =
					ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TCUSTR);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "BottomLeft")
			{
				var tempCtrlSensorGraph =
					ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.BottomLeft);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "BottomCenter")
			{
				var tempCtrlSensorGraph =
					ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.BottomCenter);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "BottomRight")
			{
				var tempCtrlSensorGraph =
					ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.BottomRight);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "IRErmitter")
			{
				var tempCtrlSensorGraph =
					ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.IRErmitter);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "HotAirOutput")
			{
				var tempCtrlSensorGraph =
					ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.HotAirOutput);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
			else if (key == "FanRotationKey")
			{
				var tempCtrlSensorGraph =
					ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.FanRotation);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Show = value.Show;
					tempCtrlSensorGraph.Thickness = value.Thickness;
					
					if(value.FlyoutColorPickerItem == null || value.FlyoutColorPickerItem.FlyoutContent == null)
						return;
					
					if ((value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel).SelectedColorPickerElement != null)
						tempCtrlSensorGraph.Color = (value.FlyoutColorPickerItem.FlyoutContent as FlyoutColorPickerViewModel)
							.SelectedColorPickerElement.BackgroundColor;
				}
			}
		}

		public void HandleEvent(PridanexSettingChangedEvent @event)
		{
			// Handles chart setting changes for the four control sensors only; other keys have no
			// effect. The graph takes the setting's color, visibility and thickness as given,
			// without the +2 that InitActualGraphs adds for the profile's control sensor.
			var key = @event.Key;
			var value = @event.Value as PridanexChart;
			if (value == null)
			{
				return;
			}

			// There is nothing to restyle before InitActualGraphs has run.
			if (ActualGraphs == null || ActualGraphs.Count <= 0)
			{
				return;
			}

			if (key == "TC1")
			{
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TC1);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Color = value.SelectedChartColor;
					tempCtrlSensorGraph.Show = value.Show;
					// SetCurrentStateIndicatorColor reads this cached color only until the
					// indicator is marked initialized. A change during a run therefore reaches the
					// indicator after the next activation.
					_tc1SensorColor = value.SelectedChartColor;
					tempCtrlSensorGraph.Thickness = value.Thickness;
				}
			}
			else if (key == "TC2")
			{
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TC2);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Color = value.SelectedChartColor;
					tempCtrlSensorGraph.Show = value.Show;
					_tc2SensorColor = value.SelectedChartColor;
					tempCtrlSensorGraph.Thickness = value.Thickness;
				}
			}
			else if (key == "TC3")
			{
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TC3);
				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Color = value.SelectedChartColor;
					tempCtrlSensorGraph.Show = value.Show;
					_tc3SensorColor = value.SelectedChartColor;
					tempCtrlSensorGraph.Thickness = value.Thickness;
				}
			}
			else if (key == "IRS")
			{
				var tempCtrlSensorGraph = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.IRS);

				if (tempCtrlSensorGraph != null)
				{
					tempCtrlSensorGraph.Color = value.SelectedChartColor;
					tempCtrlSensorGraph.Show = value.Show;
					_irSensorColor = value.SelectedChartColor;
					tempCtrlSensorGraph.Thickness = value.Thickness;
				}
			}
			
			
			
		}

		#endregion

		#region Private

		private void ActivateLiveMode()
		{
			// The indicator starts transparent and gets the control sensor's color from the first
			// plotted sample.
			InitActualGraphs();
			_isIndicatorInitialized = false;
			_initialTemperatureReached = false;
			SolderStarted = false;
			CurrentStateIndicator = new TemperatureChartCurrentStateIndicatorViewModel {Color = Colors.Transparent};

			// If the graphs already existed, InitActualGraphs kept them, so their old points are
			// cleared here to start the run empty.
			_actualGraphs.ForEach(graph =>
			{
				if (graph.ActualPoints.Count > 0)
				{
					graph.ActualPoints.Clear();
				}
			});
		}

		private void AddControlSensorsToGraphs(int time,
			TemperatureControlSensorChangedEvent controlSensorChanged)
		{
			// Adds one point per control sensor at the given time and skips NaN readings. No point
			// is added when the graph's last X equals the time, so repeated events within one
			// stamp add a single point. An empty list yields a default Point with X 0, so a first
			// reading at time 0 is not added.
			if (!float.IsNaN(controlSensorChanged.Tc1))
			{
				var control = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TC1);
				if (control?.ActualPoints.LastOrDefault().X != time && control != null)
				{
					control.ActualPoints.Add(new Point(time, controlSensorChanged.Tc1));
				}
			}

			if (!float.IsNaN(controlSensorChanged.Tc2))
			{
				var control = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TC2);
				if (control?.ActualPoints.LastOrDefault().X != time && control != null)
				{
					control.ActualPoints.Add(new Point(time, controlSensorChanged.Tc2));
				}
			}

			if (!float.IsNaN(controlSensorChanged.Tc3))
			{
				var control = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.TC3);
				if (control?.ActualPoints.LastOrDefault().X != time && control != null)
				{
					control.ActualPoints.Add(new Point(time, controlSensorChanged.Tc3));
				}
			}

			if (!float.IsNaN(controlSensorChanged.Ir))
			{
				var control = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.IRS);
				if (control?.ActualPoints.LastOrDefault().X != time && control != null)
				{
					control.ActualPoints.Add(new Point(time, controlSensorChanged.Ir));
				}
			}
		}

		private void AddSatelliteSensorsToGraphs(int time,
			TemperatureSatelliteChangedEvent satelliteSensorChanged)
		{
			// Each point must be strictly later than the graph's last X, so equal or older stamps
			// are dropped. With an empty list the last X counts as 0, so the first point needs a
			// time above 0. These readings are added without a NaN check.
			var satelliteControl = ActualGraphs.FirstOrDefault(gr => gr.ChartType == PridanexChartType.IRTop);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time)
				{
					satelliteControl.ActualPoints.Add(new Point(time, satelliteSensorChanged.TcIrTop));
				}
			}

			satelliteControl = ActualGraphs.FirstOrDefault(gr => gr.ChartType == PridanexChartType.TCHotAir);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time && satelliteControl != null)
				{
					satelliteControl.ActualPoints.Add(new Point(time, satelliteSensorChanged.TcHotAir));
				}
			}

			satelliteControl = ActualGraphs.FirstOrDefault(gr => gr.ChartType == PridanexChartType.TCChannelEnd);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time && satelliteControl != null)
				{
					satelliteControl.ActualPoints.Add(
						new Point(time, satelliteSensorChanged.TcPreChamber));
				}
			}

			satelliteControl = ActualGraphs.FirstOrDefault(gr => gr.ChartType == PridanexChartType.TCUSTR);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time && satelliteControl != null)
				{
					satelliteControl.ActualPoints.Add(new Point(time, satelliteSensorChanged.TCUSTR));
				}
			}

			satelliteControl = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.BottomLeft);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time && satelliteControl != null)
				{
					satelliteControl.ActualPoints.Add(new Point(time, satelliteSensorChanged.BottomLeftOutput));
				}
			}

			satelliteControl = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.BottomCenter);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time && satelliteControl != null)
				{
					satelliteControl.ActualPoints.Add(new Point(time, satelliteSensorChanged.BottomCenterOutput));
				}
			}

			satelliteControl = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.BottomRight);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time && satelliteControl != null)
				{
					satelliteControl.ActualPoints.Add(new Point(time, satelliteSensorChanged.BottomRightOutput));
				}
			}

			satelliteControl = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.IRErmitter);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time && satelliteControl != null)
				{
					satelliteControl.ActualPoints.Add(new Point(time, satelliteSensorChanged.IrEmitterOutput));
				}
			}

			satelliteControl = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.HotAirOutput);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time && satelliteControl != null)
				{
					satelliteControl.ActualPoints.Add(new Point(time, satelliteSensorChanged.HotAirOutput));
				}
			}

			satelliteControl = ActualGraphs.FirstOrDefault(g => g.ChartType == PridanexChartType.FanRotation);
			if (satelliteControl != null)
			{
				if (satelliteControl.ActualPoints.LastOrDefault().X < time && satelliteControl != null)
				{
					satelliteControl.ActualPoints.Add(new Point(time, satelliteSensorChanged.FanRotation));
				}
			}
		}

		private int CalculateTimeOffset()
		{
			// Returns the time-axis maximum as 110 percent of the profile's EntireTime, or 180
			// without a profile. For example, EntireTime 200 gives 220, and results beyond the int
			// range are held at int.MaxValue.
			if (_profileViewModel == null)
			{
				return 180;
			}

			try
			{
				return Convert.ToInt32(_profileViewModel.EntireTime / 100d * 110d);
			}
			catch (OverflowException overflowException)
			{
				return int.MaxValue;
			}
		}

		private void DeactivateLiveMode()
		{
			// Leaving live mode hides every graph and empties it, then removes the graphs so that
			// the next activation builds them again from the settings.
			_actualGraphs.ForEach(graph =>
			{
				graph.ActualPoints.Clear();
				graph.Show = false;
			});
			_actualGraphs.Clear();

			CurrentStateIndicator = null;
			_isIndicatorInitialized = false;
			_initialTemperatureReached = false;
			SolderStarted = false;
		}

		private void Dispose(bool disposing)
		{
			// Only the explicit Dispose call releases resources; the finalizer path just marks the
			// instance disposed. The timer stops before it is disposed, pending chart tasks are
			// cancelled, and every subscription is undone.
			if (!_disposed)
			{
				if (disposing)
				{
					_processSectionTimer.Stop();
					_processSectionTimer.Dispose();
					_chartTaskCancellationTokenSource.Cancel();
					_chartTaskCancellationTokenSource.Dispose();
					_uiTaskFactory = null;
					_solderManager.SolderStateChanged -= SolderStateChangedEventHandler;
					_solderManager.SolderTimeStampChanged -= SolderManagerOnSolderTimeStampChanged;
					_eventAggregator.Unsubscribe(this);
					if (Profile != null)
					{
						Profile.PropertyChanged -= ProfileWrapperOnChanged;
						// Assigning null runs the Profile setter, which unhooks again and returns
						// early.
						Profile = null;
					}
				}

				_disposed = true;
			}
		}

		private void ExecuteSelectBorderCommand(ITargetTemperatureChartItem changedTimeZone)
		{
			// Relays the chart item chosen through SelectBorderCommand to
			// SelectedChartItemChangedEvent subscribers.
			SelectedChartItemChangedEvent?.Invoke(this, changedTimeZone);
		}

		private void InitActualGraphs()
		{
			// A full set is 14 graphs: 4 control sensors and 10 satellite or output charts. Any
			// count of 11 or more counts as already built, so an existing list is not built a
			// second time.
			if (ActualGraphs != null && ActualGraphs.Count >= 11)
			{
				return;
			}

			// Graphs come from the chart list in the HRSoft2 setting. Without that setting or its
			// Common part, no graph is added.
			var item = _settingManager.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
			
			if(item?.Common == null)
				return;
			
			var tempCtrlSensorChart = 
				item.Common.ChartList.FirstOrDefault(c => c.ChartType == PridanexChartType.TC1);
			
			if (tempCtrlSensorChart != null)
			{
				// A configured control sensor is shown only in live mode and only if its setting
				// shows it. Its color is also cached for the current-state indicator.
				var control = new TemperatureChartActualGraphViewModel
				{
					Color = tempCtrlSensorChart.SelectedChartColor,
					ChartType = PridanexChartType.TC1,
					Label = _localizationService?.GetStringByKey("TC1Label"),
					Show = IsLiveMode && tempCtrlSensorChart.Show,
					Thickness = tempCtrlSensorChart.Thickness
				};

				// The profile's control sensor is drawn 2 units thicker; for example, a thickness
				// of 1.5 becomes 3.5.
				if (Profile?.Profile?.Sensor == PridanexSensorType.TC1)
					control.Thickness = control.Thickness + 2;
				
				ActualGraphs.Add(control);
				_tc1SensorColor = tempCtrlSensorChart.SelectedChartColor;
			}
			else
			{
				// Without a setting, the graph falls back to a fixed color, is shown, and is 2.5
				// thick. That color is cached for the indicator as well.
				ActualGraphs.Add(new TemperatureChartActualGraphViewModel
				{
					Label = _localizationService?.GetStringByKey("TC1Label"), ChartType = PridanexChartType.TC1,
					Color = Colors.Yellow, Show = true, Thickness = 2.5
				});
				_tc1SensorColor = Colors.Yellow;
			}

			tempCtrlSensorChart = 
				item.Common.ChartList.FirstOrDefault(c => c.ChartType == PridanexChartType.TC2);
			
			if (tempCtrlSensorChart != null)
			{
				var control = new TemperatureChartActualGraphViewModel
				{
					Color = tempCtrlSensorChart.SelectedChartColor,
					ChartType = PridanexChartType.TC2,
					Label = _localizationService?.GetStringByKey("TC2Label"),
					Show = IsLiveMode && tempCtrlSensorChart.Show,
					Thickness = tempCtrlSensorChart.Thickness
				};
				
				if (Profile?.Profile?.Sensor == PridanexSensorType.TC2)
					control.Thickness = control.Thickness + 2;
				
				ActualGraphs.Add(control);
				_tc2SensorColor = tempCtrlSensorChart.SelectedChartColor;
			}
			else
			{
				ActualGraphs.Add(new TemperatureChartActualGraphViewModel
				{
					Color = Colors.DarkSlateBlue, ChartType = PridanexChartType.TC2, 
					Label = _localizationService?.GetStringByKey("TC2Label"), 
					Show = true, Thickness = 2.5
				});
				_tc2SensorColor = Colors.DarkSlateBlue;
			}
			
			tempCtrlSensorChart = 
				item.Common.ChartList.FirstOrDefault(c => c.ChartType == PridanexChartType.TC3);
			
			if (tempCtrlSensorChart != null)
			{
				var control = new TemperatureChartActualGraphViewModel
				{
					Color = tempCtrlSensorChart.SelectedChartColor,
					ChartType = PridanexChartType.TC3,
					Label = _localizationService?.GetStringByKey("Tc3Label"), 
					Show = IsLiveMode && tempCtrlSensorChart.Show,
					Thickness = tempCtrlSensorChart.Thickness
				};
				
				if (Profile?.Profile?.Sensor == PridanexSensorType.TC3)
					control.Thickness = control.Thickness + 2;
				
				ActualGraphs.Add(control);
				_tc3SensorColor = tempCtrlSensorChart.SelectedChartColor;
			}
			else
			{
				ActualGraphs.Add(new TemperatureChartActualGraphViewModel
				{
					Color = Colors.DarkGreen, ChartType = PridanexChartType.TC3, 
					Label = _localizationService?.GetStringByKey("Tc3Label"), 
					Show = true, Thickness = 2.5
				});
				_tc3SensorColor = Colors.DarkGreen;
			}

			tempCtrlSensorChart = 
				item.Common.ChartList.FirstOrDefault(c => c.ChartType == PridanexChartType.IRS);
			
			if (tempCtrlSensorChart != null)
			{
				var control = new TemperatureChartActualGraphViewModel
				{
					Color = tempCtrlSensorChart.SelectedChartColor,
					ChartType = PridanexChartType.IRS,
					Label = _localizationService?.GetStringByKey("IRLabel"),
					Show = IsLiveMode && tempCtrlSensorChart.Show,
					Thickness = tempCtrlSensorChart.Thickness
				};
				
				if (Profile?.Profile?.Sensor == PridanexSensorType.IRS)
					control.Thickness = control.Thickness + 2;
				
				ActualGraphs.Add(control);
				_irSensorColor = tempCtrlSensorChart.SelectedChartColor;
			}
			else
			{
				ActualGraphs.Add(new TemperatureChartActualGraphViewModel
				{
					Color = Colors.Green, ChartType = PridanexChartType.IRS, 
					Label = _localizationService?.GetStringByKey("IRLabel"), 
					Show = true, Thickness = 2.5
				});
				_irSensorColor = Colors.Green;
			}

			// The satellite and output charts follow in a fixed order. With no setting, the first
			// four default to shown and the last six to hidden.
			InitChartSetting(item.Common.ChartList, Colors.Olive, _localizationService?.GetStringByKey("IRTopLabel"),
				PridanexChartType.IRTop);

			InitChartSetting(item.Common.ChartList, Colors.Orchid,
				_localizationService?.GetStringByKey("TCHotAirLabel"), PridanexChartType.TCHotAir);

			InitChartSetting(item.Common.ChartList, Colors.PaleGreen,
				_localizationService?.GetStringByKey("TCChannelEndLabel"), PridanexChartType.TCChannelEnd);

			InitChartSetting(item.Common.ChartList, Colors.Cyan, _localizationService?.GetStringByKey("TCUSTRLabel"),
				PridanexChartType.TCUSTR);

			InitChartSetting(item.Common.ChartList, Colors.PaleTurquoise,
				_localizationService?.GetStringByKey("LeftBottomheaterLabel"), PridanexChartType.BottomLeft, false);

			InitChartSetting(item.Common.ChartList, Colors.Lime,
				_localizationService?.GetStringByKey("CenterBottomheaterLabel"), PridanexChartType.BottomCenter, false);

			InitChartSetting(item.Common.ChartList, Colors.DarkMagenta,
				_localizationService?.GetStringByKey("RightBottomheaterLabel"), PridanexChartType.BottomRight, false);

			InitChartSetting(item.Common.ChartList, Colors.LightPink,
				_localizationService?.GetStringByKey("IREmitterLabel"), PridanexChartType.IRErmitter, false);

			InitChartSetting(item.Common.ChartList, Colors.Orange,
				_localizationService?.GetStringByKey("HotAirOutputLabel"), PridanexChartType.HotAirOutput, false);

			InitChartSetting(item.Common.ChartList, Colors.Brown, _localizationService?.GetStringByKey("FanRotationKey"),
				PridanexChartType.FanRotation, false);
		}

		private void InitChartSetting(System.Collections.Generic.List<PridanexChart> chartList, Color defaultColor, 
			string label, PridanexChartType chartType, bool show = true)
		{
			// Adds one non-control graph from its setting. When the list has no entry for the
			// chart type, it uses the given default color and show flag at thickness 2.5. Unlike
			// the control sensors, Show here ignores IsLiveMode and no thickness is added.
			var tempCtrlSensorChart = 
				chartList.FirstOrDefault(c => c.ChartType == chartType);
			
			if (tempCtrlSensorChart != null)
			{
				var control = new TemperatureChartActualGraphViewModel
				{
					Color = tempCtrlSensorChart.SelectedChartColor,
					ChartType = tempCtrlSensorChart.ChartType,
					Label = label,
					Show = tempCtrlSensorChart.Show,
					Thickness = tempCtrlSensorChart.Thickness
				};
				
				ActualGraphs.Add(control);
			}
			else
			{
				ActualGraphs.Add(new TemperatureChartActualGraphViewModel
				{
					Label = label, ChartType = chartType,
					Color = defaultColor, Show = show, Thickness = 2.5
				});
			}
		}

		private void ProcessMeasurementData(object temperatureChangedEventArgs)
		{
			// Runs on the UI task factory for each queued control-sensor event. The reading of the
			// profile's control sensor decides whether plotting has begun and drives the
			// indicator. Once the solder state has left InitialState and Stopped, all four control
			// sensors are plotted.
			var controlSensorChanged = (TemperatureControlSensorChangedEvent) temperatureChangedEventArgs;
			if (Profile?.Profile?.Sensor == null)
			{
				return;
			}

			var temperature = controlSensorChanged.GetSensorTemperature(Profile.Profile.Sensor);

			if (!float.IsNaN(temperature))
			{
				// Convert.ToInt32 rounds the float to the nearest integer; for example, 180.6
				// becomes 181.
				var convertedTemperature = Convert.ToInt32(temperature);
				// The first valid reading starts the section timer and arms _ignoreFirstTimeStamp,
				// so that same reading is dropped just below and plotting begins with the next
				// one.
				SolderStarted = true;
				if (_ignoreFirstTimeStamp)
				{
					_ignoreFirstTimeStamp = false;
					return;
				}

                // While the solder manager still reports time stamp 0, readings above the initial
                // temperature are skipped. With no InitialTemperature, the lifted comparison is
                // false and the reading passes.
                if ((convertedTemperature > Profile?.Profile?.InitialTemperature) && _solderTimeStamp == 0)
				{
					return;
				}

				SetCurrentStateIndicatorValues(convertedTemperature, _solderTimeStamp);
				if (!_isIndicatorInitialized)
				{
					// The indicator color is set once per activation, from the cached color of the
					// control sensor.
					SetCurrentStateIndicatorColor(Profile.Profile.Sensor);
				}
				// Before the run or after it stops, readings below the initial temperature move
				// the indicator but are not plotted.
				if (_solderState == PridanexSolderStateType.InitialState || _solderState == PridanexSolderStateType.Stopped)
				{
					if ((convertedTemperature < Profile?.Profile?.InitialTemperature) && Profile?.Profile?.InitialTemperature!= null)
					{
						return;
					}
				}
			}

			// This is also reached when the control sensor reads NaN, so the other sensors can
			// still be plotted then.
			if (_solderState != PridanexSolderStateType.InitialState &&_solderState != PridanexSolderStateType.Stopped )
			{
				if (_ignoreFirstTimeStamp)
				{
					_ignoreFirstTimeStamp = false;
					return;
				}

				// Times beyond the profile length are capped; for example, with EntireTime 300 and
				// stamp 320 the points go in at 300.
				var solderTimeStamp = _solderTimeStamp;
				if (_solderTimeStamp > _profileViewModel.EntireTime)
				{
					solderTimeStamp = _profileViewModel.EntireTime;
				}
				AddControlSensorsToGraphs(solderTimeStamp, controlSensorChanged);
			}
		}

		private void ProcessSectionTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
		{
			// Runs once per second while SolderStarted is true. The section time counts from the
			// last reset made by SolderStarted or SetSectionStartTime.
			var sectionTime = elapsedEventArgs.SignalTime.Subtract(_processSectionStartTime).TotalSeconds;
			if (_solderState == PridanexSolderStateType.Stopped)
			{
				return;
			}

			string labelContent;
			if (_solderState == PridanexSolderStateType.InitialState)
			{
				// In InitialState the label is the initial period alone, such as 12.
				_initTimePeriod = (int) sectionTime;

				if (_initTimePeriod < 0)
				{
					_initTimePeriod = 0;
				}

				labelContent = _initTimePeriod.ToString();
			}
			else if (_solderState == PridanexSolderStateType.HeatingPhase1 || _solderState == PridanexSolderStateType.HeatingPhase2 ||
			         _solderState == PridanexSolderStateType.HeatingPhase3 || _solderState == PridanexSolderStateType.Cooling)
			{
				// HeatingPhase2, HeatingPhase3 and Cooling do not reset the section start, so this
				// figure counts on from the start of HeatingPhase1. The first figure stays frozen,
				// giving a label such as 12 \ 45.
				_solderTimePeriod = (int) sectionTime;
				if (_solderTimePeriod < 0)
				{
					_solderTimePeriod = 0;
				}

				labelContent = string.Format("{0} \\ {1}", _initTimePeriod,
					_solderTimePeriod);
			}
			else
			{
				// Any other active state adds a third figure counted from its own reset; for
				// example, HoldTemperature resets the start, giving 12 \ 45 \ 7.
				labelContent =
					string.Format("{0} \\ {1} \\ {2}", _initTimePeriod,
						_solderTimePeriod, (int) sectionTime);
			}

			_currentStateIndicator.TimeLabel = labelContent;
		}

		private void ProfileWrapperOnChanged(object sender, EventArgs eventArgs)
		{
			// Any profile property change recomputes both axis limits.
			MaxTime = CalculateTimeOffset();
			MaxTemperature = _profileViewModel.MaxTemperature;
		}

		private void SetCurrentStateIndicatorColor(PridanexSensorType sensor)
		{
			// Sensors other than these four leave the indicator color unchanged, which is
			// transparent after activation. The indicator is marked initialized in every case, so
			// the caller runs this once per activation.
			switch (sensor)
			{
				case PridanexSensorType.IRS:
					_currentStateIndicator.Color = _irSensorColor;
					break;
				case PridanexSensorType.TC1:
					_currentStateIndicator.Color = _tc1SensorColor;
					break;
				case PridanexSensorType.TC2:
					_currentStateIndicator.Color = _tc2SensorColor;
					break;
				case PridanexSensorType.TC3:
					_currentStateIndicator.Color = _tc3SensorColor;
					break;
			}

			if (!_isIndicatorInitialized)
			{
				_isIndicatorInitialized = true;
			}
		}

		private void SetCurrentStateIndicatorValues(int temperature, int time)
		{
			// Moves the indicator to the reading and its time, with the time capped at the
			// profile's EntireTime. In InitialState, a reading below the initial temperature pins
			// the indicator at time 0.
			if (_solderState == PridanexSolderStateType.InitialState)
			{
				if (temperature < Profile?.Profile?.InitialTemperature)
				{
					_currentStateIndicator.Time = 0;
				}
				else
				{
					if (time >= _profileViewModel.EntireTime)
					{
						_currentStateIndicator.Time = _profileViewModel.EntireTime;
					}
					else
					{
						_currentStateIndicator.Time = time;
					}
				}
			}
			else
			{
				if (time >= _profileViewModel.EntireTime)
				{
					_currentStateIndicator.Time = _profileViewModel.EntireTime;
				}
				else
				{
					_currentStateIndicator.Time = time;
				}
			}

			_currentStateIndicator.Temperature = temperature;
			_currentStateIndicator.TemperatureLabel = temperature.ToString();
		}

		private void SetSectionStartTime()
		{
			// Only the listed states reset the section start; the others keep counting from the
			// previous reset, and the timer label depends on this.
			if (_solderState == PridanexSolderStateType.HoldTemperature ||
			    _solderState == PridanexSolderStateType.HeatingPhase1 ||
			    _solderState == PridanexSolderStateType.InitialState ||
			    _solderState == PridanexSolderStateType.Stopped)
			{
				_processSectionStartTime = DateTime.Now;
			}
		}

		private void SolderManagerOnSolderTimeStampChanged(object sender, PridanexSolderTimeStampEventArgs pridanexSolderTimeStampEventArgs)
		{
			// Stores the solder manager's latest time stamp, which both plotting paths use as the
			// X value.
			_solderTimeStamp = pridanexSolderTimeStampEventArgs.TimeStamp;
		}

		private void SolderStateChangedEventHandler(object sender,
			PridanexSolderStateChangedEventArgs e)
		{
			// Repeated reports of the same state are ignored, so duplicates do not reset the
			// section start.
			if (_solderState == e.SolderState)
			{
				return;
			}

			_solderState = e.SolderState;
			SetSectionStartTime();
		}

		#endregion

		#region PrivateVariables

		private readonly CancellationTokenSource _chartTaskCancellationTokenSource;

		private readonly IEventAggregator _eventAggregator;

		private readonly ILocalizationService _localizationService;

		private readonly System.Timers.Timer _processSectionTimer;

		private readonly IPridanexSettingManager _settingManager;

		private readonly ISolderManager _solderManager;

		private ObservableCollection<IActualGraph> _actualGraphs;

		private ICurrentStateIndicator _currentStateIndicator;

		private bool _disposed;

		private bool _expectedCurveShow;

		private TemperatureGraphSelection _graphSelection;

		/// <summary>
		/// Set when SolderStarted turns true; the next pass through ProcessMeasurementData consumes
		/// it and drops one sample.
		/// </summary>
		private bool _ignoreFirstTimeStamp;

		private bool _initialTemperatureReached;

		/// <summary>
		/// Seconds spent in InitialState, kept in the labels of later states.
		/// </summary>
		private int _initTimePeriod;

		private Color _irSensorColor;

		private bool _isCombinedSelected;

		private bool _isDesolderSelected;

		private bool _isIndicatorInitialized;

		private bool _isLiveMode;

		private bool _isSolderSelected;

		private int _maxTemperature;

		private int _maxTime;

		private int _minTemperature;

		private int _minTime;

		/// <summary>
		/// DateTime.MinValue while the section timer is stopped.
		/// </summary>
		private DateTime _processSectionStartTime;

		private ProfileViewModel _profileViewModel;

		private DelegateCommand<ITargetTemperatureChartItem> _selectBorderCommand;

		private bool _solderStarted;

		private PridanexSolderStateType _solderState;

		private int _solderTimePeriod;

		/// <summary>
		/// Latest time stamp from the solder manager; it stays 0 until one is reported.
		/// </summary>
		private int _solderTimeStamp;

		/// <summary>
		/// Colors cached per control sensor for the current-state indicator, filled by
		/// InitActualGraphs and the setting handler.
		/// </summary>
		private Color _tc1SensorColor;

		private Color _tc2SensorColor;

		private Color _tc3SensorColor;

		/// <summary>
		/// Null when no Application existed at construction, when the dispatcher call was
		/// cancelled, or after Dispose.
		/// </summary>
		private TaskFactory _uiTaskFactory;

		#endregion
	}
}
