/*
 * Times each run with one stopwatch fed by AlgorithmStateChanged and writes a debug trace line
 * when the run ends.
 */
using System.Diagnostics;
using DorviTro.Core.Diagnostics;
using HR600Algorithm;

namespace DorviTro.Algorithms
{
    /// <summary>
    /// An algorithm whose executions are traced with their duration and result.
    /// </summary>
    public abstract class Algorithm : AlgorithmWithoutExecutionTracing
    {
        private readonly Stopwatch executionWatch = new Stopwatch();

        protected Algorithm()
        {
            AlgorithmStateChanged += (sender, e) =>
            {
                if (Running)
                {
                    // Restart zeroes the time of an earlier run, so each trace line shows one
                    // execution only.
                    executionWatch.Restart();
                }
                else
                {
                    executionWatch.Stop();
                    DorviTro.Core.Diagnostics.Trace.Write(TraceTypes.Debug, string.Format("{0} executed in {1} ms: {2}", Name, executionWatch.ElapsedMilliseconds, Result));
                }
            };
        }
    }
}
