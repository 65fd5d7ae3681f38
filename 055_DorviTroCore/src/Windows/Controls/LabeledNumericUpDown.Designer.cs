namespace DorviTro.Core.Windows.Controls
{
	partial class LabeledNumericUpDown
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lblTitle = new System.Windows.Forms.Label();
			this.valueUpDown = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.valueUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Location = new System.Drawing.Point(0, 7);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(35, 13);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "Name";
			this.lblTitle.SizeChanged += new System.EventHandler(this.lblTitle_SizeChanged);
			// 
			// valueUpDown
			// 
			this.valueUpDown.Location = new System.Drawing.Point(36, 3);
			this.valueUpDown.Name = "valueUpDown";
			this.valueUpDown.Size = new System.Drawing.Size(58, 20);
			this.valueUpDown.TabIndex = 1;
			this.valueUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// LabeledNumericUpDown
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.valueUpDown);
			this.Controls.Add(this.lblTitle);
			this.Name = "LabeledNumericUpDown";
			this.Size = new System.Drawing.Size(97, 26);
			((System.ComponentModel.ISupportInitialize)(this.valueUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.NumericUpDown valueUpDown;
	}
}
