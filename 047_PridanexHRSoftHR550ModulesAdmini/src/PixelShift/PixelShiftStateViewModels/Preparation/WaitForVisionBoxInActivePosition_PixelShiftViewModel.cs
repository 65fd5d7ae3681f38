/*
 * A memberless workflow-step view model whose behaviour is entirely that of
 * BaseWorkflowStepViewModel.
 */
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift.PixelShiftStateViewModels.Preparation
{
  public class WaitForVisionBoxInActivePosition_PixelShiftViewModel : BaseWorkflowStepViewModel
  {
  }
}
