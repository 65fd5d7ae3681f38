/*
 * Step view model for taking up a component from a tray. It attaches the supply-element additional
 * view model, so this step shows the same localized profile settings as the supply steps. Disposal
 * only logs and sets a flag.
 */
using System;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SupplyElement;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.TakeUpComponent
{
    public class SupplyElementFromTrayWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        #region constructor

        /// <summary>
        /// Creates the supply-element additional view model from the localization service and the
        /// profile. This class keeps no reference to the profile itself.
        /// </summary>
        public SupplyElementFromTrayWorkflowStepViewModel(ILocalizationService localizationService,
            InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeprofile) : base(sideBarViewModel)
        {
            _localizationService = localizationService;
            AdditionalViewModel = new SupplyElementWorkflowStepAdditionalViewModel(_localizationService,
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
        /// Logs each time. Because of the guard, the flag changes only on the first call, and no
        /// resources are released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Disposing SupplyElementFromTrayWorkflowStepViewModel......");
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
