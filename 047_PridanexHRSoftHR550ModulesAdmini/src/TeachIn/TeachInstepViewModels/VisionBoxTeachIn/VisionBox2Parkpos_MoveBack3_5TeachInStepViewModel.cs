/*
 * Defines a workflow step view model that declares nothing but an empty parameterless constructor,
 * so everything it does comes from BaseWorkflowStepViewModel.
 */
#region Imports

using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;

#endregion

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.VisionBoxTeachIn
{
    public class VisionBox2Parkpos_MoveBack3_5TeachInStepViewModel : BaseWorkflowStepViewModel
    {
        #region Constructors and Destructors

        public VisionBox2Parkpos_MoveBack3_5TeachInStepViewModel()
        {
        }

        #endregion
    }
}
