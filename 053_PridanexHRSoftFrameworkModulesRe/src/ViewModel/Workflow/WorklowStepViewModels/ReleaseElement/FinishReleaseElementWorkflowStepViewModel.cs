/*
 * A workflow step view model that owns one ReleaseElementWorkflowStepAdditionalViewModel and
 * exposes it to callers. The constructor builds that view model from the active profile and the
 * three injected services. Disposing the step disposes the inner view model, which closes its
 * magnify window, so the window stays until the step is disposed. Dispose() always passes true,
 * and _disposed keeps the inner view model from being disposed twice.
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.ReleaseElement
{
    public class FinishReleaseElementWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        /// <summary>
        /// One logger per class, named after the declaring type and shared by all instances.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Set on the first Dispose(bool) call; later calls skip the disposal block.
        /// </summary>
        private bool _disposed;

        public FinishReleaseElementWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeProfile, ICalnoMexControlManager calnoMexControlManager,
            IPridanexSettingManager settingManager, ILocalizationService localizationService) : base(sideBarViewModel)
        {
            _calnoMexControlManager = calnoMexControlManager;
            _settingManager = settingManager;
            _localizationService = localizationService;
            // The step creates this instance and is responsible for disposing it.
            AdditionalViewModel = new ReleaseElementWorkflowStepAdditionalViewModel(activeProfile, _calnoMexControlManager,
                _settingManager, _localizationService);
        }

        /// <summary>
        /// Getter-only, so the instance created in the constructor is both the one callers get and
        /// the one Dispose reaches.
        /// </summary>
        public ReleaseElementWorkflowStepAdditionalViewModel AdditionalViewModel { get; }

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// This disposes the additional view model, which closes its magnify window, and sets the
        /// disposed flag. The debug line is written before the guard, so repeated calls log each
        /// time but change nothing after the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing FinishReleaseElementWorkflowStepViewModel......");
            }
            if (!_disposed)
            {
                if (disposing)
                    AdditionalViewModel.Dispose();
                _disposed = true;
            }
        }
    }
}
