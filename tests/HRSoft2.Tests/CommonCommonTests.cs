/*
 * Tests the common library's workflow state machine, view-model base class, notifications and user
 * clone helper. A small three-state machine is built from the inline XML in Definition.
 * FlowMachine turns each state node into a FlowStateItem, which builds a FlowActionItem for each
 * child node, which builds a FlowConditionItem for each of its own children. FlowMachine then
 * wires every condition's check to its Ready flag. LoadedMachine loads that XML and makes the
 * first loaded state current, so each state-machine test starts in Idle with Ready true. The other
 * tests drive a small view-model subclass and test-local user entities through library calls and
 * assert the events, errors and copies that come back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Helpers;
using Pridanex.HRSoft.Framework.Common.Common.Others;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Xunit;

namespace HRSoft2.Tests
{
    // Part 036. The settings tree and the profile entity hold WPF types (Color, BitmapSource) that
    // do not load under Mono, so the settings serialization and the profile clone are not run here.
    public class CommonCommonTests
    {
        #region Workflow stand-ins (read the XML like the 002 state machines)

        /// <summary>
        /// Member names must match the XML name attributes exactly, because the Enum.Parse overload
        /// used here is case-sensitive; the order mirrors the XML so WorkflowStates[0] is Idle and
        /// WorkflowStates[2] is Done.
        /// </summary>
        private enum FlowState { Idle, Running, Done }

        private enum FlowAction { Start, Finish, Abort }

        private enum FlowCondition { Ready }

        /// <summary>
        /// Only Idle's Start action carries a condition, Running offers Finish and Abort without
        /// conditions, and Done has no actions at all; single quotes keep the XML inside a C#
        /// string without escaping.
        /// </summary>
        private const string Definition =
            "<StateMachineDefinitions><StateMachine>" +
            "<State name='Idle'><Action name='Start' nextState='Running'><Condition name='Ready'/></Action></State>" +
            "<!-- comment -->" +
            "<State name='Running'><Action name='Finish' nextState='Done'/><Action name='Abort' nextState='Idle'/></State>" +
            "<State name='Done'/>" +
            "</StateMachine><Other><State name='Done'/></Other></StateMachineDefinitions>";

        /// <summary>
        /// Reads only the name attribute; if an element has no name attribute, Attributes["name"]
        /// is null and reading Value throws.
        /// </summary>
        private class FlowConditionItem : WorkflowCondition
        {
            public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
            {
                Name = (FlowCondition)Enum.Parse(typeof(FlowCondition), xmlDefinition.Attributes["name"].Value);
                return true;
            }
        }

        private class FlowActionItem : WorkflowAction
        {
            public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
            {
                // Name and NextState are both required attributes here; Abort's nextState 'Idle'
                // shows that an action may lead back to an earlier state.
                Name = (FlowAction)Enum.Parse(typeof(FlowAction), xmlDefinition.Attributes["name"].Value);
                NextState = (FlowState)Enum.Parse(typeof(FlowState), xmlDefinition.Attributes["nextState"].Value);
                // Each child node of an Action becomes a condition and is added through
                // AddCondition, so the action's IsAllowed reflects it, as
                // WorkflowAction_ConditionsRules shows.
                foreach (XmlNode node in xmlDefinition.ChildNodes)
                {
                    var condition = new FlowConditionItem();
                    condition.LoadFromXmlDefinition(node);
                    AddCondition(condition);
                }
                return true;
            }
        }

        private class FlowStateItem : WorkflowState
        {
            /// <summary>
            /// The optional name lets tests build bare states for equality and current-state checks
            /// without any XML.
            /// </summary>
            public FlowStateItem(Enum name = null)
            {
                Name = name;
            }

            public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
            {
                // Non-element nodes such as the XML comment in Definition have null Attributes, so
                // returning false here is how they are turned away before any parsing.
                if (xmlDefinition.Attributes == null)
                {
                    return false;
                }
                Name = (FlowState)Enum.Parse(typeof(FlowState), xmlDefinition.Attributes["name"].Value);
                foreach (XmlNode node in xmlDefinition.ChildNodes)
                {
                    var action = new FlowActionItem();
                    action.LoadFromXmlDefinition(node);
                    Actions.Add(action);
                }
                return true;
            }
        }

        private class FlowMachine : WorkflowStateMachine
        {
            public bool Ready { get; set; } = true;

            /// <summary>
            /// Returning null tells the base machine that this node gives no state, which keeps the
            /// comment node out of WorkflowStates.
            /// </summary>
            protected override IWorkflowState CreateWorkflowState(XmlNode stateNode)
            {
                var state = new FlowStateItem();
                if (!state.LoadFromXmlDefinition(stateNode))
                {
                    return null;
                }
                // Ready is read inside the handler when the check runs, not when it is wired, so
                // changing Ready later changes the result of the next check.
                foreach (var condition in state.Actions.SelectMany(a => a.Conditions))
                {
                    condition.CheckCondition += (s, e) => e.IsTrue = Ready;
                    // Forwarding to WorkflowConditionChanged is what lets a condition flip raise
                    // AllowedActionsChanged on the machine.
                    condition.ConditionChanged += WorkflowConditionChanged;
                }
                return state;
            }

            protected override IWorkflowState GetNextWorkflowState(IWorkflowAction workflowAction)
            {
                // Matches by boxed enum equality, which compares enum type and value; if no state
                // has that name, FirstOrDefault yields null.
                return WorkflowStates.FirstOrDefault(s => s.Name.Equals(workflowAction.NextState));
            }
        }

        /// <summary>
        /// Builds a fresh machine for every test, so handlers and Ready changes never carry over
        /// between tests.
        /// </summary>
        private static FlowMachine LoadedMachine()
        {
            var machine = new FlowMachine();
            // The loader takes a stream, so the inline definition is encoded as UTF-8 bytes in
            // memory.
            machine.LoadWorkflowStatesFromResourceStream(new MemoryStream(Encoding.UTF8.GetBytes(Definition)));
            // Set before any handler is attached, so the events this assignment may raise reach no
            // test code.
            machine.CurrentWorkflowState = machine.WorkflowStates[0];
            return machine;
        }

        #endregion

        #region State machine

        [Fact]
        public void StateMachine_LoadsStatesAndFollowsConfirmedActions()
        {
            var machine = LoadedMachine();

            // Comment nodes give no state and nodes outside StateMachine are ignored.
            Assert.Equal(new Enum[] { FlowState.Idle, FlowState.Running, FlowState.Done },
                machine.WorkflowStates.Select(s => s.Name).ToArray());

            var changes = new List<string>();
            // Records each transition as "From>To", so the order and the endpoints of the changes
            // can be checked in one assertion.
            machine.ActualWorkflowStateChanged += (s, e) => changes.Add(e.FromState.Name + ">" + e.ToState.Name);

            // Start succeeds because Ready defaults to true; Finish is then valid because Running
            // is current.
            Assert.True(machine.ConfirmWorkflowAction(FlowAction.Start));
            Assert.True(machine.ConfirmWorkflowAction(FlowAction.Finish));

            Assert.Equal(FlowState.Done, machine.CurrentWorkflowState.Name);
            // PreviousWorkflowState holds the state left by the last change: Running after
            // Idle>Running>Done.
            Assert.Equal(FlowState.Running, machine.PreviousWorkflowState.Name);
            Assert.Equal(new[] { "Idle>Running", "Running>Done" }, changes);
        }

        [Fact]
        public void StateMachine_ActionNotInStateOrConditionFalse_DoesNotChangeState()
        {
            var machine = LoadedMachine();

            // Finish belongs to Running, not Idle, so it is rejected while Idle is current.
            Assert.False(machine.ConfirmWorkflowAction(FlowAction.Finish));

            // With Ready false the Start condition fails; Start is Idle's only action, so
            // AllowedActions is empty.
            machine.Ready = false;
            Assert.Empty(machine.AllowedActions);
            Assert.False(machine.ConfirmWorkflowAction(FlowAction.Start));
            Assert.Equal(FlowState.Idle, machine.CurrentWorkflowState.Name);
        }

        [Fact]
        public void StateMachine_BeforeWorkflowStateChange_CanVeto()
        {
            var machine = LoadedMachine();
            CancelWorkflowStateChangedEventArgs seen = null;
            // Keeps the event args to show that the target state (Running) is already resolved
            // before the handler vetoes the change.
            machine.BeforeWorkflowStateChange += (s, e) =>
            {
                seen = e;
                e.Cancel = true;
            };

            Assert.False(machine.ConfirmWorkflowAction(FlowAction.Start));
            Assert.Equal(FlowState.Running, seen.ToState.Name);
            Assert.Equal(FlowState.Idle, machine.CurrentWorkflowState.Name);
        }

        [Fact]
        public void StateMachine_SettingCurrentState_IgnoresNullAndEqualState()
        {
            var machine = LoadedMachine();
            var raised = 0;
            machine.ActualWorkflowStateChanged += (s, e) => raised++;
            machine.AllowedActionsChanged += (s, e) => raised++;

            // Neither assignment is a change: null is ignored, and the new Idle item equals the
            // current Idle state by name and type.
            machine.CurrentWorkflowState = null;
            machine.CurrentWorkflowState = new FlowStateItem(FlowState.Idle);
            Assert.Equal(0, raised);

            // Moving to Done is a real change and raises one ActualWorkflowStateChanged and one
            // AllowedActionsChanged, which gives the count of 2.
            machine.CurrentWorkflowState = machine.WorkflowStates[2];
            Assert.Equal(2, raised);
        }

        [Fact]
        public void StateMachine_ConditionChange_RaisesAllowedActionsChanged()
        {
            var machine = LoadedMachine();
            // Actions[0].Conditions[0] is the Ready-guarded condition on Idle's Start action.
            var condition = machine.CurrentWorkflowState.Actions[0].Conditions[0];
            var raised = 0;
            machine.AllowedActionsChanged += (s, e) => raised++;

            // The stored result starts false, so only a change to true is announced, once.
            machine.Ready = false;
            // Ready false gives false, the same as the stored value, so no event is raised.
            condition.RecheckCondition();
            Assert.Equal(0, raised);

            machine.Ready = true;
            condition.RecheckCondition();
            // The second recheck still gives true, so the count stays at 1.
            condition.RecheckCondition();
            Assert.Equal(1, raised);
        }

        [Fact]
        public void StateMachine_LoadingNullStream_ClearsStates()
        {
            var machine = LoadedMachine();

            // Called on a machine that already holds three states, so the assertion shows they are
            // dropped, not merely that nothing was added.
            machine.LoadWorkflowStatesFromResourceStream(null);

            Assert.Empty(machine.WorkflowStates);
        }

        [Fact]
        public void WorkflowAction_ConditionsRules()
        {
            var action = new FlowActionItem();
            // With no conditions, an action is allowed.
            Assert.True(action.IsAllowed);
            Assert.Throws<ArgumentNullException>(() => action.AddCondition(null));
            Assert.Throws<ArgumentNullException>(() => action.SetConditions(null));

            var condition = new FlowConditionItem();
            action.AddCondition(condition);
            // A condition that has not been checked yet counts as unmet, so adding it blocks the
            // action.
            Assert.False(action.IsAllowed);

            // SetConditions replaces the list; an empty array makes the action allowed again.
            action.SetConditions(new IWorkflowCondition[0]);
            Assert.True(action.IsAllowed);
        }

        [Fact]
        public void WorkflowItems_EqualByNameAndType()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Action name='Start' nextState='Running'/>");
            var first = new FlowActionItem();
            var second = new FlowActionItem();
            first.LoadFromXmlDefinition(doc.DocumentElement);
            // Both items load from the same element, so they share the name and next state and
            // differ only as objects.
            second.LoadFromXmlDefinition(doc.DocumentElement);

            Assert.Equal(first, second);
            // Equal items must also give equal hash codes, or they would behave as different keys
            // in hashed collections.
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
            Assert.Equal(new FlowStateItem(FlowState.Idle), new FlowStateItem(FlowState.Idle));
            Assert.NotEqual(new FlowStateItem(FlowState.Idle), new FlowStateItem(FlowState.Done));
        }

        #endregion

        #region BaseViewModel

        /// <summary>
        /// Exposes the base class's protected helpers so the tests can call each overload directly.
        /// </summary>
        private class ViewModel : BaseViewModel
        {
            private int _count;

            public int Count
            {
                get { return _count; }
                // The expression overload takes the property name from the lambda, so events
                // report "Count".
                set { SetProperty(ref _count, value, () => Count); }
            }

            public bool SetCount(int value)
            {
                // This overload names no property; the test shows it reports the calling member's
                // name, "SetCount".
                return SetProperty(ref _count, value);
            }

            public void RaiseCount()
            {
                OnPropertyChanged(() => Count);
            }

            /// <summary>
            /// Storing errors and raising ErrorsChanged are separate steps, and this method does
            /// both in that order.
            /// </summary>
            public void Errors(string name, ICollection<string> errors)
            {
                SetErrors(name, errors);
                RaiseErrorsChanged(name);
            }
        }

        [Fact]
        public void BaseViewModel_NotifiesOnlyRealChanges_UnderThePropertyName()
        {
            var viewModel = new ViewModel();
            var names = new List<string>();
            viewModel.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            // First assignment changes 0 to 3 and notifies; the repeat with 3 is not a change and
            // stays silent.
            viewModel.Count = 3;
            viewModel.Count = 3;
            // Raises unconditionally, giving the second "Count" even though the value did not
            // change.
            viewModel.RaiseCount();

            // SetCount(3) matches the stored value and returns false; SetCount(4) changes it and
            // notifies as "SetCount".
            Assert.False(viewModel.SetCount(3));
            Assert.True(viewModel.SetCount(4));
            Assert.Equal(new[] { "Count", "Count", "SetCount" }, names);
        }

        [Fact]
        public void BaseViewModel_ValidationErrors_SetAndClear()
        {
            var viewModel = new ViewModel();
            var changed = new List<string>();
            viewModel.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

            viewModel.Errors("Count", new List<string> { "too big" });
            Assert.True(viewModel.HasErrors);
            Assert.Equal(new[] { "too big" }, viewModel.GetErrors("Count").Cast<string>());
            // A whitespace name and an unknown name both return null rather than an empty
            // sequence.
            Assert.Null(viewModel.GetErrors(" "));
            Assert.Null(viewModel.GetErrors("Other"));

            // An empty list clears the property's errors, and HasErrors goes false; both calls
            // raise ErrorsChanged.
            viewModel.Errors("Count", new List<string>());
            Assert.False(viewModel.HasErrors);
            Assert.Equal(new[] { "Count", "Count" }, changed);
        }

        #endregion

        #region Notifications and events

        [Fact]
        public void Notification_GetsOwnIdAndCurrentTimeWhenNoneGiven()
        {
            // Captured before construction so the generated time can be range-checked against the
            // moment after.
            var before = DateTime.Now;
            var first = new Notification("k", "t", "m", "icon");
            // A null icon is replaced by the update default "UpdateIcon", and an explicit time is
            // kept as given.
            var second = new UpdateNotification("k", "t", "m", null, new DateTime(2020, 1, 2));

            Assert.NotEqual(first.Id, second.Id);
            Assert.InRange(first.OccuredTime, before, DateTime.Now);
            Assert.Equal(new DateTime(2020, 1, 2), second.OccuredTime);
            Assert.Equal("UpdateIcon", second.Icon);
        }

        #endregion

        #region CloneEntityHelper

        /// <summary>
        /// Minimal settings entity; Clone copies every field, so the helper's ID changes land on
        /// the copy only.
        /// </summary>
        private class UserSetting : IPridanexUserSettingsEntity
        {
            public bool HasChanged { get; set; }
            public Guid ID { get; set; }
            public string Key { get; set; }
            public string StringValue { get; set; }
            public Guid UserID { get; set; }
            public object Clone() => new UserSetting { ID = ID, Key = Key, StringValue = StringValue, UserID = UserID };
            public object Deserialize(string serialized) => throw new NotSupportedException();
            public bool IsEqual(IBaseEntity compare) => false;
            public bool IsValid() => true;
            /// <summary>
            /// Serialize throws, so any call to it during the clone would fail the test.
            /// </summary>
            public string Serialize() => throw new NotSupportedException();
        }

        private class User : IPridanexUserEntity
        {
            public bool HasChanged { get; set; }
            public Guid ID { get; set; }
            public bool RememberMe { get; set; }
            public DateTime CreationDate { get; set; }
            public string FirstName { get; set; }
            public PridanexGenderType Gender { get; set; }
            public string LastName { get; set; }
            public string Password { get; set; }
            /// <summary>
            /// Lists default to empty, so Clone's Roles.ToList and Select over UserSettings never
            /// meet null.
            /// </summary>
            public IReadOnlyList<IPridanexProfileEntity> Profiles { get; set; } = new List<IPridanexProfileEntity>();
            public IReadOnlyList<Guid> Roles { get; set; } = new List<Guid>();
            public bool ShowAssemblyHints { get; set; }
            public string UserName { get; set; }
            public IReadOnlyList<IPridanexUserSettingsEntity> UserSettings { get; set; } = new List<IPridanexUserSettingsEntity>();

            // Deep copy, like the entities' serialization round trip.
            public object Clone() => new User
            {
                ID = ID, UserName = UserName, Roles = Roles.ToList(),
                UserSettings = UserSettings.Select(s => (IPridanexUserSettingsEntity)s.Clone()).ToList()
            };

            public object Deserialize(string serialized) => throw new NotSupportedException();
            public bool IsEqual(IBaseEntity compare) => false;
            public bool IsValid() => true;
            public string Serialize() => throw new NotSupportedException();
            public bool InsertProfile(IPridanexProfileEntity profile) => false;
            public bool InsertRole(Guid roleID) => false;
            public bool InsertUserSettings(IPridanexUserSettingsEntity userSettings) => false;
            public void RemoveProfile(Guid id) { }
            public void RemoveRole(Guid id) { }
            public void RemoveUserSettings(Guid id) { }
        }

        [Fact]
        public void CloneUser_GivesCopyAndItsSettingsNewIds()
        {
            var role = Guid.NewGuid();
            var user = new User { ID = Guid.NewGuid(), UserName = "op", Roles = new List<Guid> { role } };
            var setting = new UserSetting { ID = Guid.NewGuid(), Key = "Lang", UserID = user.ID };
            user.UserSettings = new List<IPridanexUserSettingsEntity> { setting };

            // Result blocks until the async helper finishes, which keeps the test synchronous.
            var clone = CloneEntityHelper.CloneUserWithNewIDAsync(user).Result;

            Assert.NotSame(user, clone);
            Assert.NotEqual(user.ID, clone.ID);
            Assert.Equal("op", clone.UserName);
            Assert.Equal(new[] { role }, clone.Roles);
            // The copied setting gets a new ID and points at the clone's new user ID, while the
            // original setting still points at the original user.
            Assert.NotEqual(setting.ID, clone.UserSettings[0].ID);
            Assert.Equal(clone.ID, clone.UserSettings[0].UserID);
            Assert.Equal(user.ID, setting.UserID);
        }

        [Fact]
        public void CloneUser_NullGivesNull()
        {
            // A null user produces a null task result rather than an exception.
            Assert.Null(CloneEntityHelper.CloneUserWithNewIDAsync(null).Result);
        }

        #endregion
    }
}
