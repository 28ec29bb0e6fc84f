namespace Talrenix.Autogen
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label _lblFile;
        private System.Windows.Forms.TextBox _txtFilename;
        private System.Windows.Forms.Button _btnOpen;
        private System.Windows.Forms.Label _lblDevice;
        private System.Windows.Forms.Label _lblFirmware;
        private System.Windows.Forms.Label _lblPort;
        private System.Windows.Forms.ComboBox _cmbType;
        private System.Windows.Forms.ComboBox _cmbTarget;
        private System.Windows.Forms.ComboBox _cmbBaud;
        private System.Windows.Forms.TextBox _txtAddress;
        private System.Windows.Forms.TextBox _txtip;
        private System.Windows.Forms.ProgressBar _progress;
        private System.Windows.Forms.Label _lblCount;
        private System.Windows.Forms.Button _btnStart;
        private System.Windows.Forms.Button _btnStartAuto;
        private System.Windows.Forms.Button _btnSettings;
        private System.Windows.Forms.Button _btnProfiles;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.RichTextBox _txtHistory;
        private System.Windows.Forms.StatusStrip _statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel _lblStatus;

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
            this._lblFile = new System.Windows.Forms.Label();
            this._txtFilename = new System.Windows.Forms.TextBox();
            this._btnOpen = new System.Windows.Forms.Button();
            this._lblDevice = new System.Windows.Forms.Label();
            this._lblFirmware = new System.Windows.Forms.Label();
            this._lblPort = new System.Windows.Forms.Label();
            this._cmbType = new System.Windows.Forms.ComboBox();
            this._cmbTarget = new System.Windows.Forms.ComboBox();
            this._cmbBaud = new System.Windows.Forms.ComboBox();
            this._txtAddress = new System.Windows.Forms.TextBox();
            this._txtip = new System.Windows.Forms.TextBox();
            this._progress = new System.Windows.Forms.ProgressBar();
            this._lblCount = new System.Windows.Forms.Label();
            this._btnStart = new System.Windows.Forms.Button();
            this._btnStartAuto = new System.Windows.Forms.Button();
            this._btnSettings = new System.Windows.Forms.Button();
            this._btnProfiles = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this._txtHistory = new System.Windows.Forms.RichTextBox();
            this._statusStrip = new System.Windows.Forms.StatusStrip();
            this._lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this._statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblFile
            // 
            this._lblFile.Location = new System.Drawing.Point(12, 15);
            this._lblFile.Name = "_lblFile";
            this._lblFile.Size = new System.Drawing.Size(70, 20);
            this._lblFile.Text = "File:";
            // 
            // _txtFilename
            // 
            this._txtFilename.Location = new System.Drawing.Point(88, 12);
            this._txtFilename.Name = "_txtFilename";
            this._txtFilename.ReadOnly = true;
            this._txtFilename.Size = new System.Drawing.Size(330, 20);
            this._txtFilename.TabIndex = 0;
            // 
            // _btnOpen
            // 
            this._btnOpen.Location = new System.Drawing.Point(424, 10);
            this._btnOpen.Name = "_btnOpen";
            this._btnOpen.Size = new System.Drawing.Size(84, 24);
            this._btnOpen.TabIndex = 1;
            this._btnOpen.Text = "Open...";
            // 
            // _lblDevice
            // 
            this._lblDevice.Location = new System.Drawing.Point(12, 44);
            this._lblDevice.Name = "_lblDevice";
            this._lblDevice.Size = new System.Drawing.Size(70, 20);
            this._lblDevice.Text = "Device:";
            // 
            // _lblFirmware
            // 
            this._lblFirmware.Location = new System.Drawing.Point(88, 44);
            this._lblFirmware.Name = "_lblFirmware";
            this._lblFirmware.Size = new System.Drawing.Size(420, 20);
            // 
            // _lblPort
            // 
            this._lblPort.Location = new System.Drawing.Point(12, 73);
            this._lblPort.Name = "_lblPort";
            this._lblPort.Size = new System.Drawing.Size(70, 20);
            this._lblPort.Text = "Port:";
            // 
            // _cmbType
            // 
            this._cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbType.Items.AddRange(new object[] {
            "Serial",
            "USB",
            "Ethernet"});
            this._cmbType.Location = new System.Drawing.Point(88, 70);
            this._cmbType.Name = "_cmbType";
            this._cmbType.Size = new System.Drawing.Size(90, 21);
            this._cmbType.TabIndex = 2;
            // 
            // _cmbTarget
            // 
            this._cmbTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbTarget.Location = new System.Drawing.Point(184, 70);
            this._cmbTarget.Name = "_cmbTarget";
            this._cmbTarget.Size = new System.Drawing.Size(150, 21);
            this._cmbTarget.TabIndex = 3;
            // 
            // _cmbBaud
            // 
            this._cmbBaud.Location = new System.Drawing.Point(340, 70);
            this._cmbBaud.Name = "_cmbBaud";
            this._cmbBaud.Size = new System.Drawing.Size(90, 21);
            this._cmbBaud.TabIndex = 4;
            // 
            // _txtAddress
            // 
            this._txtAddress.Location = new System.Drawing.Point(436, 70);
            this._txtAddress.MaxLength = 2;
            this._txtAddress.Name = "_txtAddress";
            this._txtAddress.Size = new System.Drawing.Size(72, 20);
            this._txtAddress.TabIndex = 5;
            this._txtAddress.Visible = false;
            // 
            // _txtip
            // 
            this._txtip.Location = new System.Drawing.Point(436, 44);
            this._txtip.Name = "_txtip";
            this._txtip.Size = new System.Drawing.Size(72, 20);
            this._txtip.Visible = false;
            // 
            // _progress
            // 
            this._progress.Location = new System.Drawing.Point(12, 102);
            this._progress.Name = "_progress";
            this._progress.Size = new System.Drawing.Size(406, 22);
            // 
            // _lblCount
            // 
            this._lblCount.Location = new System.Drawing.Point(424, 105);
            this._lblCount.Name = "_lblCount";
            this._lblCount.Size = new System.Drawing.Size(90, 20);
            this._lblCount.Text = "00000/00000";
            // 
            // _btnStart
            // 
            this._btnStart.Enabled = false;
            this._btnStart.Location = new System.Drawing.Point(12, 134);
            this._btnStart.Name = "_btnStart";
            this._btnStart.Size = new System.Drawing.Size(100, 28);
            this._btnStart.TabIndex = 6;
            this._btnStart.Text = "Start";
            // 
            // _btnStartAuto
            // 
            this._btnStartAuto.Enabled = false;
            this._btnStartAuto.Location = new System.Drawing.Point(118, 134);
            this._btnStartAuto.Name = "_btnStartAuto";
            this._btnStartAuto.Size = new System.Drawing.Size(100, 28);
            this._btnStartAuto.TabIndex = 7;
            this._btnStartAuto.Text = "Start Auto";
            // 
            // _btnSettings
            // 
            this._btnSettings.Location = new System.Drawing.Point(224, 134);
            this._btnSettings.Name = "_btnSettings";
            this._btnSettings.Size = new System.Drawing.Size(86, 28);
            this._btnSettings.TabIndex = 10;
            this._btnSettings.Text = "Settings...";
            this._btnSettings.Click += new System.EventHandler(this.OnSettings);
            // 
            // _btnProfiles
            // 
            this._btnProfiles.Location = new System.Drawing.Point(316, 134);
            this._btnProfiles.Name = "_btnProfiles";
            this._btnProfiles.Size = new System.Drawing.Size(86, 28);
            this._btnProfiles.TabIndex = 11;
            this._btnProfiles.Text = "Profiles...";
            this._btnProfiles.Click += new System.EventHandler(this.OnProfiles);
            // 
            // _btnCancel
            // 
            this._btnCancel.Location = new System.Drawing.Point(408, 134);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(100, 28);
            this._btnCancel.TabIndex = 8;
            this._btnCancel.Text = "Close";
            // 
            // _txtHistory
            // 
            this._txtHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._txtHistory.BackColor = System.Drawing.Color.White;
            this._txtHistory.Location = new System.Drawing.Point(12, 172);
            this._txtHistory.Name = "_txtHistory";
            this._txtHistory.ReadOnly = true;
            this._txtHistory.Size = new System.Drawing.Size(496, 290);
            this._txtHistory.TabIndex = 9;
            this._txtHistory.Text = "";
            // 
            // _statusStrip
            // 
            this._statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._lblStatus});
            this._statusStrip.Location = new System.Drawing.Point(0, 470);
            this._statusStrip.Name = "_statusStrip";
            this._statusStrip.Size = new System.Drawing.Size(520, 22);
            // 
            // _lblStatus
            // 
            this._lblStatus.Name = "_lblStatus";
            this._lblStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(520, 492);
            this.Controls.Add(this._lblFile);
            this.Controls.Add(this._txtFilename);
            this.Controls.Add(this._btnOpen);
            this.Controls.Add(this._lblDevice);
            this.Controls.Add(this._lblFirmware);
            this.Controls.Add(this._lblPort);
            this.Controls.Add(this._cmbType);
            this.Controls.Add(this._cmbTarget);
            this.Controls.Add(this._cmbBaud);
            this.Controls.Add(this._txtAddress);
            this.Controls.Add(this._txtip);
            this.Controls.Add(this._progress);
            this.Controls.Add(this._lblCount);
            this.Controls.Add(this._btnStart);
            this.Controls.Add(this._btnStartAuto);
            this.Controls.Add(this._btnSettings);
            this.Controls.Add(this._btnProfiles);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._txtHistory);
            this.Controls.Add(this._statusStrip);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Autogen.NET";
            this._statusStrip.ResumeLayout(false);
            this._statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
