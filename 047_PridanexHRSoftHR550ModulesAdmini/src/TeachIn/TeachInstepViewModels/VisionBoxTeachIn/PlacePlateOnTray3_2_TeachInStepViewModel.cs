/*
 * Defines a workflow step view model with an empty explicit parameterless constructor and no other
 * members, so it adds nothing beyond BaseWorkflowStepViewModel.
 */
#region Imports

using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;

#endregion

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.VisionBoxTeachIn
{
    public class PlacePlateOnTray3_2_TeachInStepViewModel : BaseWorkflowStepViewModel
    {
        #region Constructors and Destructors

        public PlacePlateOnTray3_2_TeachInStepViewModel()
        {
        }

        #endregion
    }
}
