/*
 * Exercises the event aggregator, the zip service and the temperature event's sensor lookup
 * through small test doubles. Handler records the managed thread id each time it runs, can be held
 * back by an optional gate, and signals when it is done, so a test can tell whether Publish
 * returned before or after delivery and on which thread the handler ran. UiContext gives the
 * aggregator one dedicated thread to post to, and CreateWithUiContext makes it current only while
 * the aggregator is built. The zip test writes real files into a unique temp folder and removes
 * that folder afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.TemperatureEvents;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The project's own event aggregator (delivery to IEventHandler subscribers on the thread the
    /// publisher asks for), the zip service on DotNetZip, and the sensor lookup of the temperature event.
    /// </summary>
    public class CommonInterfacesTests
    {
        // ---------- helpers ----------

        private class Handler : IEventHandler<PridanexApplicationLanguageChangedEvent>
        {
            /// <summary>
            /// Each add is locked because in the background, new-thread and UI cases the entry is
            /// recorded from a thread other than the test thread.
            /// </summary>
            public readonly List<int> Threads = new List<int>();
            /// <summary>
            /// Set only after the thread id is recorded, so a successful wait means Threads already
            /// holds the entry.
            /// </summary>
            public readonly ManualResetEventSlim Handled = new ManualResetEventSlim();
            /// <summary>
            /// When set, the handler waits on it for up to 5 seconds before recording, and null
            /// skips the wait. Tests keep it closed to show that Publish returned first, then open
            /// it.
            /// </summary>
            public ManualResetEventSlim Gate;

            public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
            {
                Gate?.Wait(5000);
                lock (Threads) Threads.Add(Thread.CurrentThread.ManagedThreadId);
                Handled.Set();
            }
        }

        /// <summary>
        /// Subscribes to a different event type, so a nonzero Count would show that a publish
        /// reached a handler of another type.
        /// </summary>
        private class OtherHandler : IEventHandler<TeachInPixelShiftWorkflowCanceledEvent>
        {
            public int Count;
            public void HandleEvent(TeachInPixelShiftWorkflowCanceledEvent @event) => Count++;
        }

        /// <summary>Stands for the UI thread: runs all work on its own thread.</summary>
        private sealed class UiContext : SynchronizationContext, IDisposable
        {
            /// <summary>
            /// Queue of pending work, drained in order by the single consumer thread.
            /// </summary>
            private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
            public readonly Thread Thread;

            public UiContext()
            {
                // GetConsumingEnumerable blocks until work arrives and ends once CompleteAdding is
                // called, which lets the thread finish. IsBackground keeps the thread from holding
                // the test process open.
                Thread = new Thread(() => { foreach (var w in _work.GetConsumingEnumerable()) w(); }) { IsBackground = true };
                Thread.Start();
            }

            /// <summary>
            /// Queues the callback and returns at once, without waiting for it to run.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => _work.Add(() => d(state));

            /// <summary>
            /// Queues the callback together with a completion signal and blocks the caller until
            /// the UI thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                using (var done = new ManualResetEventSlim())
                {
                    _work.Add(() => { d(state); done.Set(); });
                    done.Wait();
                }
            }

            /// <summary>
            /// Ends the consumer loop after the work already queued has run.
            /// </summary>
            public void Dispose() => _work.CompleteAdding();
        }

        /// <summary>
        /// The context is current only during the constructor, so the UI tests depend on the
        /// aggregator keeping it from there. Restoring the previous context in finally leaves the
        /// test thread as it was, even if construction throws.
        /// </summary>
        private static EventAggregator CreateWithUiContext(UiContext ui)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            try { return new EventAggregator(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        // ---------- event aggregator ----------

        [Fact]
        public void Publish_ReachesEverySubscriberOfTheEventType_OnThePublishersThread()
        {
            var aggregator = new EventAggregator();
            var first = new Handler();
            var second = new Handler();
            var other = new OtherHandler();
            aggregator.Subscribe(first);
            aggregator.Subscribe(second);
            aggregator.Subscribe(other);

            // The default publish runs synchronously: both handlers of this type record the test
            // thread's id exactly once, and the handler of the other type is never called.
            aggregator.Publish(new PridanexApplicationLanguageChangedEvent());

            var me = Thread.CurrentThread.ManagedThreadId;
            Assert.Equal(new[] { me }, first.Threads);
            Assert.Equal(new[] { me }, second.Threads);
            Assert.Equal(0, other.Count);
        }

        [Fact]
        public void SubscribeTwice_DeliversOnce_Unsubscribe_And_Dispose_StopDelivery()
        {
            var aggregator = new EventAggregator();
            var handler = new Handler();
            var other = new OtherHandler();
            aggregator.Subscribe(handler);
            // A second subscription of the same instance must not lead to a second delivery.
            aggregator.Subscribe(handler);
            aggregator.Subscribe(other);

            aggregator.Publish(new PridanexApplicationLanguageChangedEvent());
            // After this call the second publish must not reach handler, so Threads keeps only the
            // entry from the first publish.
            aggregator.Unsubscribe(handler);
            aggregator.Publish(new PridanexApplicationLanguageChangedEvent());
            aggregator.Dispose();
            // Published after Dispose, so the other handler's Count stays 0.
            aggregator.Publish(new TeachInPixelShiftWorkflowCanceledEvent());

            Assert.Single(handler.Threads);
            Assert.Equal(0, other.Count);
        }

        [Theory]
        [InlineData(PublicationThread.BackgroundThread)]
        [InlineData(PublicationThread.NewThread)]
        public void Publish_OnBackgroundOrNewThread_ReturnsBeforeTheHandlerRuns_OnAnotherThread(PublicationThread thread)
        {
            var aggregator = new EventAggregator();
            var handler = new Handler { Gate = new ManualResetEventSlim() };
            aggregator.Subscribe(handler);

            // The gate is still closed, so the handler cannot have finished yet; Handled being
            // unset shows that Publish did not wait for it.
            aggregator.Publish(new PridanexApplicationLanguageChangedEvent(), thread);
            Assert.False(handler.Handled.IsSet);
            handler.Gate.Set();

            // Once the gate is open, waits up to 5 seconds, then checks that the recorded thread
            // differs from the test thread.
            Assert.True(handler.Handled.Wait(5000));
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, handler.Threads.Single());
        }

        [Fact]
        public void Publish_OnUiThread_WaitsForTheHandler_UiThreadAsync_DoesNot_BothRunOnTheUiThread()
        {
            using (var ui = new UiContext())
            {
                var aggregator = CreateWithUiContext(ui);
                var handler = new Handler();
                aggregator.Subscribe(handler);

                // UIThread blocks until the handler has run on the UI thread, so its id is already
                // recorded when Publish returns.
                aggregator.Publish(new PridanexApplicationLanguageChangedEvent(), PublicationThread.UIThread);
                Assert.Equal(new[] { ui.Thread.ManagedThreadId }, handler.Threads);

                // Resets the signal and closes a new gate, so the asynchronous case can be
                // observed on its own.
                handler.Handled.Reset();
                handler.Gate = new ManualResetEventSlim();
                // UIThreadAsync returns before the gated handler runs, but the handler must still
                // run on the UI thread, which the last recorded id shows.
                aggregator.Publish(new PridanexApplicationLanguageChangedEvent(), PublicationThread.UIThreadAsync);
                Assert.False(handler.Handled.IsSet);
                handler.Gate.Set();
                Assert.True(handler.Handled.Wait(5000));
                Assert.Equal(ui.Thread.ManagedThreadId, handler.Threads.Last());
            }
        }

        [Fact]
        public async Task PublishAsync_CompletesAfterAllHandlersRan()
        {
            var aggregator = new EventAggregator();
            var handlers = new[] { new Handler(), new Handler() };
            foreach (var handler in handlers) aggregator.Subscribe(handler);

            // Awaiting the task must be enough on its own: each handler has exactly one recorded
            // run, with no further waiting.
            await aggregator.PublishAsync(new PridanexApplicationLanguageChangedEvent());

            Assert.All(handlers, h => Assert.Single(h.Threads));
        }

        // ---------- zip service ----------

        [Fact]
        public void ZipService_ZipsCollectedFilesIntoTheirArchiveDirectories_AndReportsProgress()
        {
            // A GUID-named folder keeps runs apart. The finally block deletes it with everything
            // written inside, report.zip included.
            var dir = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var log = Path.Combine(dir, "a.log");
                var info = Path.Combine(dir, "info.txt");
                File.WriteAllText(log, "log line");
                File.WriteAllText(info, "system info");
                IZipService zipService = new ZipService();

                // Starts as null; AddFiles2Zip takes it by ref and builds up the collection across
                // calls.
                Dictionary<string, List<string>> files2Zip = null;
                // The key becomes the folder inside the archive: "LogFiles" puts a.log at
                // LogFiles/a.log, and the empty key puts info.txt at the root.
                zipService.AddFiles2Zip(ref files2Zip, "LogFiles", new List<string> { log });
                zipService.AddFiles2Zip(ref files2Zip, string.Empty, new List<string> { info });
                var progressEvents = 0;
                Stream stream = new MemoryStream();
                // Writes the archive into the stream and calls the callback to report progress;
                // the count is checked after the archive has been read back.
                zipService.ZipFiles(files2Zip, ref stream, (s, e) => progressEvents++);

                // Writing leaves the position at the end, so the stream is rewound before
                // DotNetZip reads the archive.
                stream.Seek(0, SeekOrigin.Begin);
                using (var zip = ZipFile.Read(stream))
                {
                    // Both sides are sorted, so the order of entries in the archive does not
                    // matter.
                    Assert.Equal(new[] { "LogFiles/a.log", "info.txt" }.OrderBy(n => n), zip.Entries.Select(e => e.FileName).OrderBy(n => n));
                    var content = new MemoryStream();
                    zip["LogFiles/a.log"].Extract(content);
                    Assert.Equal("log line", System.Text.Encoding.UTF8.GetString(content.ToArray()));
                }
                Assert.True(progressEvents > 0);

                // The path overload writes report.zip into the folder and returns true. When the
                // target folder does not exist, it returns false.
                Assert.True(zipService.ZipFiles(files2Zip, dir, "report.zip"));
                Assert.True(ZipFile.IsZipFile(Path.Combine(dir, "report.zip")));
                Assert.False(zipService.ZipFiles(files2Zip, Path.Combine(dir, "missing", "x.zip"), "x.zip"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // ---------- temperature event ----------

        [Fact]
        public void TemperatureEvent_GetSensorTemperature_PicksTheSensorsReading_AndRejectsOthers()
        {
            // A Tc event with the readings 1, 2, 3 and 4 in argument order. The asserts pin which
            // argument each sensor maps to: TC1 the first, TC2 the second, IRS the third and TC3
            // the fourth.
            var e = new TemperatureControlSensorChangedEvent(TemperatureSensorChangedType.Tc, 1f, 2f, 3f, 4f);

            Assert.Equal(1f, e.GetSensorTemperature(PridanexSensorType.TC1));
            Assert.Equal(2f, e.GetSensorTemperature(PridanexSensorType.TC2));
            Assert.Equal(3f, e.GetSensorTemperature(PridanexSensorType.IRS));
            Assert.Equal(4f, e.GetSensorTemperature(PridanexSensorType.TC3));
            // TC4 has no reading in this event and is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => e.GetSensorTemperature(PridanexSensorType.TC4));
        }
    }
}
