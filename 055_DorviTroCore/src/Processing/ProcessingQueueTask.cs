using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using DorviTro.Core.Windows;
using DorviTro.Core.Diagnostics;
namespace DorviTro.Core.Processing
{
    /// <summary>
    /// Execute all tasks in the <see cref="taskQueue"/></summary>
    public class ProcessingQueueTask : IDisposable
    {
        private Queue<ITask> taskQueue = new Queue<ITask>();
        private object threadLock = new object();
        private bool running = true;
        private Thread[] threads;
        /// <summary>
        /// All bits set lets each worker run on any processor; every worker thread gets this mask.
        /// </summary>
        private uint threadAffinityMask = 0xffffffff;

        /// <summary>
        /// Occurs when [no tasks in queue].
        /// </summary>
        public event EventHandler NoTasksInQueue;

        /// <summary>
        /// Occurs when [task error].
        /// </summary>
        public event EventHandler TaskError;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessingQueueTask"/> class.
        /// </summary>
        /// <param name="cpuCount">The CPU count.</param>
        public ProcessingQueueTask(int cpuCount)
            : this(cpuCount, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessingQueueTask"/> class.
        /// </summary>
        /// <param name="cpuCount">The CPU count.</param>
        /// <param name="allCpu">if set to <c>true</c> [all CPU].</param>
        public ProcessingQueueTask(int cpuCount, bool allCpu)
        {
            if (cpuCount < 1)
            {
                throw new ArgumentOutOfRangeException("cpuCount", string.Format("Error value: {0}. It should be > 0.", cpuCount));
            }
            // One worker thread per requested CPU; each starts immediately and waits on threadLock
            // until work is queued.
            threads = new Thread[cpuCount];
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = new Thread(Action);
                threads[i].Name = string.Format("Process Task {0}", i);
                threads[i].Start();
                // Priority is lowered after Start, so a worker can briefly run at normal priority.
                threads[i].Priority = ThreadPriority.Lowest;
            }
            // This raises the priority of whichever thread constructs the queue, not only the
            // workers.
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
        }

        /// <summary>
        /// Gets the count tasks.
        /// </summary>
        /// <value>The count tasks.</value>
        public int CountTasks
        {
            get { return taskQueue.Count; }
        }

        /// <summary>
        /// Action.
        /// </summary>
        private void Action()
        {
            bool isRunning = true;

            //Set Thread affinity
            Api.SetThreadAffinityMask(Api.GetCurrentThread(), threadAffinityMask);

            while (isRunning)
            {
                ITask task = null;
                lock (threadLock)
                {
                    if (running)
                    {
                        if (taskQueue.Count > 0)
                        {
                            task = taskQueue.Dequeue();
                            if (taskQueue.Count == 0 && NoTasksInQueue != null)
                            {
                                // Raised inside the lock on a worker thread; a handler that blocks
                                // also stalls every other worker. EnqueueTask from the handler
                                // works because the lock is re-entrant.
                                NoTasksInQueue(this, new EventArgs());
                            }
                        }
                        else
                        {
                            // Wait releases the lock until a pulse; task stays null, so this pass
                            // runs nothing and the loop checks again.
                            Monitor.Wait(threadLock);
                        }
                    }

                    // Tasks still queued when running turns false are never executed or disposed.
                    isRunning = running;
                }

                // Execute the task outside the lock
                // The queue owns each dequeued task and disposes it after Execute, even when
                // Execute throws; a null task is allowed by using.
                using (task)
                {
                    if (task != null)
                    {
                        try
                        {
                            //execute task.
                            task.Execute();

                        }
                        catch (Exception ex)
                        {
                            //Log error in queue.
                            Diagnostics.Trace.Write(ex);
                            // The event carries no exception; details are only in the trace.
                            if (TaskError != null)
                            {
                                TaskError(this, new EventArgs());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exits this instance.
        /// </summary>
        public void Exit()
        {
            // For each worker, keep pulsing until it exits or about 5 seconds pass; with several
            // stuck workers the total wait adds up, for example 3 workers up to about 15 seconds.
            foreach (Thread t in threads)
            {
                // Allow ourselves a few bites at the apple.
                var firstTimeAround = true;

                var wd = Stopwatch.StartNew();
                
                do
                {
                    lock (threadLock)
                    {
                        running = false;
                        Monitor.PulseAll(threadLock);
                    }

                    if (!firstTimeAround)
                    {
                        // Keeps the calling thread's message loop running while it waits.
                        Application.DoEvents();

                        // 5 second timeout
                        if (wd.ElapsedMilliseconds > 5000)
                        {
                            // The thread is left running; Exit does not abort it.
                            break;
                        }
                    }

                    firstTimeAround = false;
                } while (t.IsAlive);
            }
        }

        /// <summary>
        /// Enqueues the task.
        /// </summary>
        /// <param name="task">The task.</param>
        public void EnqueueTask(ITask task)
        {
            lock (threadLock)
            {
                taskQueue.Enqueue(task);
                // Every waiting worker wakes; those that find the queue empty wait again.
                Monitor.PulseAll(threadLock);
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            lock (threadLock)
            {
                // Removed tasks are not disposed.
                taskQueue.Clear();
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Only stops the workers; tasks left in the queue are not disposed.
            Exit();
        }
    }
}
