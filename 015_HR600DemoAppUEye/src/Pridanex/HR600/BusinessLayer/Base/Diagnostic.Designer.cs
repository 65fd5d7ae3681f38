namespace Pridanex.HR600.BusinessLayer.Base
{
    partial class Diagnostic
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

        private void InitializeComponent()
        {
            this.cancelButton = new System.Windows.Forms.Button();
            this.setDurationNoTextBox = new System.Windows.Forms.TextBox();
            this.actualNoDurationTextBox = new System.Windows.Forms.TextBox();
            this.setDurationNoLabel = new System.Windows.Forms.Label();
            this.actualNoDurationLabel = new System.Windows.Forms.Label();
            this.startButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(263, 145);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(100, 28);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            // 
            // setDurationNoTextBox
            // 
            this.setDurationNoTextBox.Location = new System.Drawing.Point(16, 71);
            this.setDurationNoTextBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.setDurationNoTextBox.Name = "setDurationNoTextBox";
            this.setDurationNoTextBox.Size = new System.Drawing.Size(132, 22);
            this.setDurationNoTextBox.TabIndex = 1;
            this.setDurationNoTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.setDurationNoTextBox.Leave += new System.EventHandler(this.SetDurationNoTextBoxLeave);
            // 
            // actualNoDurationTextBox
            // 
            this.actualNoDurationTextBox.Location = new System.Drawing.Point(180, 71);
            this.actualNoDurationTextBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.actualNoDurationTextBox.Name = "actualNoDurationTextBox";
            this.actualNoDurationTextBox.Size = new System.Drawing.Size(132, 22);
            this.actualNoDurationTextBox.TabIndex = 2;
            this.actualNoDurationTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // setDurationNoLabel
            // 
            this.setDurationNoLabel.AutoSize = true;
            this.setDurationNoLabel.Location = new System.Drawing.Point(17, 48);
            this.setDurationNoLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.setDurationNoLabel.Name = "setDurationNoLabel";
            this.setDurationNoLabel.Size = new System.Drawing.Size(140, 17);
            this.setDurationNoLabel.TabIndex = 3;
            this.setDurationNoLabel.Text = "Set number of cycles";
            // 
            // actualNoDurationLabel
            // 
            this.actualNoDurationLabel.AutoSize = true;
            this.actualNoDurationLabel.Location = new System.Drawing.Point(180, 47);
            this.actualNoDurationLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.actualNoDurationLabel.Name = "actualNoDurationLabel";
            this.actualNoDurationLabel.Size = new System.Drawing.Size(186, 17);
            this.actualNoDurationLabel.TabIndex = 4;
            this.actualNoDurationLabel.Text = "Remaining number of cycles";
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(143, 145);
            this.startButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(100, 28);
            this.startButton.TabIndex = 5;
            this.startButton.Text = "Start";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.StartButtonClick);
            // 
            // Diagnostic
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(379, 193);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.actualNoDurationLabel);
            this.Controls.Add(this.setDurationNoLabel);
            this.Controls.Add(this.actualNoDurationTextBox);
            this.Controls.Add(this.setDurationNoTextBox);
            this.Controls.Add(this.cancelButton);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "Diagnostic";
            this.Text = "Diagnostic";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TextBox setDurationNoTextBox;
        private System.Windows.Forms.TextBox actualNoDurationTextBox;
        private System.Windows.Forms.Label setDurationNoLabel;
        private System.Windows.Forms.Label actualNoDurationLabel;
        private System.Windows.Forms.Button startButton;
    }
}
