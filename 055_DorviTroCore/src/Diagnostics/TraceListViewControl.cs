/*
 * Shows trace records in a three-column list view with per-type icons, colors, a type filter and
 * an optional row limit, and is registered as a trace listener for its whole lifetime. The
 * constructor registers the control with Trace, and Dispose removes it again. OnNewRecord receives
 * each record, drops those that fail the type or application filters, and marshals itself onto the
 * UI thread before adding rows. The six toggle buttons and the TraceTypeFilter property keep the
 * same filter field in step. A multi-line message may be split into several rows, and a
 * double-click joins those rows back into one message box.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DorviTro.Core.Diagnostics
{
	public class TraceListViewControl : UserControl, ITraceListener
	{
		#region Properties

		private TraceTypes traceTypeFilter;
		private uint maxTraceRecords;
		private ListDictionary colors;
		private bool displayLineBreaks;
		/// <summary>
		/// When the list is empty no application filtering happens; otherwise a record's
		/// Application must match an entry exactly.
		/// </summary>
		private List<string> applicationFilter = new List<string>();

		public List<string> ApplicationFilter
		{
			get { return this.applicationFilter; }
		}

		public TraceTypes TraceTypeFilter
		{
			get
			{
				return this.traceTypeFilter;
			}
			set
			{
				// Setting each toggle button's Checked state lets the buttons reflect the new
				// mask, and the field is then assigned directly so it holds exactly the value
				// given.
				if (value != this.traceTypeFilter)
				{
					this.chkTraceFilterInfo.Checked = ((value & TraceTypes.Info) == TraceTypes.Info);
					this.chkTraceFilterError.Checked = ((value & TraceTypes.Error) == TraceTypes.Error);
					this.chkTraceFilterTrace0.Checked = ((value & TraceTypes.Trace0) == TraceTypes.Trace0);
					this.chkTraceFilterTrace1.Checked = ((value & TraceTypes.Trace1) == TraceTypes.Trace1);
					this.chkTraceFilterTrace2.Checked = ((value & TraceTypes.Trace2) == TraceTypes.Trace2);
					this.chkTraceFilterTrace3.Checked = ((value & TraceTypes.Trace3) == TraceTypes.Trace3);

					this.traceTypeFilter = value;
				}
			}
		}

		public uint MaxTraceRecords
		{
			get
			{
				return this.maxTraceRecords;
			}
			set
			{
				// Zero means no limit. Lowering the limit trims the oldest rows at once; for
				// example, a limit of 3 with 5 rows removes the first two.
				if (value != this.maxTraceRecords)
				{
					this.maxTraceRecords = value;

					if (value != 0 && value < this.listViewTrace.Items.Count)
					{
						this.listViewTrace.BeginUpdate();
						while (this.listViewTrace.Items.Count > value)
						{
							this.listViewTrace.Items.RemoveAt(0);
						}
						this.listViewTrace.EndUpdate();
					}
				}
			}
		}

		public bool DisplayLineBreaks
		{
			get
			{
				return this.displayLineBreaks;
			}
			set
			{
				if (this.displayLineBreaks != value)
				{
					this.displayLineBreaks = value;
				}
			}
		}

		public System.Drawing.Color ColorInfo
		{
			get
			{
				return (System.Drawing.Color)colors[TraceTypes.Info];
			}
			set
			{
				// The new color goes into the color table, which decides the color of rows added
				// later, and changeColor repaints rows already shown.
				if (value != (System.Drawing.Color)colors[TraceTypes.Info])
				{
					colors[TraceTypes.Info] = value;
					changeColor(TraceTypes.Info, value);
				}
			}
		}

		public System.Drawing.Color ColorError
		{
			get
			{
				return (System.Drawing.Color)colors[TraceTypes.Error];
			}
			set
			{
				if (value != (System.Drawing.Color)colors[TraceTypes.Error])
				{
					colors[TraceTypes.Error] = value;
					changeColor(TraceTypes.Error, value);
				}
			}
		}

		public System.Drawing.Color ColorTrace0
		{
			get
			{
				return (System.Drawing.Color)colors[TraceTypes.Trace0];
			}
			set
			{
				if (value != (System.Drawing.Color)colors[TraceTypes.Trace0])
				{
					colors[TraceTypes.Trace0] = value;
					changeColor(TraceTypes.Trace0, value);
				}
			}
		}

		public System.Drawing.Color ColorTrace1
		{
			get
			{
				return (System.Drawing.Color)colors[TraceTypes.Trace1];
			}
			set
			{
				if (value != (System.Drawing.Color)colors[TraceTypes.Trace1])
				{
					colors[TraceTypes.Trace1] = value;
					changeColor(TraceTypes.Trace1, value);
				}
			}
		}

		public System.Drawing.Color ColorTrace2
		{
			get
			{
				return (System.Drawing.Color)colors[TraceTypes.Trace2];
			}
			set
			{
				if (value != (System.Drawing.Color)colors[TraceTypes.Trace2])
				{
					colors[TraceTypes.Trace2] = value;
					changeColor(TraceTypes.Trace2, value);
				}
			}
		}

		public System.Drawing.Color ColorTrace3
		{
			get
			{
				return (System.Drawing.Color)colors[TraceTypes.Trace3];
			}
			set
			{
				if (value != (System.Drawing.Color)colors[TraceTypes.Trace3])
				{
					colors[TraceTypes.Trace3] = value;
					changeColor(TraceTypes.Trace3, value);
				}
			}
		}

		#endregion

		#region Constructors

		public TraceListViewControl()
			: this(TraceTypes.All)
		{
		}

		public TraceListViewControl(uint maxTraceRecords)
			: this(TraceTypes.All, maxTraceRecords)
		{
		}

		public TraceListViewControl(TraceTypes traceTypes)
			: this(traceTypes, 0)
		{
		}

		/// <summary>
		/// The other constructors pass TraceTypes.All and a limit of 0 (unlimited) as defaults. The
		/// limit is written to the field, not the property, because the list is still empty. Error
		/// rows default to red and all other types use the control's ForeColor. The toggle handlers
		/// are attached only after TraceTypeFilter is set, so that initial assignment does not run
		/// the handler.
		/// </summary>
		public TraceListViewControl(TraceTypes traceTypes, uint maxTraceRecords)
		{
			InitializeComponent();

			this.TraceTypeFilter = traceTypes;
			this.maxTraceRecords = maxTraceRecords;
			this.colors = new ListDictionary();
			this.colors[TraceTypes.Info] = this.ForeColor;
			this.colors[TraceTypes.Error] = System.Drawing.Color.Red;
			this.colors[TraceTypes.Trace0] = this.ForeColor;
			this.colors[TraceTypes.Trace1] = this.ForeColor;
			this.colors[TraceTypes.Trace2] = this.ForeColor;
			this.colors[TraceTypes.Trace3] = this.ForeColor;

			this.chkTraceFilterInfo.CheckedChanged += new EventHandler(chkTraceFilter_CheckedChanged);
			this.chkTraceFilterTrace0.CheckedChanged += new EventHandler(chkTraceFilter_CheckedChanged);
			this.chkTraceFilterError.CheckedChanged += new EventHandler(chkTraceFilter_CheckedChanged);
			this.chkTraceFilterTrace2.CheckedChanged += new EventHandler(chkTraceFilter_CheckedChanged);
			this.chkTraceFilterTrace1.CheckedChanged += new EventHandler(chkTraceFilter_CheckedChanged);
			this.chkTraceFilterTrace3.CheckedChanged += new EventHandler(chkTraceFilter_CheckedChanged);

			Trace.AddListener(this);
		}

		#endregion

		#region Events

		/// <summary>
		/// Matches rows by their ImageKey, which OnNewRecord sets to the type name only on the
		/// first row of each record, so only those rows are recolored.
		/// </summary>
		private void changeColor(TraceTypes traceType, System.Drawing.Color newColor)
		{
			listViewTrace.BeginUpdate();
			foreach (ListViewItem item in listViewTrace.Items)
			{
				if (item.ImageKey == traceType.ToString())
				{
					item.ForeColor = newColor;
				}
			}
			listViewTrace.EndUpdate();
		}

		delegate void AddTrace(TraceRecord traceRecord);

		private void listView_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
		}

		#endregion

		#region ITraceListener Members

		/// <summary>
		/// A record passes the type filter only if every bit of its TraceType is set in the filter.
		/// For example, a filter of Info with Error passes an Error record but drops a Trace0
		/// record.
		/// </summary>
		public void OnNewRecord(TraceRecord traceRecord)
		{
			// Filter message type
			if ((traceRecord.TraceType & this.traceTypeFilter) != traceRecord.TraceType)
			{
				return;
			}

			// Filter application
			if (this.applicationFilter.Count > 0 && !this.applicationFilter.Contains(traceRecord.Application))
			{
				return;
			}

			// When called from another thread, the method queues itself on the UI thread with the
			// same record and runs its filters again there.
			if (this.InvokeRequired)
			{
				// Most likely not on UI thread, append on UI thread
				this.BeginInvoke(new AddTrace(this.OnNewRecord), new object[] { traceRecord });
			}
			else
			{
				// add it to the listView
				listViewTrace.BeginUpdate();
				try
				{
					string[] lines;
					if (this.displayLineBreaks)
					{
						// With line breaks shown, each '\n'-separated line becomes its own row,
						// and each of those rows counts against MaxTraceRecords.
						lines = traceRecord.Message.Split('\n');
					}
					else
					{
						lines = new string[] { traceRecord.Message };
					}

					bool firstLine = true;
					foreach (string message in lines)
					{
						ListViewItem item;
						if (firstLine)
						{
							// The first row carries the timestamp, formatted for example as
							// 24/03/05 14:07:09, the application name and the type-name image key.
							// Later rows of the same record leave the first two columns empty, and
							// listViewTrace_DoubleClick relies on that to find continuation rows.
							item = new ListViewItem(new string[]{
								traceRecord.DateTime.ToString("yy/MM/dd HH:mm:ss"),
								traceRecord.Application, 
								message});
							item.ImageKey = traceRecord.TraceType.ToString();
							firstLine = false;
						}
						else
						{
							item = new ListViewItem(new string[] { "", "", message });
							item.ImageKey = string.Empty;
						}
						item.ForeColor = (System.Drawing.Color)colors[traceRecord.TraceType];
						listViewTrace.Items.Add(item);
						if (this.maxTraceRecords != 0)
						{
							// The oldest rows are removed one at a time until the count fits the
							// limit again.
							while (listViewTrace.Items.Count > this.maxTraceRecords)
							{
								listViewTrace.Items.RemoveAt(0);
								GC.Collect();
								GC.WaitForPendingFinalizers();
							}
						}
						// The newly added row is scrolled into view and given focus, so the list
						// follows the newest output.
						listViewTrace.EnsureVisible(item.Index);
						item.Focused = true;
					}
				}
				catch
				{
				}
				listViewTrace.EndUpdate();
			}
		}

		public void Flush()
		{
		}

		#endregion

		#region Private methods

		private void btnClearAll_Click(object sender, EventArgs e)
		{
			listViewTrace.BeginUpdate();

			// With a selection, only the selected rows are removed. The loop always takes index 0
			// because each removal shrinks SelectedItems. With no selection, every row is cleared.
			if (listViewTrace.SelectedItems.Count > 0)
			{
				do
				{
					listViewTrace.SelectedItems[0].Remove();
				} while (listViewTrace.SelectedItems.Count > 0);
			}
			else
			{
				listViewTrace.Items.Clear();
			}

			listViewTrace.EndUpdate();
		}

		/// <summary>
		/// Rebuilds the whole mask from all six buttons on any toggle, so the order in which
		/// buttons change does not matter.
		/// </summary>
		private void chkTraceFilter_CheckedChanged(object sender, EventArgs e)
		{
			TraceTypes filter = TraceTypes.None;

			if (chkTraceFilterInfo.Checked)
				filter |= TraceTypes.Info;

			if (chkTraceFilterError.Checked)
				filter |= TraceTypes.Error;

			if (chkTraceFilterTrace0.Checked)
				filter |= TraceTypes.Trace0;

			if (chkTraceFilterTrace1.Checked)
				filter |= TraceTypes.Trace1;

			if (chkTraceFilterTrace2.Checked)
				filter |= TraceTypes.Trace2;

			if (chkTraceFilterTrace3.Checked)
				filter |= TraceTypes.Trace3;

			this.traceTypeFilter = filter;
		}

		/// <summary>
		/// The Message column takes the width left over after the two fixed columns, less 10
		/// pixels. At the designer width of 742 with columns of 100 and 200, it gets 432.
		/// </summary>
		private void TraceListViewControl_SizeChanged(object sender, EventArgs e)
		{
			int fixedColumnsWidth = this.listViewTrace.Columns[0].Width + this.listViewTrace.Columns[1].Width;
			this.listViewTrace.Columns[2].Width = Width - fixedColumnsWidth - 10;
		}

		/// <summary>
		/// Rebuilds a record that was split over several rows. Double-clicking a continuation row
		/// walks back to the row with a timestamp, prepending each earlier line; then continuation
		/// rows below are appended until a row with a timestamp or application appears. For rows A,
		/// B, C of one record, clicking B shows A, B and C on separate lines.
		/// </summary>
		private void listViewTrace_DoubleClick(object sender, EventArgs e)
		{
			if (this.listViewTrace.SelectedItems.Count > 0)
			{
				// Recreates the long message
				ListViewItem item = this.listViewTrace.SelectedItems[0];
				if (item != null && item.SubItems.Count == 3)
				{
					string datetime = item.SubItems[0].Text;
					string application = item.SubItems[1].Text;
					string message = item.SubItems[2].Text;

					// Go back in the list
					for (int i = item.Index - 1; i >= 0 && (datetime == string.Empty && application == string.Empty); i--)
					{
						ListViewItem previousItem = this.listViewTrace.Items[i];
						if (item == null || item.SubItems.Count != 3)
						{
							break;
						}
						datetime = previousItem.SubItems[0].Text;
						application = previousItem.SubItems[1].Text;
						message = previousItem.SubItems[2].Text + '\n' + message;
					}

					// Forward from selected message
					for (int i = item.Index + 1; i < this.listViewTrace.Items.Count; i++)
					{
						ListViewItem nextItem = this.listViewTrace.Items[i];
						if (item == null || item.SubItems.Count != 3)
						{
							break;
						}
						string nextDatetime = nextItem.SubItems[0].Text;
						string nextApplication = nextItem.SubItems[1].Text;
						if (nextDatetime != string.Empty || nextApplication != string.Empty)
						{
							break; ;
						}
						message = message + '\n' + nextItem.SubItems[2].Text;
					}

					// Show the complete message
					MessageBox.Show(message, string.Format("{0}: {1}", application, datetime));
				}
			}
		}

		#endregion

		#region Windows Forms Designer Generated Code

		/// <summary>
		/// The control unregisters from Trace before anything is disposed, so it stops receiving
		/// records.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Trace.RemoveListener(this);
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView listViewTrace;
		private System.Windows.Forms.Button btnClearAll;
		private System.Windows.Forms.CheckBox chkTraceFilterInfo;
		private System.Windows.Forms.CheckBox chkTraceFilterTrace0;
		private System.Windows.Forms.CheckBox chkTraceFilterError;
		private System.Windows.Forms.CheckBox chkTraceFilterTrace2;
		private System.Windows.Forms.CheckBox chkTraceFilterTrace1;
		private System.Windows.Forms.CheckBox chkTraceFilterTrace3;
		private System.Windows.Forms.Panel pnlTraceFilter;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.ColumnHeader Time;
			System.Windows.Forms.ColumnHeader Application;
			System.Windows.Forms.ColumnHeader Message;
			System.Windows.Forms.ImageList imageListTraceType;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TraceListViewControl));
			this.listViewTrace = new System.Windows.Forms.ListView();
			this.btnClearAll = new System.Windows.Forms.Button();
			this.chkTraceFilterInfo = new System.Windows.Forms.CheckBox();
			this.chkTraceFilterTrace0 = new System.Windows.Forms.CheckBox();
			this.chkTraceFilterError = new System.Windows.Forms.CheckBox();
			this.chkTraceFilterTrace2 = new System.Windows.Forms.CheckBox();
			this.chkTraceFilterTrace1 = new System.Windows.Forms.CheckBox();
			this.chkTraceFilterTrace3 = new System.Windows.Forms.CheckBox();
			this.pnlTraceFilter = new System.Windows.Forms.Panel();
			Time = new System.Windows.Forms.ColumnHeader();
			Application = new System.Windows.Forms.ColumnHeader();
			Message = new System.Windows.Forms.ColumnHeader();
			imageListTraceType = new System.Windows.Forms.ImageList(this.components);
			this.pnlTraceFilter.SuspendLayout();
			this.SuspendLayout();
			// 
			// Time
			// 
			Time.Text = "Time";
			Time.Width = 100;
			// 
			// Application
			// 
			Application.Text = "Application";
			Application.Width = 200;
			// 
			// Message
			// 
			Message.Text = "Message";
			Message.Width = 400;
			// 
			// imageListTraceType
			// 
			imageListTraceType.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTraceType.ImageStream")));
			imageListTraceType.TransparentColor = System.Drawing.Color.Transparent;
			imageListTraceType.Images.SetKeyName(0, "Info");
			imageListTraceType.Images.SetKeyName(1, "Error");
			imageListTraceType.Images.SetKeyName(2, "Trace0");
			imageListTraceType.Images.SetKeyName(3, "Trace1");
			imageListTraceType.Images.SetKeyName(4, "Trace2");
			imageListTraceType.Images.SetKeyName(5, "Trace3");
			// 
			// listViewTrace
			// 
			this.listViewTrace.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listViewTrace.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            Time,
            Application,
            Message});
			this.listViewTrace.FullRowSelect = true;
			this.listViewTrace.Location = new System.Drawing.Point(0, 30);
			this.listViewTrace.Name = "listViewTrace";
			this.listViewTrace.ShowItemToolTips = true;
			this.listViewTrace.Size = new System.Drawing.Size(739, 86);
			this.listViewTrace.SmallImageList = imageListTraceType;
			this.listViewTrace.TabIndex = 0;
			this.listViewTrace.UseCompatibleStateImageBehavior = false;
			this.listViewTrace.View = System.Windows.Forms.View.Details;
			this.listViewTrace.DoubleClick += new System.EventHandler(this.listViewTrace_DoubleClick);
			// 
			// btnClearAll
			// 
			this.btnClearAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClearAll.Location = new System.Drawing.Point(664, 3);
			this.btnClearAll.Name = "btnClearAll";
			this.btnClearAll.Size = new System.Drawing.Size(75, 23);
			this.btnClearAll.TabIndex = 1;
			this.btnClearAll.Text = "Clear";
			this.btnClearAll.UseVisualStyleBackColor = true;
			this.btnClearAll.Click += new System.EventHandler(this.btnClearAll_Click);
			// 
			// chkTraceFilterInfo
			// 
			this.chkTraceFilterInfo.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkTraceFilterInfo.AutoSize = true;
			this.chkTraceFilterInfo.FlatAppearance.BorderSize = 0;
			this.chkTraceFilterInfo.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlDark;
			this.chkTraceFilterInfo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkTraceFilterInfo.ImageKey = "Info";
			this.chkTraceFilterInfo.ImageList = imageListTraceType;
			this.chkTraceFilterInfo.Location = new System.Drawing.Point(64, 5);
			this.chkTraceFilterInfo.Name = "chkTraceFilterInfo";
			this.chkTraceFilterInfo.Size = new System.Drawing.Size(22, 22);
			this.chkTraceFilterInfo.TabIndex = 3;
			this.chkTraceFilterInfo.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.chkTraceFilterInfo.UseVisualStyleBackColor = true;
			// 
			// chkTraceFilterTrace0
			// 
			this.chkTraceFilterTrace0.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkTraceFilterTrace0.AutoSize = true;
			this.chkTraceFilterTrace0.FlatAppearance.BorderSize = 0;
			this.chkTraceFilterTrace0.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlDark;
			this.chkTraceFilterTrace0.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkTraceFilterTrace0.ImageKey = "Trace0";
			this.chkTraceFilterTrace0.ImageList = imageListTraceType;
			this.chkTraceFilterTrace0.Location = new System.Drawing.Point(108, 5);
			this.chkTraceFilterTrace0.Name = "chkTraceFilterTrace0";
			this.chkTraceFilterTrace0.Size = new System.Drawing.Size(22, 22);
			this.chkTraceFilterTrace0.TabIndex = 3;
			this.chkTraceFilterTrace0.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.chkTraceFilterTrace0.UseVisualStyleBackColor = true;
			// 
			// chkTraceFilterError
			// 
			this.chkTraceFilterError.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkTraceFilterError.AutoSize = true;
			this.chkTraceFilterError.Checked = true;
			this.chkTraceFilterError.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkTraceFilterError.FlatAppearance.BorderSize = 0;
			this.chkTraceFilterError.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlDark;
			this.chkTraceFilterError.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkTraceFilterError.ImageKey = "Error";
			this.chkTraceFilterError.ImageList = imageListTraceType;
			this.chkTraceFilterError.Location = new System.Drawing.Point(86, 5);
			this.chkTraceFilterError.Name = "chkTraceFilterError";
			this.chkTraceFilterError.Size = new System.Drawing.Size(22, 22);
			this.chkTraceFilterError.TabIndex = 3;
			this.chkTraceFilterError.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.chkTraceFilterError.UseVisualStyleBackColor = true;
			// 
			// chkTraceFilterTrace2
			// 
			this.chkTraceFilterTrace2.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkTraceFilterTrace2.AutoSize = true;
			this.chkTraceFilterTrace2.FlatAppearance.BorderSize = 0;
			this.chkTraceFilterTrace2.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlDark;
			this.chkTraceFilterTrace2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkTraceFilterTrace2.ImageKey = "Trace2";
			this.chkTraceFilterTrace2.ImageList = imageListTraceType;
			this.chkTraceFilterTrace2.Location = new System.Drawing.Point(152, 5);
			this.chkTraceFilterTrace2.Name = "chkTraceFilterTrace2";
			this.chkTraceFilterTrace2.Size = new System.Drawing.Size(22, 22);
			this.chkTraceFilterTrace2.TabIndex = 3;
			this.chkTraceFilterTrace2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.chkTraceFilterTrace2.UseVisualStyleBackColor = true;
			// 
			// chkTraceFilterTrace1
			// 
			this.chkTraceFilterTrace1.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkTraceFilterTrace1.AutoSize = true;
			this.chkTraceFilterTrace1.FlatAppearance.BorderSize = 0;
			this.chkTraceFilterTrace1.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlDark;
			this.chkTraceFilterTrace1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkTraceFilterTrace1.ImageKey = "Trace1";
			this.chkTraceFilterTrace1.ImageList = imageListTraceType;
			this.chkTraceFilterTrace1.Location = new System.Drawing.Point(130, 5);
			this.chkTraceFilterTrace1.Name = "chkTraceFilterTrace1";
			this.chkTraceFilterTrace1.Size = new System.Drawing.Size(22, 22);
			this.chkTraceFilterTrace1.TabIndex = 3;
			this.chkTraceFilterTrace1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.chkTraceFilterTrace1.UseVisualStyleBackColor = true;
			// 
			// chkTraceFilterTrace3
			// 
			this.chkTraceFilterTrace3.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkTraceFilterTrace3.AutoSize = true;
			this.chkTraceFilterTrace3.FlatAppearance.BorderSize = 0;
			this.chkTraceFilterTrace3.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.ControlDark;
			this.chkTraceFilterTrace3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkTraceFilterTrace3.ImageKey = "Trace3";
			this.chkTraceFilterTrace3.ImageList = imageListTraceType;
			this.chkTraceFilterTrace3.Location = new System.Drawing.Point(174, 5);
			this.chkTraceFilterTrace3.Name = "chkTraceFilterTrace3";
			this.chkTraceFilterTrace3.Size = new System.Drawing.Size(22, 22);
			this.chkTraceFilterTrace3.TabIndex = 3;
			this.chkTraceFilterTrace3.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.chkTraceFilterTrace3.UseVisualStyleBackColor = true;
			// 
			// panelTraceFilter
			// 
			this.pnlTraceFilter.AutoSize = true;
			this.pnlTraceFilter.Controls.Add(this.btnClearAll);
			this.pnlTraceFilter.Controls.Add(this.chkTraceFilterTrace3);
			this.pnlTraceFilter.Controls.Add(this.chkTraceFilterTrace1);
			this.pnlTraceFilter.Controls.Add(this.chkTraceFilterTrace2);
			this.pnlTraceFilter.Controls.Add(this.chkTraceFilterError);
			this.pnlTraceFilter.Controls.Add(this.chkTraceFilterTrace0);
			this.pnlTraceFilter.Controls.Add(this.chkTraceFilterInfo);
			this.pnlTraceFilter.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTraceFilter.Location = new System.Drawing.Point(0, 0);
			this.pnlTraceFilter.Name = "pnlTraceFilter";
			this.pnlTraceFilter.Size = new System.Drawing.Size(742, 30);
			this.pnlTraceFilter.TabIndex = 4;
			// 
			// TraceListViewControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.listViewTrace);
			this.Controls.Add(this.pnlTraceFilter);
			this.Name = "TraceListViewControl";
			this.Size = new System.Drawing.Size(742, 119);
			this.SizeChanged += new System.EventHandler(this.TraceListViewControl_SizeChanged);
			this.pnlTraceFilter.ResumeLayout(false);
			this.pnlTraceFilter.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
