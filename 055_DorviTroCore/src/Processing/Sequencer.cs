#region

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using DorviTro.Core.Diagnostics;

#endregion

namespace DorviTro.Core.Processing
{
    /// <summary>
    /// Sequencer to execute a secuence of tasks over some modules with a specific order.
    /// </summary>
    /// <typeparam name="TStates"><see cref="Enum"/> with the states to use.</typeparam>
    /// <typeparam name="TCmds"><see cref="Enum"/> with the command to use.</typeparam>
    public abstract class Sequencer<TStates, TCmds> : IDisposable where TStates : struct where TCmds : struct
    {
        /// <summary>
        /// Set by the State setter on any thread and cleared on the sequencer thread just before
        /// StateChanged is raised.
        /// </summary>
        private bool changeStateRequested;
        private TStates state;
        private TStates prevState;
        private int subState;
        private int prevSubState;
        /// <summary>
        /// Marks "no command": ExecuteCmd ignores it and the loop passes it to the state action
        /// when the queue is empty.
        /// </summary>
        private readonly TCmds noneCmd;

        private Thread thread;
        private Dictionary<TStates, Action<ActionArgs>> actions;

        private EventHandler stateChanged;
        private EventHandler subStateChanged;

        /// <summary>
        /// Lets ExecuteCmd cut short the loop's WaitTime wait when a command arrives.
        /// </summary>
        private AutoResetEvent asyncEventCommandAdded = new AutoResetEvent(false);

        private Queue<ActionArgs> commandsQueue = new Queue<ActionArgs>();

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="Sequencer&lt;TStates, TCmds&gt;"/> class.
        /// </summary>
        /// <param name="bootState">State of the boot.</param>
        /// <param name="noneCmd">The none command.</param>
        protected Sequencer(TStates bootState, TCmds noneCmd)
        {
            subState = 0;
            state = bootState;
            this.noneCmd = noneCmd;

            // Actions is read from the base constructor, before any derived constructor body has
            // run, so an override must not rely on fields set there.
            actions = this.Actions;

            thread = new Thread(Action);
            thread.Name = "Sequencer (" + GetType().Name + ")";
            thread.IsBackground = true;
            // The thread is started by the first ExecuteCmd, after the derived constructor has
            // finished, so actions and OnNewCommand never run against a partly built object.
        }

        /// <summary>
        /// Gets the actions.
        /// </summary>
        /// <value>The actions.</value>
        protected abstract Dictionary<TStates, Action<ActionArgs>> Actions { get; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public TStates State
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return state; }

            protected set
            {
                // Assigning the current state does nothing; SubState is not reset and no event
                // follows.
                if (!state.Equals(value))
                {
                    prevState = state;
                    // Captured before SubState is reset to 0 below.
                    prevSubState = SubState;
                    state = value;
                    // When SubState is nonzero, resetting it below logs the change, so exactly one
                    // log line is written in either case.
                    if (SubState == 0)
                    {
                        PrintOutput(string.Format("{0} Substate changed [State: {1}] [SubState: {2}]", GetType().Name, State, SubState));
                    }

                    SubState = 0;
                    // StateChanged is raised on the sequencer thread at its next pass, not here;
                    // several changes between passes give a single event.
                    changeStateRequested = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the state of the sub.
        /// </summary>
        /// <value>The state of the sub.</value>
        public int SubState
        {
            get
            {
                return subState;
            }

            protected set
            {
                if (subState != value)
                {
                    subState = value;
                    PrintOutput(string.Format("{0} Substate changed [State: {1}] [SubState: {2}]", GetType().Name, State, SubState));
                    // Raised synchronously on whichever thread sets SubState.
                    OnSubStateChanged();
                }
            }
        }

        /// <summary>
        /// Gets the state of the prev.
        /// </summary>
        /// <value>The state of the prev.</value>
        protected TStates PrevState
        {
            get { return prevState; }
        }

        /// <summary>
        /// Gets the state of the prev sub.
        /// </summary>
        /// <value>The state of the prev sub.</value>
        protected int PrevSubState
        {
            get { return prevSubState; }
        }

        /// <summary>
        /// Gets the wait time.
        /// </summary>
        /// <value>The wait time.</value>
        protected virtual int WaitTime
        {
            // Upper bound in milliseconds on the idle wait when the action asks to wait and no
            // command is queued.
            get { return 10; }
        }

        /// <summary>
        /// Occurs when [state changed].
        /// </summary>
        public event EventHandler StateChanged
        {
            // Lock-free add: if another thread changed the delegate between the read and the
            // exchange, the combine is retried.
            add
            {
                EventHandler stateChanged;
                EventHandler newStateChanged;
                do
                {
                    stateChanged = this.stateChanged;
                    newStateChanged = (EventHandler)Delegate.Combine(stateChanged, value);
                } while (Interlocked.CompareExchange(ref this.stateChanged, newStateChanged, stateChanged) != stateChanged);
            }

            remove
            {
                EventHandler stateChanged;
                EventHandler newStateChanged;
                do
                {
                    stateChanged = this.stateChanged;
                    newStateChanged = (EventHandler)Delegate.Remove(stateChanged, value);
                } while (Interlocked.CompareExchange(ref this.stateChanged, newStateChanged, stateChanged) != stateChanged);
            }
        }

        /// <summary>
        /// Occurs when [sub state changed].
        /// </summary>
        public event EventHandler SubStateChanged
        {
            add
            {
                EventHandler subStateChanged;
                EventHandler newSubStateChanged;
                do
                {
                    subStateChanged = this.subStateChanged;
                    newSubStateChanged = (EventHandler)Delegate.Combine(subStateChanged, value);
                } while (Interlocked.CompareExchange(ref this.subStateChanged, newSubStateChanged, subStateChanged) != subStateChanged);
            }

            // Same retry pattern as StateChanged, on the separate SubStateChanged delegate.
            remove
            {
                EventHandler subStateChanged;
                EventHandler newSubStateChanged;
                do
                {
                    subStateChanged = this.subStateChanged;
                    newSubStateChanged = (EventHandler)Delegate.Remove(subStateChanged, value);
                } while (Interlocked.CompareExchange(ref this.subStateChanged, newSubStateChanged, subStateChanged) != subStateChanged);
            }
        }

        /// <summary>
        /// Executes the cmd.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <param name="args">The args.</param>
        public void ExecuteCmd(TCmds cmd, params object[] args)
        {
            // Sending noneCmd is a no-op.
            if (!cmd.Equals(noneCmd))
            {
                lock (commandsQueue)
                {
                    if (commandsQueue.Count > 0)
                    {
                        // A command equal to the last queued one is dropped along with its
                        // arguments: A then A queues one A, but A, B, A keeps all three. ToArray
                        // copies the whole queue on each call.
                        TCmds lastCmd = commandsQueue.ToArray()[commandsQueue.Count - 1].Cmd;
                        if (lastCmd.Equals(cmd))
                        {
                            return;
                        }
                    }

                    PrintOutput(string.Format("{0} Execute Cmd {3} [State: {1}] [SubState: {2}]", GetType().Name, State, SubState, cmd));
                    commandsQueue.Enqueue(new ActionArgs(cmd, args));
                    if ((thread.ThreadState & ThreadState.Unstarted) != 0)
                    {
                        thread.Start();
                    }

                    // Wakes the loop early if it is waiting in WaitOne.
                    asyncEventCommandAdded.Set();
                }
            }
        }

        /// <summary>
        /// Called when [new command].
        /// </summary>
        /// <param name="args">The args.</param>
        protected virtual void OnNewCommand(ActionArgs args)
        {
        }

        /// <summary>
        /// Prints the output.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void PrintOutput(string message)
        {
            Diagnostics.Trace.WriteInfo(message);
        }

        private void Action()
        {
            // This one instance is reused while the queue is empty; only Cmd is reset, so
            // Parameters still hold the last command's arguments.
            ActionArgs actionArgs = new ActionArgs(noneCmd, null);
            try
            {
                bool ended = false;
                while (!ended)
                {
                    int commandQueueCount = 0;
                    lock (commandsQueue)
                    {
                        try
                        {
                            if (commandsQueue.Count > 0)
                            {
                                actionArgs = commandsQueue.Dequeue();
                                commandQueueCount = commandsQueue.Count;
                            }
                            else
                            {
                                actionArgs.Cmd = noneCmd;
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e.Message, e);
                            throw;
                        }
                    }

                    // Reset every pass, so an action that does not set wait or end makes the loop
                    // spin with Thread.Sleep(0).
                    actionArgs.Running = SequencerThreadStates.running;

                    try
                    {
                        if (!actionArgs.Cmd.Equals(noneCmd))
                        {
                            OnNewCommand(actionArgs);
                        }

                        if (changeStateRequested)
                        {
                            // Runs after OnNewCommand, so a state change made while handling the
                            // command is announced before that state's action runs.
                            OnStateChanged();
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e.Message, e);
                        Diagnostics.Trace.Write(e);
                        // Failures in OnNewCommand or StateChanged handlers are logged and end
                        // the sequencer thread.
                        return;
                    }

                    try
                    {
                        // A state missing from actions throws KeyNotFoundException here; it goes
                        // to OnError and repeats on every pass until the state changes.
                        actions[State](actionArgs);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e.Message, e);
                        Diagnostics.Trace.Write(e);
                        this.OnError();
                    }

                    switch (actionArgs.Running)
                    {
                        case SequencerThreadStates.end:
                            ended = true;
                            break;
                        case SequencerThreadStates.running:
                            Thread.Sleep(0);
                            break;
                        case SequencerThreadStates.wait:
                            // Waits only if the queue was empty when this pass dequeued; otherwise
                            // it yields and drains the backlog.
                            if (commandQueueCount == 0)
                            {
                                asyncEventCommandAdded.WaitOne(WaitTime, false);
                            }
                            else
                            {
                                Thread.Sleep(0);
                            }

                            break;
                    }
                }

                _logger.Debug("End!");
            }
            catch (ThreadAbortException ex)
            {
                // The runtime raises ThreadAbortException again at the end of this catch, so the
                // thread still ends.
                _logger.Error(ex.Message, ex);
            }
        }

        private void OnStateChanged()
        {
            // Cleared before the handlers run, so a State set from a handler is announced on the
            // next pass.
            changeStateRequested = false;

            // Local copy so an unsubscribe on another thread cannot null the delegate between
            // check and call.
            EventHandler handlerChanged = stateChanged;
            if (handlerChanged != null)
            {
                handlerChanged(this, EventArgs.Empty);
            }
        }

        private void OnSubStateChanged()
        {
            EventHandler handlerChanged = subStateChanged;
            if (handlerChanged != null)
            {
                handlerChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when [error].
        /// </summary>
        protected virtual void OnError()
        {
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            _logger.Debug("Try to dispose.");
            // The loop ends only when an action sets Running to end; Dispose(true) runs first,
            // then this waits up to 100 times 100 ms, about 10 seconds, pumping messages.
            Dispose(true);

            for (int w = 0; thread.IsAlive && w < 100; w++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }

            if (thread != null && thread.IsAlive)
            {
                _logger.Debug("Try to kill thread!");
                // Last resort after the wait times out.
                thread.Abort();
            }

            _logger.Debug("Done.");
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Enum with the states of the Sequencer
        /// </summary>
        protected enum SequencerThreadStates
        {
            /// <summary>
            /// State: Running.
            /// </summary>
            running = 0,

            /// <summary>
            /// State: Wait.
            /// </summary>
            wait = 1,

            /// <summary>
            /// State: End.
            /// </summary>
            end = 2
        }

        /// <summary>
        /// Class with the arguments of the action called when a new command is added.
        /// </summary>
        protected class ActionArgs
        {
            private object[] parameters;

            private TCmds cmd;

            /// <summary>
            /// This default is overwritten with running at the start of every pass.
            /// </summary>
            private SequencerThreadStates running = SequencerThreadStates.wait;

            /// <summary>
            /// Passing null explicitly leaves Parameters null rather than empty.
            /// </summary>
            internal ActionArgs(TCmds cmd, params object[] parameters)
            {
                this.cmd = cmd;
                this.parameters = parameters;
            }

            /// <summary>
            /// Gets or sets the state in which it is running.
            /// </summary>
            /// <value>The state to set this thread sequencer.</value>
            public SequencerThreadStates Running
            {
                get { return running; }
                set { running = value; }
            }

            /// <summary>
            /// Gets the command to execute.
            /// </summary>
            /// <value>The CMD.</value>
            public TCmds Cmd
            {
                get { return cmd; }
                internal set { cmd = value; }
            }

            /// <summary>
            /// Gets the command parameters.
            /// </summary>
            /// <value>The parameters.</value>
            public object[] Parameters
            {
                get { return parameters; }
                internal set { parameters = value; }
            }
        }
    }
}
