/*
 * Step view model for placing an element on the board. It reuses the spot-element additional view
 * model, so the step shows the same localized profile settings as the spot-element step. Disposal
 * only logs and sets a flag.
 */
using System;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SpotElement;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SystemIsInAction
{
    public class PlacingElementOnBoardWorkflowViewModel : BaseWorkflowStepViewModel
    {
        #region constructor

        /// <summary>
        /// Hands the localization service and the profile to the spot-element additional view
        /// model. This class keeps only the service.
        /// </summary>
        public PlacingElementOnBoardWorkflowViewModel(ILocalizationService localizationService,
            InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeprofile) :base(sideBarViewModel)
        {
            _localizationService = localizationService;
            AdditionalViewModel = new SpotElementWorkflowStepAdditionalViewModel(_localizationService,
                activeprofile);
        }

        #endregion

        #region IDisposable Support

        private bool _disposed;

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only logs and sets the flag, with nothing else released. Repeated calls just log again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Disposing PlacingElementOnBoardWorkflowViewModel......");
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
