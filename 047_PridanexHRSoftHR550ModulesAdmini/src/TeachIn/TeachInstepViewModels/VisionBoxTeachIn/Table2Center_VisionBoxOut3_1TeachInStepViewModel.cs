/*
 * Defines a workflow step view model with only an empty parameterless constructor, so it has no
 * state or logic beyond what BaseWorkflowStepViewModel provides.
 */
#region Imports

using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;

#endregion

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.VisionBoxTeachIn
{
    public class Table2Center_VisionBoxOut3_1TeachInStepViewModel : BaseWorkflowStepViewModel
    {
        #region Constructors and Destructors

        public Table2Center_VisionBoxOut3_1TeachInStepViewModel()
        {
        }

        #endregion
    }
}
