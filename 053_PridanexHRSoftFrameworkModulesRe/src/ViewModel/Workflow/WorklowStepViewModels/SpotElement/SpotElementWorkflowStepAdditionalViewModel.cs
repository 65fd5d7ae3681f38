/*
 * Displays the active profile's hardware settings as localized text. Each property turns a numeric
 * profile value into the name of the matching enum member and uses that name as a localization
 * key. The profile is fixed at construction, and every getter reads it again on each call.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SpotElement
{
    public class SpotElementWorkflowStepAdditionalViewModel : BaseWorkflowStepAdditionalViewModel
    {
        #region constructor

        /// <summary>
        /// Stores the localization service and the profile. Neither is checked for null.
        /// </summary>
        public SpotElementWorkflowStepAdditionalViewModel(ILocalizationService localizationService,
            IPridanexProfileEntity activeProfile)
        {
            _localizationService = localizationService;
            ActiveProfile = activeProfile;
        }

        #endregion

        #region fieds

        private readonly ILocalizationService _localizationService;

        #endregion

        #region properties

        /// <summary>
        /// Get-only, so it is fixed for this view model's lifetime.
        /// </summary>
        public IPridanexProfileEntity ActiveProfile { get; }

        public string AdapterType
        {
            get
            {
                // Casts the value to byte, gets the PridanexAdapterType member name and looks it
                // up as a key. Returns null when there is no localization service.
                return _localizationService?.GetStringByKey(Enum.GetName(typeof(PridanexAdapterType),
                    (byte) ActiveProfile.Adapter));
            }
        }

        public string HeaterheadposType
        {
            get
            {
                return _localizationService?.GetStringByKey(Enum.GetName(typeof(PridanexHeaterHeadPositionType),
                    (byte) ActiveProfile.HeaterHeadPosition));
            }
        }

        public string HeaterheadType
        {
            get
            {
                // Unlike the byte-cast properties, the value is passed to Enum.GetName
                // unconverted.
                return _localizationService?.GetStringByKey(Enum.GetName(typeof(HeaterHeadType),
                    ActiveProfile.HeaterHead));
            }
        }

        public string LensType
        {
            get
            {
                return _localizationService?.GetStringByKey(Enum.GetName(typeof(ObjectLensType),
                    ActiveProfile.ObjectLens));
            }
        }

        public string PipetteType
        {
            get
            {
                return _localizationService?.GetStringByKey(Enum.GetName(typeof(PipetteType),
                    (byte) ActiveProfile.Pipette));
            }
        }

        public string SensorType
        {
            get
            {
                return _localizationService?.GetStringByKey(Enum.GetName(typeof(PridanexSensorType),
                    (byte) ActiveProfile.Sensor));
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Empty: this view model holds nothing to release.
        /// </summary>
        public override void Dispose()
        {
        }

        #endregion
    }
}
