using System;
using System.Diagnostics;

namespace DorviTro.Core.Processing
{
    /// <summary>
    /// NotifyTask.
    /// </summary>
    /// <typeparam name="T"><see cref="ITask"/> type.</typeparam>
    public class NotifyTask<T> : INotifyTask, ITask, IDisposable where T : ITask
    {
        /// <summary>
        /// The task.
        /// </summary>
        private T task;

        /// <summary>
        /// The execution time.
        /// </summary>
        private double executionTimeMs;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyTask&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        public NotifyTask(T task)
        {
            this.task = task;
            this.HasStarted = false;
            this.HasFinished = false;
        }

        /// <summary>
        /// Occurs when the task has been Started.
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Occurs when the task has finished.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Gets a value indicating whether this task has been started.
        /// </summary>
        /// <value><c>true</c> if this instance has started; otherwise, <c>false</c>.</value>
        public bool HasStarted { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this task has finished.
        /// </summary>
        /// <value><c>true</c> if this instance has finished; otherwise, <c>false</c>.</value>
        public bool HasFinished { get; private set; }

        /// <summary>
        /// Gets the execution time in milliseconds.
        /// </summary>
        /// <value>The execution time in [ms].</value>
        public double ExecutionTimeMs
        {
            get { return executionTimeMs; }
        }

        /// <summary>
        /// Gets the task being monitored.
        /// </summary>
        /// <value>The task.</value>
        public T Task
        {
            get { return task; }
        }

        /// <summary>
        /// Executes this class instance.
        /// </summary>
        public void Execute()
        {
            // Set before Started is raised, so handlers already see HasStarted as true.
            this.HasStarted = true;

            if (Started != null)
            {
                Started(this, new EventArgs());
            }

            // Only the wrapped task's Execute is timed; Started and Finished handlers are outside
            // the measurement.
            Stopwatch sw = Stopwatch.StartNew();
            // If Execute throws, HasFinished stays false, ExecutionTimeMs keeps its previous
            // value, Finished is not raised and the exception reaches the caller.
            this.task.Execute();
            sw.Stop();

            // ElapsedMilliseconds is whole milliseconds, so a run of 1.7 ms reports 1.
            this.executionTimeMs = sw.ElapsedMilliseconds;
            this.HasFinished = true;

            if (Finished != null)
            {
                Finished(this, new EventArgs());
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // The wrapper owns the task and disposes it with itself.
            task.Dispose();
        }
    }
}
