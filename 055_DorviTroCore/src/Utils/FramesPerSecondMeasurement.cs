/*
 * Keeps a rolling average of per-frame durations in milliseconds over a fixed-size cycle and turns
 * it into frames per second. Each AddMeasurement call stores one duration and restarts the
 * internal stopwatch, so the parameterless overload records the time since the previous call or
 * since the last Reset.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace DorviTro.Core.Utils
{
	public class FramesPerSecondMeasurement
	{
		private int cycleLength;
		private int frameIndex;

		/// <summary>
		/// Slots holding -1 are unfilled and are left out of the average.
		/// </summary>
		private long[] measurements = new long[] { };
		private Stopwatch watch = new Stopwatch(); //primary used for measurement purpose...

		public FramesPerSecondMeasurement(int cycleLength)
		{
			this.FramesCycleComplete = false;
			this.AutomaticReset = false;
			this.Reset(cycleLength);
			watch.Start();
		}
        
		public int CycleLength
		{
            get { return this.cycleLength; }
		}

        public bool FramesCycleComplete
        {
            get;
            private set;
        }

        public bool AutomaticReset
        {
            get;
            set;
        }

		/// Average duration of .AddMeasurement calls in milliseconds.
		public double AverageDuration
		{
			get
			{
				// Example: with a cycle of 4 holding 20, 30, -1, -1, the average is 25.
				var validMeasurements = this.measurements.Where(x => x != -1);

				if (validMeasurements.Count() > 0)
				{
					return validMeasurements.Average();
				}

				return -1;
			}
		}

        // AverageFramesPerSecond = 1000/AverageDuration
		public double AverageFramesPerSecond
		{
			get
			{
				double averageDuration = this.AverageDuration;

				// A zero average would divide to infinity, so 0 is returned instead.
				if (averageDuration == 0)
				{
					return 0;
				}

				return 1000.0 / averageDuration;
			}
		}

		public void AddMeasurement(long measurementInMs)
		{
			if (this.frameIndex >= this.measurements.Length)
			{
				throw new InvalidOperationException("FramesPerSecondMeasurement: Cannot add measurement. Wrong frameindex");
			}

			this.measurements[this.frameIndex] = measurementInMs;
			this.frameIndex++;

			// Without AutomaticReset the index wraps to 0 but old values stay, so the average
			// keeps covering the last full cycle while slots are overwritten.
			this.FramesCycleComplete = this.frameIndex >= this.measurements.Length;
			if (this.FramesCycleComplete)
			{
				if (this.AutomaticReset)
				{
					this.Reset();
				}
				else
				{
					this.frameIndex = 0;
				}
			}

			this.watch.Restart();
		}

		public void AddMeasurement()
		{
			this.AddMeasurement(this.watch.ElapsedMilliseconds);
		}

		public void Reset()
		{
			this.Reset(this.cycleLength);
		}

		public void Reset(int cycleLength)
		{

			if (cycleLength < 1)
			{
				throw new ArgumentException("Cannot create FramesPerSecondMeasurement. FramesCount must be bigger than 0, was " + cycleLength, "cycleLength");
			}

			this.cycleLength = cycleLength;
			this.frameIndex = 0;
			// A new array replaces the old one, so every earlier measurement is dropped.
			this.measurements = new long[cycleLength];
			for (int i = 0; i < this.measurements.Length; i++)
			{
				measurements[i] = -1;
			}

			this.watch.Restart();
		}
	}
}
