/*
 * Presents a soldering profile as two temperature-over-time curves, a solder curve and a desolder
 * curve, with the Tpipette and Tliquid markers placed on them, and keeps the curves and markers
 * consistent while zones are edited. The constructor wraps the profile's time zones in
 * ProfileTimeZoneViewModel objects and sorts them into two ordered lists. It then links each list
 * as a doubly chained sequence and builds one target graph per list. Every wrapper's change event
 * runs WrapperOnChanged, which moves the markers and recomputes the overall duration. When the
 * profile is synchronized, curve-specific zones are mirrored between the lists by position, in the
 * direction chosen by SelectionChanged. The initial zone and the heating zones are the same
 * wrapper objects in both lists, so edits to them reach both curves without mirroring.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;
using Microsoft.Practices.ObjectBuilder2;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel
{
    /// <summary>
    /// Also handles language-change events, so the two graph labels follow the current language.
    /// </summary>
    public class ProfileViewModel : BaseViewModel, IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        #region Fields

        /// <summary>
        /// Used to subscribe this view model and handed to every zone wrapper.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The localization service.
        /// </summary>
        private readonly ILocalizationService _localizationService;

        /// <summary>
        /// Only passed on to the zone wrappers; nothing in this class reads it.
        /// </summary>
        private readonly IPridanexSettingManager _settingManager;

        /// <summary>
        /// Rebuilt as a whole each time the desolder wrapper list is assigned.
        /// </summary>
        private ITargetGraph _desolderTargetGraph;

        /// <summary>
        /// Last value written by CalculateEntireTime; stays 0 until both graphs exist.
        /// </summary>
        private int _entireTime;

        /// <summary>
        /// Remembered so that toggling IsSynchronized can reapply the mirror registration for the
        /// current selection; set to Both when a profile is given.
        /// </summary>
        private TemperatureGraphSelection _selectedGraph;

        private ITargetGraph _solderTargetGraph;

        /// <summary>
        /// Ordered desolder wrappers: initial zone, heating zones, pre-desoldering, desoldering,
        /// then cool-down. The first two groups are shared with the solder list.
        /// </summary>
        private ObservableCollection<ProfileTimeZoneViewModel> _timeZonesDesolder;

        /// <summary>
        /// Ordered solder wrappers: initial zone, heating zones, pre-soldering, soldering, then
        /// cool-down.
        /// </summary>
        private ObservableCollection<ProfileTimeZoneViewModel> _timeZonesSolder;

        private ITargetTemperatureChartItem _tLiquidDesolder;

        private ITargetTemperatureChartItem _tLiquidSolder;

        private ITargetTemperatureChartItem _tPipette;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Subscribes before the null check, so a view model built without a profile still receives
        /// language events. In that case no markers, lists or graphs are created and Profile stays
        /// null.
        /// </summary>
        public ProfileViewModel(IPridanexProfileEntity profile, IEventAggregator eventAggregator,
            IPridanexSettingManager settingManager, ILocalizationService localizationService)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            _settingManager = settingManager;
            _localizationService = localizationService;

            if (profile == null)
            {
                return;
            }

            _selectedGraph = TemperatureGraphSelection.Both;

            Profile = profile;

            Tpipette = new TemperatureChartTpipetteViewModel(Profile, "TP");

            TliquidSolder = new TemperatureChartTliquidViewModel(Profile,
                _localizationService?.GetStringByKey("TLSolderLabel"));
            TliquidDesolder = new TemperatureChartTliquidViewModel(Profile,
                _localizationService?.GetStringByKey("TLDesolderLabel"));
            // Handlers are attached only after all three markers exist, because the Tliquid
            // handlers write into each other. Until the zone lists are built below, each handler
            // returns at once.
            Tpipette.PropertyChanged += CalculateTpipette;
            TliquidSolder.PropertyChanged += CalculateTLiquidSolder;
            TliquidDesolder.PropertyChanged += CalculateTLiquidDesolder;

            // Builds both lists and graphs. Throws InvalidDataException when the profile is
            // synchronized and the two curves end up with different zone counts.
            CreateTimeZoneWrapperLists(Profile.TimeZones);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Replaced whenever the desolder list is assigned; marked as a data member for
        /// data-contract serialization.
        /// </summary>
        [DataMember]
        public ITargetGraph DesolderTargetGraph
        {
            get { return _desolderTargetGraph; }
            private set { SetProperty(ref _desolderTargetGraph, value); }
        }

        /// <summary>
        /// Recomputed on every read, so bindings always get the larger of the two curve end times.
        /// </summary>
        public int EntireTime
        {
            get
            {
                CalculateEntireTime();
                return _entireTime;
            }
            // The assigned value is discarded. LastItemChanged assigns only to raise the
            // notification, and the getter then recomputes the real value.
            private set { OnPropertyChanged(); }
        }

        public bool IsSynchronized
        {
            get { return Profile.IsSynchronized; }
            set
            {
                if (Profile.IsSynchronized == value)
                {
                    return;
                }

                // As on the build path, synchronised curves are paired by position, so unequal
                // zone counts are rejected, here before the profile is changed.
                if (value && _timeZonesDesolder != null && _timeZonesSolder.Count != _timeZonesDesolder.Count)
                {
                    throw new InvalidDataException("To Synchronize Solder and Desolder the count of zones have to be equal!");
                }

                Profile.IsSynchronized = value;
                OnPropertyChanged();

                // Without built lists there is nothing to copy or re-register.
                if (_timeZonesDesolder == null)
                {
                    return;
                }

                if (IsSynchronized)
                {
                    // Solder values overwrite desolder values by position; both lists hold the same
                    // number of zones, checked above.
                    for (var i = 0; i < _timeZonesDesolder.Count; i++)
                    {
                        _timeZonesDesolder[i].Gain = _timeZonesSolder[i].Gain;
                        _timeZonesDesolder[i].Temperature = _timeZonesSolder[i].Temperature;
                        _timeZonesDesolder[i].Time = _timeZonesSolder[i].Time;
                        _timeZonesDesolder[i].TimeDuration = _timeZonesSolder[i].TimeDuration;
                    }
                }
                else
                {
                    // Switching synchronization off removes every mirror handler from both lists.
                    UnregisterForDesolderTimeZoneChanges();
                    UnregisterForSolderTimeZoneChanges();
                }

                // Reapplies registration for the remembered selection. With the default Both
                // selection, switching on still leaves both directions unregistered.
                SelectionChanged(_selectedGraph);
            }
        }

        public int MaxTemperature
        {
            get { return Profile.MaxTemperature; }
            // Writes straight through to the profile and notifies even when the value is
            // unchanged.
            set
            {
                Profile.MaxTemperature = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null when the view model was constructed without a profile.
        /// </summary>
        public IPridanexProfileEntity Profile { get; }

        [DataMember]
        public ITargetGraph SolderTargetGraph
        {
            get { return _solderTargetGraph; }
            private set { SetProperty(ref _solderTargetGraph, value); }
        }

        /// <summary>
        /// Tliquid marker on the desolder curve; its temperature is copied to TliquidSolder
        /// whenever it changes.
        /// </summary>
        public ITargetTemperatureChartItem TliquidDesolder
        {
            get { return _tLiquidDesolder; }
            set { SetProperty(ref _tLiquidDesolder, value); }
        }

        public ITargetTemperatureChartItem TliquidSolder
        {
            get { return _tLiquidSolder; }
            set { SetProperty(ref _tLiquidSolder, value); }
        }

        /// <summary>
        /// Pipette marker; it is positioned against desolder-list zones only, see
        /// CalculateTpipette.
        /// </summary>
        public ITargetTemperatureChartItem Tpipette
        {
            get { return _tPipette; }
            set { SetProperty(ref _tPipette, value); }
        }

        /// <summary>
        /// Write-only: assigning stores the list and builds a fresh green DesolderTargetGraph over
        /// a snapshot of it.
        /// </summary>
        private ObservableCollection<ProfileTimeZoneViewModel> TimeZonesDesolder
        {
            set
            {
                _timeZonesDesolder = value;
                DesolderTargetGraph = new TemperatureChartTargetGraphViewModel
                {
                    Color = System.Windows.Media.Colors.Green,
                    Label = _localizationService?.GetStringByKey("DesolderLabel"),
                    Show = true,
                    TargetItems = new ObservableCollection<ITargetTemperatureChartItem>(_timeZonesDesolder)
                };
                // With an empty list no handlers are attached, so there is no last-item hook and
                // no rebuild on collection changes.
                var lastTimeZone = DesolderTargetGraph.TargetItems.LastOrDefault();
                if (lastTimeZone == null)
                {
                    return;
                }

                // Only the item that is last at this moment gets the hook. The rebuild below
                // replaces TargetItems but does not move the hook.
                lastTimeZone.PropertyChanged += LastItemChanged;
                // Each change to the wrapper collection replaces TargetItems with a new snapshot
                // instead of editing it in place.
                _timeZonesDesolder.CollectionChanged += (s, o) =>
                {
                    DesolderTargetGraph.TargetItems =
                        new ObservableCollection<ITargetTemperatureChartItem>(_timeZonesDesolder);
                };
            }
        }

        /// <summary>
        /// Same pattern as TimeZonesDesolder, producing a blue SolderTargetGraph.
        /// </summary>
        private ObservableCollection<ProfileTimeZoneViewModel> TimeZonesSolder
        {
            set
            {
                _timeZonesSolder = value;
                SolderTargetGraph = new TemperatureChartTargetGraphViewModel
                {
                    Color = System.Windows.Media.Colors.Blue,
                    Label = _localizationService?.GetStringByKey("SolderLabel"),
                    Show = true,
                    TargetItems = new ObservableCollection<ITargetTemperatureChartItem>(_timeZonesSolder)
                };
                var lastTimeZone = SolderTargetGraph.TargetItems.LastOrDefault();
                if (lastTimeZone == null)
                {
                    return;
                }

                lastTimeZone.PropertyChanged += LastItemChanged;
                _timeZonesSolder.CollectionChanged += (s, o) =>
                {
                    SolderTargetGraph.TargetItems =
                        new ObservableCollection<ITargetTemperatureChartItem>(_timeZonesSolder);
                };
            }
        }
        #endregion Properties

        #region Methods   
        /// <summary>
        /// Only the two graph labels are refreshed, and only once both graphs exist.
        /// </summary>
        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            if (DesolderTargetGraph == null || SolderTargetGraph == null)
            {
                return;
            }

            DesolderTargetGraph.Label = _localizationService?.GetStringByKey("DesolderLabel");
            SolderTargetGraph.Label = _localizationService?.GetStringByKey("SolderLabel");
        }

        /// <summary>
        /// Chooses which curve drives mirroring while synchronized. Edits on the selected curve's
        /// own zone types are copied to the other curve at the same position.
        /// </summary>
        public void SelectionChanged(TemperatureGraphSelection selectedGraph)
        {
            _selectedGraph = selectedGraph;

            // Without synchronization, or with Both selected, no mirroring runs in either
            // direction.
            if (selectedGraph == TemperatureGraphSelection.Both || !IsSynchronized)
            {
                UnregisterForSolderTimeZoneChanges();
                UnregisterForDesolderTimeZoneChanges();
                return;
            }

            // Desolder edits drive the solder curve; the reverse handler is removed first so the
            // two never run against each other.
            if (selectedGraph == TemperatureGraphSelection.DesolderGraph)
            {
                UnregisterForSolderTimeZoneChanges();
                RegisterForDesolderTimeZoneChanges();
                return;
            }

            if (selectedGraph == TemperatureGraphSelection.SolderGraph)
            {
                UnregisterForDesolderTimeZoneChanges();
                RegisterForSolderTimeZoneChanges();
            }
        }

        /// <summary>
        ///     Builds the sorted time zone wrapper lists.
        /// </summary>
        /// <param name="timeZones">The time zones.</param>
        /// <param name="wrappedTimeZonesSolder">The wrapped time zones solder.</param>
        /// <param name="wrappedTimeZonesDesolder">The wrapped time zones desolder.</param>
        private void BuidSortedTimeZoneWrapperList(List<IPridanexTimeZoneEntity> timeZones,
            ref List<ProfileTimeZoneViewModel> wrappedTimeZonesSolder,
            ref List<ProfileTimeZoneViewModel> wrappedTimeZonesDesolder)
        {
            // The caller already filters null, so this only guards direct calls.
            if (timeZones == null)
            {
                return;
            }

            // Only the first InitialTemperature zone is used. If none exists, one is created at
            // time 0 from the profile's initial temperature and inserted into the profile, so
            // building the view changes the profile.
            var tz0 = timeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.InitialTemperature);
            if (tz0 == null)
            {
                tz0 = new PridanexTimeZoneEntity
                {
                    TimeZoneType = PridanexTimeZoneType.InitialTemperature,
                    TimeZoneNumber = 0,
                    Temperature = Profile.InitialTemperature,
                    TimeValue = 0,
                    TimeZoneName = "Tinit"
                };
                tz0.HeaterConfig = new PridanexHeaterConfigEntity(tz0.ID);

                Profile.InsertTimeZone(tz0);
            }

            // This single wrapper object heads both lists.
            var tz0Wrapper = CreateTimeZoneWrapper(tz0);
            wrappedTimeZonesSolder.Add(tz0Wrapper);

            // Heating zones are wrapped once, and the same wrapper objects are added to both lists
            // below.
            var tz1List =
                timeZones.Where(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhase)
                    .OrderBy(tz => tz.TimeZoneNumber)
                    .ToList()
                    .ConvertAll(CreateTimeZoneWrapper);
            wrappedTimeZonesSolder.AddRange(tz1List);

            // Each type group is sorted by TimeZoneNumber on its own, and the groups are appended
            // in fixed type order whatever their numbers.
            wrappedTimeZonesSolder.AddRange(
                timeZones.Where(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreSoldering)
                    .OrderBy(tz => tz.TimeZoneNumber)
                    .ToList()
                    .ConvertAll(CreateTimeZoneWrapper));
            wrappedTimeZonesSolder.AddRange(
                timeZones.Where(tz => tz.TimeZoneType == PridanexTimeZoneType.Soldering)
                    .OrderBy(tz => tz.TimeZoneNumber)
                    .ToList()
                    .ConvertAll(CreateTimeZoneWrapper));

            // Only the first solder cool-down zone is taken; a missing one is allowed.
            var tz49 = timeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseSoldering);
            if (tz49 != null)
            {
                wrappedTimeZonesSolder.Add(CreateTimeZoneWrapper(tz49));
            }

            wrappedTimeZonesDesolder.Add(tz0Wrapper);
            wrappedTimeZonesDesolder.AddRange(tz1List);

            wrappedTimeZonesDesolder.AddRange(
                timeZones.Where(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreDesoldering)
                    .OrderBy(tz => tz.TimeZoneNumber)
                    .ToList()
                    .ConvertAll(CreateTimeZoneWrapper));
            wrappedTimeZonesDesolder.AddRange(
                timeZones.Where(tz => tz.TimeZoneType == PridanexTimeZoneType.Desoldering)
                    .OrderBy(tz => tz.TimeZoneNumber)
                    .ToList()
                    .ConvertAll(CreateTimeZoneWrapper));

            var tz50 = timeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseDesoldering);
            if (tz50 != null)
            {
                wrappedTimeZonesDesolder.Add(CreateTimeZoneWrapper(tz50));
            }

            // Example: a solder list of 1 initial, 2 heating, 1 pre-soldering, 2 soldering and 1
            // cool-down zone holds 7 entries. A desolder list with only 1 desoldering zone holds
            // 6, so a synchronized profile throws.
            if (!IsSynchronized)
            {
                return;
            }

            if (wrappedTimeZonesSolder.Count != wrappedTimeZonesDesolder.Count)
            {
                throw new InvalidDataException("To Synchronize Solder and Desolder the count of zones have to be equal!");
            }

            // For shared positions (the initial and heating zones), source and target are the same
            // object.
            for (var i = 0; i < wrappedTimeZonesSolder.Count; i++)
            {
                wrappedTimeZonesDesolder[i].Gain = wrappedTimeZonesSolder[i].Gain;
                wrappedTimeZonesDesolder[i].Temperature = wrappedTimeZonesSolder[i].Temperature;
                wrappedTimeZonesDesolder[i].Time = wrappedTimeZonesSolder[i].Time;
                wrappedTimeZonesDesolder[i].TimeDuration = wrappedTimeZonesSolder[i].TimeDuration;
            }
        }

        /// <summary>
        /// Example: a desolder curve ending at time 240 and a solder curve ending at 300 give 300.
        /// If either graph is missing, the previous value is kept.
        /// </summary>
        private void CalculateEntireTime()
        {
            if (DesolderTargetGraph == null || SolderTargetGraph == null)
            {
                return;
            }

            var desolderTime = DesolderTargetGraph.TargetItems.Last().Time;
            var solderTime = SolderTargetGraph.TargetItems.Last().Time;

            _entireTime = desolderTime > solderTime ? desolderTime : solderTime;
        }

        /// <summary>
        /// Places tLiquid on the rising segment that ends at timeZone by interpolating linearly
        /// from the previous zone. Example: previous (time 60, 150 degrees), current (time 120, 250
        /// degrees), liquid temperature 217 gives 67*60/100 = 40 with integer division, plus 60 =
        /// 100.
        /// </summary>
        private void CalculateTimeTliquid(ProfileTimeZoneViewModel timeZone, ITargetTemperatureChartItem tLiquid)
        {
            ProfileTimeZoneViewModel preTimeZone;

            // Shared zones carry both chains; the soldering link is preferred, and the desoldering
            // link is used when it is null.
            if (timeZone.PreviousTimeZoneSoldering != null)
            {
                preTimeZone = timeZone.PreviousTimeZoneSoldering;
            }
            else if (timeZone.PreviousTimeZoneDesoldering != null)
            {
                preTimeZone = timeZone.PreviousTimeZoneDesoldering;
            }
            else
            {
                // The first zone of a curve has no predecessor, so no time is derived.
                return;
            }

            // Only segments where the marker temperature lies above the previous zone's
            // temperature and at or below this zone's temperature are used.
            if (tLiquid.Temperature <= preTimeZone.Temperature || tLiquid.Temperature > timeZone.Temperature)
            {
                return;
            }

            try
            {
                // Equal temperatures give a flat segment with no crossing and a zero divisor, so
                // no time is set.
                if (timeZone.Temperature != preTimeZone.Temperature)
                {
                    tLiquid.Time = (Profile.TemperaturLiquid - preTimeZone.Temperature) *
                                   (timeZone.Time - preTimeZone.Time) /
                                   (timeZone.Temperature - preTimeZone.Temperature) + preTimeZone.Time;
                }
            }
            catch (DivideByZeroException)
            {
            }
        }

        /// <summary>
        /// Runs on any Tliquid desolder property change. Only a Temperature change re-evaluates
        /// every desolder zone; other changes just propagate the temperature.
        /// </summary>
        private void CalculateTLiquidDesolder(object sender, PropertyChangedEventArgs e)
        {
            if (_timeZonesDesolder == null)
            {
                return;
            }

            if (e.PropertyName == "Temperature")
            {
                _timeZonesDesolder.ForEach(tz => SetTliquidDesolder(tz, TliquidDesolder));
            }

            // Keeps both Tliquid markers at one temperature; CalculateTLiquidSolder copies in the
            // opposite direction.
            TliquidSolder.Temperature = TliquidDesolder.Temperature;
        }

        private void CalculateTLiquidSolder(object sender, PropertyChangedEventArgs e)
        {
            if (_timeZonesSolder == null)
            {
                return;
            }
            if (e.PropertyName == "Temperature")
            {
                _timeZonesSolder.ForEach(tz => SetTliquidSolder(tz, TliquidSolder));
            }

            TliquidDesolder.Temperature = TliquidSolder.Temperature;
        }

        /// <summary>
        /// Only the desolder list is scanned. The shared initial and heating zones are reached
        /// through it, and solder-only zones never position the pipette.
        /// </summary>
        private void CalculateTpipette(object sender, PropertyChangedEventArgs e)
        {
            if (_timeZonesDesolder == null)
            {
                return;
            }

            if (e.PropertyName == "Temperature")
            {
                _timeZonesDesolder.ForEach(SetTpipette);
            }
        }

        /// <summary>
        /// Every wrapper reports its changes to WrapperOnChanged, which keeps the markers and the
        /// entire time current.
        /// </summary>
        private ProfileTimeZoneViewModel CreateTimeZoneWrapper(IPridanexTimeZoneEntity timeZone)
        {
            var wrapper = new ProfileTimeZoneViewModel(this, timeZone, _eventAggregator, _settingManager,
                _localizationService);
            wrapper.PropertyChanged += WrapperOnChanged;
            return wrapper;
        }

        private void CreateTimeZoneWrapperLists(IEnumerable<IPridanexTimeZoneEntity> timeZones)
        {
            if (timeZones == null)
            {
                return;
            }

            // Materialised once so that the builder's several filters enumerate a fixed list.
            var tzList = timeZones.ToList();

            List<ProfileTimeZoneViewModel> wrappedTimeZonesSolder = new List<ProfileTimeZoneViewModel>();
            List<ProfileTimeZoneViewModel> wrappedTimeZonesDesolder = new List<ProfileTimeZoneViewModel>();

            BuidSortedTimeZoneWrapperList(tzList, ref wrappedTimeZonesSolder, ref wrappedTimeZonesDesolder);
            // The solder list must be chained and assigned first. The desolder step compares its
            // count against _timeZonesSolder when synchronized.
            SetDoubleChainedSolderList(wrappedTimeZonesSolder);
            SetDoubleChainedDesolderList(wrappedTimeZonesDesolder);
        }

        /// <summary>
        /// The position in the desolder graph is used as the index into both lists, which relies on
        /// the two lists being aligned zone by zone.
        /// </summary>
        private void DesolderChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as ITargetTemperatureChartItem;
            var index = _desolderTargetGraph.TargetItems.IndexOf(item);

            if (e.PropertyName == "Gain")
            {
                // Gain differences below 0.01 are not copied. When both mirror directions are
                // attached, this test and the inequality tests below stop the echo coming back
                // from the other side.
                if (Math.Abs(_timeZonesSolder[index].Gain - _timeZonesDesolder[index].Gain) >= 0.01)
                {
                    _timeZonesSolder[index].Gain = _timeZonesDesolder[index].Gain;
                }
            }
            if (e.PropertyName == "Temperature")
            {
                if (_timeZonesSolder[index].Temperature != _timeZonesDesolder[index].Temperature)
                {
                    _timeZonesSolder[index].Temperature = _timeZonesDesolder[index].Temperature;
                }
            }
            if (e.PropertyName == "Time")
            {
                if (_timeZonesSolder[index].Time != _timeZonesDesolder[index].Time)
                {
                    _timeZonesSolder[index].Time = _timeZonesDesolder[index].Time;
                }
            }
            if (e.PropertyName == "TimeDuration")
            {
                if (_timeZonesSolder[index].TimeDuration != _timeZonesDesolder[index].TimeDuration)
                {
                    _timeZonesSolder[index].TimeDuration = _timeZonesDesolder[index].TimeDuration;
                }
            }
        }

        /// <summary>
        /// Fires for any property change on the hooked last zone; the assignment only raises the
        /// EntireTime notification.
        /// </summary>
        private void LastItemChanged(object sender, PropertyChangedEventArgs e)
        {
            var changedItem = sender as ITargetTemperatureChartItem;
            EntireTime = changedItem.Time;
        }

        /// <summary>
        /// Attaches DesolderChanged to desolder-specific zones only; the shared zones need no
        /// mirroring because both lists hold the same objects.
        /// </summary>
        private void RegisterForDesolderTimeZoneChanges()
        {
            if (_timeZonesDesolder == null)
            {
                return;
            }

            foreach (var desolderTimeZone in _timeZonesDesolder)
            {
                if (desolderTimeZone.TimeZone.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreDesoldering ||
                    desolderTimeZone.TimeZone.TimeZoneType == PridanexTimeZoneType.Desoldering ||
                    desolderTimeZone.TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseDesoldering)
                {
                    // Removing before adding keeps at most one subscription per zone when
                    // registration is repeated.
                    desolderTimeZone.PropertyChanged -= DesolderChanged;
                    desolderTimeZone.PropertyChanged += DesolderChanged;
                }
            }
        }

        /// <summary>
        /// Solder counterpart of RegisterForDesolderTimeZoneChanges, covering pre-soldering,
        /// soldering and solder cool-down zones.
        /// </summary>
        private void RegisterForSolderTimeZoneChanges()
        {
            if (_timeZonesSolder == null)
            {
                return;
            }

            foreach (var solderTimeZone in _timeZonesSolder)
            {
                if (solderTimeZone.TimeZone.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreSoldering ||
                    solderTimeZone.TimeZone.TimeZoneType == PridanexTimeZoneType.Soldering ||
                    solderTimeZone.TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseSoldering)
                {
                    solderTimeZone.PropertyChanged -= SolderChanged;
                    solderTimeZone.PropertyChanged += SolderChanged;
                }
            }
        }

        /// <summary>
        /// Links each desolder wrapper to its neighbours: the first has no previous link and the
        /// last has no next link. Shared wrappers also keep their soldering links.
        /// </summary>
        private void SetDoubleChainedDesolderList(List<ProfileTimeZoneViewModel> desolderTimeZoneWrappers)
        {
            for (var i = 0;
                i < desolderTimeZoneWrappers.Count;
                i++)
            {
                if (i - 1 < 0)
                {
                    desolderTimeZoneWrappers[i].PreviousTimeZoneDesoldering = null;
                }
                else
                {
                    desolderTimeZoneWrappers[i].PreviousTimeZoneDesoldering = desolderTimeZoneWrappers[i - 1];
                }

                if (i + 1 >= desolderTimeZoneWrappers.Count)
                {
                    desolderTimeZoneWrappers[i].NextTimeZoneDesoldering = null;
                }
                else
                {
                    desolderTimeZoneWrappers[i].NextTimeZoneDesoldering = desolderTimeZoneWrappers[i + 1];
                }
            }

            // The assignment runs the TimeZonesDesolder setter, which builds the desolder graph.
            TimeZonesDesolder = new ObservableCollection<ProfileTimeZoneViewModel>(desolderTimeZoneWrappers);
            if (!IsSynchronized)
            {
                return;
            }

            if (_timeZonesSolder.Count != _timeZonesDesolder.Count)
            {
                throw new InvalidDataException("To Synchronize Solder and Desolder the count of zones have to be equal!");
            }

            // This copy runs before DesolderChanged is attached, so these writes are not mirrored
            // back.
            for (var i = 0; i < _timeZonesDesolder.Count; i++)
            {
                _timeZonesDesolder[i].Gain = _timeZonesSolder[i].Gain;
                _timeZonesDesolder[i].Temperature = _timeZonesSolder[i].Temperature;
                _timeZonesDesolder[i].Time = _timeZonesSolder[i].Time;
                _timeZonesDesolder[i].TimeDuration = _timeZonesSolder[i].TimeDuration;
            }
            // During construction of a synchronized profile, both mirror directions end up
            // attached even though the selection is Both.
            RegisterForDesolderTimeZoneChanges();
        }

        /// <summary>
        /// Same chaining for the solder list, using the soldering links; it must run before the
        /// desolder step.
        /// </summary>
        private void SetDoubleChainedSolderList(List<ProfileTimeZoneViewModel> solderTimeZoneWrappers)
        {
            for (var i = 0;
                i < solderTimeZoneWrappers.Count;
                i++)
            {
                if (i - 1 < 0)
                {
                    solderTimeZoneWrappers[i].PreviousTimeZoneSoldering = null;
                }
                else
                {
                    solderTimeZoneWrappers[i].PreviousTimeZoneSoldering = solderTimeZoneWrappers[i - 1];
                }

                if (i + 1 >= solderTimeZoneWrappers.Count)
                {
                    solderTimeZoneWrappers[i].NextTimeZoneSoldering = null;
                }
                else
                {
                    solderTimeZoneWrappers[i].NextTimeZoneSoldering = solderTimeZoneWrappers[i + 1];
                }
            }

            TimeZonesSolder = new ObservableCollection<ProfileTimeZoneViewModel>(solderTimeZoneWrappers);
            if (IsSynchronized)
            {
                RegisterForSolderTimeZoneChanges();
            }
        }

        /// <summary>
        /// Repositions TliquidDesolder against one zone. Solder-only zones are ignored, and the
        /// marker is clamped to the initial zone and to the highest desolder temperature.
        /// </summary>
        private void SetTliquidDesolder(object sender, ITargetTemperatureChartItem tLiquid)
        {
            var item = sender as ProfileTimeZoneViewModel;
            if (item == null || tLiquid == null)
            {
                return;
            }

            if (item.TimeZone.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreSoldering ||
                item.TimeZone.TimeZoneType == PridanexTimeZoneType.Soldering ||
                item.TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseSoldering)
            {
                return;
            }

            // At or below the initial zone's temperature, the marker snaps to that zone's
            // temperature and time.
            if (item.TimeZone.TimeZoneType == PridanexTimeZoneType.InitialTemperature && tLiquid.Temperature <= item.Temperature)
            {
                tLiquid.Temperature = item.Temperature;
                tLiquid.Time = item.Time;
                return;
            }

            if (_timeZonesDesolder != null)
            {
                // Starting at 0 means the marker is never clamped below 0. Example: zone maxima of
                // 260 with a marker at 280 bring the marker down to 260.
                var maxTemp = 0;

                _timeZonesDesolder.ForEach(tz =>
                {
                    if (tz.Temperature > maxTemp)
                    {
                        maxTemp = tz.Temperature;
                    }
                });

                if (maxTemp < tLiquid.Temperature)
                {
                    tLiquid.Temperature = maxTemp;
                }
            }

            if (item.TimeZone.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreSoldering ||
                item.TimeZone.TimeZoneType == PridanexTimeZoneType.Soldering ||
                item.TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseSoldering)
            {
                return;
            }

            CalculateTimeTliquid(item, tLiquid);
        }

        /// <summary>
        /// Unlike the desolder variant, desolder-only zones still apply the clamp against the
        /// solder maximum and are skipped only before the time calculation.
        /// </summary>
        private void SetTliquidSolder(object sender, ITargetTemperatureChartItem tLiquid)
        {
            var item = sender as ProfileTimeZoneViewModel;
            if (item == null || tLiquid == null)
            {
                return;
            }

            if (item.TimeZone.TimeZoneType == PridanexTimeZoneType.InitialTemperature && tLiquid.Temperature <= item.Temperature)
            {
                tLiquid.Temperature = item.Temperature;
                tLiquid.Time = item.Time;
                return;
            }

            if (_timeZonesSolder != null)
            {
                var maxTemp = 0;

                _timeZonesSolder.ForEach(tz =>
                {
                    if (tz.Temperature > maxTemp)
                    {
                        maxTemp = tz.Temperature;
                    }
                });

                if (maxTemp < tLiquid.Temperature)
                {
                    tLiquid.Temperature = maxTemp;
                }
            }

            if (item.TimeZone.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreDesoldering ||
                item.TimeZone.TimeZoneType == PridanexTimeZoneType.Desoldering ||
                item.TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseDesoldering)
            {
                return;
            }

            CalculateTimeTliquid(item, tLiquid);
        }
        /// <summary>
        /// Repositions the pipette marker against one zone, clamping it like the Tliquid markers
        /// but against desolder-list temperatures.
        /// </summary>
        private void SetTpipette(object sender)
        {
            var item = sender as ProfileTimeZoneViewModel;
            if (item == null || _tPipette == null)
            {
                return;
            }

            if (item.TimeZone.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreSoldering ||
                item.TimeZone.TimeZoneType == PridanexTimeZoneType.Soldering ||
                item.TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseSoldering)
            {
                return;
            }

            // At or below the initial zone's temperature, the pipette snaps to that zone.
            if (item.TimeZone.TimeZoneType == PridanexTimeZoneType.InitialTemperature && _tPipette.Temperature <= item.Temperature)
            {
                _tPipette.Temperature = item.Temperature;
                _tPipette.Time = item.Time;
                return;
            }

            if (_timeZonesDesolder != null)
            {
                var maxTemp = 0;

                _timeZonesDesolder.ForEach(tz =>
                {
                    if (tz.Temperature > maxTemp)
                    {
                        maxTemp = tz.Temperature;
                    }
                });

                if (maxTemp < _tPipette.Temperature)
                {
                    _tPipette.Temperature = maxTemp;
                }
            }

            ProfileTimeZoneViewModel timeZonePre;

            if (item.PreviousTimeZoneSoldering != null)
            {
                timeZonePre = item.PreviousTimeZoneSoldering;
            }
            else if (item.PreviousTimeZoneDesoldering != null)
            {
                timeZonePre = item.PreviousTimeZoneDesoldering;
            }
            else
            {
                return;
            }

            // The lower bound is inclusive here, unlike CalculateTimeTliquid, so a pipette exactly
            // at the previous zone's temperature gets that zone's time.
            if (_tPipette.Temperature < timeZonePre.Temperature || _tPipette.Temperature > item.Temperature)
            {
                return;
            }
            try
            {
                // Interpolates with the pipette's own temperature. Example: previous (time 60,
                // 150), this zone (time 120, 250), pipette 200 gives 50*60/100 = 30, plus 60 = 90.
                if (item.Temperature != timeZonePre.Temperature)
                {
                    Tpipette.Time = (_tPipette.Temperature - timeZonePre.Temperature) * (item.Time - timeZonePre.Time) /
                                    (item.Temperature - timeZonePre.Temperature) + timeZonePre.Time;
                }
            }
            catch (DivideByZeroException)
            {
            }
        }

        /// <summary>
        /// Mirror of DesolderChanged: copies the changed solder value to the desolder zone at the
        /// same position.
        /// </summary>
        private void SolderChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as ITargetTemperatureChartItem;
            var index = _solderTargetGraph.TargetItems.IndexOf(item);

            if (e.PropertyName == "Gain")
            {
                if (Math.Abs(_timeZonesDesolder[index].Gain - _timeZonesSolder[index].Gain) >= 0.01)
                {
                    _timeZonesDesolder[index].Gain = _timeZonesSolder[index].Gain;
                }
            }
            if (e.PropertyName == "Temperature")
            {
                if (_timeZonesDesolder[index].Temperature != _timeZonesSolder[index].Temperature)
                {
                    _timeZonesDesolder[index].Temperature = _timeZonesSolder[index].Temperature;
                }
            }
            if (e.PropertyName == "Time")
            {
                if (_timeZonesDesolder[index].Time != _timeZonesSolder[index].Time)
                {
                    _timeZonesDesolder[index].Time = _timeZonesSolder[index].Time;
                }
            }
            if (e.PropertyName == "TimeDuration")
            {
                if (_timeZonesDesolder[index].TimeDuration != _timeZonesSolder[index].TimeDuration)
                {
                    _timeZonesDesolder[index].TimeDuration = _timeZonesSolder[index].TimeDuration;
                }
            }
        }

        /// <summary>
        /// Detaches from every desolder wrapper regardless of zone type.
        /// </summary>
        private void UnregisterForDesolderTimeZoneChanges()
        {
            if (_timeZonesDesolder == null)
            {
                return;
            }

            foreach (var desolderTimeZone in _timeZonesDesolder)
            {
                desolderTimeZone.PropertyChanged -= DesolderChanged;
            }
        }

        /// <summary>
        /// Detaches from every solder wrapper regardless of zone type.
        /// </summary>
        private void UnregisterForSolderTimeZoneChanges()
        {
            if (_timeZonesSolder == null)
            {
                return;
            }

            foreach (var solderTimeZone in _timeZonesSolder)
            {
                solderTimeZone.PropertyChanged -= SolderChanged;
            }
        }

        /// <summary>
        /// Any change to any zone re-evaluates all three markers for that zone, then refreshes the
        /// cached entire time without raising a notification.
        /// </summary>
        private void WrapperOnChanged(object sender, EventArgs eventArgs)
        {
            SetTpipette(sender);
            SetTliquidDesolder(sender, TliquidDesolder);
            SetTliquidSolder(sender, TliquidSolder);
            CalculateEntireTime();
        }
        #endregion Methods
    }
}
