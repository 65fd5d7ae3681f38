/*
 * The two actions the pixel-shift workflow accepts: advance or cancel.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine
{
  public enum PixelShiftActionType
  {
    NextStateAction,
    CancelPixelShift
  }
}
