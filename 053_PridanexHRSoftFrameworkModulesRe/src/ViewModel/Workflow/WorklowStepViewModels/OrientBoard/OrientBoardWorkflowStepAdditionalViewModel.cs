/*
 * Presents the active profile's hardware configuration as localized display strings. Each computed
 * property converts a profile value to its enum member name with Enum.GetName and looks that name
 * up through the localization service. The values are recomputed on every read, and Dispose
 * releases nothing.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Common.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;
using Microsoft.Practices.Prism.Mvvm;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientBoard
{
    public class OrientBoardWorkflowStepAdditionalViewModel : BaseWorkflowStepAdditionalViewModel
    {
        #region Read-only Fields

        private readonly ILocalizationService _localizationService;

        #endregion

        #region Fields

        /// <summary>
        /// Backing field for ActiveProfile, which every display property reads.
        /// </summary>
        private IPridanexProfileEntity _activeProfile;

        #endregion

        #region Constructors and Destructors

        public OrientBoardWorkflowStepAdditionalViewModel(ILocalizationService localizationService, IPridanexProfileEntity activeProfile)
        {
            _localizationService = localizationService;
            ActiveProfile       = activeProfile;
        }

        #endregion

        #region Properties

        public IPridanexProfileEntity ActiveProfile
        {
            get => _activeProfile;
            set => SetProperty(ref _activeProfile, value);
        }

        /// <summary>
        /// Adapter, heater head position, pipette and sensor are cast to byte before the name
        /// lookup. A null ActiveProfile throws here, while a null localization service makes the
        /// result null.
        /// </summary>
        public string AdapterType => _localizationService?.GetStringByKey(Enum.GetName(typeof(PridanexAdapterType), (byte) ActiveProfile.Adapter));

        public string HeaterheadposType =>
            _localizationService?.GetStringByKey(Enum.GetName(typeof(PridanexHeaterHeadPositionType), (byte) ActiveProfile.HeaterHeadPosition));

        /// <summary>
        /// HeaterHead and ObjectLens are passed to Enum.GetName without a byte cast.
        /// </summary>
        public string HeaterheadType => _localizationService?.GetStringByKey(Enum.GetName(typeof(HeaterHeadType), ActiveProfile.HeaterHead));

        public string LensType => _localizationService?.GetStringByKey(Enum.GetName(typeof(ObjectLensType), ActiveProfile.ObjectLens));

        public string PipetteType => _localizationService?.GetStringByKey(Enum.GetName(typeof(PipetteType), (byte) ActiveProfile.Pipette));

        public string SensorType => _localizationService?.GetStringByKey(Enum.GetName(typeof(PridanexSensorType), (byte) ActiveProfile.Sensor));

        #endregion

        #region Public Methods

        /// <summary>
        /// Nothing is held that needs releasing, so disposal is empty.
        /// </summary>
        public override void Dispose()
        {
        }

        #endregion
    }
}
