/*
 * Step view model for orienting an element. It stores the localization service and event
 * aggregator and uses them, with the active profile, to build the
 * OrientElementWorklowStepAdditionalViewModel that supplies the step's profile details and mode
 * selections. The side bar view model goes to the base class.
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientElement
{
    public class OrientElementWorklowStepViewModel : BaseWorkflowStepViewModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private bool _disposed;

        public OrientElementWorklowStepViewModel(ILocalizationService localizationService, IEventAggregator eventAggregator,
            InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeProfile) : base(sideBarViewModel)
        {
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;
            // Assigns the AdditionalViewModel inherited from the base class. The profile passed
            // here is the one whose PlacerPosition the mode selections edit.
            AdditionalViewModel = new OrientElementWorklowStepAdditionalViewModel(_localizationService, _eventAggregator, activeProfile);
        }

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Logs at debug level on every call and sets the flag on the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing OrientElementWorklowStepViewModel......");
            }
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
