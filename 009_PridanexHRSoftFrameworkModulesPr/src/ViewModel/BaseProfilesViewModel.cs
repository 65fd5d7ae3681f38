using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;
using log4net;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Prism.Regions;
using System.Reflection;

namespace Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel
{
    /// <inheritdoc cref="BaseViewModel" />
    /// <summary>
    /// Base view model for the profiles
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "The members are used by view" )]
    public abstract class BaseProfilesViewModel : BaseViewModel,
                                                  IEventHandler<SelectedTimeZoneChangedEvent>,
                                                  INavigationAware
    {
        //--------------------------------------------------
        //
        // Logging
        //
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private double _boundaryThresholdGreen;
        private double _boundaryThresholdRed;

        private ICollectionView _collectionViewProfiles;
        // work copies of currently selected profile and profiles
        private ProfileDetailsViewModel _detailViewModel;
        private HeaterConfigurationViewModel _heaterConfigurationViewModel;
        private ObservableCollection<ITargetTemperatureChartItem> _heatingZoneList;
        private ImageProcessingParameterViewModel _imageProcessingParameterViewModel;
        private bool _isCopyAllVisible;
        private bool _isHeaterConfigEnabled;
        private bool _isHeaterConfigTabEnabled;
        private string _profileSearchText;
        private int _selectedTab;
        private IPridanexTimeZoneEntity _selectedZone;
        private TemperatureProfileViewModel _temperatureProfile;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseProfilesViewModel" /> class.
        /// </summary>
        /// <param name="profileManager">The profile manager.</param>
        /// <param name="solderManager"></param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="localizationService">The localization service.</param>
        /// <param name="dialogService">The notification service.</param>
        /// <param name="settingManager">The setting manager.</param>
        /// <param name="systemBoardControlManager"></param>
        protected BaseProfilesViewModel( IPridanexProfileManager profileManager,
                                         ISolderManager solderManager,
                                         IEventAggregator eventAggregator,
                                         ILocalizationService localizationService,
                                         IDialogService dialogService,
                                         IPridanexSettingManager settingManager,
                                         IPridanexSystemBoardControlManager systemBoardControlManager )
        {
            SettingManager = settingManager;
            ProfileManager = profileManager;
            SolderManager = solderManager;
            LocalizationService = localizationService;
            EventAggregator = eventAggregator;
            DialogService = dialogService;
            SystemBoardControlManager = systemBoardControlManager;

            _detailViewModel = new ProfileDetailsViewModel( LocalizationService, EventAggregator );
            HeaterConfigurationViewModel = new HeaterConfigurationViewModel();
            ImageProcessingParameterViewModel = new ImageProcessingParameterViewModel( SelectedProfile, SettingManager, 
                                                                                       SystemBoardControlManager, EventAggregator, 
                                                                                       null );

            // if there is any change about the filter text search box text we need to update the filter and refresh the list
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>( h => PropertyChanged += h, h => PropertyChanged -= h )
                      .Where( x => x.EventArgs.PropertyName.Equals( nameof( ProfileSearchText ) ) )
                      .Subscribe( x =>
                                  {
                                      // Profiles must be assigned before ProfileSearchText first
                                      // changes. The new filter may hide the current profile, so
                                      // the selection moves to the first visible one, which can
                                      // raise the view's CurrentChanging.
                                      _collectionViewProfiles.Refresh();
                                      _collectionViewProfiles.MoveCurrentToFirst();
                                  } );

            // Tab 0 is the tab HandleEvent shows when no zone is selected.
            SelectedTab = 0;

            InitBoundariesForThresholdValues();
        }

        /// <inheritdoc />
        /// <summary>
        /// lower boundary for the control ranges of the threshold values (green/red)
        /// </summary>
        public double BoundaryThresholdGreen
        {
            get { return _boundaryThresholdGreen; }
            set { SetProperty( ref _boundaryThresholdGreen, value ); }
        }

        /// <inheritdoc />
        /// <summary>
        /// upper boundary for the control ranges of the threshold values (green/red)
        /// </summary>
        public double BoundaryThresholdRed
        {
            get { return _boundaryThresholdRed; }
            set { SetProperty( ref _boundaryThresholdRed, value ); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can search.
        /// </summary>
        /// <value><c>true</c> if this instance can search; otherwise, <c>false</c>.</value>
        public bool CanSearch {
            // Searching refreshes the filter and moves the selection, so it is blocked while the
            // current profile is invalid.
            get {
                // if there is no selected profile we can "search" witch the empty string
                if (SelectedProfile == null)
                    return true;

                // otherwise the currently selected profile must be valid
                return SelectedProfile.IsValid();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [change all heater configurations].
        /// </summary>
        /// <value><c>true</c> if [change all heater configurations]; otherwise, <c>false</c>.</value>
        public bool ChangeAllHeaterConfigurations { get { return CheckHeaterConfigIDs(); }
            // The assigned value is never read. The setter flips the state reported by the getter,
            // which is true only when every time zone shares one heater config ID. Turning sharing
            // on when the configs' values differ asks for confirmation first, because every zone
            // then receives one config and the other values are dropped.
            set
            {
                // setting to false means all, do NOT change anything but set highlighted state to true
                var changeAllHeaterConfigurations = !ChangeAllHeaterConfigurations;
               if(changeAllHeaterConfigurations && NewHeaterConfigEqualsAllOthers() == false)
                {
                    if (DialogService.ShowConfirmationViewModel( "CopyAllHeaterConfigHasChangesTitle", 
                                                                 "CopyAllHeaterConfigMessage",
                                                                 "CopyAllConfirmButtonKey", "CopyAllCancleButtonKey" ) == false)
                        return;
                }
                // The configs are reassigned before the notification, so the getter already
                // reflects the new ID sharing when the view re-reads it.
                SetTimeZonesState(changeAllHeaterConfigurations);
                OnPropertyChanged(nameof(ChangeAllHeaterConfigurations));
            }
        }

        public ICommand CloneHeaterConfigurationCommand { get; set; }

        /// <summary>
        /// Gets the detail view model.
        /// </summary>
        /// <value>The detail view model.</value>
        public ProfileDetailsViewModel DetailViewModel
        {
            get { return _detailViewModel; }
            set { SetProperty( ref _detailViewModel, value ); }
        }

        /// <summary>
        /// Gets or sets the drop down height.
        /// </summary>
        /// <value>The drop down height.</value>
        public string DropDownHeight
        {
            get
            {
                // Without a placer position, the view shows the default of 50.
                if (SelectedProfile?.PlacerPosition != null)
                {
                    return Convert.ToString(SelectedProfile?.PlacerPosition?.PlacerSlowDownHeight);
                }

                return 50.ToString();
            }
            set
            {
                // default = 50
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (SelectedProfile?.PlacerPosition?.PlacerSlowDownHeight != null)
                        SelectedProfile.PlacerPosition.PlacerSlowDownHeight = 50;
                }
                else
                {
                    int val;
                    if (int.TryParse(value, out val))
                    {
                        // ensure value is in valid range
                        if (SelectedProfile?.PlacerPosition?.PlacerSlowDownHeight != null)
                        {
                            // Parsed values are clamped to 50..2000: "3000" stores 2000 and "10"
                            // stores 50. Text that is not an integer changes nothing.
                            if (val > 2000)
                                val = 2000;
                            if (val < 50)
                                val = 50;

                            // all valid values are assigned; invalid values are ignored
                            SelectedProfile.PlacerPosition.PlacerSlowDownHeight = val;
                        }
                    }
                }

                // Raised even when nothing was stored, so the view re-reads and shows the value
                // actually kept.
                OnPropertyChanged(nameof(DropDownHeight));
                Validate(nameof(DropDownHeight));
            }
        }

        /// <summary>
        /// Gets or sets the heater configuration view model.
        /// </summary>
        /// <value>The heater configuration view model.</value>
        public HeaterConfigurationViewModel HeaterConfigurationViewModel
        {
            get { return _heaterConfigurationViewModel; }
            set { SetProperty( ref _heaterConfigurationViewModel, value ); }
        }

        /// <summary>
        /// Gets or sets the heating zone list.
        /// </summary>
        /// <value>The heating zone list.</value>
        public ObservableCollection<ITargetTemperatureChartItem> HeatingZoneList
        {
            get { return _heatingZoneList; }
            set { SetProperty( ref _heatingZoneList, value ); }
        }

        /// <summary>
        /// Gets or sets the image processing parameter view model.
        /// </summary>
        /// <value>The image processing parameter view model.</value>
        public ImageProcessingParameterViewModel ImageProcessingParameterViewModel
        {
            get { return _imageProcessingParameterViewModel; }
            set { SetProperty( ref _imageProcessingParameterViewModel, value ); }
        }

        /// <summary>
        /// Before solder inspection is activ or not.
        /// </summary>
        public bool IsBeforeSolderInspectionActive
        {
            get
            {
                // Each process step is one flag bit, and setting or clearing it leaves the other
                // steps unchanged. With no profile the step reads as off and writes are ignored.
                return SelectedProfile != null && SelectedProfile.ProcessSteps.HasFlag( PridanexProcessSteps.PreSolderingInspection );
            }
            set
            {
                if (SelectedProfile == null)
                {
                    return;
                }

                // set value
                if (value)
                    SelectedProfile.ProcessSteps |= PridanexProcessSteps.PreSolderingInspection;
                else
                    SelectedProfile.ProcessSteps &= ~PridanexProcessSteps.PreSolderingInspection;
            }
        }

        public bool IsCopyAllVisible
        {
            get { return _isCopyAllVisible; }
            set { SetProperty( ref _isCopyAllVisible, value ); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is heater configuration enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is heater configuration enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsHeaterConfigEnabled
        {
            get { return _isHeaterConfigEnabled; }
            set { SetProperty( ref _isHeaterConfigEnabled, value ); }
        }

        /// <summary>
        /// Gets or sets whether the HeaterConfiguration-tab should be enabled or not
        /// </summary>
        public bool IsHeaterConfigTabEnabled
        {
            get { return _isHeaterConfigTabEnabled; }
            set { SetProperty( ref _isHeaterConfigTabEnabled, value ); }
        }

        /// <summary>
        /// InspectionIn is activ or not.
        /// </summary>
        public bool IsInspectionActive
        {
            get
            {
                return SelectedProfile != null && SelectedProfile.ProcessSteps.HasFlag( PridanexProcessSteps.Inspection );
            }
            set
            {
                if (SelectedProfile == null)
                {
                    return;
                }

                // set value
                if (value)
                    SelectedProfile.ProcessSteps |= PridanexProcessSteps.Inspection;
                else
                    SelectedProfile.ProcessSteps &= ~PridanexProcessSteps.Inspection;
            }
        }

        /// <summary>
        /// Placement is activ or not.
        /// </summary>
        public bool IsPlacementActive
        {
            get
            {
                return SelectedProfile != null && SelectedProfile.ProcessSteps.HasFlag( PridanexProcessSteps.Place );
            }
            set
            {
                if (SelectedProfile == null)
                {
                    return;
                }
                
                // set value
                if (value)
                    SelectedProfile.ProcessSteps |= PridanexProcessSteps.Place;
                else
                    SelectedProfile.ProcessSteps &= ~PridanexProcessSteps.Place;
            }
        }

        /// <summary>
        /// Solder Stage is activ or not.
        /// </summary>
        public bool IsSolveInActive
        {
            get
            {
                return SelectedProfile != null && SelectedProfile.ProcessSteps.HasFlag( PridanexProcessSteps.Solder );
            }
            set
            {
                if (SelectedProfile == null)
                {
                    return;
                }

                // set value
                if (value)
                    SelectedProfile.ProcessSteps |= PridanexProcessSteps.Solder;
                else
                    SelectedProfile.ProcessSteps &= ~PridanexProcessSteps.Solder;
            }
        }

        /// <summary>
        /// SolderOut is activ or not.
        /// </summary>
        public bool IsSolveOutActive
        {
            get
            {
                return SelectedProfile != null && SelectedProfile.ProcessSteps.HasFlag( PridanexProcessSteps.Desolder );
            }
            set
            {
                if (SelectedProfile == null)
                {
                    return;
                }

                // set value
                if (value)
                    SelectedProfile.ProcessSteps |= PridanexProcessSteps.Desolder;
                else
                    SelectedProfile.ProcessSteps &= ~PridanexProcessSteps.Desolder;
            }
        }

        /// <summary>
        /// Gets or sets the maximum temperature.
        /// </summary>
        /// <value>The maximum temperature.</value>
        public string MaxTemperature
        {
            get { return SelectedProfile != null ? Convert.ToString( SelectedProfile.MaxTemperature ) : string.Empty; }
            set
            {
                // default = 20°C
                if (string.IsNullOrWhiteSpace( value ))
                {
                    // Blank input resets the value to 20. Nothing is written when no profile is
                    // selected or its MaxTemperature is null.
                    if (SelectedProfile?.MaxTemperature != null) SelectedProfile.MaxTemperature = 20;
                }
                else
                {
                    int val;
                    if (int.TryParse( value, out val ))
                    {
                        // ensure value is in valid range
                        if (SelectedProfile?.MaxTemperature != null)
                        {
                            // Clamped to 20..300: "350" stores 300 and "5" stores 20. Non-integer
                            // text is ignored, and the notification below makes the view show the
                            // stored value again.
                            if (val > 300)
                                val = 300;
                            if (val < 20)
                                val = 20;

                            // all valid values are assigned; invalid values are ignored
                            SelectedProfile.MaxTemperature = val;
                        }
                    }
                }

                OnPropertyChanged( nameof( MaxTemperature ) );
            }
        }

        /// <summary>
        /// Gets or sets the view of the profiles.
        /// </summary>
        /// <value>The view of the profiles.</value>
        public ICollectionView Profiles
        {
            get { return _collectionViewProfiles; }
            set { SetProperty( ref _collectionViewProfiles, value ); }
        }

        /// <summary>
        /// Gets or sets the profile search text.
        /// </summary>
        /// <value>The profile search text.</value>
        public string ProfileSearchText
        {
            get { return _profileSearchText; }
            set { SetProperty( ref _profileSearchText, value ); }
        }

        /// <summary>
        /// Gets or sets the selected tab.
        /// </summary>
        /// <value>The selected tab.</value>
        public int SelectedTab
        {
            get { return _selectedTab; }
            set { SetProperty( ref _selectedTab, value ); }
        }

        //--------------------------------------------------
        //
        // Heatingchartviewmodel and Heaterconfigviewmodel
        // Get-/Setter
        //
        /// <summary>
        /// Gets or sets the selected time zone.
        /// </summary>
        /// <value>The selected time zone.</value>
        public IPridanexTimeZoneEntity SelectedTimeZone
        {
            get { return _selectedZone; }
            set
            {
                SetProperty( ref _selectedZone, value );
                // Heater config editing is enabled exactly when a zone is selected.
                IsHeaterConfigEnabled = _selectedZone != null;
                // Published on every assignment, even when the value is the same. This instance
                // gets the event back through HandleEvent only while subscribed, between
                // OnNavigatedTo and OnNavigatedFrom.
                EventAggregator.Publish( new SelectedTimeZoneChangedEvent( _selectedZone ) );
            }
        }

        /// <summary>
        /// Gets or sets the temperature profile.
        /// </summary>
        /// <value>The temperature profile.</value>
        public TemperatureProfileViewModel TemperatureProfile
        {
            get { return _temperatureProfile; }
            set
            {
                // Handlers are removed from the old profile view model before it is replaced. This
                // stops a replaced instance from calling SetHeatingZoneLists or changing the zone
                // selection here.
                if (_temperatureProfile != null)
                {
                    _temperatureProfile.SelectedChartItemChangedEvent -= SelectedChartItemChangedEventHandler;
                    _temperatureProfile.PropertyChanged -= TemperatureProfilePropertyChangedEventHandler;
                }

                SetProperty( ref _temperatureProfile, value );
                if (_temperatureProfile != null)
                {
                    _temperatureProfile.PropertyChanged += TemperatureProfilePropertyChangedEventHandler;
                    _temperatureProfile.SelectedChartItemChangedEvent += SelectedChartItemChangedEventHandler;
                }
                   
            }
        }

        /// <summary>
        /// Gets the notification service.
        /// </summary>
        /// <value>The notification service.</value>
        protected IDialogService DialogService { get; }

        /// <summary>
        /// Gets the event aggregator.
        /// </summary>
        /// <value>The event aggregator.</value>
        protected IEventAggregator EventAggregator { get; }

        /// <summary>
        /// Gets the localization service.
        /// </summary>
        /// <value>The localization service.</value>
        protected ILocalizationService LocalizationService { get; }

        /// <summary>
        /// Gets or sets the profile entities.
        /// </summary>
        /// <value>The profile entities.</value>
        protected ObservableCollection<IPridanexProfileEntity> ProfileEntities { get; set; }

        /// <summary>
        /// Gets the profile manager.
        /// </summary>
        /// <value>The profile manager.</value>
        protected IPridanexProfileManager ProfileManager { get; }

        /// <summary>
        /// Gets or sets the selected profile original.
        /// </summary>
        /// <value>The selected profile original.</value>
        protected IPridanexProfileEntity SelectedProfileOriginal { get; set; }

        /// <summary>
        /// Gets the selected profile.
        /// </summary>
        /// <value>The selected profile.</value>
        public abstract IPridanexProfileEntity SelectedProfile { get; protected set; }

        /// <summary>
        /// Gets the setting manager.
        /// </summary>
        /// <value>The setting manager.</value>
        protected IPridanexSettingManager SettingManager { get; }

        /// <summary>
        /// Gets the solder manager.
        /// </summary>
        /// <value>The solder manager.</value>
        protected ISolderManager SolderManager { get; }

        /// <summary>
        /// Gets the system board control manager.
        /// </summary>
        /// <value>The system board control manager.</value>
        protected IPridanexSystemBoardControlManager SystemBoardControlManager { get; }

        //--------------------------------------------------
        //
        // Methods
        //

        /// <summary>
        /// Change Highlight state for all timeZones in the list
        /// </summary>
        /// <param name="list"></param>
        /// <param name="highlight"></param>
        public void ChangeHighlightStateAll( ObservableCollection<ITargetTemperatureChartItem> list, bool highlight )
        {
            list.ForEach( item => { item.IsZoneHighlighted = highlight; } );
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="event">The event.</param>
        public void HandleEvent( SelectedTimeZoneChangedEvent @event )
        {
            if (HeaterConfigurationViewModel == null)
                return;
            // With no zone, tab 0 is shown and the edited config is cleared. With a zone, tab 1
            // shows that zone's config.
            if (@event?.SelectedTimeZone == null )
            {
                SelectedTab = 0;
                HeaterConfigurationViewModel.HeaterConfig = null;
            }
            else
            {
                SelectedTab = 1;
                HeaterConfigurationViewModel.HeaterConfig = @event.SelectedTimeZone?.HeaterConfig;
            }
        }

        /// <summary>
        /// Determine whether the instance considered as navigation target.
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public bool IsNavigationTarget( NavigationContext navigationContext )
        {
            // The same instance is reused for every navigation to this view.
            return true;
        }

        /// <summary>
        /// Called when [navigated from].
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedFrom( NavigationContext navigationContext )
        {
            // Leaving the view unsubscribes, so HandleEvent runs only while the view is active.
            EventAggregator.Unsubscribe( this );
        }

        /// <summary>
        /// Called when [navigated to].
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedTo( NavigationContext navigationContext )
        {
            EventAggregator.Subscribe( this );
        }

        /// <summary>
        /// observe highlight state changes of timeZone to display entities further
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void TimeZoneItemChangedEventHandler( object sender, PropertyChangedEventArgs e )
        {
            if (e.PropertyName == "IsZoneHighlighted")
            {
                var item = sender as ITargetTemperatureChartItem;
                // With the handler detached, the item's highlight is set back to its state before
                // this change. SetSelectedTimeZones below then reads that earlier state and
                // applies the toggle itself. Example: a click sets true, this line sets it back to
                // false, and SetSelectedTimeZones then highlights and selects the zone. Without
                // detaching, the reset would raise this handler again.
                if (item != null && item.IsZoneHighlighted)
                {
                    // unregister while changing IsZoneHighlighted
                    item.PropertyChanged -= TimeZoneItemChangedEventHandler;
                    item.IsZoneHighlighted = false;
                    item.PropertyChanged += TimeZoneItemChangedEventHandler;
                }
                else if(item != null)
                {
                    item.PropertyChanged -= TimeZoneItemChangedEventHandler;
                    item.IsZoneHighlighted = true;
                    item.PropertyChanged += TimeZoneItemChangedEventHandler;
                }

                // set property to highlighted Item as selectedTimZone
                SelectedChartItemChangedEventHandler(sender, item);
            }
        }

        /// <summary>
        /// Runs before the current item of Profiles changes. No dialog is shown when nothing is
        /// selected or when the profile is no longer in ProfileEntities.
        /// </summary>
        protected void BeforeSelectedProfileChanged( object sender, CurrentChangingEventArgs e )
        {
            // nothing selected so nothing to do
            if (SelectedProfile == null)
                return;

            // don't save profiles which are marked for deletion
            if (ProfileEntities.FirstOrDefault( p => p.ID == SelectedProfile.ID ) == null)
                return;

            // check only if there is a new selected profile and the previous is invalid
            if (SelectedProfile != null && !IsProfileValid())
            {
                // A true result from the dialog cancels the change, where the event allows it, and
                // keeps the invalid profile selected. A false result lets the selection move on
                // without touching the work copy here.
                try
                {
                    // ask the user whether he wants to discard the changes or not
                    if (DialogService.ShowConfirmationViewModel( "ProfileIsNotValidTitle", 
                                                                 "ProfileInvalidDataMessage",
                                                                 "CorrectErrorsButtonKey",
                                                                 "DiscardChangesButtonKey"))
                    {
                        // cancel change if we want to keep it
                        if (e.IsCancelable)
                            e.Cancel = true;
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // somebody want to change profile while this selection change is just in progress
                    // this exception does not matter because this selection changing will not be finished
                    if (Logger.IsWarnEnabled)
                        Logger.Warn("InvalidOperationException occurs in BeforeSelectedProfileChanged of BaseProileViewModel.", ex );
                }
            }
        }

        /// <summary>
        /// Determines whether this instance has profile changed.
        /// </summary>
        /// <returns><c>true</c> if this instance has profile changed; otherwise, <c>false</c>.</returns>
        protected bool HasProfileChanged()
        {
            // A changed flag on the profile or on any of its parts only triggers the comparison.
            // The result is true only when an original exists and differs from the work copy;
            // without an original, the profile counts as unchanged. Only the profile's own flag is
            // reset, and flags on child entities stay set.
            if (SelectedProfile == null)
            {
                return false;
            }

            // profile changed (regardless of whether there was really a change made or not)
            if (SelectedProfile.HasChanged
                || SelectedProfile.ImageProcessingParameter != null && SelectedProfile.ImageProcessingParameter.HasChanged
                || SelectedProfile.PlacerPosition != null && SelectedProfile.PlacerPosition.HasChanged
                || SelectedProfile.TimeZones != null && SelectedProfile.TimeZones.Any( t => t.HasChanged )
                || (SelectedProfile.TimeZones != null && SelectedProfile.TimeZones.Select( tz => tz.HeaterConfig ).Any( h => h.HasChanged )))
            {
                // examine if some work copy really changed
                // check if SelectedProfile really changed or has the same values as SelectedProfileOriginal
                // (ChangedEvent / SelectedProfile.HasChanged always gets triggered on selection. but these changes
                //  should not be saved in database)
                if (SelectedProfileOriginal == null || SelectedProfileOriginal.IsEqual( SelectedProfile ))
                {
                    // has not that much changed that import would be required: reset changed flag
                    SelectedProfile.HasChanged = false;
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Initializes the filter.
        /// </summary>
        protected void InitializeFilter()
        {
            if (Profiles != null)
            {
                try
                {
                    Profiles.Filter = ProfileFilter;
                }
                catch (InvalidOperationException ex)
                {
                    // somebody want to change profile while this selection change is just in progress
                    // this exception does not matter because this selection changing will not be finished
                    if (Logger.IsWarnEnabled)
                        Logger.Warn( "InvalidOperationException occurs in InitializeFilter of BaseProfileViewModel.", ex );
                }
            }
        }

        /// <summary>
        /// Determines whether the profile is valid.
        /// </summary>
        /// <returns><c>true</c> if profile is valid; otherwise, <c>false</c>.</returns>
        protected bool IsProfileValid()
        {
            // determine if profile is valid or not
            return SelectedProfile.IsValid() &&
                   SelectedProfile.ImageProcessingParameter != null && SelectedProfile.ImageProcessingParameter.IsValid() &&
                   SelectedProfile.PlacerPosition != null && SelectedProfile.PlacerPosition.IsValid() &&
                   SelectedProfile.TimeZones != null &&
                   SelectedProfile.TimeZones.All( t => t.IsValid() ) &&
                   (SelectedProfile.TimeZones != null && SelectedProfile.TimeZones.Select( tz => tz.HeaterConfig ).All( h => h != null && h.IsValid() ));
        }

        /// <summary>
        /// Replaces the profile work copy by the original profile
        /// </summary>
        protected void ReplaceProfileWorkCopyByOriginal()
        {
            // Requires a selected profile. The original is read again from the profile manager and
            // put at the work copy's index, so the list order is kept. If the work copy is not in
            // the list, nothing is replaced.
            var profileOriginal = ProfileManager.GetProfile( SelectedProfile.ID );
            var profile = ProfileEntities.FirstOrDefault( p => p.ID == SelectedProfile.ID );

            if (profileOriginal == null)
            {
                // if original is null and work copy exists in list, remove it
                // this actually should never occur, but could happen in the cancellation branch
                // after setting a new currentmachine or on the user tries to close the window
                if (profile != null)
                    ProfileEntities.Remove( profile );
            }
            else
            {
                // replace profile in list
                var index = ProfileEntities.IndexOf( profile );
                if (index >= 0) ProfileEntities[ index ] = profileOriginal;
            }
        }

        /// <summary>
        /// Processes the selected profile changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void SelectedProfileChanged( object sender, EventArgs e )
        {
            // The properties notified below read SelectedProfile, so their notifications must
            // follow this assignment.
            SelectedProfile = Profiles.CurrentItem as IPridanexProfileEntity;

            OnPropertyChanged( nameof(MaxTemperature) );
            OnPropertyChanged( nameof(DropDownHeight) );
            OnPropertyChanged( nameof(CanSearch) );

            // heating zone lists
            SetHeatingZoneLists();

            // change all heater configurations
            OnPropertyChanged( nameof(ChangeAllHeaterConfigurations) );
        }

        /// <summary>
        /// are heater config values equals - needs to be proper implemented in IsEqual-funktion of entity...
        /// </summary>
        /// <param name="heaterConfig"></param>
        /// <param name="heaterConfig2"></param>
        /// <returns></returns>
        private bool AreHeaterConfigValuesEquals( IPridanexHeaterConfigEntity heaterConfig,
                                                  IPridanexHeaterConfigEntity heaterConfig2 )
        {
            // Values are compared field by field, and IDs are not compared, so two clones with
            // different IDs count as equal. A field added to the heater config entity is ignored
            // here unless it is also added to this list.
            return heaterConfig.BottomHeaterFixed1 == heaterConfig2.BottomHeaterFixed1 &&
                   heaterConfig.BottomHeaterFixed2 == heaterConfig2.BottomHeaterFixed2 &&
                   heaterConfig.BottomHeaterFixed3 == heaterConfig2.BottomHeaterFixed3 &&
                   heaterConfig.BottomZone1Enabled == heaterConfig2.BottomZone1Enabled &&
                   heaterConfig.BottomZone2Enabled == heaterConfig2.BottomZone2Enabled &&
                   heaterConfig.BottomZone3Enabled == heaterConfig2.BottomZone3Enabled &&
                   heaterConfig.TopInnerZoneEnabled == heaterConfig2.TopInnerZoneEnabled &&
                   heaterConfig.TopOuterZoneEnabled == heaterConfig2.TopOuterZoneEnabled &&
                   heaterConfig.HotAirEnabled == heaterConfig2.HotAirEnabled &&
                   heaterConfig.IREnabled == heaterConfig2.IREnabled &&
                   heaterConfig.PipetteHeatingEnabled == heaterConfig2.PipetteHeatingEnabled &&
                   heaterConfig.BottomBoostZone1 == heaterConfig2.BottomBoostZone1 &&
                   heaterConfig.BottomBoostZone2 == heaterConfig2.BottomBoostZone2 &&
                   heaterConfig.BottomBoostZone3 == heaterConfig2.BottomBoostZone3 &&
                   heaterConfig.ContactOffset == heaterConfig2.ContactOffset &&
                   heaterConfig.Fan == heaterConfig2.Fan &&
                   heaterConfig.HeaterBalance == heaterConfig2.HeaterBalance &&
                   heaterConfig.IR2FanBalance == heaterConfig2.IR2FanBalance;
        }
        /// <summary>
        /// Determine if all the selected TimeZones have The same HeaterConfig.
        /// </summary>
        /// <returns></returns>
        private bool CheckHeaterConfigIDs()
        {
            // Returns false when there is no heating zone list, even if all zones share one
            // config. It also returns false when the profile has no time zones, so sharing shows
            // as off while no graph is selected.
            if (HeatingZoneList == null)
            {
                return false;
            }
            // get first item
            var firstItem = SelectedProfile?.TimeZones?.FirstOrDefault();
            if (firstItem == null)
                return false;
            // check heaterConfig
            foreach (var item in SelectedProfile.TimeZones)
            {
                if (item.HeaterConfig.ID != firstItem.HeaterConfig.ID)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Inits the boundaries for threshold values.
        /// </summary>
        private void InitBoundariesForThresholdValues()
        {
            // set min and max entries for threshold values
            if (SettingManager != null)
            {
                {
                    // A missing or non-numeric setting leaves the boundary at 0. double.TryParse
                    // uses the current culture, so the decimal separator in the stored text must
                    // match it.
                    var settingValue = SettingManager.GetSetting( "ThresholdBoundaryRed" );
                    double value;
                    if (settingValue != null && double.TryParse( settingValue.ToString(), out value ))
                        BoundaryThresholdRed = value;
                }

                {
                    object settingValue = SettingManager.GetSetting( "ThresholdBoundaryGreen" );
                    double value;
                    if (settingValue != null && double.TryParse( settingValue.ToString(), out value ))
                        BoundaryThresholdGreen = value;
                }
            }
        }

        /// <summary>
        /// Checks if heater configuration values are equals.
        /// </summary>
        /// <returns>true if all heater configs has same values</returns>
        private bool NewHeaterConfigEqualsAllOthers()
        {
            // The first zone of the heating list holds the config that would be shared. Its values
            // are checked against every time zone of the profile, including the first zone itself.
            var first = HeatingZoneList.First() as ProfileTimeZoneViewModel;
            var newConfig = first?.TimeZone.HeaterConfig;
            return SelectedProfile.TimeZones.All( timeZone => AreHeaterConfigValuesEquals( timeZone.HeaterConfig, newConfig ) );
        }

        /// <summary>
        /// Profiles the filter.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if filter matches; otherwise <c>false</c>.</returns>
        private bool ProfileFilter( object item )
        {
            // A blank search shows every profile. Matching is a case-insensitive substring test on
            // the name, for example "tab" matches "Stable 2". Null entries and entries without a
            // name always stay visible.
            if (string.IsNullOrWhiteSpace( ProfileSearchText ))
            {
                return true;
            }

            var p = (IPridanexProfileEntity)item;

            return p == null || p.ProfileName == null || p.ProfileName.ToUpper().Contains( ProfileSearchText.ToUpper() );
        }

        /// <summary>
        /// Called to pass changedTimeZone from the temperatures chart.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="changedTimeZone">The changed time zone item.</param>
        private void SelectedChartItemChangedEventHandler( object sender, ITargetTemperatureChartItem changedTimeZone )
        {
            SetSelectedTimeZones( changedTimeZone );
        }

        /// <summary>
        /// Sets the heater configuration to all items.
        /// </summary>
        /// <param name="changeAllHeaterConfigurations">if set to <c>true</c> [change all heater configurations].</param>
        private void SetHeaterConfigurationToAllItems( bool changeAllHeaterConfigurations )
        {
            // get the heaterConfig from SelectedTimZone if there is one What means the user selected a TimeZone to this point
            // Otherwise get the first heaterConfig (possible if user unchecked the changeAllhaterConfigButton without selection any timeZone)
            var heaterConfig = SelectedTimeZone?.HeaterConfig ?? (HeatingZoneList.First() as ProfileTimeZoneViewModel)?.TimeZone?.HeaterConfig;

            // change HeaterConfig in all items
            foreach (var t in SelectedProfile.TimeZones)
            {
                // if false: every item gets its own copy
                if (changeAllHeaterConfigurations == false)
                {
                    // Each zone gets its own clone with a fresh ID. The values are identical but
                    // the IDs differ, so CheckHeaterConfigIDs reports false and sharing shows as
                    // off.
                    t.HeaterConfig = heaterConfig.Clone() as IPridanexHeaterConfigEntity;
                    if(t.HeaterConfig != null) t.HeaterConfig.ID = Guid.NewGuid(); 
                }
                else
                {
                    // Every zone references the same instance, so an edit through one zone shows
                    // in all of them and all IDs match.
                    t.HeaterConfig = heaterConfig;
                }
            }
        }

        /// <summary>
        /// Sets the heating zone lists.
        /// </summary>
        private void SetHeatingZoneLists()
        {
            // In live mode the heating zone lists are left untouched.
            if (TemperatureProfile == null || TemperatureProfile.IsLiveMode)
            {
                return;
            }

            // Highlights on both graphs are cleared, so no zone stays marked once the selection
            // returns to Both.
            if (TemperatureProfile.Selection == TemperatureGraphSelection.Both)
            {
                if (HeatingZoneList != null)
                {
                    foreach (var item in HeatingZoneList)
                    {
                        item.PropertyChanged -= TimeZoneItemChangedEventHandler;
                    }
                }

                TemperatureProfile.Profile?.DesolderTargetGraph.TargetItems?.ForEach( item => { item.IsZoneHighlighted = false; } );
                TemperatureProfile.Profile?.SolderTargetGraph.TargetItems?.ForEach( item => { item.IsZoneHighlighted = false; } );

                HeatingZoneList = null;
                IsHeaterConfigTabEnabled = false;
                IsCopyAllVisible = false;
            }
            else if (TemperatureProfile.Selection == TemperatureGraphSelection.DesolderGraph)
            {
                // SetNewHeatingZoneList drops the first chart item (top label) and the last
                // (conveyor line). ToList hands it a copy, so the graph's own TargetItems keep
                // both. Example: five chart items leave three heating zones.
                SetNewHeatingZoneList( TemperatureProfile.Profile?.DesolderTargetGraph.TargetItems?.ToList() );
            }
            else if (TemperatureProfile.Selection == TemperatureGraphSelection.SolderGraph)
            {
                SetNewHeatingZoneList( TemperatureProfile.Profile?.SolderTargetGraph.TargetItems?.ToList() );
            }
            // Runs for every selection, including Both. With no list it assigns null, which
            // publishes the change, so HandleEvent returns to tab 0 and clears the heater config.
            // It also replaces any zone chosen inside SetNewHeatingZoneList with the first zone.
            SelectedTimeZone = (HeatingZoneList?.First() as ProfileTimeZoneViewModel)?.TimeZone;
            OnPropertyChanged( nameof(ChangeAllHeaterConfigurations) );
            
        }

        /// <summary>
        /// Sets the new heating zone list.
        /// </summary>
        /// <param name="list">The list.</param>
        private void SetNewHeatingZoneList( List<ITargetTemperatureChartItem> list )
        {
            // first item in Chart is TopLabel, so remove
            list?.Remove( list.First() );
            // last item in Chart is ConveyorLine, so remove
            list?.RemoveAt( list.Count - 1 );

            // Handlers on the old items are removed before the list is replaced, so items that are
            // no longer shown cannot drive the selection.
            if (HeatingZoneList != null)
            {
                foreach (var item in HeatingZoneList)
                {
                    item.PropertyChanged -= TimeZoneItemChangedEventHandler;
                }
            }

            // no chart items available, so there is no heating zone list to show
            if (list == null)
            {
                HeatingZoneList = null;
                IsHeaterConfigTabEnabled = false;
                IsCopyAllVisible = false;
                return;
            }

            // set list
            HeatingZoneList = new ObservableCollection<ITargetTemperatureChartItem>( list );
            // Read only after HeatingZoneList is assigned, because the getter returns false while
            // the list is null. A true result highlights every zone, and a false result highlights
            // and selects only the first zone.
            var isAllHighlighted = ChangeAllHeaterConfigurations;

            foreach (var item in HeatingZoneList)
            {
                item.IsZoneHighlighted = isAllHighlighted;

                item.PropertyChanged += TimeZoneItemChangedEventHandler;
            }

            // no isHighlighted = true from any TimeZone so set first TimeZone as Selected
            if (!isAllHighlighted)
            {
                // Used when configs are not shared: only the first zone is highlighted and becomes
                // the selected time zone.
                var vm = HeatingZoneList?.First() as ProfileTimeZoneViewModel;
                vm.IsZoneHighlighted = true;
                SelectedTimeZone = vm.TimeZone;
            }

            IsHeaterConfigTabEnabled = true;
            IsCopyAllVisible = true;
        }

        /// <summary>
        /// Sets the selected time zones.
        /// </summary>
        /// <param name="changedTimeZone">The changed time zone item.</param>
        private void SetSelectedTimeZones( ITargetTemperatureChartItem changedTimeZone )
        {
            var timeZoneVM = changedTimeZone as ProfileTimeZoneViewModel;
            // wasHighlighted holds the highlight state before the toggle. In shared mode, a true
            // value deselects the zone and un-highlights every zone, and a false one highlights all of
            // them.
            var wasHighlighted = changedTimeZone.IsZoneHighlighted;
            // The changed item stays detached for the whole method, so writes to its
            // IsZoneHighlighted here do not re-enter TimeZoneItemChangedEventHandler.
            changedTimeZone.PropertyChanged -= TimeZoneItemChangedEventHandler;

            // if ChangeAllHeaterConfigurations is true the change all TimeZones are highlighted 
            // to show that all of them will be changed
            if (ChangeAllHeaterConfigurations)
            {
                // if wasHighlighted is true then the changedTimeZone.IsZoneHighlighted is false (lost focus) so no TimeZone is selected
                if (wasHighlighted)
                {
                    SelectedTimeZone = null;
                }
                else if (SelectedTimeZone == null)
                {
                    // for better userexperience set SelectedTimeZone to first item of HeatingList if it is null
                    SelectedTimeZone = (HeatingZoneList?.FirstOrDefault() as ProfileTimeZoneViewModel)?.TimeZone;
                }

                // change state of all Highlight states to the selected timeZone
                HeatingZoneList.ForEach( item => { item.IsZoneHighlighted = !wasHighlighted; } );
            }
            else
            {
                // otherwise change highlight state of chart items
                foreach (var item in HeatingZoneList)
                {
                    if (item == changedTimeZone)
                    {
                        // A highlighted zone is un-highlighted and deselected, and any other zone
                        // is highlighted and selected. A chart item that is not a
                        // ProfileTimeZoneViewModel is left unchanged.
                        if (timeZoneVM != null && changedTimeZone.IsZoneHighlighted)
                        {
                            changedTimeZone.IsZoneHighlighted = false;
                            SelectedTimeZone = null;
                        }
                        else if (timeZoneVM != null)
                        {
                            changedTimeZone.IsZoneHighlighted = true;
                            SelectedTimeZone = timeZoneVM.TimeZone;
                        }
                    }
                    else
                    {
                        // IMPORTANT: Need to remove the EventHandler before Delesect any item otherwise TimeZoneItemChangedEventHandler will be executed again
                        item.PropertyChanged -= TimeZoneItemChangedEventHandler;
                        item.IsZoneHighlighted = false;
                        item.PropertyChanged += TimeZoneItemChangedEventHandler;
                    }
                }
            }

            // Reattached only after all highlight writes. Every path through the method reaches
            // this line, so the item keeps reacting to later clicks.
            changedTimeZone.PropertyChanged += TimeZoneItemChangedEventHandler;
        }

        /// <summary>
        /// Sets the time zones state.
        /// </summary>
        /// <param name="changeAllHeaterConfigurations">if set to <c>true</c> [change all heater configurations].</param>
        private void SetTimeZonesState( bool changeAllHeaterConfigurations )
        {
            // Configs are reassigned before the highlights change, so the shared or unshared state
            // is final first. Afterwards the first zone is highlighted and selected in either
            // mode.
            SetHeaterConfigurationToAllItems( changeAllHeaterConfigurations );
            if (changeAllHeaterConfigurations)
            {
                ChangeHighlightStateAll( HeatingZoneList, changeAllHeaterConfigurations );
            }
            else
            {
                ChangeHighlightStateAll( HeatingZoneList, changeAllHeaterConfigurations );
            }
            // select first zone on change
            var first = HeatingZoneList.First() as ProfileTimeZoneViewModel;
            if (first != null)
            {
                first.IsZoneHighlighted = true;
                SelectedTimeZone = first.TimeZone;
            }
        }

        /// <summary>
        /// Called on any property changed State of the TemperatureProfile
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void TemperatureProfilePropertyChangedEventHandler( object sender, PropertyChangedEventArgs e )
        {
            // Only a change of graph selection rebuilds the heating zone list.
            if (e.PropertyName == "Selection")
                SetHeatingZoneLists();
        }
    }
}
