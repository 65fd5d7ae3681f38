/*
 * Specializes the workflow state machine for pixel shift. States are created and found through
 * PixelShiftState's shared registry. The state that follows an action is looked up by the action's
 * NextState value. After the base class loads states from a resource stream, the machine attaches
 * its condition handler to every PixelShiftCondition.
 */
using System.IO;
using System.Xml;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine
{
  public class PixelShiftStateMachine : WorkflowStateMachine
  {
    #region Fields

    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region Properties

    public override IWorkflowState CurrentWorkflowState
    {
      // Lazily falls back to the UndefinedState entry; while the registry lacks one, the lookup
      // yields null and later reads try again.
      get { return base.CurrentWorkflowState ?? (base.CurrentWorkflowState = PixelShiftState.GetStateByType(PixelShiftStateType.UndefinedState)); }
    }

    #endregion

    #region Functions

    public override void LoadWorkflowStatesFromResourceStream(Stream resourceStream)
    {
      base.LoadWorkflowStatesFromResourceStream(resourceStream);
      foreach (var workflowCondition in PixelShiftCondition.AllConditions)
      {
        workflowCondition.ConditionChanged += WorkflowConditionChanged;
      }
    }

    protected override IWorkflowState CreateWorkflowState(XmlNode stateNode)
    {
      return PixelShiftState.GetWorkflowState(stateNode);
    }

    protected override IWorkflowState GetNextWorkflowState(IWorkflowAction workflowAction)
    {
      var workflowState = PixelShiftState.GetWorkflowState(workflowAction.NextState);
      if (Logger.IsDebugEnabled)
      {
	Logger.Debug(string.Format("Got work flow next state:'{0}'", workflowState));
      }
      return workflowState;
    }

    #endregion
  }
}
