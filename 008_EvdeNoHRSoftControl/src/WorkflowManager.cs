/*
 * Coordinates the session state of the rework application: the logged-in user, the current profile
 * and the rework state machine. One shared instance is reached through Instance, and its
 * collaborating managers are assigned through properties before use. Login and logout go through
 * UserManager, update the cached actual user and raise ActualUserChanged. Profile saving goes
 * through the ProfileManager singleton and then reloads that user. The constructor subscribes to
 * the owned ReworkStateMachine so that its state changes, errors and allowed-action changes are
 * re-published as this class's own events, whose add and remove accessors take no lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.StateMachine;
using EvdeNo.HRSoftControl.Container;
using EvdeNo.HRSoftControl.Enums;
using EvdeNo.HRSoftControl.Events;
using EvdeNo.HRSoftControl.Interfaces;
using EvdeNo.HRSoftControl.StateMachine;
using log4net;

namespace EvdeNo.HRSoftControl
{
    public class WorkflowManager : IWorkflowManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is resolved once, when the type initializes, so every instance saves profiles
        /// through the same ProfileManager singleton.
        /// </summary>
        private static readonly IProfileManager _profileManager = ProfileManager.Instance;

        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static IWorkflowManager _instance;

        /// <summary>
        /// Each manager owns its state machine. The constructor wires its events so state, error
        /// and allowed-action changes reach this class's subscribers.
        /// </summary>
        private readonly ReworkStateMachine _reworkStateMachine = new ReworkStateMachine();

        /// <summary>
        /// The constructor is protected, so outside code uses Instance while subclasses can still
        /// be built. Subscribing here makes event forwarding work before any other member is
        /// called.
        /// </summary>
        protected WorkflowManager()
        {
            _reworkStateMachine.ActualWorkflowStateChanged += _reworkStateMachine_ActualWorkflowStateChanged;
            _reworkStateMachine.BeforeWorkflowStateChange += _reworkStateMachine_BeforeWorkflowStateChange;
            _reworkStateMachine.ErrorOccurred += _reworkStateMachine_ErrorOccurred;
            _reworkStateMachine.AllowedActionsChanged += ReworkStateMachineAllowedActionsChanged;
        }

        protected internal static IWorkflowManager Instance
        {
            get { return _instance ?? (_instance = new WorkflowManager()); }
        }

        /// <summary>
        /// The manager properties are set by the caller after construction. UserManager must be
        /// assigned before LastLoggedInUserName, LoginUser, LogoutActualUser or Save is used, since
        /// they call it without a null check.
        /// </summary>
        public IUserManager UserManager { get; set; }

        public ISolderManager SolderManager { get; set; }

        public IMotionControlManager MotionControlManager { get; set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        public IImageProcessingManager ImageProcessingManager { get; set; }

        /// <summary>
        /// This is the user from the last successful login. Logout clears it, and Save replaces it
        /// with the reloaded user.
        /// </summary>
        public IPridanexUser ActualUser { get { return _actualUser; } }

        public string LastLoggedInUserName
        {
            get
            {
                // The result is an empty string when there is no last user. In that case an unset
                // or not-ready ConfigurationManager is reported as NoDatabaseConnection through
                // ErrorOccurred, but the empty string is still returned.
                string lastUser = string.Empty;
                if (UserManager.LastLoggedInUser != null)
                {
                    lastUser = UserManager.LastLoggedInUser.Name;
                }
                else if(ConfigurationManager == null || !ConfigurationManager.IsDataManagerReady)
                {
                    OnErrorOccurred(WorkflowManagerErrorType.NoDatabaseConnection);
                }
                return lastUser;
            }
        }

        /// <summary>
        /// The setter is internal, so only this assembly assigns the container. It stays null until
        /// SetActualProfile creates it.
        /// </summary>
        public virtual ProfileContainer ProfileContainer { get; internal set; }

        /// <summary>
        /// The base class has nothing to initialize and reports success. Subclasses can override
        /// this.
        /// </summary>
        public virtual bool Init()
        {
            return true;
        }

        /// <summary>
        /// The container is created on first use, and each call then replaces its profile. Passing
        /// null clears the profile but keeps the container.
        /// </summary>
        public virtual void SetActualProfile(IPridanexProfile pridanexProfile)
        {
            if (ProfileContainer == null)
            {
                ProfileContainer = new ProfileContainer();
            }
            ProfileContainer.Profile = pridanexProfile;
        }

        #region ErrorOccurred

        /// <summary>
        /// Each event uses explicit accessors with a compare-and-swap loop. Every pass combines or
        /// removes the handler on a snapshot and retries if another thread replaced the field in
        /// between, so concurrent subscriptions are not lost and no lock is taken.
        /// </summary>
        private EventHandler<PridanexErrorEventArgs> _errorOccurred;
        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred
        {
            add
            {
                EventHandler<PridanexErrorEventArgs> handler = _errorOccurred;
                EventHandler<PridanexErrorEventArgs> assumed;
                do
                {
                    assumed = handler;
                    var desired = (EventHandler<PridanexErrorEventArgs>)Delegate.Combine(assumed, value);
                    // CompareExchange returns the value it found in the field. If that differs
                    // from the snapshot, the loop repeats with the newer delegate.
                    handler = System.Threading.Interlocked.CompareExchange(ref _errorOccurred, desired, assumed);
                } while (handler != assumed);
            }
            remove
            {
                EventHandler<PridanexErrorEventArgs> handler = _errorOccurred;
                EventHandler<PridanexErrorEventArgs> assumed;
                do
                {
                    assumed = handler;
                    var desired = (EventHandler<PridanexErrorEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _errorOccurred, desired, assumed);
                } while (handler != assumed);
            }
        }

        #endregion ErrorOccurred

        #region CurrentUser

        /// <summary>
        /// The cached current user, exposed read-only through ActualUser.
        /// </summary>
        private IPridanexUser _actualUser;

        private EventHandler<PridanexUserChangedEventArgs> _actualUserChanged;
        public event EventHandler<PridanexUserChangedEventArgs> ActualUserChanged
        {
            add
            {
                EventHandler<PridanexUserChangedEventArgs> handler = _actualUserChanged;
                EventHandler<PridanexUserChangedEventArgs> assumed;
                do
                {
                    assumed = handler;
                    var desired = (EventHandler<PridanexUserChangedEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _actualUserChanged, desired, assumed);
                } while (handler != assumed);
            }
            remove
            {
                EventHandler<PridanexUserChangedEventArgs> handler = _actualUserChanged;
                EventHandler<PridanexUserChangedEventArgs> assumed;
                do
                {
                    assumed = handler;
                    var desired = (EventHandler<PridanexUserChangedEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _actualUserChanged, desired, assumed);
                } while (handler != assumed);
            }
        }

        /// <summary>
        /// The credential check is left to UserManager. On success the cached user is taken from
        /// LastLoggedInUser and ActualUserChanged fires. On failure the previous user stays and no
        /// event is raised.
        /// </summary>
        public bool LoginUser(string username, string password)
        {
            bool loginDone = UserManager.TryToLoginUser(username, password);
            _logger.Debug("result=" + loginDone);

            if (loginDone)
            {
                _actualUser = UserManager.LastLoggedInUser;
                OnActualUserChanged();
            }
            return loginDone;
        }

        /// <summary>
        /// The cached user, possibly null, is passed to UserManager. Only a confirmed logout clears
        /// the cache and raises ActualUserChanged.
        /// </summary>
        public bool LogoutActualUser()
        {
            bool logoutDone = UserManager.TryToLogoutUser(_actualUser);
            _logger.Debug("result=" + logoutDone);
            if (logoutDone)
            {
                _actualUser = null;
                OnActualUserChanged();
            }
            return logoutDone;
        }
        #endregion CurrentUser

        #region Workflow manager
        #region ActionOccured

        /// <summary>
        /// Raised by FireButtonClickedEvent to hand UI actions to listeners.
        /// </summary>
        private WorkflowActionEventHandler _actionOccured;
        public event WorkflowActionEventHandler ActionOccured
        {
            add
            {
                WorkflowActionEventHandler handler = _actionOccured;
                WorkflowActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    var desired = (WorkflowActionEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _actionOccured, desired, assumed);
                } while (handler != assumed);
            }
            remove
            {
                WorkflowActionEventHandler handler = _actionOccured;
                WorkflowActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    var desired = (WorkflowActionEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _actionOccured, desired, assumed);
                } while (handler != assumed);
            }
        }

        /// <summary>
        /// The action is wrapped in WorkflowActionEventArgs with this manager as source. With no
        /// subscribers the call does nothing.
        /// </summary>
        public void FireButtonClickedEvent(WorkflowActionType action)
        {
            if (_actionOccured != null)
            {
                _actionOccured(this, new WorkflowActionEventArgs(action));
            }
        }
        #endregion ActionOccured
        #region Profile
        /// <summary>
        /// A null profile returns false without touching storage. After a successful save the
        /// actual user is reloaded, and the result is true only if the reload returns a user. A
        /// null reload leaves ActualUser null without raising ActualUserChanged.
        /// </summary>
        public bool Save(IPridanexProfile profile)
        {
            bool bOk = false;

            if (profile != null)
            {
                if (_profileManager.Save(profile))
                {
                    _actualUser = UserManager.ReloadUser(_actualUser);
                    bOk = _actualUser != null;
                }
            }

            return bOk;
        }
        #endregion Profile

        #region ReworkAction

        #region ReworkActionListChanged

        /// <summary>
        /// Raised after the state machine reports a change in its allowed actions.
        /// </summary>
        private EventHandler _reworkActionListChanged;
        public event EventHandler ReworkActionListChanged
        {
            add
            {
                EventHandler handler = _reworkActionListChanged;
                EventHandler assumed;
                do
                {
                    assumed = handler;
                    var desired = (EventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _reworkActionListChanged, desired, assumed);
                } while (handler != assumed);
            }
            remove
            {
                EventHandler handler = _reworkActionListChanged;
                EventHandler assumed;
                do
                {
                    assumed = handler;
                    var desired = (EventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _reworkActionListChanged, desired, assumed);
                } while (handler != assumed);
            }
        }

        /// <summary>
        /// This is a linear scan of the state machine's allowed actions. Entries that are not a
        /// ReworkAction are skipped, and an empty list gives false. Example: with allowed actions
        /// whose Names are Pause and Stop, asking for Stop returns true on the second entry.
        /// </summary>
        public Boolean IsActionAllowed(ReworkActionType actionType)
        {
            foreach (IWorkflowAction action in _reworkStateMachine.AllowedActions)
            {
                var reworkAction = action as ReworkAction;
                if ((reworkAction != null) && (reworkAction.Name.Equals(actionType)))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion ReworkActionListChanged

        #endregion ReworkAction

        #region ReworkStateMachine
        /// <summary>
        /// Exposes the owned state machine itself, so callers can reach members that the wrappers
        /// below do not cover.
        /// </summary>
        public ReworkStateMachine ReworkStateMachine
        {
            get { return _reworkStateMachine; }
        }

        #region ActualReworkStateChanged

        private EventHandler<WorkflowStateChangedEventArgs> _actualReworkStateChanged;
        public event EventHandler<WorkflowStateChangedEventArgs> ActualReworkStateChanged
        {
            add
            {
                EventHandler<WorkflowStateChangedEventArgs> handler = _actualReworkStateChanged;
                EventHandler<WorkflowStateChangedEventArgs> assumed;
                do
                {
                    assumed = handler;
                    var desired = (EventHandler<WorkflowStateChangedEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _actualReworkStateChanged, desired, assumed);
                } while (handler != assumed);
            }
            remove
            {
                EventHandler<WorkflowStateChangedEventArgs> handler = _actualReworkStateChanged;
                EventHandler<WorkflowStateChangedEventArgs> assumed;
                do
                {
                    assumed = handler;
                    var desired = (EventHandler<WorkflowStateChangedEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _actualReworkStateChanged, desired, assumed);
                } while (handler != assumed);
            }
        }

        /// <summary>
        /// Reads and writes go straight to the state machine. Any change notification it raises
        /// reaches subscribers through ActualReworkStateChanged.
        /// </summary>
        public IWorkflowState ActualReworkState
        {
            get { return _reworkStateMachine.ActualWorkflowState; }
            set { _reworkStateMachine.ActualWorkflowState = value; }
        }

        public IWorkflowState PreviousReworkState
        {
            get { return _reworkStateMachine.PreviousWorkflowState; }
        }

        /// <summary>
        /// The state machine decides whether the action fits the current state, and its answer is
        /// returned unchanged.
        /// </summary>
        public bool ConfirmReworkAction(ReworkActionType actionType)
        {
            return _reworkStateMachine.ConfirmWorkflowAction(actionType);
        }

        /// <summary>
        /// Re-raises a transition with this manager as sender, so listeners need not subscribe to
        /// the state machine themselves.
        /// </summary>
        protected virtual void OnActualReworkStateChanged(IWorkflowState from, IWorkflowState to)
        {
            if (_actualReworkStateChanged != null)
            {
                _logger.Debug("Fire Event");
                _actualReworkStateChanged.Invoke(this, new WorkflowStateChangedEventArgs(from, to));
                _logger.Debug("Event fired!");
            }
        }

        /// <summary>
        /// Forwards the machine's from and to states unchanged.
        /// </summary>
        private void _reworkStateMachine_ActualWorkflowStateChanged(object sender, WorkflowStateChangedEventArgs e)
        {
            OnActualReworkStateChanged(e.FromState, e.ToState);
        }

        private void _reworkStateMachine_BeforeWorkflowStateChange(object sender, CancelWorkflowStateChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only errors described by a WorkflowStateMachineErrorDefinition whose Error is a
        /// WorkflowManagerErrorType are forwarded. Any other error from the state machine is
        /// dropped here.
        /// </summary>
        private void _reworkStateMachine_ErrorOccurred(object source, PridanexErrorEventArgs e)
        {
            var errorDefinition = e.ErrorDefinition as WorkflowStateMachineErrorDefinition;
            if ((errorDefinition != null) &&
                (errorDefinition.Error is WorkflowManagerErrorType))
            {
                OnErrorOccurred((WorkflowManagerErrorType)errorDefinition.Error);
            }
        }

        /// <summary>
        /// Wraps the error type in a WorkflowManagerErrorDefinition. With no subscribers the error
        /// is reported nowhere else.
        /// </summary>
        protected void OnErrorOccurred(WorkflowManagerErrorType errorType)
        {
            if (_errorOccurred != null)
            {
                _errorOccurred.Invoke(this, new PridanexErrorEventArgs(new WorkflowManagerErrorDefinition(errorType)));
            }
        }

        /// <summary>
        /// The event args are built without arguments, so handlers read ActualUser, which is
        /// already updated when this runs.
        /// </summary>
        protected virtual void OnActualUserChanged()
        {
            if (_actualUserChanged != null)
            {
                _logger.Debug("Fire Event");
                _actualUserChanged.Invoke(this, new PridanexUserChangedEventArgs());
                _logger.Debug("Event fired!");
            }
        }
        #endregion ActualReworkStateChanged

        #region Actions

        //this is mainly for debugging purposes
        protected void ReworkStateMachineAllowedActionsChanged(object sender, EventArgs e)
        {
            _logger.Debug("_reworkStateMachine.AllowedActions.Count=" + _reworkStateMachine.AllowedActions.Count);

            foreach (var action in _reworkStateMachine.AllowedActions)
            {
                _logger.Debug("Test!!! AllowedAction=" + action);
            }

            // Logging comes first, so the forwarded notification follows the same list that was
            // just written to the log.
            OnReworkActionListChanged();
        }

        /// <summary>
        /// Subscribers receive EventArgs.Empty and must read the new list themselves, for example
        /// through IsActionAllowed.
        /// </summary>
        protected virtual void OnReworkActionListChanged()
        {
            if (_reworkActionListChanged != null)
            {
                _reworkActionListChanged.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion Actions

        #endregion ReworkStateMachine

        #endregion Workflow manager
    }
}
