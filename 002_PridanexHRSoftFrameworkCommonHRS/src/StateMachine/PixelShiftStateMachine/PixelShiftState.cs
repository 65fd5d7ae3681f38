using System.Linq;
using System.Xml;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine
{
  /// <summary>
  /// One shared instance per PixelShiftStateType lives in AllStates; the private constructor leaves
  /// GetWorkflowState(XmlNode) as the only way to create one.
  /// </summary>
  public class PixelShiftState : WorkflowState
  {
    #region Fields

    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region Constructors

    private PixelShiftState(PixelShiftStateType name)
    {
      Name = name;
    }

    #endregion

    #region Operators

    public static bool operator ==(PixelShiftState leftObject, IWorkflowState rightObject)
    {
      if (ReferenceEquals(leftObject, rightObject))
      {
        return true;
      }
      // Both-null was already handled above, so this only guards the Equals call against a null
      // left side.
      if (ReferenceEquals(leftObject, null) || (ReferenceEquals(rightObject, null)))
      {
        // ReSharper disable once PossibleNullReferenceException
        return false;
      }
      return leftObject.Equals(rightObject);
    }

    public static bool operator !=(PixelShiftState leftObject, IWorkflowState rightObject)
    {
      return !(leftObject == rightObject);
    }

    #endregion

    #region public Functions

    /// <summary>
    /// Determines whether the specified <see cref="object" /> is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    /// <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
      {
        return false;
      }
      if (ReferenceEquals(this, obj))
      {
        return true;
      }
      // Types must match exactly, so a subclass instance never equals a PixelShiftState.
      if (obj.GetType() != GetType())
      {
        return false;
      }
      return Equals((PixelShiftState) obj);
    }

    /// <summary>
    /// Defers to the base, as Equals does, so equal states hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Returns null if no PixelShiftState with this name is registered; other state types in
    /// AllStates are skipped.
    /// </summary>
    public static IWorkflowState GetStateByType(PixelShiftStateType name)
    {
      return AllStates
        .Select(
          state => new {state, teachinState = state as PixelShiftState})
        .Where(a => a.teachinState != null && Equals(a.teachinState.Name, name))
        .Select(a => a.state).FirstOrDefault();
    }

    public static IWorkflowState GetWorkflowState(System.Enum stateType)
    {
      return GetWorkflowState(stateType, AllStates);
    }

    public static IWorkflowState GetWorkflowState(XmlNode xmlDefinition)
    {
      var stateType = GetStateType(xmlDefinition);
      // Please note! Function GetWorkflowState(xmlDefinition) is called multiple times. Hence, before to add 
      // the new state it is worth to check if this state isn't already existing in AllStates.
      var state = GetWorkflowState(stateType);

      // Actions are read only when the state is first created; child nodes of a later node with
      // the same name are ignored.
      if (state == null)
      {
        state = new PixelShiftState(stateType);
        AllStates.Add(state);
        if (xmlDefinition != null)
        {
          foreach (XmlNode node in xmlDefinition.ChildNodes)
          {
            // Child nodes that yield no action are skipped.
            var workflowAction = PixelShiftAction.GetWorkflowAction(node);
            if (workflowAction != null)
            {
              state.Actions.Add(workflowAction);
            }
          }
        }
      }
      if (Logger.IsDebugEnabled)
      {
        Logger.Debug(string.Format("Got IWorkflowState '{0}'", state));
      }
      return state;
    }

    #endregion

    #region Private Functions

    /// <summary>
    ///   Processes the specified XML definition node to get or create the workflow state it describes.
    /// </summary>
    /// <param name="xmlDefinition">The XML definition node.</param>
    /// <returns><c>true</c> if a workflow state was obtained; otherwise, <c>false</c>.</returns>
    public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
    {
      // Never false, because a missing state is created; the result is the shared registered
      // state, not this instance.
      return GetWorkflowState(xmlDefinition) != null;
    }

    #endregion

    #region Private Helper Functions

    protected bool Equals(PixelShiftState other)
    {
      return base.Equals(other);
    }

    /// <summary>
    /// A missing or unknown "name" attribute gives UndefinedState; the match is case-sensitive and
    /// on names only, so "1" is not accepted.
    /// </summary>
    private static PixelShiftStateType GetStateType(XmlNode xmlDefinition)
    {
      var stateType = PixelShiftStateType.UndefinedState;
      if ((xmlDefinition != null) && (xmlDefinition.Attributes != null))
      {
	var nameAttribute = (xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute);
	if ((nameAttribute != null) && (System.Enum.IsDefined(typeof(PixelShiftStateType), nameAttribute.InnerText)))
	{
	  stateType = (PixelShiftStateType)System.Enum.Parse(typeof(PixelShiftStateType), nameAttribute.InnerText);
	}
      }
      if (Logger.IsDebugEnabled)
      {
        Logger.Debug(string.Format("Got PixelShiftStateType '{0}'", stateType));
      }
      return stateType;
    }

    #endregion
  }
}
