using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using DorviTro.Core;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Drawing.Design;
using DorviTro.Core.Drawing.Imaging;
using DorviTro.Core.Parameters;
using DorviTro.Core.Processing;
using DorviTro.Core.Security;
using DorviTro.Core.Utils;
using DorviTro.Core.Windows.Controls;
using DorviTro.Core.Windows.Forms;
using DorviTro.Util.Serialization;
using Xunit;

namespace HR600.Tests
{
    public class DorviTroCoreTests
    {
        private static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dorvitro-core-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        #region Parameters

        [Fact]
        public void ParametersSurviveSaveAndLoadThroughACfgDocument()
        {
            var file = Path.Combine(TempDir(), "cam.cfg");
            var saved = new ParameterCollection();
            saved["Exposure"] = 2.5;
            saved["Gain"] = 7;
            saved["Mirror"] = true;
            saved["Mode"] = "fast";
            var doc = new CfgDocument(file);
            saved.Save(doc.RootNode.GetNode("Camera.Left"));
            doc.Save();

            var loaded = new ParameterCollection();
            loaded["Exposure"] = 0.0;
            loaded["Gain"] = 0;
            loaded["Mirror"] = false;
            loaded["Mode"] = "";
            loaded["Missing"] = 3;
            var read = new CfgDocument(file);
            read.Load();
            loaded.Load(read.RootNode.GetNode("Camera.Left"));

            Assert.Equal(2.5, loaded["Exposure"]);
            Assert.Equal(7, loaded["Gain"]);
            Assert.Equal(true, loaded["Mirror"]);
            Assert.Equal("fast", loaded["Mode"]);
            Assert.Equal(3, loaded["Missing"]);
        }

        [Fact]
        public void ParameterChangeCanBeRefusedAndIsAnnouncedOtherwise()
        {
            var p = new ParameterCollection();
            var changed = new List<string>();
            p.ParameterChanged += (s, e) => changed.Add(e.ParameterName + "=" + e.ObjectParameter);
            p.ParameterChanging += (s, e) => e.Accepted = e.IntParameter >= 0;
            p["Gain"] = 5;
            p["Gain"] = -1;

            Assert.Equal(5, p["Gain"]);
            Assert.Equal(new[] { "Gain=5" }, changed);
        }

        [Fact]
        public void ParameterLookupIgnoresCaseAndSetValueOnlyUpdatesKnownKeys()
        {
            var p = new ParameterCollection();
            p["Name"] = "cam1";
            KeyValuePair<string, object> kvp;

            Assert.True(p.FindParameter("NAME", out kvp));
            Assert.Equal("cam1", kvp.Value);
            Assert.Null(p.GetValue("other"));
            Assert.Equal("Name", p.GetNameByValue("CAM1"));
            p.SetValue("other", 1);
            Assert.Equal(new[] { "Name" }, p.GetKeys());
        }

        [Fact]
        public void CopyToClonesCloneableValues()
        {
            var src = new ParameterCollection();
            var list = new List<int> { 1 };
            src["Box"] = new CloneableBox { Value = 1 };
            src["List"] = list;
            var dst = new ParameterCollection();
            src.CopyTo(dst);

            Assert.NotSame(src["Box"], dst["Box"]);
            Assert.Equal(1, ((CloneableBox)dst["Box"]).Value);
            Assert.Same(list, dst["List"]);
        }

        [Fact]
        public void EventParameterArgFillsOnlyTheMatchingTypedField()
        {
            var fromUint = new EventParameterArg("x", (object)4294967295u);
            var fromDouble = new EventParameterArg("x", (object)1.5);

            Assert.Equal(-1, fromUint.IntParameter);
            Assert.Equal(1.5, fromDouble.DoubleParameter);
            Assert.Equal(0, fromDouble.IntParameter);
            Assert.Throws<InvalidCastException>(() => new EventParameterArg<long>("x", (object)1));
        }

        private class CloneableBox : ICloneable
        {
            public int Value;

            public object Clone()
            {
                return new CloneableBox { Value = this.Value };
            }
        }

        #endregion

        #region Processing

        private enum SeqStates { Idle, Busy, Failing }

        private enum SeqCmds { None, Hold, Go, Fail }

        private class TestSequencer : Sequencer<SeqStates, SeqCmds>
        {
            public readonly List<SeqCmds> Received = new List<SeqCmds>();
            public readonly ManualResetEventSlim Holding = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public int Errors;
            private volatile bool disposing;

            public TestSequencer()
                : base(SeqStates.Idle, SeqCmds.None)
            {
            }

            protected override Dictionary<SeqStates, Action<ActionArgs>> Actions
            {
                get
                {
                    return new Dictionary<SeqStates, Action<ActionArgs>>
                    {
                        { SeqStates.Idle, this.Wait },
                        { SeqStates.Busy, this.Wait },
                        { SeqStates.Failing, a => { if (this.disposing) { this.Wait(a); } else { throw new InvalidOperationException(); } } }
                    };
                }
            }

            private void Wait(ActionArgs a)
            {
                a.Running = this.disposing ? SequencerThreadStates.end : SequencerThreadStates.wait;
            }

            protected override void OnNewCommand(ActionArgs args)
            {
                lock (this.Received)
                {
                    this.Received.Add(args.Cmd);
                }

                if (args.Cmd == SeqCmds.Hold)
                {
                    this.Holding.Set();
                    this.Release.Wait();
                }
                else if (args.Cmd == SeqCmds.Go)
                {
                    this.State = SeqStates.Busy;
                }
                else if (args.Cmd == SeqCmds.Fail)
                {
                    this.State = SeqStates.Failing;
                }
            }

            protected override void OnError()
            {
                Interlocked.Increment(ref this.Errors);
                this.State = SeqStates.Idle;
            }

            protected override void Dispose(bool disposing)
            {
                this.disposing = true;
            }
        }

        [Fact]
        public void SequencerRunsCommandsOnItsThreadAndAnnouncesStateChanges()
        {
            using (var seq = new TestSequencer())
            {
                var changed = new ManualResetEventSlim();
                seq.StateChanged += (s, e) => changed.Set();
                seq.ExecuteCmd(SeqCmds.Go);

                Assert.True(changed.Wait(5000));
                Assert.Equal(SeqStates.Busy, seq.State);
                Assert.Equal(0, seq.SubState);
            }
        }

        [Fact]
        public void SequencerDropsARepeatedQueuedCommandAndReportsActionErrors()
        {
            using (var seq = new TestSequencer())
            {
                seq.ExecuteCmd(SeqCmds.Hold);
                Assert.True(seq.Holding.Wait(5000));
                seq.ExecuteCmd(SeqCmds.Go);
                seq.ExecuteCmd(SeqCmds.Go);
                seq.ExecuteCmd(SeqCmds.None);
                seq.ExecuteCmd(SeqCmds.Fail);
                seq.Release.Set();

                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref seq.Errors) > 0, 5000));
                lock (seq.Received)
                {
                    Assert.Equal(new[] { SeqCmds.Hold, SeqCmds.Go, SeqCmds.Fail }, seq.Received.ToArray());
                }
            }
        }

        private class RecordingTask : ITask
        {
            private readonly Action action;
            private readonly CountdownEvent disposed;
            public bool Executed;
            public bool Disposed;

            public RecordingTask(Action action, CountdownEvent disposed)
            {
                this.action = action;
                this.disposed = disposed;
            }

            public void Execute()
            {
                this.action();
                this.Executed = true;
            }

            public void Dispose()
            {
                this.Disposed = true;
                if (this.disposed != null)
                {
                    this.disposed.Signal();
                }
            }
        }

        [Fact]
        public void ProcessingQueueRunsAndDisposesEveryTaskAndReportsFailures()
        {
            var done = new CountdownEvent(3);
            var queue = new ProcessingQueueTask(2);
            int errors = 0;
            queue.TaskError += (s, e) => Interlocked.Increment(ref errors);
            var ok1 = new RecordingTask(() => { }, done);
            var bad = new RecordingTask(() => { throw new InvalidOperationException(); }, done);
            var ok2 = new RecordingTask(() => { }, done);
            queue.EnqueueTask(ok1);
            queue.EnqueueTask(bad);
            queue.EnqueueTask(ok2);

            Assert.True(done.Wait(5000));
            queue.Exit();
            Assert.True(ok1.Executed && ok2.Executed && !bad.Executed);
            Assert.True(bad.Disposed);
            Assert.Equal(1, errors);
            Assert.Throws<ArgumentOutOfRangeException>(() => new ProcessingQueueTask(0));
        }

        [Fact]
        public void NotifyTaskListRunsEachTaskOnceAndReportsTheEnd()
        {
            var list = new ProcessingNotifyTaskList(2, true);
            var finished = new ManualResetEventSlim();
            list.Finished += (s, e) => finished.Set();
            int runs = 0;
            var tasks = Enumerable.Range(0, 5).Select(i => list.AddTask(new RecordingTask(() => Interlocked.Increment(ref runs), null))).ToList();
            list.Start();

            Assert.True(finished.Wait(5000));
            Assert.Equal(5, runs);
            Assert.Equal(5, list.CountTasksFinished);
            Assert.True(tasks.All(t => t.HasStarted && t.HasFinished && t.Task.Disposed));
            list.Exit();
            Assert.True(list.HasFinished);
            Assert.Throws<ArgumentOutOfRangeException>(() => new ProcessingNotifyTaskList(0));
        }

        [Fact]
        public void NotifyTaskReportsStartAndEndButNoEndWhenTheTaskFails()
        {
            var events = new List<string>();
            var good = new NotifyTask<RecordingTask>(new RecordingTask(() => { }, null));
            good.Started += (s, e) => events.Add("started");
            good.Finished += (s, e) => events.Add("finished");
            good.Execute();
            var bad = new NotifyTask<RecordingTask>(new RecordingTask(() => { throw new IOException(); }, null));
            bad.Finished += (s, e) => events.Add("bad finished");

            Assert.Throws<IOException>(() => bad.Execute());
            Assert.Equal(new[] { "started", "finished" }, events);
            Assert.True(bad.HasStarted);
            Assert.False(bad.HasFinished);
            bad.Dispose();
            Assert.True(bad.Task.Disposed);
        }

        private class CtorFieldSequencer : Sequencer<SeqStates, SeqCmds>
        {
            public readonly ManualResetEventSlim Ran = new ManualResetEventSlim();
            public string SeenName;
            private string name;
            private volatile bool disposing;

            public CtorFieldSequencer()
                : base(SeqStates.Idle, SeqCmds.None)
            {
                // Gives a thread started by the base constructor the time to run its first action
                // while this constructor is still running.
                this.Ran.Wait(500);
                this.name = "ready";
            }

            protected override Dictionary<SeqStates, Action<ActionArgs>> Actions
            {
                get
                {
                    return new Dictionary<SeqStates, Action<ActionArgs>>
                    {
                        { SeqStates.Idle, this.Look },
                        { SeqStates.Busy, this.Look },
                        { SeqStates.Failing, this.Look }
                    };
                }
            }

            private void Look(ActionArgs a)
            {
                if (!this.Ran.IsSet)
                {
                    this.SeenName = this.name;
                    this.Ran.Set();
                }

                a.Running = this.disposing ? SequencerThreadStates.end : SequencerThreadStates.wait;
            }

            protected override void Dispose(bool disposing)
            {
                this.disposing = true;
            }
        }

        [Fact]
        public void SequencerRunsNoActionBeforeTheDerivedConstructorHasFinished()
        {
            using (var seq = new CtorFieldSequencer())
            {
                seq.ExecuteCmd(SeqCmds.Go);

                Assert.True(seq.Ran.Wait(5000));
                Assert.Equal("ready", seq.SeenName);
            }
        }

        [Fact]
        public void NotifyTaskListRaisesFinishedOnlyOnce()
        {
            var list = new ProcessingNotifyTaskList(2, true);
            var done = new ManualResetEventSlim();
            int finished = 0;
            list.Finished += (s, e) => { Interlocked.Increment(ref finished); done.Set(); };
            for (int i = 0; i < 4; i++)
            {
                list.AddTask(new RecordingTask(() => { }, null));
            }

            list.Start();
            Assert.True(done.Wait(5000));
            list.Exit();

            Assert.Equal(1, Volatile.Read(ref finished));
        }

        #endregion

        #region Windows Forms

        [Fact]
        public void ZoomControlFitsZoomsAndMapsClientPoints()
        {
            var zoom = new ZoomControl { Size = new Size(800, 600) };
            zoom.DocumentRectangle = new Rectangle(0, 0, 400, 200);
            Assert.Equal(new Rectangle(0, 0, 800, 600), zoom.ViewBounds);

            zoom.Zoom = ZoomControl.ZoomType.DocumentFit;
            Assert.Equal(new Size(800, 400), zoom.ViewBounds.Size);

            Assert.Equal(2.2f, zoom.ZoomIn(), 3);
            Assert.Equal(ZoomControl.ZoomType.Custom, zoom.Zoom);
            Assert.Equal(new Size(880, 440), zoom.ViewBounds.Size);

            var inside = new Point(440, 220);
            var outside = new Point(1000, 10);
            Assert.True(zoom.ClientPointToDocument(ref inside));
            Assert.Equal(new Point(200, 100), inside);
            Assert.False(zoom.ClientPointToDocument(ref outside));

            zoom.Zoom = ZoomControl.ZoomType.None;
            Assert.Equal(zoom.DocumentRectangle, zoom.ViewBounds);
        }

        [Fact]
        public void ZoomControlZoomsToARectangleAndScrollsToIt()
        {
            var zoom = new ZoomControl { Size = new Size(800, 600), Scrollable = true };
            zoom.DocumentRectangle = new Rectangle(0, 0, 800, 600);
            Assert.Equal(1f, zoom.ZoomToRectangle(new Rectangle(100, 50, 200, 150)));

            zoom.ZoomToRectange = true;
            Assert.Equal(4f, zoom.ZoomToRectangle(new Rectangle(100, 50, 200, 150)), 3);
            Assert.Equal(new Rectangle(-400, -200, 3200, 2400), zoom.ViewBounds);
            Assert.Equal(new Point(400, 200), zoom.ScrollBarPosition);
        }

        [Fact]
        public void ToolStripZoomSwitchesTheZoomAndIsOffForAnEmptyDocument()
        {
            var zoom = new ZoomControl { Size = new Size(200, 200) };
            var strip = new ToolStripZoom { ZoomControl = zoom };
            strip.Items[4].PerformClick();
            Assert.Equal(ZoomControl.ZoomType.None, zoom.Zoom);
            Assert.True(((ToolStripButton)strip.Items[4]).Checked);

            zoom.DocumentRectangle = Rectangle.Empty;
            Assert.False(strip.Enabled);
        }

        private class ClosingForm : Form
        {
            public static bool Loaded;

            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
                Loaded = true;
                this.BeginInvoke(new MethodInvoker(this.Close));
            }
        }

        [Fact]
        public void ProgramRunsTheMainFormBehindASplashScreen()
        {
            var splash = new SplashForm();
            Program<ClosingForm>.Instance.Run(splash);

            Assert.True(ClosingForm.Loaded);
            Assert.True(SpinWait.SpinUntil(() => splash.IsDisposed || !splash.Visible, 5000));
        }

        [Fact]
        public void BarIndicatorClampsAmplitudeAndRejectsBadSettings()
        {
            var bar = new BarIndicator();
            bar.Amplitude = 100;
            bar.OffCoefficient = 2;

            Assert.Equal(7u, bar.Amplitude);
            Assert.Equal(0.33, bar.OffCoefficient);
            Assert.Throws<ArgumentOutOfRangeException>(() => bar.BarsColor = new Color[0]);
        }

        [Fact]
        public void LabeledNumericUpDownPassesValueAndRange()
        {
            var box = new LabeledNumericUpDown { Title = "Gain", Minimum = 0, Maximum = 10 };
            int changes = 0;
            box.ValueChanged += (s, e) => changes++;
            box.Value = 4;

            Assert.Equal(4, box.Value);
            Assert.Equal(1, changes);
            Assert.Throws<ArgumentOutOfRangeException>(() => box.Value = 11);
        }

        [Fact]
        public void CommandDrivesBoundControlsAndRunsOnlyWhileEnabled()
        {
            var command = new Command { Caption = "Open" };
            int runs = 0;
            command.Execute += (s, e) => runs++;
            var item = new ToolStripButton();
            command.Bind(item);

            Assert.Equal("Open", item.Text);
            Assert.Equal("Open", command.Description);
            Assert.Same(command, Command.GetActionFor(item));
            item.PerformClick();
            command.Enabled = false;
            Assert.False(item.Enabled);
            command.Invoke();
            command.Enabled = true;
            command.Unbind(item);
            item.PerformClick();

            Assert.Equal(1, runs);
            Assert.Null(Command.GetActionFor(item));
        }

        [Fact]
        public void CustomCommandBindingRoutesPropertiesAndChecksTheirTypes()
        {
            var button = new Button { Text = "keep" };
            var binding = new CustomCommandBinding(button);
            binding.BindProperty(Command.CommandPropertyKey.Caption, "Name");
            new Command { Caption = "routed" }.Bind(button);

            Assert.Equal("routed", button.Name);
            Assert.Equal("keep", button.Text);
            Assert.Throws<ArgumentException>(() => binding.BindProperty(Command.CommandPropertyKey.Checked, "Text"));
            Assert.Throws<ArgumentException>(() => binding.BindProperty(Command.CommandPropertyKey.Caption, "NoSuchProperty"));
        }

        [Fact]
        public void TraceListViewShowsFilteredRecordsWithinTheLimit()
        {
            var view = new TraceListViewControl(TraceTypes.Info | TraceTypes.Error, 2);
            view.CreateControl();
            var list = view.Controls.OfType<ListView>().Single();
            view.ApplicationFilter.Add("other application");
            Trace.Write(TraceTypes.Error, "other");
            view.ApplicationFilter.Clear();
            Trace.Write(TraceTypes.Trace0, "hidden");
            Trace.Write(TraceTypes.Info, "one");
            Trace.Write(TraceTypes.Error, "two");
            Trace.Write(TraceTypes.Info, "three");

            Assert.Equal(new[] { "two", "three" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
            Assert.Equal("Error", list.Items[0].ImageKey);

            view.DisplayLineBreaks = true;
            view.MaxTraceRecords = 0;
            Trace.Write(TraceTypes.Info, "a\nb");
            Assert.Equal(4, list.Items.Count);
            Assert.Equal("", list.Items[3].SubItems[1].Text);
        }

        [Fact]
        public void TraceSimpleControlListsRecordsOnlyOnceLoaded()
        {
            var view = new TraceSimpleControl(TraceTypes.Error);
            var list = view.Controls.OfType<ListBox>().Single();
            Trace.Write(TraceTypes.Error, "before load");
            view.CreateControl();
            Trace.Write(TraceTypes.Info, "info");
            Trace.Write(TraceTypes.Error, "after load");

            Assert.Single(list.Items);
            Assert.EndsWith("after load", (string)list.Items[0]);
        }

        private class TextEditor : DialogTypeEditor
        {
            protected override object OnEditValue(object value)
            {
                return value + " edited";
            }
        }

        private class EditorContext : ITypeDescriptorContext, IWindowsFormsEditorService
        {
            public IContainer Container { get { return null; } }
            public object Instance { get { return null; } }
            public PropertyDescriptor PropertyDescriptor { get { return null; } }
            public bool OnComponentChanging() { return true; }
            public void OnComponentChanged() { }
            public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
            public void CloseDropDown() { }
            public void DropDownControl(Control control) { }
            public DialogResult ShowDialog(Form dialog) { return DialogResult.OK; }
        }

        [Fact]
        public void DialogTypeEditorEditsOnlyWithAnEditorService()
        {
            var editor = new TextEditor();
            var context = new EditorContext();

            Assert.Equal("v edited", editor.EditValue(context, context, "v"));
            Assert.Equal("v", editor.EditValue(null, context, "v"));
            Assert.Equal(UITypeEditorEditStyle.Modal, editor.GetEditStyle(context));
        }

        [Fact]
        public void TraceSimpleControlStopsListingOnceDisposed()
        {
            var view = new TraceSimpleControl(TraceTypes.Error);
            var list = view.Controls.OfType<ListBox>().Single();
            view.CreateControl();
            view.Dispose();
            Trace.Write(TraceTypes.Error, "after dispose");

            Assert.DoesNotContain(list.Items.Cast<string>(), s => s.EndsWith("after dispose"));
        }

        [Fact]
        public void DisposedCommandReleasesItsBoundControls()
        {
            var command = new Command { Caption = "Open" };
            int runs = 0;
            command.Execute += (s, e) => runs++;
            var item = new ToolStripButton();
            command.Bind(item);
            command.Dispose();
            item.PerformClick();

            Assert.Null(Command.GetActionFor(item));
            Assert.Equal(0, runs);
        }

        #endregion

        #region Utilities

        [Fact]
        public void CsvFileWritesAndReadsQuotedFields()
        {
            var path = Path.Combine(TempDir(), "data.csv");
            using (var csv = new CsvFile(path))
            {
                csv.WriteLine(new[] { "a;b", "say \"hi\"", "", null, "plain" });
                csv.WriteLine(new[] { "x", "y" });
            }

            using (var csv = new CsvFile(path))
            {
                var rows = csv.ReadAll().ToList();
                Assert.Equal(new[] { "a;b", "say \"hi\"", "", "", "plain" }, rows[0]);
                Assert.Equal(new[] { "x", "y" }, rows[1]);
            }
        }

        [Fact]
        public void CsvFileDetectsTheDelimiterAndRejectsAnOpenQuote()
        {
            var path = Path.Combine(TempDir(), "data.csv");
            File.WriteAllLines(path, new[] { "a,b,c", "1,2,3", "\"open,x" });
            using (var csv = new CsvFile(path, CsvDelimiterSelection.AutoDetect))
            {
                Assert.Equal(new[] { "a", "b", "c" }, csv.ReadLine());
                csv.ReadLine();
                Assert.Throws<CsvParsingException>(() => csv.ReadLine());
            }

            Assert.Throws<ArgumentException>(() => new CsvFile(null, ';').ReadLine());
        }

        private class Named : INotifyPropertyChanged, INotifyPropertyChanging
        {
            private string name;

            public string Name
            {
                get { return this.name; }
                set
                {
                    this.name = value;
                    if (this.PropertyChanging != null)
                    {
                        this.PropertyChanging(this, new PropertyChangingEventArgs("Name"));
                    }

                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public event PropertyChangingEventHandler PropertyChanging;
        }

        [Fact]
        public void FeaturesCollectionFollowsRenamesOfItsValues()
        {
            var a = new Named { Name = "A" };
            var b = new Named { Name = "B" };
            var features = new FeaturesCollection();
            features.SetFromArray(new object[] { a, b });
            var changes = new List<string>();
            features.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            a.Name = "C";

            Assert.True(features.Contains("C"));
            Assert.False(features.Contains("A"));
            Assert.Same(a, features["C"].Value);
            Assert.Contains("Name", changes);
            Assert.ThrowsAny<Exception>(() => b.Name = "C");
        }

        [Fact]
        public void FeaturesCollectionReportsInsertsAndKeepsNamesUnique()
        {
            var features = new FeaturesCollection();
            var events = new List<FeaturesCollection.EventFeaturesCollectionChanged>();
            features.FeatureChangedEvent += (s, e) => events.Add(e);
            features.Add(new Feature("x", 1));
            features.SetFromArrays(new[] { "p", "q", "r" }, new object[] { 1, 2 });

            Assert.Equal(new[] { "p", "q" }, features.GetNames().ToArray());
            Assert.Equal(new object[] { 1, 2 }, features.GetOnlyValues());
            Assert.Equal(0, events[0].Index);
            Assert.Equal(FeaturesCollection.EventFeaturesCollectionChanged.EReason.Insert, events[1].Reason);
            Assert.Null(events[1].Feature);
            Assert.Throws<ArgumentException>(() => features.Add(new Feature("p")));
        }

        [Fact]
        public void SettingsManagerSelectsTheConfiguredSettingsSet()
        {
            var dir = TempDir();
            var xml = new XmlDocument();
            xml.LoadXml(string.Format("<settings><settingsSet name=\"Line1\" path=\"{0}\"/><defaultSettingsSet name=\"Line1\"/></settings>", dir));
            var manager = SettingsManager.Instance;
            var baseDir = manager.CurrentSettingsDirectory;
            try
            {
                manager.Load(xml.DocumentElement);
                Assert.Equal("Line1", manager.CurrentSettingsName);
                Assert.Equal(Path.Combine(dir, "a.cfg"), manager.GetCfgDocument("a.cfg").DefaultFileName);

                manager.CurrentSettingsName = "Unknown";
                Assert.Equal(baseDir, manager.CurrentSettingsDirectory);
            }
            finally
            {
                manager.CurrentSettingsName = string.Empty;
            }
        }

        private class StoredValue : IStorable
        {
            public int Value;

            public void Load(CfgNode node)
            {
                this.Value = node.GetValue("Value", this.Value);
            }

            public void Save(CfgNode node)
            {
                node.SetValue("Value", this.Value);
            }
        }

        [Fact]
        public void StorageItemsManagerSavesAndReloadsBoundItems()
        {
            var manager = StorageItemsManager.Instance;
            var item = new StoredValue { Value = 42 };
            var reports = new List<string>();
            Action<string> report = reports.Add;
            manager.Report += report;
            try
            {
                manager.Bind(item, "items.cfg", "First");
                manager.FullPath = TempDir();
                Assert.Equal(42, item.Value);
                manager.Save();
                item.Value = 1;
                manager.Load();

                Assert.Equal(42, item.Value);
                Assert.Single(reports);
                Assert.True(File.Exists(Path.Combine(manager.FullPath, "items.cfg")));
            }
            finally
            {
                manager.Report -= report;
                manager.Unbind(item);
            }
        }

        [Fact]
        public void PasswordIsStoredAsHashAndVerifiesNameAndText()
        {
            var doc = new CfgDocument(Path.Combine(TempDir(), "pwd.cfg"));
            var pwd = new Password("operator", "secret");
            Assert.False(pwd.ChangePassword("operator", "wrong", "new"));
            Assert.True(pwd.ChangePassword("operator", "secret", "new"));
            pwd.Save(doc.RootNode);
            doc.Save();
            Assert.DoesNotContain("new", File.ReadAllText(doc.DefaultFileName));

            doc.Load();
            var loaded = new Password();
            loaded.Load(doc.RootNode);
            Assert.True(loaded.Verify("operator", "new"));
            Assert.False(loaded.Verify("operator", "secret"));
            Assert.False(loaded.Verify("guest", "new"));
            Assert.False(new Password().Verify("anything"));
        }

        [Fact]
        public void RingBufferOverwritesTheOldestItem()
        {
            var ring = new RingBuffer<string>(1);
            var set = new List<string>();
            ring.EventSetItem += set.Add;
            foreach (var s in new[] { "a", "b", "c", "d" })
            {
                ring.SetItem(s);
            }

            Assert.Equal(3, ring.Capacity);
            Assert.Equal(new[] { "b", "c", "d" }, ring.ToArray());
            Assert.Equal(4, set.Count);
        }

        [Fact]
        public void ObjectLockHandsOverValues()
        {
            var slot = new ObjectLock<string>("a");

            Assert.Equal("a", slot.Replace("b"));
            Assert.Equal("b", slot.Pop());
            Assert.Null(slot.Get());
        }

        [Fact]
        public void DelayedInvokerRunsOnlyTheFirstPendingAction()
        {
            var invoker = new DelayedInvoker(50, 5);
            var ran = new List<string>();
            var done = new ManualResetEventSlim();
            invoker.InvokeDelayedIfEmpty(() => { ran.Add("first"); done.Set(); });
            invoker.InvokeDelayedIfEmpty(() => ran.Add("second"));

            Assert.Empty(ran);
            Assert.True(done.Wait(5000));
            Thread.Sleep(100);
            Assert.Equal(new[] { "first" }, ran);
        }

        [Fact]
        public void FramesPerSecondAveragesOverTheCycle()
        {
            var fps = new FramesPerSecondMeasurement(2);
            fps.AddMeasurement(10);
            fps.AddMeasurement(30);
            Assert.True(fps.FramesCycleComplete);
            Assert.Equal(50, fps.AverageFramesPerSecond);
            fps.AddMeasurement(50);
            Assert.Equal(40, fps.AverageDuration);

            fps.AutomaticReset = true;
            fps.AddMeasurement(50);
            Assert.Equal(-1, fps.AverageDuration);
            Assert.Throws<ArgumentException>(() => fps.Reset(0));
        }

        [Fact]
        public void ObservableDictionaryKeepsIndicesAndMerges()
        {
            var dict = new ObservableDictionary<string, int>();
            var actions = new List<NotifyCollectionChangedAction>();
            dict.CollectionChanged += (s, e) => actions.Add(e.Action);
            dict.Add("a", 1);
            dict.Add("b", 2);
            dict.Insert("x", 9, 0);
            Assert.Equal(2, dict.IndexOf("b"));
            dict.Remove("x");
            Assert.Equal(1, dict.IndexOf("b"));

            var other = new ObservableDictionary<string, int>();
            other["a"] = 5;
            other["c"] = 3;
            dict.Merge(other, ObservableDictionary<string, int>.MergeOptions.Keep);
            Assert.Equal(1, dict["a"]);
            Assert.Equal(3, dict["c"]);
            Assert.Throws<Exception>(() => dict.Merge(other, ObservableDictionary<string, int>.MergeOptions.Exception));
            Assert.Throws<NotSupportedException>(() => dict.Merge(other, ObservableDictionary<string, int>.MergeOptions.None));
            Assert.Equal(NotifyCollectionChangedAction.Remove, actions[3]);
        }

        [Fact]
        public void LutsRampAsDescribed()
        {
            Assert.Equal(Color.FromArgb(10, 10, 10), LUT.Gray[10]);
            Assert.Equal(Color.FromArgb(255, 45, 0), LUT.Temperature[100]);
            Assert.Equal(Color.FromArgb(210, 255, 0), LUT.Rainbow[60]);
        }

        [Fact]
        public void XmlColorAndFontRoundTrip()
        {
            var text = XmlColor.Serialize(Color.Red);

            Assert.Equal("Name = \"Red\", ARGB = (255, 255, 0, 0)", text);
            Assert.Equal(Color.Red.ToArgb(), XmlColor.Deserialize(text).ToArgb());
            Assert.Equal(Color.Empty, XmlColor.Deserialize("junk"));
            using (var font = new Font(FontFamily.GenericSansSerif, 8.25f))
            {
                Assert.Equal(8.25f, XmlFont.Deserialize(XmlFont.Serialize(font)).Size);
            }
        }

        #endregion
    }
}
