namespace Talrenix.Autogen
{
    partial class SettingsForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label _lblReceiveTimeout;
        private System.Windows.Forms.NumericUpDown _numericReceiveTimeout;
        private System.Windows.Forms.Label _lblSendTimeout;
        private System.Windows.Forms.NumericUpDown _numericSendTimeout;
        private System.Windows.Forms.Label _lblPause;
        private System.Windows.Forms.NumericUpDown _numericPause;
        private System.Windows.Forms.Label _lblUgPause;
        private System.Windows.Forms.NumericUpDown _numericUgPause;
        private System.Windows.Forms.Label _lblErrorRetry;
        private System.Windows.Forms.NumericUpDown _numericErrorRetry;
        private System.Windows.Forms.CheckBox _chkAutoPower;
        private System.Windows.Forms.CheckBox _chkExpertMode;
        private System.Windows.Forms.CheckBox _chkErrors;
        private System.Windows.Forms.CheckBox _chkAddressEnable;
        private System.Windows.Forms.Button _btnDefaults;
        private System.Windows.Forms.Button _btnOK;
        private System.Windows.Forms.Button _btnCancel;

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
            this._lblReceiveTimeout = new System.Windows.Forms.Label();
            this._numericReceiveTimeout = new System.Windows.Forms.NumericUpDown();
            this._lblSendTimeout = new System.Windows.Forms.Label();
            this._numericSendTimeout = new System.Windows.Forms.NumericUpDown();
            this._lblPause = new System.Windows.Forms.Label();
            this._numericPause = new System.Windows.Forms.NumericUpDown();
            this._lblUgPause = new System.Windows.Forms.Label();
            this._numericUgPause = new System.Windows.Forms.NumericUpDown();
            this._lblErrorRetry = new System.Windows.Forms.Label();
            this._numericErrorRetry = new System.Windows.Forms.NumericUpDown();
            this._chkAutoPower = new System.Windows.Forms.CheckBox();
            this._chkExpertMode = new System.Windows.Forms.CheckBox();
            this._chkErrors = new System.Windows.Forms.CheckBox();
            this._chkAddressEnable = new System.Windows.Forms.CheckBox();
            this._btnDefaults = new System.Windows.Forms.Button();
            this._btnOK = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this._numericReceiveTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericSendTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericPause)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUgPause)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericErrorRetry)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblReceiveTimeout
            // 
            this._lblReceiveTimeout.Location = new System.Drawing.Point(12, 14);
            this._lblReceiveTimeout.Size = new System.Drawing.Size(190, 20);
            this._lblReceiveTimeout.Text = "Receive timeout (ms):";
            this._lblReceiveTimeout.Name = "_lblReceiveTimeout";
            // 
            // _numericReceiveTimeout
            // 
            this._numericReceiveTimeout.Increment = new decimal(new int[] {100, 0, 0, 0});
            this._numericReceiveTimeout.Location = new System.Drawing.Point(208, 12);
            this._numericReceiveTimeout.Maximum = new decimal(new int[] {60000, 0, 0, 0});
            this._numericReceiveTimeout.Size = new System.Drawing.Size(90, 20);
            this._numericReceiveTimeout.TabIndex = 0;
            this._numericReceiveTimeout.Name = "_numericReceiveTimeout";
            // 
            // _lblSendTimeout
            // 
            this._lblSendTimeout.Location = new System.Drawing.Point(12, 42);
            this._lblSendTimeout.Size = new System.Drawing.Size(190, 20);
            this._lblSendTimeout.Text = "Send timeout (ms):";
            this._lblSendTimeout.Name = "_lblSendTimeout";
            // 
            // _numericSendTimeout
            // 
            this._numericSendTimeout.Increment = new decimal(new int[] {100, 0, 0, 0});
            this._numericSendTimeout.Location = new System.Drawing.Point(208, 40);
            this._numericSendTimeout.Maximum = new decimal(new int[] {60000, 0, 0, 0});
            this._numericSendTimeout.Size = new System.Drawing.Size(90, 20);
            this._numericSendTimeout.TabIndex = 1;
            this._numericSendTimeout.Name = "_numericSendTimeout";
            // 
            // _lblPause
            // 
            this._lblPause.Location = new System.Drawing.Point(12, 70);
            this._lblPause.Size = new System.Drawing.Size(190, 20);
            this._lblPause.Text = "Pause between records (ms):";
            this._lblPause.Name = "_lblPause";
            // 
            // _numericPause
            // 
            this._numericPause.Increment = new decimal(new int[] {10, 0, 0, 0});
            this._numericPause.Location = new System.Drawing.Point(208, 68);
            this._numericPause.Maximum = new decimal(new int[] {10000, 0, 0, 0});
            this._numericPause.Size = new System.Drawing.Size(90, 20);
            this._numericPause.TabIndex = 2;
            this._numericPause.Name = "_numericPause";
            // 
            // _lblUgPause
            // 
            this._lblUgPause.Location = new System.Drawing.Point(12, 98);
            this._lblUgPause.Size = new System.Drawing.Size(190, 20);
            this._lblUgPause.Text = "Wait after start command (ms):";
            this._lblUgPause.Name = "_lblUgPause";
            // 
            // _numericUgPause
            // 
            this._numericUgPause.Increment = new decimal(new int[] {10, 0, 0, 0});
            this._numericUgPause.Location = new System.Drawing.Point(208, 96);
            this._numericUgPause.Maximum = new decimal(new int[] {10000, 0, 0, 0});
            this._numericUgPause.Size = new System.Drawing.Size(90, 20);
            this._numericUgPause.TabIndex = 3;
            this._numericUgPause.Name = "_numericUgPause";
            // 
            // _lblErrorRetry
            // 
            this._lblErrorRetry.Location = new System.Drawing.Point(12, 126);
            this._lblErrorRetry.Size = new System.Drawing.Size(190, 20);
            this._lblErrorRetry.Text = "Error retry:";
            this._lblErrorRetry.Name = "_lblErrorRetry";
            // 
            // _numericErrorRetry
            // 
            this._numericErrorRetry.Increment = new decimal(new int[] {1, 0, 0, 0});
            this._numericErrorRetry.Location = new System.Drawing.Point(208, 124);
            this._numericErrorRetry.Maximum = new decimal(new int[] {100, 0, 0, 0});
            this._numericErrorRetry.Size = new System.Drawing.Size(90, 20);
            this._numericErrorRetry.TabIndex = 4;
            this._numericErrorRetry.Name = "_numericErrorRetry";
            // 
            // _chkAutoPower
            // 
            this._chkAutoPower.Location = new System.Drawing.Point(12, 152);
            this._chkAutoPower.Size = new System.Drawing.Size(286, 20);
            this._chkAutoPower.TabIndex = 5;
            this._chkAutoPower.Text = "Detect device power";
            this._chkAutoPower.Name = "_chkAutoPower";
            // 
            // _chkExpertMode
            // 
            this._chkExpertMode.Location = new System.Drawing.Point(12, 176);
            this._chkExpertMode.Size = new System.Drawing.Size(286, 20);
            this._chkExpertMode.TabIndex = 6;
            this._chkExpertMode.Text = "Expert mode";
            this._chkExpertMode.Name = "_chkExpertMode";
            // 
            // _chkErrors
            // 
            this._chkErrors.Location = new System.Drawing.Point(12, 200);
            this._chkErrors.Size = new System.Drawing.Size(286, 20);
            this._chkErrors.TabIndex = 7;
            this._chkErrors.Text = "Error summary";
            this._chkErrors.Name = "_chkErrors";
            // 
            // _chkAddressEnable
            // 
            this._chkAddressEnable.Location = new System.Drawing.Point(12, 224);
            this._chkAddressEnable.Size = new System.Drawing.Size(286, 20);
            this._chkAddressEnable.TabIndex = 8;
            this._chkAddressEnable.Text = "Device address";
            this._chkAddressEnable.Name = "_chkAddressEnable";
            // 
            // _btnDefaults
            // 
            this._btnDefaults.Location = new System.Drawing.Point(12, 256);
            this._btnDefaults.Size = new System.Drawing.Size(90, 26);
            this._btnDefaults.TabIndex = 9;
            this._btnDefaults.Text = "Defaults";
            this._btnDefaults.Name = "_btnDefaults";
            // 
            // _btnOK
            // 
            this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOK.Location = new System.Drawing.Point(112, 256);
            this._btnOK.Size = new System.Drawing.Size(90, 26);
            this._btnOK.TabIndex = 10;
            this._btnOK.Text = "OK";
            this._btnOK.Name = "_btnOK";
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(208, 256);
            this._btnCancel.Size = new System.Drawing.Size(90, 26);
            this._btnCancel.TabIndex = 11;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.Name = "_btnCancel";
            // 
            // SettingsForm
            // 
            this.AcceptButton = this._btnOK;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(310, 294);
            this.Controls.Add(this._lblReceiveTimeout);
            this.Controls.Add(this._numericReceiveTimeout);
            this.Controls.Add(this._lblSendTimeout);
            this.Controls.Add(this._numericSendTimeout);
            this.Controls.Add(this._lblPause);
            this.Controls.Add(this._numericPause);
            this.Controls.Add(this._lblUgPause);
            this.Controls.Add(this._numericUgPause);
            this.Controls.Add(this._lblErrorRetry);
            this.Controls.Add(this._numericErrorRetry);
            this.Controls.Add(this._chkAutoPower);
            this.Controls.Add(this._chkExpertMode);
            this.Controls.Add(this._chkErrors);
            this.Controls.Add(this._chkAddressEnable);
            this.Controls.Add(this._btnDefaults);
            this.Controls.Add(this._btnOK);
            this.Controls.Add(this._btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            ((System.ComponentModel.ISupportInitialize)(this._numericReceiveTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericSendTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericPause)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUgPause)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericErrorRetry)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
