namespace DeploymentWizard
{
	partial class frmInstallUninstall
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInstallUninstall));
			this.lblDownLoad = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblCaption = new System.Windows.Forms.Label();
			this.lblIcon = new System.Windows.Forms.Label();
            this.lblFileCount = new System.Windows.Forms.Label();
            this.btnStart = new System.Windows.Forms.Button();
            this.chkStartUp = new System.Windows.Forms.CheckBox();
            this.pbvProgress = new ProgressBar();
            this.lblServer = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblDownLoad
            // 
            this.lblDownLoad.AutoSize = true;
            this.lblDownLoad.BackColor = System.Drawing.Color.Transparent;
            this.lblDownLoad.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDownLoad.Location = new System.Drawing.Point(29, 70);
            this.lblDownLoad.Name = "lblDownLoad";
            this.lblDownLoad.Size = new System.Drawing.Size(81, 16);
            this.lblDownLoad.TabIndex = 0;
            this.lblDownLoad.Text = "Downloading";
            // 
            // btnCancel
            // 
            this.btnCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new System.Drawing.Point(291, 122);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 62;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblCaption
            // 
            this.lblCaption.BackColor = System.Drawing.Color.Transparent;
            this.lblCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCaption.ForeColor = System.Drawing.SystemColors.Window;
            this.lblCaption.Location = new System.Drawing.Point(54, 9);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(320, 33);
            this.lblCaption.TabIndex = 64;
            this.lblCaption.Text = "Checking for new updates...";
            // 
            // lblIcon
            // 
            this.lblIcon.BackColor = System.Drawing.Color.Transparent;
            this.lblIcon.Location = new System.Drawing.Point(-3, 2);
            this.lblIcon.Name = "lblIcon";
            this.lblIcon.Size = new System.Drawing.Size(57, 42);
            this.lblIcon.TabIndex = 65;
            // 
            // lblFileCount
            // 
            this.lblFileCount.AutoSize = true;
            this.lblFileCount.BackColor = System.Drawing.Color.Transparent;
            this.lblFileCount.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFileCount.Location = new System.Drawing.Point(8, 51);
            this.lblFileCount.Name = "lblFileCount";
            this.lblFileCount.Size = new System.Drawing.Size(70, 16);
            this.lblFileCount.TabIndex = 66;
            this.lblFileCount.Text = "File Count";
            // 
            // btnStart
            // 
            this.btnStart.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStart.Location = new System.Drawing.Point(194, 122);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(94, 23);
            this.btnStart.TabIndex = 67;
            this.btnStart.Text = "&Start Wrench";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Visible = false;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // chkStartUp
            // 
            this.chkStartUp.AutoSize = true;
            this.chkStartUp.BackColor = System.Drawing.Color.Transparent;
            this.chkStartUp.Location = new System.Drawing.Point(11, 72);
            this.chkStartUp.Name = "chkStartUp";
            this.chkStartUp.Size = new System.Drawing.Size(299, 17);
            this.chkStartUp.TabIndex = 68;
            this.chkStartUp.Text = "Automatically check for updates during machine start up.";
            this.chkStartUp.UseVisualStyleBackColor = false;
            this.chkStartUp.Visible = false;
            // 
            // pbvProgress
            // 
            this.pbvProgress.BackColor = System.Drawing.Color.Transparent;
            this.pbvProgress.BackgroundColor = System.Drawing.Color.Transparent;
            this.pbvProgress.EndColor = System.Drawing.Color.Green;
            this.pbvProgress.Location = new System.Drawing.Point(11, 93);
            this.pbvProgress.Name = "pbvProgress";
            this.pbvProgress.Size = new System.Drawing.Size(354, 18);
            this.pbvProgress.StartColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this.pbvProgress.TabIndex = 63;
            // 
            // lblServer
            // 
            this.lblServer.AutoSize = true;
            this.lblServer.BackColor = System.Drawing.Color.Transparent;
            this.lblServer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServer.Location = new System.Drawing.Point(8, 126);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(109, 13);
            this.lblServer.TabIndex = 69;
            this.lblServer.Text = "Downloading from";
            this.lblServer.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 10000;
            // 
            // frmInstallUninstall
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::DeploymentWizard.Properties.Resources.Background;
            this.ClientSize = new System.Drawing.Size(377, 154);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.lblServer);
            this.Controls.Add(this.chkStartUp);
            this.Controls.Add(this.lblFileCount);
            this.Controls.Add(this.lblIcon);
            this.Controls.Add(this.lblCaption);
            this.Controls.Add(this.pbvProgress);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblDownLoad);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmInstallUninstall";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Upgrade Angel";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmInstallUninstall_FormClosing);
            this.Load += new System.EventHandler(this.frmInstallUninstall_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblDownLoad;
		private System.Windows.Forms.Button btnCancel;
		private ProgressBar pbvProgress;
		private System.Windows.Forms.Label lblCaption;
		private System.Windows.Forms.Label lblIcon;
		private System.Windows.Forms.Label lblFileCount;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.CheckBox chkStartUp;
		private System.Windows.Forms.Label lblServer;
		private System.Windows.Forms.Timer timer1;
	}
}
