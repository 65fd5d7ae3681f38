/*
 * Holds the active profile for the dip element and dip process steps, whose view models each build
 * one from the profile they receive; Dispose releases nothing.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.DipElement
{
    public class DipElementWorkflowStepAdditionalViewModel : BaseWorkflowStepAdditionalViewModel
    {
        private LocalizationService service = new LocalizationService();
        public IPridanexProfileEntity ActiveProfile { get; set; }


        public DipElementWorkflowStepAdditionalViewModel(IPridanexProfileEntity activeProfile)
        {
            // Stored as given with no null check, so ActiveProfile is null if the caller passes
            // null.
            this.ActiveProfile = activeProfile;
        }

        public override void Dispose()
        {


        }



    }
}
