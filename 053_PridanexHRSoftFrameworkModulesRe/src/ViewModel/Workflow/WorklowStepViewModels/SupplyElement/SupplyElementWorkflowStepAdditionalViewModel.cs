/*
 * Displays the active profile's hardware settings as localized text for supply steps. Each getter
 * reads the current profile, turns one numeric setting into an enum member name and uses that name
 * as a localization key. The profile can be replaced after construction, and later reads then
 * reflect the new profile.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SupplyElement
{
    public class SupplyElementWorkflowStepAdditionalViewModel : BaseWorkflowStepAdditionalViewModel
    {
        #region constructor

        /// <summary>
        /// Stores the localization service and the initial profile without checking either for
        /// null.
        /// </summary>
        public SupplyElementWorkflowStepAdditionalViewModel(ILocalizationService localizationService,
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
        /// Public setter. A replacement profile affects every later getter call, and this setter
        /// raises no change notification.
        /// </summary>
        public IPridanexProfileEntity ActiveProfile { get; set; }

        public string AdapterType
        {
            get
            {
                // Casts to byte, gets the PridanexAdapterType member name and looks it up. Returns
                // null when there is no localization service.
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
                // The value goes to Enum.GetName without the byte cast used by the other
                // properties.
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
        /// Empty: there is nothing owned here to release.
        /// </summary>
        public override void Dispose()
        {
        }

        #endregion
    }
}
