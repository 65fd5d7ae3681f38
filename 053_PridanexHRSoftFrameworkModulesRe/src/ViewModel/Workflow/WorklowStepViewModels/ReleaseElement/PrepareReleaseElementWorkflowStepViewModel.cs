/*
 * Holds one ReleaseElementWorkflowStepAdditionalViewModel, built in the constructor from the
 * active profile and the injected control, setting and localization services, and exposes it
 * read-only. Beyond that, the only behaviour is disposal. Dispose() forwards true to
 * Dispose(bool), which disposes the inner view model once and then marks the step disposed.
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.ReleaseElement
{
    public class PrepareReleaseElementWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        /// <summary>
        /// Static logger named for this type, used only for the debug line in Dispose(bool).
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards against disposing AdditionalViewModel more than once.
        /// </summary>
        private bool _disposed;

        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ILocalizationService _localizationService;

        public PrepareReleaseElementWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeProfile,
            ICalnoMexControlManager calnoMexControlManager, IPridanexSettingManager settingManager, ILocalizationService localizationService) : base(sideBarViewModel)
        {
            _calnoMexControlManager = calnoMexControlManager;
            _settingManager = settingManager;
            _localizationService = localizationService;
            // Built once here; the services are passed straight through and give the inner view
            // model its window settings and localized profile names.
            AdditionalViewModel = new ReleaseElementWorkflowStepAdditionalViewModel(activeProfile, _calnoMexControlManager, 
                _settingManager, _localizationService);
        }

        public ReleaseElementWorkflowStepAdditionalViewModel AdditionalViewModel { get; }

        /// <summary>
        /// Always passes true, so AdditionalViewModel is disposed on the first call.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The debug line is logged on every call. Only the first call changes state, by disposing
        /// the additional view model, which closes its magnify window, and setting _disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing PrepareReleaseElementWorkflowStepViewModel......");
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
