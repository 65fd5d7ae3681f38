/*
 * Shows each trace record of the selected types as one text line in a list box that fills the
 * control. The constructor registers the control with Trace and Dispose unregisters it. Records
 * arriving before OnLoad are ignored. Off-thread calls re-enter OnNewRecord on the UI thread, and
 * TraceRecordToString decides each line's text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace DorviTro.Core.Diagnostics
{
    public class TraceSimpleControl : UserControl, ITraceListener
    {
        #region Properties

        private TraceTypes traceType;
        /// <summary>
        /// The designer treats All as the default, which matches the parameterless constructor.
        /// </summary>
        [DefaultValue(TraceTypes.All)]
        public TraceTypes TraceType
        {
            get
            {
                return traceType;
            }
            set
            {
                traceType = value;
            }
        }

        /// <summary>
        /// Stays false until OnLoad runs, so records sent before the control has loaded are dropped
        /// rather than added.
        /// </summary>
        private bool gdiUpdate;

        #endregion

        #region Constructors

        public TraceSimpleControl()
            : this(TraceTypes.All)
        {
        }

        public TraceSimpleControl(TraceTypes traceType)
        {
            InitializeComponent();

            this.traceType = traceType;

            Trace.AddListener(this);
        }

        #endregion

        #region Events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            gdiUpdate = true;
        }

        delegate void AddTrace(TraceRecord traceRecord);

		public void OnNewRecord(TraceRecord traceRecord)
        {
            if (!gdiUpdate || (traceRecord.TraceType & traceType) != traceRecord.TraceType)
            {
                return;
            }

            if (InvokeRequired)
            {
                // Most likely not on UI thread, append on UI thread
                BeginInvoke(new AddTrace(OnNewRecord), new object[] { traceRecord });
            }
            else
            {
                listBoxTrace.SuspendLayout();
                try
                {
                    // Once the list passes 1500 lines it is cut back to its newest 1000. The
                    // selection is moved up 500 places and clamped at zero, so it stays near the
                    // same text.
                    if (listBoxTrace.Items.Count > 1500)
                    {
                        listBoxTrace.BeginUpdate();
                        int selectedIndex = listBoxTrace.SelectedIndex;
                        while (listBoxTrace.Items.Count > 1000)
                        {
                            listBoxTrace.Items.RemoveAt(0);
                        }
                        selectedIndex -= 500;
                        if (selectedIndex < 0)
                        {
                            selectedIndex = 0;
                        }
                        if (selectedIndex < listBoxTrace.Items.Count)
                        {
                            listBoxTrace.SelectedIndex = selectedIndex;
                        }
                        listBoxTrace.EndUpdate();
                    }

                    // The list follows new lines only when the last line was already selected. If
                    // the user has selected an earlier line, the selection stays where it is.
                    bool scrollToBottom = listBoxTrace.SelectedIndex == listBoxTrace.Items.Count - 1;
                    listBoxTrace.Items.Add(TraceRecordToString(traceRecord));
                    if (scrollToBottom)
                    {
                        listBoxTrace.SelectedIndex = listBoxTrace.Items.Count - 1;
                    }
                }
                catch
                {
                }

                listBoxTrace.ResumeLayout();
            }
        }

        public void Flush()
        {	}

        /// <summary>
        /// Subclasses can override this to change how each record appears; by default it uses the
        /// record's own ToString.
        /// </summary>
        protected virtual string TraceRecordToString(TraceRecord traceRecord)
        {
            return traceRecord.ToString();
        }

        #endregion

        #region Windows Forms Designer Generated Code

        protected override void Dispose(bool disposing)
        {
            // The control unregisters from Trace first, so no record is delivered to it while it
            // is being disposed.
            Trace.RemoveListener(this);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox listBoxTrace;

        private void InitializeComponent()
        {
            this.listBoxTrace = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listBoxTrace
            // 
            this.listBoxTrace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxTrace.FormattingEnabled = true;
            this.listBoxTrace.HorizontalScrollbar = true;
            this.listBoxTrace.Location = new System.Drawing.Point(0, 0);
            this.listBoxTrace.Name = "listBoxTrace";
            this.listBoxTrace.Size = new System.Drawing.Size(113, 56);
            this.listBoxTrace.TabIndex = 0;
            // 
            // TraceSimpleControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listBoxTrace);
            this.Name = "TraceSimpleControl";
            this.Size = new System.Drawing.Size(113, 65);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
