/*
 * Step view model for preparing supply from a tray. It passes the side bar to the base class and
 * attaches a supply-element additional view model, which shows the active profile's settings as
 * localized text. Disposal only logs and records that it ran.
 */
using System;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SupplyElement
{
    public class PrepareSupplyFromTrayWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        #region constructor

        /// <summary>
        /// Builds the supply-element additional view model from the localization service and the
        /// profile. This class keeps no reference to the profile.
        /// </summary>
        public PrepareSupplyFromTrayWorkflowStepViewModel(ILocalizationService localizationService,
            InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeProfile) : base(sideBarViewModel)
        {
            _localizationService = localizationService;
            AdditionalViewModel = new SupplyElementWorkflowStepAdditionalViewModel(_localizationService,
                activeProfile);
        }

        #endregion

        #region IDisposable Support

        private bool _disposed;

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only logs and sets the flag. Later calls log again but change nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Disposing PrepareSupplyFromTrayWorkflowStepViewModel......");
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion

        #region fieds

        private readonly ILocalizationService _localizationService;

        #endregion

        #region statics fields

        /// <summary>
        /// Logger named after the declaring type, found by reflection.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
