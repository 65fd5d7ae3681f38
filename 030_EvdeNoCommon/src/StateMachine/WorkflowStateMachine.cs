using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.Events;
using EvdeNo.Common.Enums;
using log4net;
using System.IO;
using System.Xml.Schema;

namespace EvdeNo.Common.StateMachine
{
    /// <summary>
    /// Diese Klasse dient als Basis für Workflow-State-Machines.
    /// In den Ableitungen müssen nur GetNextWorkflowState und
    /// CreateWorkflowState überschrieben werden.
    /// </summary>
    public abstract class WorkflowStateMachine : IWorkflowStateMachine
    {
        #region class members

        /// <summary>
        /// The logger is bound to WorkflowStateMachine itself, so derived classes log under this
        /// base type's name.
        /// </summary>
        private static readonly ILog _logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// AllowedActions hands out this list itself. It is only cleared and refilled, never
        /// replaced, so a reference a caller holds stays current.
        /// </summary>
        private readonly List<IWorkflowAction> _allowedActions = new List<IWorkflowAction>();
        private readonly List<IWorkflowState> _workflowStates = new List<IWorkflowState>();

        /// <summary>
        /// Null until the first assignment. ConfirmWorkflowAction reads it without a null check, so
        /// a state must be set before any action is confirmed.
        /// </summary>
        private IWorkflowState _actualWorkflowState;
        private static bool _validationError;

        #endregion

        #region events

        /// <summary>
        /// Event wird gefeuert, wenn in der State-Machine ein Fehler auftritt.
        /// </summary>
        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Nach der Bestätigung der Aktion an die State-Machine und dem
        /// fehlerfreiem Wechnsel in den nächsten Zustand wird dieses Event gefeuert.
        /// </summary>
        public event EventHandler<WorkflowStateChangedEventArgs> ActualWorkflowStateChanged;

        /// <summary>
        /// Dieses Event wird vor dem Wechsel des Zustandes gefeuert, mit dieser Möglichkeit kann der
        /// Wechsel abgebrochen werden.
        /// </summary>
        public event EventHandler<CancelWorkflowStateChangedEventArgs> BeforeWorkflowStateChange;

        #endregion

        #region interface members

        #region properties

        /// <summary>
        /// Liste aller Aktionen, welche im jeweiligen Zustand zulässig sind
        /// </summary>
        public List<IWorkflowAction> AllowedActions
        {
            get { return _allowedActions; }
        }

        /// <summary>
        /// Aktueller Zustand der Maschine
        /// </summary>
        public virtual IWorkflowState ActualWorkflowState
        {
            get { return _actualWorkflowState; }
            set
            {
                // Null is only reported through ErrorOccurred. The current and previous state stay
                // as they were.
                if (value == null)
                {
                    OnErrorOccurred(WorkflowStateMachineErrorType.NullNotAllowedForActualWorkflowState);
                }
                else
                {
                    // Assigning an equal state does nothing: the previous state is not updated and
                    // no events fire.
                    if (_actualWorkflowState == null ||
                        !_actualWorkflowState.Equals(value))
                    {
                        // The previous state is recorded before the swap, so handlers of
                        // ActualWorkflowStateChanged already see it.
                        PreviousWorkflowState = _actualWorkflowState;
                        var oldState = _actualWorkflowState;

                        _actualWorkflowState = value;

                        List<IWorkflowAction> checkedAction;
                        // The list is cleared and refilled under its own lock, so readers that
                        // lock it never see it half rebuilt. The events fire only after the lock
                        // is released.
                        lock (_allowedActions)
                        {
                            checkedAction = CheckAllowedActions(_actualWorkflowState);

                            _allowedActions.Clear();
                            _allowedActions.AddRange(checkedAction);
                        }

                        // Both events fire after the allowed list is rebuilt. The state event
                        // comes first.
                        OnActualWorkflowStateChanged(oldState, _actualWorkflowState);
                        OnActionListChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Letzter Zustand, aus dem die Maschine in den Aktuellen gewechselt ist.
        /// </summary>
        public virtual IWorkflowState PreviousWorkflowState { get; internal set; }

        #endregion

        #region functions
        /// <summary>
        /// Alle Definitionen der StateMachine aus einem XML ResourceStream lesen.
        /// </summary>
        /// <param name="resourceStream">Xml-Ressource mit den Definitionen.</param>
        /// <returns>True wenn alles Ok war.</returns>
        /// <remarks>Die bisherigen Zustände werden jedesmal verworfen.</remarks>
        public virtual bool LoadWorkflowStatesFromResourceStream(Stream resourceStream)
        {
            // States are dropped before anything is read, so a null stream or any failure leaves
            // the machine with no states.
            _workflowStates.Clear();

            if (resourceStream != null)
            {
                // With a ValidationEventHandler set, validation errors go to OnValidationError
                // instead of being thrown. The flag therefore marks invalid input, not an
                // exception.
                try
                {
                    // Flag für Validation auf <false> setzen.
                    _validationError = false;
                    // XmlSettings erzeugen
                    var xmlSettings = new XmlReaderSettings()
                                          {
                                              // Provide the DTD used to validate the document.
                                              DtdProcessing = DtdProcessing.Parse,
                                              ValidationType = ValidationType.DTD
                                          };
                    // set the validation event handler
                    xmlSettings.ValidationEventHandler += OnValidationError;
                    // Create the validating reader. 
                    XmlReader reader = XmlReader.Create(resourceStream, xmlSettings);

                    // XmlDocument erzeugen, in diesen den Reader laden.
                    var xmlDoc = new XmlDocument();
                    // The whole document is read before the flag is checked, so every validation
                    // error is reported, not just the first.
                    xmlDoc.Load(reader);

                    // Wenn kein Fehler aufgetreten ist, die StateMachine laden.
                    if (!_validationError)
                    {
                        // StateMachine aus Document lesen
                        _workflowStates.AddRange(LoadStateMachine(xmlDoc));
                    }
                }
                catch (Exception ex)
                {
                    // Parse and IO failures count as validation failures, so the method returns
                    // false and the states stay empty.
                    _validationError = true;
                    _logger.Error(ex.Message, ex);
                    OnErrorOccurred(WorkflowStateMachineErrorType.CouldNotLoadXmlDefinition);
                }
            }
            // Wenn kein Fehler aufgetreten ist, => True
            return !_validationError;
        }


        #endregion

        #region events

        /// <summary>
        /// Event wird gefeuert wenn sich die Liste der erlaubten Aktionen ändert
        /// </summary>
        public event EventHandler AllowedActionsChanged;


        #endregion

        #endregion

        #region functions

        /// <summary>
        /// Kontrolliert die PridanexAction und führt Sie schlussendlich aus.
        /// Als erstes wird der Actiontype in den Aktionen des aktuellen Zustands gesucht.
        /// Dort gibt es aber mehrere.
        /// In den weiteren Schritten ist wird die Condition auf Ihre
        /// Richtigkeit hin geprüft.
        /// Und im letzten Schritt wir der entsprechende Workflowstate gesucht
        /// welcher den Successor-State dieser Aktion darstellt.
        /// </summary>
        /// <param name="actionType"></param>
        /// <returns></returns>
        public bool ConfirmWorkflowAction(Enum actionType)
        {
            _logger.Debug("actionType=" + actionType);
            // Starts as the current state. If no matching action leads elsewhere, it stays equal
            // and ActionNotAllowed is reported below.
            var newState = ActualWorkflowState;
            foreach (var action in ActualWorkflowState.Actions)
            {
                // Several actions may share a name. The first match whose conditions all hold
                // decides the result. Matches with a failing condition are skipped.
                if (action.Name.Equals(actionType))
                {
                    // An action without conditions counts as satisfied.
                    var conditionsTrue = true;
                    foreach (var condition in action.Conditions)
                    {
                        conditionsTrue = condition.IsTrue;
                        if (!conditionsTrue)
                            break;
                    }
                    if (conditionsTrue)
                    {
                        var successorState = GetNextWorkflowState(action);
                        if (successorState != null)
                        {
                            // Warten auf abbruch ob okay
                            if (OnBeforeWorkflowStateChange(newState, successorState))
                            {
                                newState = successorState;
                                break;
                            }
                            // A cancel from BeforeWorkflowStateChange leaves the state untouched
                            // and returns false.
                            OnErrorOccurred(WorkflowStateMachineErrorType.ActionCanceld);
                            return false;
                        }
                        OnErrorOccurred(WorkflowStateMachineErrorType.NoSuccessorStateFound);
                        return false;
                    }
                }
            }
            // A successor equal to the current state is treated like no match and reported as
            // ActionNotAllowed.
            if (!ActualWorkflowState.Equals(newState))
            {
                _logger.Debug("New ActualReworkState set from " + ActualWorkflowState + " to " +
                              newState);
                // The setter recomputes the allowed actions and fires both change events.
                ActualWorkflowState = newState;
            }
            else
            {
                OnErrorOccurred(WorkflowStateMachineErrorType.ActionNotAllowed);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Handler für Fehler bei der DTD-Validierung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnValidationError(Object sender, ValidationEventArgs e)
        {
            // Only sets the flag and reports the error. Reading goes on, and LoadStateMachine is
            // skipped afterwards.
            _validationError = true;
            _logger.ErrorFormat("Validation Error: {0}", e.Message);
            OnErrorOccurred(WorkflowStateMachineErrorType.XmlValidationError);
        }

        /// <summary>
        /// Wenn in der Maschine ein Fehler auftritt
        /// </summary>
        /// <param name="errorType"></param>
        protected internal void OnErrorOccurred(WorkflowStateMachineErrorType errorType)
        {
            // Without subscribers the error is dropped and nothing is thrown.
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this,
                    new PridanexErrorEventArgs(new EvdeNo.Common.ErrorDefinitions.WorkflowStateMachineErrorDefinition(
                                               errorType)));
            }
        }

        /// <summary>
        /// Wenn der Zustand erfolgreich von einen in den nächsten gewechselt hat
        /// wird dieses Event mit den alten und neuen Zustand gefeuert.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        protected internal void OnActualWorkflowStateChanged(IWorkflowState from, IWorkflowState to)
        {
            if (ActualWorkflowStateChanged != null)
            {
                _logger.Debug("Fire Event");
                ActualWorkflowStateChanged(this, new WorkflowStateChangedEventArgs(from, to));
                _logger.Debug("Event fired!");
            }
        }

        /// <summary>
        /// Vor dem Wechsel der Zustände wird über das Event der Wechsel bestätigt oder verworfen.
        /// Wird die Aktion verworfen, bleibt der bisherige Zustand erhalten und der
        /// Wechsel findet nicht statt.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns>Confirm-Aktion</returns>
        protected internal bool OnBeforeWorkflowStateChange(IWorkflowState from, IWorkflowState to)
        {
            // With no subscribers the change is allowed. All handlers share one args object, so a
            // later handler can clear a Cancel set by an earlier one.
            var eventArg = new CancelWorkflowStateChangedEventArgs(from, to);
            if (BeforeWorkflowStateChange != null)
            {
                BeforeWorkflowStateChange(this, eventArg);
            }

            return !eventArg.Cancel;
        }

        /// <summary>
        /// Sucht den Zustand (Ziel) der durch die AktionKnoten bestimmt ist.
        /// </summary>
        /// <param name="workflowAction"></param>
        /// <returns></returns>
        protected virtual IWorkflowState GetNextWorkflowState(IWorkflowAction workflowAction)
        {
            // The base finds no successor, so ConfirmWorkflowAction reports NoSuccessorStateFound
            // until a derived class overrides this.
            return null;
        }


        /// <summary>
        /// Wenn sicht die Liste der Aktionen ändert wird dieses Event gefeurt.
        /// </summary>
        protected internal virtual void OnActionListChanged()
        {
            if (AllowedActionsChanged != null)
            {
                AllowedActionsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wenn eine Bedingung geändert wurde bzw. der gültige Aktionstypwechsel ist,
        /// dann auf dies reagieren.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected internal void WorkflowConditionConditionChanged(object sender, EventArgs e)
        {
            // Senders that are not an IWorkflowCondition are ignored. For any other condition, the
            // actions of the whole current state are rechecked.
            var workflowCondition = sender as IWorkflowCondition;
            if (workflowCondition != null)
            {
                _logger.Debug("workflowCondition=" + workflowCondition);
                // <Flag> ob neue Conditions erreicht wurden
                var conditionChanged = false;
                // neue Actions ermitteln die jetzt erlaubt sein sollten
                List<IWorkflowAction> checkedAction = CheckAllowedActions(_actualWorkflowState);
                // Ermittln ob alte Liste anders ist als die neue
                foreach (var workflowAction in _allowedActions)
                {
                    conditionChanged = !checkedAction.Contains(workflowAction);
                    if (conditionChanged)
                    {
                        break;
                    }
                }
                // Wenn alle in der neuen zu finden sind muss man noch prüfen ob nicht
                // welche in der neuen fehlen
                if (!conditionChanged)
                {
                    foreach (var action in checkedAction)
                    {
                        conditionChanged = !_allowedActions.Contains(action);
                        if (conditionChanged)
                        {
                            break;
                        }
                    }
                }
                // Hat sich etwas geändert
                if (conditionChanged)
                {
                    // Liste löschen
                    lock (_allowedActions)
                    {
                        // The list is refilled under the same lock the state setter uses.
                        _allowedActions.Clear();
                        // neue Liste hinzufügen
                        _allowedActions.AddRange(checkedAction);
                    }
                    // Event feuern
                    OnActionListChanged();
                }
            }
        }

        /// <summary>
        /// Für den übergebenen Zustand wird nach den verfügbaren-Aktionen geschaut.
        /// Diese werden dann bezüglich ihrer-Resultat geprüft und nur falls dieses
        /// TRUE ist wird die Aktion zurückgegeben und schlussendlich die Liste der Aktionen.
        /// </summary>
        /// <param name="actualState"></param>
        /// <returns>Liste der Erlaubten Aktionen für den State.</returns>
        private static List<IWorkflowAction> CheckAllowedActions(IWorkflowState actualState)
        {
            // A null state, as when a condition fires before the first assignment, yields an empty
            // list.
            var checkAllowedActions = new List<IWorkflowAction>();

            if (actualState != null)
            {
                checkAllowedActions.AddRange(
                    actualState.Actions.Where(
                        workflowAction => workflowAction.IsAllowed));
            }
            return checkAllowedActions;
        }


        /// <summary>
        /// Die StateMachine aus einem XMLDokument lesen. Bedingung ist das Dokument hat die
        /// Definitions und StateMachine wurzeln. Die Zustände werden von der
        /// abgeleiteten Klasse angelegt.
        /// </summary>
        /// <param name="xmlDoc">Das XML-Dokument.</param>
        /// <returns></returns>
        private IEnumerable<IWorkflowState> LoadStateMachine(XmlDocument xmlDoc)
        {
            // Only StateMachine elements directly under a top-level StateMachineDefinitions
            // element are read. Every child node of those, comments included, goes to
            // CreateWorkflowState, and null results are dropped.
            var stateList = new List<IWorkflowState>();
            // A null document yields no states and only a log entry.
            if (xmlDoc == null)
            {
                _logger.Error("Parameter xmlDocument was <null>");
                return stateList;
            }
            // Die Definitions-Knoten und darin die StateMachine-Knoten absuchen.
            var subStateMachineNodes = xmlDoc
                .ChildNodes.Cast<XmlNode>()
                .Where(definitionsNode => definitionsNode.Name.Equals("StateMachineDefinitions"))
                .SelectMany(definitionsNode => definitionsNode.ChildNodes.Cast<XmlNode>().Where(stateMachineNode => stateMachineNode.Name.Equals("StateMachine")));

            // Wird an die ableitugne Klasse weitergereicht.
            foreach (var stateMachineXmlNode in subStateMachineNodes)
            {
                // WorkflowStateNode lesen und States anlegen.
                stateList.AddRange(
                    stateMachineXmlNode.ChildNodes.Cast<XmlNode>()
                         .Select(CreateWorkflowState)
                         .Where(newWorkflowState => !(newWorkflowState == null)));
            }
            return stateList;
        }

        /// <summary>
        /// Abhängig vom XmlNode für den WorkflowState dann den Zustand
        /// wirklich anlegen / soll in der abgeleiteten Klasse überschrieben werden.
        /// </summary>
        /// <param name="stateNode"></param>
        /// <returns></returns>
        protected virtual IWorkflowState CreateWorkflowState(XmlNode stateNode)
        {
            // The base returns null for every node. Without an override no states are loaded, yet
            // loading still returns true.
            return null;
        }


        #endregion
    }
}
