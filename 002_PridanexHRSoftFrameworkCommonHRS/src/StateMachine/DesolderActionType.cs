/*
 * Lists the actions that can be requested of the desoldering workflow, from preparation through
 * abort and soldering.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
  public enum DesolderActionType
  {
    PrepareDesolderProcess,
    Done,
    MovePipetteToContact,
    PickElementFromBoard,
    Stop,
    AbortDesolder,
    AbortForError,
    ExecuteDesolder,
    MotorControl,
    Solder,
  }
}
