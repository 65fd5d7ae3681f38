/*
 * Workflow step view model for board orientation. It builds its additional view model from the
 * same localization service and active profile, and copies the profile's sensor into a bindable
 * Sensor property. Disposal logs the call and sets a flag; later calls still log but return early
 * at the flag check.
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using log4net;
using Microsoft.Practices.Prism.Mvvm;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientBoard
{
    public class OrientBoardWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        private static readonly ILog          Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly        ILocalizationService _localizationService;
        private                 bool                 _disposed;
        private                 PridanexSensorType       _sensor;

        #region Constructors and Destructors

        public OrientBoardWorkflowStepViewModel(ILocalizationService localizationService, InfoSideBarArrangeViewModel sideBarViewModel,
                                                IPridanexProfileEntity activeProfile)
            : base(sideBarViewModel)
        {
            _localizationService = localizationService;
            // The additional view model receives the same localization service and profile
            // instance that this step was given.
            AdditionalViewModel = new OrientBoardWorkflowStepAdditionalViewModel(_localizationService, activeProfile);
            // The profile is dereferenced directly, so a null activeProfile throws during
            // construction.
            Sensor             = activeProfile.Sensor;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the sensor
        /// </summary>
        public PridanexSensorType Sensor
        {
            get => _sensor;
            // SetProperty stores the value and raises change notification, so bound views update.
            set => SetProperty(ref _sensor, value);
        }

        #endregion

        #region Public Methods

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose the view model
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The message is written on every call, including calls made after disposal.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing OrientBoardWorkflowStepViewModel......");
            }

            // Repeated calls stop here, so the flag is set only once.
            if(_disposed)
                return;

            _disposed = true;
        }

        #endregion
    }
}
