/*
 * Shows and hides a busy overlay by navigating a LoadingView into the "OverlayRegion" Prism region
 * and later removing it by the same view name. Both calls run their region work through a
 * TaskFactory bound to the synchronization context captured when the service was built, and each
 * awaits that work. One view model instance is kept for the service's lifetime, and every show
 * call overwrites its message and action type before navigating.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Contracts;
using Pridanex.HRSoft.Framework.UI.UI.View;
using log4net;
using Microsoft.Practices.Prism.Regions;
using System.Threading.Tasks;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.LoadingService
{
    public class LoadingService : ILoadingService
    {
        #region Constructors and Finalizers

        public LoadingService(IRegionManager regionManager, ILocalizationService localizationService)
        {
            _regionManager = regionManager;
            _localizationService = localizationService;
            // TaskScheduler.FromCurrentSynchronizationContext throws when there is no current
            // synchronization context, so the service must be constructed on a thread that has
            // one, normally the UI thread, and all later region work runs there.
            _uiTaskFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
            _loadingViewModel = new LoadingViewModel();
        }

        #endregion

        #region Public Methods and Operators

        public async Task HideLoadingScreenAsync()
        {
            if(Logger.IsDebugEnabled)
            {
                Logger.Debug("Hide loading screen");
            }

            // Removal is by the view name typeof(LoadingView).Name, the same name used when
            // showing; ConfigureAwait(true) resumes the caller on its captured context.
            await _uiTaskFactory.StartNew(
                () => PrismHelpers.RemoveByName(_regionManager, "OverlayRegion", typeof(LoadingView).Name))
                .ConfigureAwait(true);
        }

        public async Task ShowLoadingScreenAsync(string messageKey = "DefaultLoadingMessage",
                                                 PridanexActionType actionType = PridanexActionType.DeviceAction)
        {
            if(Logger.IsDebugEnabled)
            {
                Logger.Debug("Show loading screen");
            }

            await _uiTaskFactory.StartNew(
                () =>
                {
                    // The shared view model is filled before navigating so that the view built by
                    // the factory below binds to the message for this call; the key is passed
                    // through the localization service, defaulting to "DefaultLoadingMessage".
                    _loadingViewModel.LoadingMessage = _localizationService.GetStringByKey(messageKey);
                    _loadingViewModel.ActionType = actionType;
                    PrismHelpers.SafeRequestNavigate(
                        _regionManager,
                        "OverlayRegion",
                        typeof(LoadingView).Name,
                        () => new LoadingView { DataContext = _loadingViewModel });
                }).ConfigureAwait(true);
        }

        #endregion

        #region Fields

        private readonly LoadingViewModel _loadingViewModel;
        private readonly ILocalizationService _localizationService;
        private readonly IRegionManager _regionManager;
        private readonly TaskFactory _uiTaskFactory;
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
