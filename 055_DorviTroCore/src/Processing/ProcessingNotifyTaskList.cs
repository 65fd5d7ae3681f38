/*
 * Runs a pool of worker threads that take queued notify tasks from a shared list and run each task
 * at most once, then raises Finished when the work is done. AddTask wraps and queues a task. Start
 * raises Started and launches every worker. Each worker claims the first unclaimed task under
 * threadLock, and stops when no task is left or an exit has been requested. Exit sets the exit
 * flag and waits for the workers while pumping window messages. Finished is raised once, by a
 * worker that ends and sees every task finished or by Exit, whichever gets there first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace DorviTro.Core.Processing
{
	public class ProcessingNotifyTaskList : IDisposable
	{
		/// <summary>
		/// Raised synchronously on the thread that calls Start, before any worker thread is
		/// started.
		/// </summary>
		public event EventHandler Started;
		public event EventHandler Finished;
		private Thread[] threads;
		/// <summary>
		/// Worked out once in the constructor, and applied by each worker to itself as it begins
		/// running.
		/// </summary>
		private uint threadAffinityMask;
		private bool threadExitRequested;
		// Set by whichever of the workers or Exit raises Finished first, so it is raised once.
		private int finishedRaised;

		/// <summary>
		/// Pairs a task with a claimed flag. GetNextTask sets InUse and nothing clears it, so no
		/// task is handed out twice.
		/// </summary>
		private class MarkedTask
		{
			private INotifyTask task;
			private bool inUse;

			public MarkedTask(INotifyTask task)
			{
				this.task = task;
			}

			public INotifyTask Task
			{
				get { return task; }
			}

			public bool InUse
			{
				get { return inUse; }
				set { inUse = value; }
			}
		}

		public ProcessingNotifyTaskList()
			: this(false)
		{
		}

		public ProcessingNotifyTaskList(bool useFirstCpu)
			: this(Environment.ProcessorCount, useFirstCpu)
		{
		}

		public ProcessingNotifyTaskList(int numberThreads)
			: this(numberThreads, false)
		{
		}

		#region fields and constructor
		List<MarkedTask> taskList = new List<MarkedTask>();
		object threadLock = new object();

		public ProcessingNotifyTaskList(int numberThreads, bool useFirstCpu)
		{
			if (numberThreads < 1)
				throw new System.ArgumentOutOfRangeException("numberThreads", string.Format("Number of threads was set to {0}, but it cannot be smaller than 1", numberThreads));

			HasStarted = false;
			HasFinished = false;

			// Save affinity mask of current process for
			// reassigning to every single thread afterwards:
			uint processAffinityMask = 0, systemAffinityMask = 0;
			DorviTro.Core.Windows.Api.GetProcessAffinityMask(DorviTro.Core.Windows.Api.GetCurrentProcess(), out processAffinityMask, out systemAffinityMask);
			uint affinityMask = processAffinityMask;
			// x & (x - 1) clears the lowest set bit, which keeps that CPU for other work. For
			// example, mask 15 (CPUs 0 to 3) with 4 threads becomes 14 with 3 threads. Masks 1 and
			// 2 name a single CPU and are left whole, as is a request for a single thread.
			if (!useFirstCpu && processAffinityMask > 2 && numberThreads > 1)
			{
				// remove the first cpu from the affinity mask:
				affinityMask &= (processAffinityMask - 1);
				--numberThreads;
			}

			threadAffinityMask = affinityMask;

			this.threads = new Thread[numberThreads];
			for (int i = 0; i < threads.Length; i++)
			{
				// The threads are only created here. Start launches them, so Start can succeed
				// only once, because a started Thread cannot be started again.
				threads[i] = new Thread(Action);
				threads[i].Name = string.Format("Process Task {0}", i);
			}

		}
		#endregion

		#region Properties
		public bool HasStarted { get; private set; }
		public bool HasFinished { get; private set; }
		public int CountTasks { get { return taskList.Count; } }
		/// <summary>
		/// Scans the flags of every task on each call, so the cost grows with the number of tasks.
		/// </summary>
		public int CountTasksStarted { get { lock (threadLock) { return taskList.Where(x => x.Task.HasStarted).Count(); } } }
		public int CountTasksFinished { get { lock (threadLock) { return taskList.Where(x => x.Task.HasFinished).Count(); } } }
		#endregion

		#region public methods
		/// <summary>
		/// The returned NotifyTask is the object the workers execute, so the caller can watch it. A
		/// worker that is still running also picks up tasks added after Start, because GetNextTask
		/// reads the live list.
		/// </summary>
		public NotifyTask<T> AddTask<T>(T task)
			where T : ITask
		{
			lock (threadLock)
			{
				NotifyTask<T> taskNotify = new NotifyTask<T>(task);
				taskList.Add(new MarkedTask(taskNotify));
				return taskNotify;
			}
		}

		public void Start()
		{
			HasStarted = true;

			// Raise event:
			if (Started != null)
				Started(this, new EventArgs());

			foreach (Thread thread in threads)
			{
				thread.Start();
			}
		}

		public void Exit()
		{
			threadExitRequested = true;

			bool firstLoop;

			foreach (Thread thread in threads)
			{
				firstLoop = true;
				Stopwatch watch = Stopwatch.StartNew();
				// Waits for one thread at a time. The first pass only tests IsAlive. Later passes
				// pump messages and give up on that thread after 25 s, so the total wait can reach
				// 25 s times the number of threads.
				do
				{
					if (firstLoop)
					{
						firstLoop = false;
					}
					else
					{
						// Since we are waiting for threads to join the calling
						// (main) thread, we need to do DoEvents such that we 
						// are not blocking the application
						Application.DoEvents();

						if (watch.ElapsedMilliseconds >  25000) //25 seconds
							// too much time elapsed, break the loop so we 
							// do not block the calling thread infinitely
							break;
					}
				} while (thread.IsAlive);
			}

			// Set even when a thread was given up on after its timeout.
			HasFinished = true;

			// Raise event:
			if (Interlocked.Exchange(ref finishedRaised, 1) == 0 && Finished != null)
				Finished(this, new EventArgs());
		}
		#endregion public methods

		#region IDisposable
		public void Dispose()
		{
			this.Exit();
		}
		#endregion IDisposable Members

		#region thread calls
		private void Action()
		{
			INotifyTask task;
			// Reading the flag before the loop lets a worker that starts after Exit skip the work
			// entirely.
			bool exit = threadExitRequested;

			// Set the thread's affinity mask:
			DorviTro.Core.Windows.Api.SetThreadAffinityMask(DorviTro.Core.Windows.Api.GetCurrentThread(), threadAffinityMask);

			while (!exit)
			{
				task = null;
				lock (threadLock)
				{
					task = GetNextTask();
				}

				// Disposes each claimed task after Execute returns or throws. A using block over
				// null skips the dispose, which covers the case where no task was left.
				using (var t = task)
				{
					if (task != null)
					{
						try
						{
							task.Execute();
						}
						catch (Exception e)
						{
							Diagnostics.Trace.Write(e);
						}
					}
				}

				// A worker stops for good once the list has no unclaimed task, so tasks added
				// after that are run only by workers that are still looping.
				exit = (threadExitRequested || task == null);
			}

			// task finished?
			if (CountTasks == CountTasksFinished)
			{
				// Several ending workers can reach this point. The Interlocked exchange lets only
				// the first of them, or Exit, raise Finished, and it is raised on that worker's
				// thread.
				HasFinished = true;

				// Raise event:
				if (Interlocked.Exchange(ref finishedRaised, 1) == 0 && Finished != null)
					Finished(this, new EventArgs());
			}
		}

		private INotifyTask GetNextTask()
		{
			lock (threadLock)
			{
				// Tasks are claimed in the order they were added.
				MarkedTask markedTask = taskList.FirstOrDefault(x => x.InUse == false);
				if (markedTask == null)
					return null;

				markedTask.InUse = true;
				return markedTask.Task;
			}
		}
		#endregion thread calls
	}
}
