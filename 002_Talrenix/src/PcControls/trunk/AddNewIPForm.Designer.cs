namespace Talrenix.PcControls.trunk
{
    partial class AddNewIPForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.Button _btnOK;
        private System.Windows.Forms.TextBox _txtMacAddr;
        private System.Windows.Forms.Label _lblDevMacAddr;
        private System.Windows.Forms.Label _lblDevIPAddr;
        private System.Windows.Forms.ComboBox _cmbAdaptersIPs;
        private System.Windows.Forms.CheckBox _chkCfm2100;
        private System.Windows.Forms.Label _lblNetAdapter;
        private System.Windows.Forms.Label _lblAdapterName;
        private System.Windows.Forms.TextBox _txtDeviceIP;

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
            this._btnOK = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this._txtMacAddr = new System.Windows.Forms.TextBox();
            this._lblDevMacAddr = new System.Windows.Forms.Label();
            this._lblDevIPAddr = new System.Windows.Forms.Label();
            this._cmbAdaptersIPs = new System.Windows.Forms.ComboBox();
            this._chkCfm2100 = new System.Windows.Forms.CheckBox();
            this._lblNetAdapter = new System.Windows.Forms.Label();
            this._lblAdapterName = new System.Windows.Forms.Label();
            this._txtDeviceIP = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _btnOK
            // 
            this._btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnOK.Image = global::Talrenix.Libraries.Properties.Resources.tick;
            this._btnOK.Location = new System.Drawing.Point(240, 208);
            this._btnOK.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this._btnOK.Name = "_btnOK";
            this._btnOK.Size = new System.Drawing.Size(105, 39);
            this._btnOK.TabIndex = 8;
            this._btnOK.Text = "OK";
            this._btnOK.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._btnOK.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnOK.UseVisualStyleBackColor = true;
            this._btnOK.Click += new System.EventHandler(this._btnOK_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Font = new System.Drawing.Font("Trebuchet MS", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._btnCancel.Image = global::Talrenix.Libraries.Properties.Resources.cross;
            this._btnCancel.Location = new System.Drawing.Point(355, 208);
            this._btnCancel.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(105, 39);
            this._btnCancel.TabIndex = 9;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._btnCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // _txtMacAddr
            // 
            this._txtMacAddr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._txtMacAddr.Location = new System.Drawing.Point(302, 121);
            this._txtMacAddr.Name = "_txtMacAddr";
            this._txtMacAddr.Size = new System.Drawing.Size(158, 26);
            this._txtMacAddr.TabIndex = 6;
            // 
            // _lblDevMacAddr
            // 
            this._lblDevMacAddr.AutoSize = true;
            this._lblDevMacAddr.Location = new System.Drawing.Point(12, 124);
            this._lblDevMacAddr.Name = "_lblDevMacAddr";
            this._lblDevMacAddr.Size = new System.Drawing.Size(153, 22);
            this._lblDevMacAddr.TabIndex = 5;
            this._lblDevMacAddr.Text = "Device MAC Address";
            // 
            // _lblDevIPAddr
            // 
            this._lblDevIPAddr.AutoSize = true;
            this._lblDevIPAddr.Location = new System.Drawing.Point(12, 90);
            this._lblDevIPAddr.Name = "_lblDevIPAddr";
            this._lblDevIPAddr.Size = new System.Drawing.Size(136, 22);
            this._lblDevIPAddr.TabIndex = 3;
            this._lblDevIPAddr.Text = "Device IP Address";
            // 
            // _cmbAdaptersIPs
            // 
            this._cmbAdaptersIPs.FormattingEnabled = true;
            this._cmbAdaptersIPs.Location = new System.Drawing.Point(302, 34);
            this._cmbAdaptersIPs.Name = "_cmbAdaptersIPs";
            this._cmbAdaptersIPs.Size = new System.Drawing.Size(158, 30);
            this._cmbAdaptersIPs.TabIndex = 2;
            this._cmbAdaptersIPs.SelectedIndexChanged += new System.EventHandler(this._cmbAdaptersIPs_SelectedIndexChanged);
            // 
            // _chkCfm2100
            // 
            this._chkCfm2100.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._chkCfm2100.Location = new System.Drawing.Point(11, 153);
            this._chkCfm2100.Name = "_chkCfm2100";
            this._chkCfm2100.Size = new System.Drawing.Size(449, 28);
            this._chkCfm2100.TabIndex = 7;
            this._chkCfm2100.Text = "Device is CFM2100 or CFM2103 (v1)";
            this._chkCfm2100.UseVisualStyleBackColor = true;
            // 
            // _lblNetAdapter
            // 
            this._lblNetAdapter.AutoSize = true;
            this._lblNetAdapter.Location = new System.Drawing.Point(12, 9);
            this._lblNetAdapter.Name = "_lblNetAdapter";
            this._lblNetAdapter.Size = new System.Drawing.Size(131, 22);
            this._lblNetAdapter.TabIndex = 0;
            this._lblNetAdapter.Text = "Network Adapter";
            // 
            // _lblAdapterName
            // 
            this._lblAdapterName.ForeColor = System.Drawing.Color.SteelBlue;
            this._lblAdapterName.Location = new System.Drawing.Point(12, 37);
            this._lblAdapterName.Name = "_lblAdapterName";
            this._lblAdapterName.Size = new System.Drawing.Size(284, 22);
            this._lblAdapterName.TabIndex = 1;
            this._lblAdapterName.Text = "Network Adapter Name";
            this._lblAdapterName.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // _txtDeviceIP
            // 
            this._txtDeviceIP.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._txtDeviceIP.Location = new System.Drawing.Point(302, 86);
            this._txtDeviceIP.Name = "_txtDeviceIP";
            this._txtDeviceIP.Size = new System.Drawing.Size(158, 26);
            this._txtDeviceIP.TabIndex = 4;
            // 
            // AddNewIPForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 22F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(474, 264);
            this.Controls.Add(this._txtDeviceIP);
            this.Controls.Add(this._lblAdapterName);
            this.Controls.Add(this._lblNetAdapter);
            this.Controls.Add(this._chkCfm2100);
            this.Controls.Add(this._cmbAdaptersIPs);
            this.Controls.Add(this._lblDevIPAddr);
            this.Controls.Add(this._lblDevMacAddr);
            this.Controls.Add(this._txtMacAddr);
            this.Controls.Add(this._btnOK);
            this.Controls.Add(this._btnCancel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddNewIPForm";
            this.Text = "Add New IP";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
