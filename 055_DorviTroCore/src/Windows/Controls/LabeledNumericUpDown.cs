/*
 * Shows a label beside a NumericUpDown and exposes the box's value, range, formatting and
 * ValueChanged as its own members. The constructor records the horizontal gap between the two
 * controls, and the label's SizeChanged handler keeps that gap, so a longer or shorter title
 * shifts the box instead of overlapping it.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace DorviTro.Core.Windows.Controls
{
	public partial class LabeledNumericUpDown : UserControl
	{
		public LabeledNumericUpDown()
		{
			InitializeComponent();
			// For example, a label ending at 35 and a box at 36 give a distance of 1. A title that
			// later ends at 80 then moves the box to 81.
			this.distance = this.valueUpDown.Left - this.lblTitle.Right;
		}

		private int distance;
		private void lblTitle_SizeChanged(object sender, EventArgs e)
		{
			this.valueUpDown.Left = this.lblTitle.Right + this.distance;
		}

		#region Properties
		[Category("Appearance")]
		public string Title
		{
			get { return this.lblTitle.Text; }
			set { this.lblTitle.Text = value; }
		}

		[Category("Appearance")]
		public decimal Value
		{
			get { return this.valueUpDown.Value; }
			// NumericUpDown rejects values outside Minimum..Maximum with an
			// ArgumentOutOfRangeException.
			set { this.valueUpDown.Value = value; }
		}

		[Category("Data")]
		public decimal Minimum
		{
			get { return this.valueUpDown.Minimum; }
			set { this.valueUpDown.Minimum = value; }
		}

		[Category("Data")]
		public decimal Maximum
		{
			get { return this.valueUpDown.Maximum; }
			set { this.valueUpDown.Maximum = value; }
		}

		[Category("Data")]
		public decimal Increment
		{
			get { return this.valueUpDown.Increment; }
			set { this.valueUpDown.Increment = value; }
		}

		[Category("Data")]
		public int DecimalPlaces
		{
			get { return this.valueUpDown.DecimalPlaces; }
			set { this.valueUpDown.DecimalPlaces = value; }
		}

		[Category("Data")]
		public bool ThousandsSeparator
		{
			get { return this.valueUpDown.ThousandsSeparator; }
			set { this.valueUpDown.ThousandsSeparator = value; }
		}
		#endregion Properties

		#region Events
		[Category("Data")]
		public event EventHandler ValueChanged
		{
			// Handlers go straight onto the inner control's event, so the sender they receive is
			// the NumericUpDown, not this control.
			add { this.valueUpDown.ValueChanged += value; }
			remove { this.valueUpDown.ValueChanged -= value; }
		}
		#endregion Events
	}
}
