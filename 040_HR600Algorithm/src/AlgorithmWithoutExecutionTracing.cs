using System;
using DorviTro.Algorithms;
using DorviTro.Core;
using DorviTro.Core.Diagnostics;

namespace HR600Algorithm
{
    /// <summary>
    /// An algorithm operates with its algorithms (execution) data to 
    /// implement image processing tasks.
    /// </summary>
    [Algorithm(typeof(AlgorithmResultsControl))]
    public abstract class AlgorithmWithoutExecutionTracing : MteObject
    {
        #region private fields

        /// <summary>
        /// The current status of algorithm.
        /// </summary>
        private volatile bool running = false;

        /// <summary>
        /// If abort was requested by the user.
        /// </summary>
        private bool abortRequested = false;

        /// <summary>
        /// Holds the flag indicating if this pipe is enabled.
        /// </summary>
        private volatile Boolean active = true;

        /// <summary>
        /// Holds the results of the last execution of the algorithm.
        /// </summary>
        private AlgorithmResults algorithmResults;
        #endregion

        #region public properties

        /// <summary>
        /// Occurs when the running state of the algorithm goes from false to true or backwards.
        /// </summary>
        public event EventHandler AlgorithmStateChanged;

        /// <summary>
        /// Occurs when result data have been rebuilt due to changing the input parameters.
        /// </summary>
        public event EventHandler AlgorithmResultChanged;

        /// <summary>
        /// Raises the AlgorithmStateChanged event.
        /// </summary>
        private void OnAlgorithmStateChanged()
        {
            // A failing subscriber is traced and swallowed, so it cannot break Execute between the
            // start and end notifications.
            try
            {
                if (AlgorithmStateChanged != null)
                    AlgorithmStateChanged(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                DorviTro.Core.Diagnostics.Trace.Write(e);
            }
        }

        /// <summary>
        /// Raises the AlgorithmResultChanged event.
        /// </summary>
        private void OnAlgorithmResultChanged()
        {
            try
            {
                // The handler is copied to a local so that an unsubscribe between the null check
                // and the call cannot leave a null delegate to invoke.
                EventHandler handler = AlgorithmResultChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                DorviTro.Core.Diagnostics.Trace.Write(e);
            }
        }

        /// <summary>
        /// Gets the results of the last execution of the algorithm.
        /// </summary>
        public AlgorithmResults Result
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return algorithmResults; }
            // Derived classes may set this during OnExecute to report their own outcome.
            protected set
            {
                // Assigning the current value raises no event. The reset to None at the start of
                // Execute notifies only when the previous result differed.
                if (algorithmResults != value)
                {
                    algorithmResults = value;
                    OnAlgorithmResultChanged();

                }
            }
        }
        
        /// <summary>
        /// Determines that the algorithm is running now.
        /// </summary>
        public bool Running
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // The field is volatile, so other threads can poll it without taking the lock.
                return running;
            }
        }

        /// <summary>
        /// Determines if an abortion of the algorithm was requested by the user.
        /// </summary>
        public bool AbortRequested
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return abortRequested; }
        }
        #endregion

        #region Special methods

        /// <summary>
        /// Holds the parameters of the algorithm. May be NULL.
        /// </summary>
        protected AlgorithmParameters algorithmParameters = null;

        /// <summary>
        /// Gets the specific parameters of the algorithm.
        /// </summary>
        public AlgorithmParameters Parameters
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return algorithmParameters; }
        }
        #endregion

        #region Execution methods

        /// <summary>
        /// Executes the algorithm.
        /// </summary>
        public void Execute()
        {
            // The check and the set of running happen under one lock, so two overlapping calls
            // cannot both start. The second call returns at once, with no result reset and no
            // events.
            lock (this)
            {
                // quit if already running
                if (running || !Active)
                    return;

                // mark as running
                running = true;
                // This clears a request left over from an earlier run, so it cannot mark this run
                // as Aborted.
                abortRequested = false;
            }

            // Reset algorithm results.
            Result = AlgorithmResults.None;

            // Notify that the algorithm starts.
            OnAlgorithmStateChanged();

            // Run the algorithms code.
            if (Active)
            {
                try
                {
                    OnExecute();

                    // OnExecute may set Result itself through the protected setter, and any value
                    // other than None is kept. Only a run that leaves None is classed as Aborted
                    // or Success, based on the abort flag read after OnExecute returns.
                    if (Result == AlgorithmResults.None)
                        Result = abortRequested ? AlgorithmResults.Aborted : AlgorithmResults.Success;
                }
                catch (Exception e)
                {
                    // Every exception lands here, AlgorithmAbortedException included, so a run
                    // ends as Aborted only when OnExecute returns normally after an abort request.
                    Result = AlgorithmResults.Error;
                    
                    DorviTro.Core.Diagnostics.Trace.Write(e);
                }
            }

            // Mark result data as computed.
            lock (this)
            {
                running = false;
            }

            // Notify that the algorithm completed its work.
            OnAlgorithmStateChanged();

            //release the memory
            OnExecuteEnd();
        }

        /// <summary>
        /// The algorithm implementation method. Derived classes must execute their code here.
        /// </summary>
        protected abstract void OnExecute();


        /// <summary>
        /// release memory at the end of execution 
        /// </summary>
        protected virtual void OnExecuteEnd()
        {

        }
        #endregion

        #region Abort methods

        /// <summary>
        /// Requests immediate abortion of the algorithm.
        /// </summary>
        public void Abort()
        {
            // A request made while no run is in progress is dropped. It is not stored for the next
            // Execute, which clears the flag anyway.
            lock (this)
            {
                // nothing to cancel
                if (!running)
                    return;

                // raise abortion request flag
                abortRequested = true;
            }

            // Perform actual cancelling
            OnAbort();
        }

        /// <summary>
        /// Implement this method in order to abort the core algorithm actions.
        /// </summary>
        protected virtual void OnAbort()
        {
            // running stays set until OnExecute has returned, so Execute cannot start a second
            // run while the aborted one is still working.
        }
        #endregion

        #region Data
        /// <summary>
        /// Holds the algorithms (execution) data of the algorithm.
        /// </summary>
        protected AlgorithmData algorithmData = new AlgorithmData();

        /// <summary>
        /// Gets the algorithms (execution) data of the algorithm.
        /// </summary>
        public AlgorithmData Data
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return algorithmData;
            }
        }
        /// <summary>
        /// Gets an initially empty AlgorithmDataCollection instance that
        /// it can be used by derived classes to store pipe storage.
        /// </summary>
        protected AlgorithmDataCollection Inputs
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // This reads through algorithmData on every access, so a derived class that
                // replaces algorithmData also changes what Inputs and Outputs return.
                return algorithmData.Inputs;
            }
        }

        /// <summary>
        /// Gets an initially empty AlgorithmDataCollection instance that
        /// it can be used by derived classes to store pipe storage.
        /// </summary>
        protected AlgorithmDataCollection Outputs
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return algorithmData.Outputs;
            }
        }
        #endregion

        #region other properties

        /// <summary>
        /// Gets or sets a flag indicating if this pipe is enabled.
        /// </summary>
        public Boolean Active
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return active; }
            // Active is read only at the start of Execute. Clearing it during a run does not stop
            // that run; it only makes later calls return early.
            set { active = value; }
        }
        #endregion

        #region Inner Logic

        /// <summary>
        /// Performs initial setting of the algorithm instance.
        /// </summary>
        protected abstract void OnInitInstance();
        #endregion

        #region construction
        /// <summary>
        /// Performs initial setting of the algorithm instance.
        /// </summary>
        protected AlgorithmWithoutExecutionTracing()
        {
            // Set the default name of the instance.
            this.Name = this.GetType().ToString();

            // Perform initial setting of the algorithm instance.
            OnInitInstance();
        }
        #endregion

    }
}
