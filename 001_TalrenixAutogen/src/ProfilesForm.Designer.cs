namespace Talrenix.Autogen
{
    partial class ProfilesForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label _lblProfile;
        private System.Windows.Forms.ComboBox _cboProfiles;
        private System.Windows.Forms.Label _lblFileRegex;
        private System.Windows.Forms.TextBox _txtFileRegex;
        private System.Windows.Forms.Label _lblBaudRate;
        private System.Windows.Forms.TextBox _txtBaudRate;
        private System.Windows.Forms.Label _lblStartCmd;
        private System.Windows.Forms.TextBox _txtStartCmd;
        private System.Windows.Forms.Label _lblRxTimeout;
        private System.Windows.Forms.TextBox _txtRxTimeout;
        private System.Windows.Forms.Label _lblStxChar;
        private System.Windows.Forms.TextBox _txtStxChar;
        private System.Windows.Forms.Label _lblExpert;
        private System.Windows.Forms.RadioButton _radExpertOn;
        private System.Windows.Forms.RadioButton _radExpertOff;
        private System.Windows.Forms.Button _cmdOK;
        private System.Windows.Forms.Button _cmdCancel;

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
            this._lblProfile = new System.Windows.Forms.Label();
            this._cboProfiles = new System.Windows.Forms.ComboBox();
            this._lblFileRegex = new System.Windows.Forms.Label();
            this._txtFileRegex = new System.Windows.Forms.TextBox();
            this._lblBaudRate = new System.Windows.Forms.Label();
            this._txtBaudRate = new System.Windows.Forms.TextBox();
            this._lblStartCmd = new System.Windows.Forms.Label();
            this._txtStartCmd = new System.Windows.Forms.TextBox();
            this._lblRxTimeout = new System.Windows.Forms.Label();
            this._txtRxTimeout = new System.Windows.Forms.TextBox();
            this._lblStxChar = new System.Windows.Forms.Label();
            this._txtStxChar = new System.Windows.Forms.TextBox();
            this._lblExpert = new System.Windows.Forms.Label();
            this._radExpertOn = new System.Windows.Forms.RadioButton();
            this._radExpertOff = new System.Windows.Forms.RadioButton();
            this._cmdOK = new System.Windows.Forms.Button();
            this._cmdCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _lblProfile
            // 
            this._lblProfile.Location = new System.Drawing.Point(12, 14);
            this._lblProfile.Size = new System.Drawing.Size(140, 20);
            this._lblProfile.Text = "Profile:";
            this._lblProfile.Name = "_lblProfile";
            // 
            // _cboProfiles
            // 
            this._cboProfiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cboProfiles.Location = new System.Drawing.Point(158, 12);
            this._cboProfiles.Size = new System.Drawing.Size(230, 21);
            this._cboProfiles.TabIndex = 0;
            this._cboProfiles.Name = "_cboProfiles";
            // 
            // _lblFileRegex
            // 
            this._lblFileRegex.Location = new System.Drawing.Point(12, 44);
            this._lblFileRegex.Size = new System.Drawing.Size(140, 20);
            this._lblFileRegex.Text = "File pattern:";
            this._lblFileRegex.Name = "_lblFileRegex";
            // 
            // _txtFileRegex
            // 
            this._txtFileRegex.Location = new System.Drawing.Point(158, 42);
            this._txtFileRegex.Size = new System.Drawing.Size(230, 20);
            this._txtFileRegex.TabIndex = 1;
            this._txtFileRegex.Name = "_txtFileRegex";
            // 
            // _lblBaudRate
            // 
            this._lblBaudRate.Location = new System.Drawing.Point(12, 72);
            this._lblBaudRate.Size = new System.Drawing.Size(140, 20);
            this._lblBaudRate.Text = "Baud rate:";
            this._lblBaudRate.Name = "_lblBaudRate";
            // 
            // _txtBaudRate
            // 
            this._txtBaudRate.Location = new System.Drawing.Point(158, 70);
            this._txtBaudRate.Size = new System.Drawing.Size(230, 20);
            this._txtBaudRate.TabIndex = 2;
            this._txtBaudRate.Name = "_txtBaudRate";
            // 
            // _lblStartCmd
            // 
            this._lblStartCmd.Location = new System.Drawing.Point(12, 100);
            this._lblStartCmd.Size = new System.Drawing.Size(140, 20);
            this._lblStartCmd.Text = "Start command:";
            this._lblStartCmd.Name = "_lblStartCmd";
            // 
            // _txtStartCmd
            // 
            this._txtStartCmd.Location = new System.Drawing.Point(158, 98);
            this._txtStartCmd.Size = new System.Drawing.Size(230, 20);
            this._txtStartCmd.TabIndex = 3;
            this._txtStartCmd.Name = "_txtStartCmd";
            // 
            // _lblRxTimeout
            // 
            this._lblRxTimeout.Location = new System.Drawing.Point(12, 128);
            this._lblRxTimeout.Size = new System.Drawing.Size(140, 20);
            this._lblRxTimeout.Text = "Receive timeout (ms):";
            this._lblRxTimeout.Name = "_lblRxTimeout";
            // 
            // _txtRxTimeout
            // 
            this._txtRxTimeout.Location = new System.Drawing.Point(158, 126);
            this._txtRxTimeout.Size = new System.Drawing.Size(230, 20);
            this._txtRxTimeout.TabIndex = 4;
            this._txtRxTimeout.Name = "_txtRxTimeout";
            // 
            // _lblStxChar
            // 
            this._lblStxChar.Location = new System.Drawing.Point(12, 156);
            this._lblStxChar.Size = new System.Drawing.Size(140, 20);
            this._lblStxChar.Text = "STX character:";
            this._lblStxChar.Name = "_lblStxChar";
            // 
            // _txtStxChar
            // 
            this._txtStxChar.Location = new System.Drawing.Point(158, 154);
            this._txtStxChar.Size = new System.Drawing.Size(230, 20);
            this._txtStxChar.TabIndex = 5;
            this._txtStxChar.Name = "_txtStxChar";
            // 
            // _lblExpert
            // 
            this._lblExpert.Location = new System.Drawing.Point(12, 184);
            this._lblExpert.Size = new System.Drawing.Size(140, 20);
            this._lblExpert.Text = "Expert mode:";
            this._lblExpert.Name = "_lblExpert";
            // 
            // _radExpertOn
            // 
            this._radExpertOn.Location = new System.Drawing.Point(158, 182);
            this._radExpertOn.Size = new System.Drawing.Size(60, 20);
            this._radExpertOn.TabIndex = 6;
            this._radExpertOn.Text = "On";
            this._radExpertOn.Name = "_radExpertOn";
            // 
            // _radExpertOff
            // 
            this._radExpertOff.Checked = true;
            this._radExpertOff.Location = new System.Drawing.Point(224, 182);
            this._radExpertOff.Size = new System.Drawing.Size(60, 20);
            this._radExpertOff.TabIndex = 7;
            this._radExpertOff.Text = "Off";
            this._radExpertOff.Name = "_radExpertOff";
            // 
            // _cmdOK
            // 
            this._cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._cmdOK.Location = new System.Drawing.Point(202, 218);
            this._cmdOK.Size = new System.Drawing.Size(90, 26);
            this._cmdOK.TabIndex = 8;
            this._cmdOK.Text = "OK";
            this._cmdOK.Name = "_cmdOK";
            // 
            // _cmdCancel
            // 
            this._cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cmdCancel.Location = new System.Drawing.Point(298, 218);
            this._cmdCancel.Size = new System.Drawing.Size(90, 26);
            this._cmdCancel.TabIndex = 9;
            this._cmdCancel.Text = "Cancel";
            this._cmdCancel.Name = "_cmdCancel";
            // 
            // ProfilesForm
            // 
            this.AcceptButton = this._cmdOK;
            this.CancelButton = this._cmdCancel;
            this.ClientSize = new System.Drawing.Size(400, 256);
            this.Controls.Add(this._lblProfile);
            this.Controls.Add(this._cboProfiles);
            this.Controls.Add(this._lblFileRegex);
            this.Controls.Add(this._txtFileRegex);
            this.Controls.Add(this._lblBaudRate);
            this.Controls.Add(this._txtBaudRate);
            this.Controls.Add(this._lblStartCmd);
            this.Controls.Add(this._txtStartCmd);
            this.Controls.Add(this._lblRxTimeout);
            this.Controls.Add(this._txtRxTimeout);
            this.Controls.Add(this._lblStxChar);
            this.Controls.Add(this._txtStxChar);
            this.Controls.Add(this._lblExpert);
            this.Controls.Add(this._radExpertOn);
            this.Controls.Add(this._radExpertOff);
            this.Controls.Add(this._cmdOK);
            this.Controls.Add(this._cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProfilesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Profiles";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
