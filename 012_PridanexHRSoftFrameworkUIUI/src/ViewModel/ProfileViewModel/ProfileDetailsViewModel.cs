/*
 * Exposes one IPridanexProfileEntity's machine settings to bound controls, as selected values plus
 * lists of localized enum values to pick from. Each Selected* property reads straight from
 * _profile, with a fixed default when the profile or its placer position is missing, and writes
 * back into the profile before raising its own change notification. Assigning Profile re-notifies
 * every dependent selection through NotifyChanges, so the view re-reads them from the new entity.
 * Some setters change other settings: dip mode Print forces tray supply, Tape supply moves Print
 * back to Dip, and placer mode sets IsDrop.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Localization.EnumLocalization;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel
{
    /// <summary>
    /// Keeps no copy of the profile's settings apart from the _isDrop cache and the cached option
    /// lists, so the profile entity remains the single store that the Selected* properties read and
    /// write.
    /// </summary>
    public class ProfileDetailsViewModel : BaseViewModel
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;

        private ObservableCollection<EnumLocalizationViewModel<PridanexAdapterType>> _adapterTypeCollection;
        private ObservableCollection<EnumLocalizationViewModel<PridanexPlaceDipModeType>> _dipModeTypeCollection;
        private ObservableCollection<EnumLocalizationViewModel<PridanexHeaterHeadPositionType>> _heaterHeadPositionCollection;

        private ObservableCollection<EnumLocalizationViewModel<HeaterHeadType>> _heaterHeadTypeCollection;

        /// <summary>
        /// Last value returned or assigned for IsDrop; the getter overwrites it whenever a placer
        /// position exists.
        /// </summary>
        private bool _isDrop;

        private ObservableCollection<EnumLocalizationViewModel<ObjectLensType>> _lensTypeCollection;

        private ObservableCollection<EnumLocalizationViewModel<PipetteType>> _pipetteTypeCollection;

        private ObservableCollection<EnumLocalizationViewModel<PridanexPlacerModeType>> _placerModeTypeCollection;
        private IPridanexProfileEntity _profile;
        private ObservableCollection<EnumLocalizationViewModel<PridanexSensorType>> _sensorTypeCollection;
        private ObservableCollection<EnumLocalizationViewModel<PridanexSplitChannelType>> _splitChannelTypeCollection;
        private ObservableCollection<EnumLocalizationViewModel<SupplyType>> _supplyTypeCollection;

        #endregion

        #region Constructors

        public ProfileDetailsViewModel(ILocalizationService localizationService, IEventAggregator eventAggregator)
        {
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;

            // Registers this instance with the same aggregator that is passed to every localized
            // list below.
            _eventAggregator.Subscribe(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The Selected*, ComparatorMode and IsDrop properties have no backing fields of their own
        /// and read _profile on every get, so each must be re-announced after the profile is
        /// swapped or bindings keep showing the previous profile's values. The option collections
        /// are not included here.
        /// </summary>
        private void NotifyChanges()
        {
            OnPropertyChanged("SelectedDipMode");
            OnPropertyChanged("SelectedPlacerMode");
            OnPropertyChanged("ComparatorMode");
            OnPropertyChanged("SelectedPipetteType");
            OnPropertyChanged("SelectedObjectLenseType");
            OnPropertyChanged("SelectedHeaterHeadType");
            OnPropertyChanged("SelectedHeaterHeadPosition");
            OnPropertyChanged("SelectedAdapter");
            OnPropertyChanged("SelectedSensor");
            OnPropertyChanged("IsDrop");
            OnPropertyChanged("SelectedSupplyType");
        }

        #endregion

        #region Property

        public ObservableCollection<EnumLocalizationViewModel<PridanexAdapterType>> AdapterTypeCollection
        {
            get
            {
                // The backing field is passed by ref on every get, so the factory can create or
                // replace the cached list in place.
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _adapterTypeCollection);
                return _adapterTypeCollection;
            }
        }

        public bool ComparatorMode
        {
            get
            {
                // Reports true when there is no profile or no image processing parameter; the
                // setter ignores writes in that same case.
                return _profile?.ImageProcessingParameter == null || _profile.ImageProcessingParameter.ShowOverlap;
            }
            set
            {
                if (_profile?.ImageProcessingParameter == null) return;
                _profile.ImageProcessingParameter.ShowOverlap = value;
            }
        }

        public ObservableCollection<EnumLocalizationViewModel<PridanexPlaceDipModeType>> DipModeTypeCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _dipModeTypeCollection);
                return _dipModeTypeCollection;
            }
        }

        public ObservableCollection<EnumLocalizationViewModel<PridanexHeaterHeadPositionType>>
            HeaterHeadPositionCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _heaterHeadPositionCollection);
                return _heaterHeadPositionCollection;
            }
        }

        public ObservableCollection<EnumLocalizationViewModel<HeaterHeadType>> HeaterHeadTypeCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _heaterHeadTypeCollection);
                return _heaterHeadTypeCollection;
            }
        }

        /// <summary>
        /// Without a profile or placer position this returns the last assigned value. Otherwise it
        /// is true only for DROP placer mode, and the result is written back into _isDrop.
        /// </summary>
        public bool IsDrop
        {
            get
            {
                if (Profile?.PlacerPosition == null)
                    return _isDrop;

                if (Profile.PlacerPosition.PlacerMode == PridanexPlacerModeType.Drop)
                    return _isDrop = true;

                return _isDrop = false;
            }
            set
            {
                _isDrop = value;
                OnPropertyChanged("IsDrop");
            }
        }

        public ObservableCollection<EnumLocalizationViewModel<ObjectLensType>> LensTypeCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _lensTypeCollection);

                // Lens25X33 is taken out of whatever list the factory leaves in the field, so it
                // is never offered for selection. Once removed, later gets find nothing and skip
                // the removal.
                var item = _lensTypeCollection?
                    .FirstOrDefault(i => (ObjectLensType) i.Content == ObjectLensType.Lens25X33);
                if (item != null)
                {
                    _lensTypeCollection?.Remove(item);
                }
                return _lensTypeCollection;
            }
        }

        public ObservableCollection<EnumLocalizationViewModel<PipetteType>> PipetteTypeCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _pipetteTypeCollection);
                return _pipetteTypeCollection;
            }
        }

        public ObservableCollection<EnumLocalizationViewModel<PridanexPlacerModeType>> PlacerModeTypeCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _placerModeTypeCollection);
                return _placerModeTypeCollection;
            }
        }

        public ObservableCollection<EnumLocalizationViewModel<SupplyType>> SupplyTypeCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _supplyTypeCollection);
                return _supplyTypeCollection;
            }
        }

        public IPridanexProfileEntity Profile
        {
            get { return _profile; }
            set
            {
                // SetProperty runs first so that _profile already holds the new entity when
                // NotifyChanges makes bindings re-read the dependent properties.
                SetProperty(ref _profile, value, "Profile");

                NotifyChanges();
            }
        }

        public PridanexAdapterType SelectedAdapter
        {
            // Falls back to AD0Square60x60 when no profile is loaded.
            get { return _profile?.Adapter ?? PridanexAdapterType.AD0Square60x60; }
            set
            {
                _profile.Adapter = value;
                OnPropertyChanged("SelectedAdapter");
            }
        }

        public PridanexPlaceDipModeType SelectedDipMode
        {
            get
            {
                // Reports Dip when there is no placer position; the setter then drops the value
                // and raises no notification.
                if (_profile?.PlacerPosition == null) return PridanexPlaceDipModeType.Dip;
                return _profile.PlacerPosition.PlaceDipMode;
            }
            set
            {
                if (_profile?.PlacerPosition == null) return;
                _profile.PlacerPosition.PlaceDipMode = value;
                OnPropertyChanged("SelectedDipMode");

                // Print dip mode goes with tray supply, so the supply is switched through its
                // setter, which also notifies. This cannot bounce back into the dip-mode setter,
                // because that setter only reacts to Tape.
                if (value == PridanexPlaceDipModeType.Print)
                {
                    SelectedSupplyType = SupplyType.FromTray;
                }
            }
        }

        public PridanexHeaterHeadPositionType SelectedHeaterHeadPosition
        {
            get { return _profile?.HeaterHeadPosition ?? PridanexHeaterHeadPositionType.Distance60mm; }
            set
            {
                _profile.HeaterHeadPosition = value;
                OnPropertyChanged("SelectedHeaterHeadPosition");
            }
        }

        public HeaterHeadType SelectedHeaterHeadType
        {
            get { return _profile?.HeaterHead ?? HeaterHeadType.LHead; }
            set
            {
                _profile.HeaterHead = value;
                OnPropertyChanged("SelectedHeaterHeadType");
            }
        }

        public ObjectLensType SelectedObjectLenseType
        {
            // Undefined is shown when no profile is loaded.
            get { return _profile?.ObjectLens ?? ObjectLensType.Undefined; }
            set
            {
                _profile.ObjectLens = value;
                OnPropertyChanged("SelectedObjectLenseType");
            }
        }

        public PipetteType SelectedPipetteType
        {
            get { return _profile?.Pipette ?? PipetteType.Pipette3; }
            set
            {
                _profile.Pipette = value;
                OnPropertyChanged("SelectedPipetteType");
            }
        }

        public SupplyType SelectedSupplyType
        {
            // FromTray is the default without a profile, matching the supply that Print dip mode
            // forces.
            get { return _profile?.ComponentSupplyType ?? SupplyType.FromTray; }
            set
            {
                _profile.ComponentSupplyType = value;
                OnPropertyChanged("SelectedSupplyType");

                // Enforces the same rule from the supply side. Example: dip mode is Print and the
                // user picks Tape, so dip mode becomes Dip. Setting Dip does not trigger any
                // further change, so through these two setters Print and Tape are not left
                // combined.
                if (value == SupplyType.Tape && this.SelectedDipMode == PridanexPlaceDipModeType.Print)
                {
                    this.SelectedDipMode = PridanexPlaceDipModeType.Dip;
                }
            }
        }

        public PridanexPlacerModeType SelectedPlacerMode
        {
            get
            {
                // Place is reported without a placer position, and the setter then ignores writes.
                if (_profile?.PlacerPosition == null) return PridanexPlacerModeType.Place;
                return _profile.PlacerPosition.PlacerMode;
            }
            set
            {
                if (_profile?.PlacerPosition == null) return;
                _profile.PlacerPosition.PlacerMode = value;
                OnPropertyChanged("SelectedPlacerMode");

                // Reads the mode back through the getter, so IsDrop follows the value actually
                // stored in the profile. The IsDrop setter raises its own notification, so the
                // view reacts to a change of placer mode.
                if (SelectedPlacerMode == PridanexPlacerModeType.Drop)
                {
                    IsDrop = true;
                }
                else
                {
                    IsDrop = false;
                }
            }
        }

        public PridanexSensorType SelectedSensor
        {
            get { return _profile?.Sensor ?? PridanexSensorType.IRS; }
            set
            {
                _profile.Sensor = value;
                OnPropertyChanged("SelectedSensor");
            }
        }

        public ObservableCollection<EnumLocalizationViewModel<PridanexSensorType>> SensorTypeCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _sensorTypeCollection);
                // A new collection is built on every get. When the list has more than four
                // entries, for example six sensor types, only entries 0 to 3 are copied into it
                // and that copy is returned, so edits made to the returned collection do not reach
                // _sensorTypeCollection. With four or fewer entries, the cached list itself is
                // returned.
                var collection = new ObservableCollection<EnumLocalizationViewModel<PridanexSensorType>>();

                if (_sensorTypeCollection.Count > 4)
                {
                    collection.Add(_sensorTypeCollection[0]);
                    collection.Add(_sensorTypeCollection[1]);
                    collection.Add(_sensorTypeCollection[2]);
                    collection.Add(_sensorTypeCollection[3]);
                    return collection;
                }

                return _sensorTypeCollection;
            }
            set
            {
                // Replaces the cached list; the next get still passes it through the factory and
                // the four-entry cap.
                _sensorTypeCollection = value;
                OnPropertyChanged("SensorTypeCollection");
            }
        }

        public ObservableCollection<EnumLocalizationViewModel<PridanexSplitChannelType>> SplitChannelTypeCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator,
                    ref _splitChannelTypeCollection);
                return _splitChannelTypeCollection;
            }
            set
            {
                // Replaces the cached list, which the getter then hands back to the factory by
                // ref.
                _splitChannelTypeCollection = value;
                OnPropertyChanged("SplitChannelTypeCollection");
            }
        }

        #endregion
    }
}
