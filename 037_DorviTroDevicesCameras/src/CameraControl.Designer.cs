namespace DorviTro.Devices.Cameras
{
    partial class CameraControl
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CameraControl));
            this.propertyGridCameraParams = new System.Windows.Forms.PropertyGrid();
            this.toolStripCamera = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonInit = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonLive = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonActiveLive = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSplitButtonParameters = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripMenuItemLoad = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSave = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButtonSaveFromLive = new System.Windows.Forms.ToolStripButton();
            this.statusStripCamera = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelCameraState = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelFrameRate = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.timerUpadeState = new System.Windows.Forms.Timer(this.components);
            this.splitContainerCamera = new System.Windows.Forms.SplitContainer();
            this.controlImageView = new DorviTro.Core.Windows.Forms.Viewer.ViewControl();
            this.toolStripCamera.SuspendLayout();
            this.statusStripCamera.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerCamera)).BeginInit();
            this.splitContainerCamera.Panel1.SuspendLayout();
            this.splitContainerCamera.Panel2.SuspendLayout();
            this.splitContainerCamera.SuspendLayout();
            this.SuspendLayout();
            // 
            // propertyGridCameraParams
            // 
            this.propertyGridCameraParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridCameraParams.Location = new System.Drawing.Point(0, 0);
            this.propertyGridCameraParams.Name = "propertyGridCameraParams";
            this.propertyGridCameraParams.Size = new System.Drawing.Size(143, 385);
            this.propertyGridCameraParams.TabIndex = 0;
            // 
            // toolStripCamera
            // 
            this.toolStripCamera.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonInit,
            this.toolStripSeparator1,
            this.toolStripButtonLive,
            this.toolStripButtonActiveLive,
            this.toolStripSeparator2,
            this.toolStripSplitButtonParameters,
            this.toolStripButtonSaveFromLive});
            this.toolStripCamera.Location = new System.Drawing.Point(0, 0);
            this.toolStripCamera.Name = "toolStripCamera";
            this.toolStripCamera.Size = new System.Drawing.Size(521, 25);
            this.toolStripCamera.TabIndex = 2;
            this.toolStripCamera.Text = "toolStrip1";
            // 
            // toolStripButtonInit
            // 
            this.toolStripButtonInit.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonInit.Image")));
            this.toolStripButtonInit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonInit.Name = "toolStripButtonInit";
            this.toolStripButtonInit.Size = new System.Drawing.Size(88, 22);
            this.toolStripButtonInit.Text = "Init Camera";
            this.toolStripButtonInit.Click += new System.EventHandler(this.toolStripButtonInit_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonLive
            // 
            this.toolStripButtonLive.Image = global::DorviTro.Devices.Cameras.Properties.Resources.camera;
            this.toolStripButtonLive.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLive.Name = "toolStripButtonLive";
            this.toolStripButtonLive.Size = new System.Drawing.Size(52, 22);
            this.toolStripButtonLive.Text = "Grab";
            this.toolStripButtonLive.Click += new System.EventHandler(this.toolStripButtonGrab_Click);
            // 
            // toolStripButtonActiveLive
            // 
            this.toolStripButtonActiveLive.CheckOnClick = true;
            this.toolStripButtonActiveLive.Image = global::DorviTro.Devices.Cameras.Properties.Resources.video;
            this.toolStripButtonActiveLive.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonActiveLive.Name = "toolStripButtonActiveLive";
            this.toolStripButtonActiveLive.Size = new System.Drawing.Size(48, 22);
            this.toolStripButtonActiveLive.Text = "Live";
            this.toolStripButtonActiveLive.Click += new System.EventHandler(this.toolStripButtonLive_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSplitButtonParameters
            // 
            this.toolStripSplitButtonParameters.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.toolStripSplitButtonParameters.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemLoad,
            this.toolStripMenuItemSave});
            this.toolStripSplitButtonParameters.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButtonParameters.Image")));
            this.toolStripSplitButtonParameters.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButtonParameters.Name = "toolStripSplitButtonParameters";
            this.toolStripSplitButtonParameters.Size = new System.Drawing.Size(16, 22);
            this.toolStripSplitButtonParameters.Text = "Load/Save";
            // 
            // toolStripMenuItemLoad
            // 
            this.toolStripMenuItemLoad.Name = "toolStripMenuItemLoad";
            this.toolStripMenuItemLoad.Size = new System.Drawing.Size(100, 22);
            this.toolStripMenuItemLoad.Text = "Load";
            this.toolStripMenuItemLoad.Click += new System.EventHandler(this.toolStripMenuItemLoad_Click);
            // 
            // toolStripMenuItemSave
            // 
            this.toolStripMenuItemSave.Name = "toolStripMenuItemSave";
            this.toolStripMenuItemSave.Size = new System.Drawing.Size(100, 22);
            this.toolStripMenuItemSave.Text = "Save";
            this.toolStripMenuItemSave.Click += new System.EventHandler(this.toolStripMenuItemSave_Click);
            // 
            // toolStripButtonSaveFromLive
            // 
            this.toolStripButtonSaveFromLive.CheckOnClick = true;
            this.toolStripButtonSaveFromLive.ForeColor = System.Drawing.SystemColors.ControlText;
            this.toolStripButtonSaveFromLive.Image = global::DorviTro.Devices.Cameras.Properties.Resources.SaveAllHS;
            this.toolStripButtonSaveFromLive.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveFromLive.Name = "toolStripButtonSaveFromLive";
            this.toolStripButtonSaveFromLive.Size = new System.Drawing.Size(51, 22);
            this.toolStripButtonSaveFromLive.Text = "Save";
            this.toolStripButtonSaveFromLive.ToolTipText = "Save Current Image";
            // 
            // statusStripCamera
            // 
            this.statusStripCamera.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelCameraState,
            this.toolStripStatusLabelFrameRate,
            this.toolStripStatusLabelInfo});
            this.statusStripCamera.Location = new System.Drawing.Point(0, 416);
            this.statusStripCamera.Name = "statusStripCamera";
            this.statusStripCamera.Size = new System.Drawing.Size(521, 22);
            this.statusStripCamera.SizingGrip = false;
            this.statusStripCamera.TabIndex = 3;
            this.statusStripCamera.Text = "Camera Infos";
            // 
            // toolStripStatusLabelCameraState
            // 
            this.toolStripStatusLabelCameraState.Name = "toolStripStatusLabelCameraState";
            this.toolStripStatusLabelCameraState.Size = new System.Drawing.Size(36, 17);
            this.toolStripStatusLabelCameraState.Text = "None";
            // 
            // toolStripStatusLabelFrameRate
            // 
            this.toolStripStatusLabelFrameRate.Name = "toolStripStatusLabelFrameRate";
            this.toolStripStatusLabelFrameRate.Size = new System.Drawing.Size(66, 17);
            this.toolStripStatusLabelFrameRate.Text = "Frame Rate";
            // 
            // toolStripStatusLabelInfo
            // 
            this.toolStripStatusLabelInfo.Name = "toolStripStatusLabelInfo";
            this.toolStripStatusLabelInfo.Size = new System.Drawing.Size(15, 17);
            this.toolStripStatusLabelInfo.Text = "[]";
            // 
            // timerUpadeState
            // 
            this.timerUpadeState.Enabled = true;
            this.timerUpadeState.Interval = 40;
            this.timerUpadeState.Tick += new System.EventHandler(this.timerUpadeState_Tick);
            // 
            // splitContainerCamera
            // 
            this.splitContainerCamera.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.splitContainerCamera.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainerCamera.Location = new System.Drawing.Point(3, 28);
            this.splitContainerCamera.Name = "splitContainerCamera";
            // 
            // splitContainerCamera.Panel1
            // 
            this.splitContainerCamera.Panel1.Controls.Add(this.controlImageView);
            // 
            // splitContainerCamera.Panel2
            // 
            this.splitContainerCamera.Panel2.Controls.Add(this.propertyGridCameraParams);
            this.splitContainerCamera.Panel2MinSize = 140;
            this.splitContainerCamera.Size = new System.Drawing.Size(515, 385);
            this.splitContainerCamera.SplitterDistance = 368;
            this.splitContainerCamera.TabIndex = 4;
            // 
            // controlImageView
            // 
            this.controlImageView.BackColor = System.Drawing.SystemColors.Window;
            this.controlImageView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlImageView.Location = new System.Drawing.Point(0, 0);
            this.controlImageView.Name = "controlImageView";
            this.controlImageView.ShowStatus = true;
            this.controlImageView.ShowTools = true;
            this.controlImageView.Size = new System.Drawing.Size(368, 385);
            this.controlImageView.TabIndex = 2;
            // 
            // CameraControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.Controls.Add(this.splitContainerCamera);
            this.Controls.Add(this.statusStripCamera);
            this.Controls.Add(this.toolStripCamera);
            this.Name = "CameraControl";
            this.Size = new System.Drawing.Size(521, 438);
            this.toolStripCamera.ResumeLayout(false);
            this.toolStripCamera.PerformLayout();
            this.statusStripCamera.ResumeLayout(false);
            this.statusStripCamera.PerformLayout();
            this.splitContainerCamera.Panel1.ResumeLayout(false);
            this.splitContainerCamera.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerCamera)).EndInit();
            this.splitContainerCamera.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PropertyGrid propertyGridCameraParams;
        private System.Windows.Forms.ToolStrip toolStripCamera;
        private System.Windows.Forms.ToolStripButton toolStripButtonInit;
        private System.Windows.Forms.ToolStripButton toolStripButtonLive;
        private System.Windows.Forms.ToolStripButton toolStripButtonActiveLive;
        private System.Windows.Forms.StatusStrip statusStripCamera;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelCameraState;
        private System.Windows.Forms.Timer timerUpadeState;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelFrameRate;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.SplitContainer splitContainerCamera;
        private Core.Windows.Forms.Viewer.ViewControl controlImageView;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonParameters;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemLoad;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSave;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelInfo;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveFromLive;
    }
}
