/*
 * A workflow-step view model without members, relying entirely on BaseWorkflowStepViewModel for
 * its behaviour.
 */
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift.PixelShiftStateViewModels.Finished
{
  public class WaitForTrayInCenterPosition_PixelShiftViewModel : BaseWorkflowStepViewModel
  {
  }
}
