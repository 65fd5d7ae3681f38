/*
 * Supplies the side panel data for the orient-element step: localized names of the active
 * profile's adapter, heater head, heater head position, lens, pipette and sensor, plus the
 * selectable dip and placer modes. Each text property looks up the enum member name of a profile
 * value and passes it as a key to the localization service. The two mode lists come from
 * EnumLocalizationFactory. The selected modes read and write straight through to the profile's
 * PlacerPosition, so the profile object is the shared state the view edits.
 */
using System;
using System.Collections.ObjectModel;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Localization.EnumLocalization;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientElement
{
    public class OrientElementWorklowStepAdditionalViewModel : BaseWorkflowStepAdditionalViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;

        private IPridanexProfileEntity _activeProfile;
        private ObservableCollection<EnumLocalizationViewModel<PridanexPlaceDipModeType>> _dipModeTypeCollection;
        private ObservableCollection<EnumLocalizationViewModel<PridanexPlacerModeType>> _placerModeTypeCollection;

        public OrientElementWorklowStepAdditionalViewModel(ILocalizationService localizationService, IEventAggregator eventAggregator, IPridanexProfileEntity activeProfile)
        {
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;
            ActiveProfile = activeProfile;
        }

        public IPridanexProfileEntity ActiveProfile
        {
            get { return _activeProfile; }
            set
            {
                // Both selections are announced after the profile changes because their getters
                // read through the profile and would otherwise show stale values. These two
                // notifications fire even when the same profile is assigned again.
                SetProperty(ref _activeProfile, value);
                OnPropertyChanged(nameof(SelectedDipMode));
                OnPropertyChanged(nameof(SelectedPlacerMode));
            }
        }

        public string AdapterType
        {
            // Like the other text properties, this requires ActiveProfile to be set. The lookup
            // key is the enum member name of the Adapter value, not its number.
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PridanexAdapterType), ActiveProfile.Adapter)); }
        }

        public ObservableCollection<EnumLocalizationViewModel<PridanexPlaceDipModeType>> DipModeTypeCollection
        {
            get
            {
                // The backing field goes by ref so the factory can fill it in place. This call
                // runs on every read of the property.
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator, ref _dipModeTypeCollection);
                return _dipModeTypeCollection;
            }
        }

        public string HeaterheadposType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PridanexHeaterHeadPositionType), ActiveProfile.HeaterHeadPosition)); }
        }

        public string HeaterheadType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(HeaterHeadType), ActiveProfile.HeaterHead)); }
        }

        public string LensType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(ObjectLensType), ActiveProfile.ObjectLens)); }
        }

        public string PipetteType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PipetteType), ActiveProfile.Pipette)); }
        }

        public ObservableCollection<EnumLocalizationViewModel<PridanexPlacerModeType>> PlacerModeTypeCollection
        {
            get
            {
                EnumLocalizationFactory.CreateLocalizedEnumList(_localizationService, _eventAggregator, ref _placerModeTypeCollection);
                return _placerModeTypeCollection;
            }
        }

        public PridanexPlaceDipModeType SelectedDipMode
        {
            // Falls back to None when there is no profile or the profile has no PlacerPosition.
            get { return ActiveProfile?.PlacerPosition == null ? PridanexPlaceDipModeType.None : ActiveProfile.PlacerPosition.PlaceDipMode; }
            set
            {
                // Without a PlacerPosition the chosen value is dropped, so the getter keeps
                // returning None.
                if (ActiveProfile?.PlacerPosition == null)
                {
                    return;
                }
                ActiveProfile.PlacerPosition.PlaceDipMode = value;
            }
        }

        public PridanexPlacerModeType SelectedPlacerMode
        {
            // The fallback here is Place, not None as in SelectedDipMode.
            get { return ActiveProfile?.PlacerPosition == null ? PridanexPlacerModeType.Place : ActiveProfile.PlacerPosition.PlacerMode; }
            set
            {
                if (ActiveProfile?.PlacerPosition == null)
                {
                    return;
                }
                ActiveProfile.PlacerPosition.PlacerMode = value;
            }
        }

        public string SensorType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PridanexSensorType), ActiveProfile.Sensor)); }
        }

        /// <summary>
        /// Nothing owned by this view model is released.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
