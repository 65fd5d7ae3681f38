using System;
using System.Threading;

namespace GarneVo.Basic
{
    /// <summary>
    /// Class for wait objecting.
    /// </summary>
    public class WaitObject
    {
        /// <summary>
        /// AutoreResetEvent
        /// </summary>
        public readonly AutoResetEvent Reset;

        /// <summary>
        /// Time
        /// </summary>
        public readonly int Time;

        /// <summary>
        /// WaitObject
        /// </summary>
        /// <param name="reset"></param>
        /// <param name="time"></param>
        public WaitObject(AutoResetEvent reset, int time)
        {
            this.Reset = reset;
            this.Time = time;
        }
    }

    /// <summary>
    /// Encapsulation Class for Parallel Treatment.
    /// </summary>
    public static class ThreadUtil
    {
        /// <summary>
        /// WaitParallel
        /// </summary>
        /// <param name="milliseconds"></param>
        public static void WaitParallel(int milliseconds)
        {
            try
            {
                // init object
                var state = new WaitObject(new AutoResetEvent(false), milliseconds);

                // start thread
                ThreadPool.QueueUserWorkItem(DoWait, state);

                // wait for signal
                state.Reset.WaitOne();
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        private static void DoWait(object state)
        {
            var waitObject = (WaitObject)state;

            if (waitObject == null)
            {
                return;
            }

            try
            {
                // init object
                var ws = new WaitObject(new AutoResetEvent(false), waitObject.Time);

                ws.Reset.WaitOne(ws.Time);
            }
            catch (Exception)
            {
                // do nothing
            }
            finally
            {
                // release wait event
                waitObject.Reset.Set();
            }
        }
    }
}
