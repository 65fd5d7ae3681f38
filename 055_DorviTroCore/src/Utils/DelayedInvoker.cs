using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace DorviTro.Core.Utils
{
	public class DelayedInvoker
{
		private Action actionToBeInvoked;
		private BackgroundWorker backgroundWorker;

		//Actually for keeping and locking the delegate!!!
		//need lock (since different "actions" are queued faster than invoked)
		private object actionLock = new object();
        public DelayedInvoker()
            : this(1000, 20)
	{
		}

		public DelayedInvoker(int delayMs, int sleepTimeMs)
	{
			this.Delay = delayMs;
			this.SleepTime = sleepTimeMs;
		}
	
        public void InvokeDelayedIfEmpty(Action action)
	{
            if (action == null)
                return;

            bool threadShallExecute = false;
			if (actionToBeInvoked == null)
			{
				//lock only necessary when checking the value
				lock (actionLock)
				{
					if (actionToBeInvoked == null)
					{
						actionToBeInvoked = action;
						threadShallExecute = true;
					}
				}
			}

			if (threadShallExecute == true)
			{
				backgroundWorker = new BackgroundWorker();
				backgroundWorker.DoWork += (o, e) =>
				{
					var stopwatch = Stopwatch.StartNew();
					while (stopwatch.ElapsedMilliseconds < this.Delay)
					{
                        //In milliseconds
						Thread.Sleep(this.SleepTime);
					}

					try
					{
						actionToBeInvoked.Invoke();
					}
					finally
					{
						backgroundWorker = null;
						actionToBeInvoked = null;
					}
				};
                //Analog to (using) the thread.Start method
				backgroundWorker.RunWorkerAsync();
			}
		}

		public int SleepTime { get; set; }
		public int Delay { get; set; }
	}
}
