/*
 * Declares a workflow step view model that adds no members, so it only has what it inherits from
 * BaseWorkflowStepViewModel.
 */
#region Imports

using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;

#endregion

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.TrayTableTeachIn
{
    public class PipContact_ExitPosDrive2_2TeachInStepViewModel : BaseWorkflowStepViewModel
    {
    }
}
