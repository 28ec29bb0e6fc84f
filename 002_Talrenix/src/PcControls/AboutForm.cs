using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Talrenix.PcControls
{
    public class AboutForm : Form
    {
        #region Construction

        public AboutForm(string appName, string firmware, bool isInteropEnabled = false,  bool isInterop2Enabled = false)
        {
            InitializeComponent();
            UpdateControls(appName, firmware, isInteropEnabled, isInterop2Enabled);
        }

        private void UpdateControls(string appName, string firmware, bool isInteropEnabled, bool isInterop2Enabled)
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            string theVersion = version.ToString();
            if (string.Equals(theVersion.Substring(4), "0.0"))
                theVersion = theVersion.Substring(0, 3);
            // A major version above 1 is appended to the title, so version 3.1 of "Tool" shows
            // "Tool 3". Version 1 shows the bare name.
            if(version.Major > 1)
            {
                appName += " "+version.Major;
            }

            this._lblTitle.Text = appName;
            this._lblVersion.Text = "Version " + theVersion;
            this._lblCopyright.Text = "© " + DateTime.Now.Year + " Copyright TALRENIX, Inc.  All rights reserved.";
            // With no firmware string the label is hidden instead of keeping its designer
            // placeholder.
            if (string.IsNullOrEmpty(firmware))
            {
                this._lblFirmware.Visible = false;
            } else
            {
                this._lblFirmware.Text = "Firmware: " + firmware;
            }
            // One link spanning the whole label text means a click anywhere on it raises
            // LinkClicked.
            this._lblWebsite.Links.Add(0, this._lblWebsite.Text.Length, "www.devicevendor.example");

            // Cleared first so that the designer placeholder does not remain when both flags are
            // false. The second flag appends to the first, giving "Interop Enabled; Interop2
            // Enabled" when both are set.
            _lblInterop.Text = string.Empty;

            if (isInteropEnabled)
                _lblInterop.Text = "Interop Enabled; ";

            if (isInterop2Enabled)
                _lblInterop.Text += "Interop2 Enabled";

        }
        #endregion

        #region Private Methods

        private void OnEmailClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("mailto:support@devicevendor.example");
        }

        private void OnWebsiteClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("www.devicevendor.example");
        }
        #endregion

        #region Protected

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this._lblFirmware = new System.Windows.Forms.Label();
            this._lblCopyright = new System.Windows.Forms.Label();
            this._lblTitle = new System.Windows.Forms.Label();
            this._lblFax = new System.Windows.Forms.Label();
            this._lblPhone = new System.Windows.Forms.Label();
            this._lblCity = new System.Windows.Forms.Label();
            this._lblAddress = new System.Windows.Forms.Label();
            this._lblEmail = new System.Windows.Forms.LinkLabel();
            this._lblWebsite = new System.Windows.Forms.LinkLabel();
            this._btnClose = new System.Windows.Forms.Button();
            this._picture = new System.Windows.Forms.PictureBox();
            this._lblVersion = new System.Windows.Forms.Label();
            this._lblInterop = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._picture)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblFirmware
            // 
            this._lblFirmware.AutoSize = true;
            this._lblFirmware.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblFirmware.Location = new System.Drawing.Point(207, 74);
            this._lblFirmware.Name = "_lblFirmware";
            this._lblFirmware.Size = new System.Drawing.Size(53, 16);
            this._lblFirmware.TabIndex = 7;
            this._lblFirmware.Text = "firmware";
            // 
            // _lblCopyright
            // 
            this._lblCopyright.AutoSize = true;
            this._lblCopyright.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblCopyright.Location = new System.Drawing.Point(207, 58);
            this._lblCopyright.Name = "_lblCopyright";
            this._lblCopyright.Size = new System.Drawing.Size(57, 16);
            this._lblCopyright.TabIndex = 8;
            this._lblCopyright.Text = "copyright";
            // 
            // _lblTitle
            // 
            this._lblTitle.AutoSize = true;
            this._lblTitle.Font = new System.Drawing.Font("Trebuchet MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitle.Location = new System.Drawing.Point(207, 16);
            this._lblTitle.Name = "_lblTitle";
            this._lblTitle.Size = new System.Drawing.Size(40, 22);
            this._lblTitle.TabIndex = 9;
            this._lblTitle.Text = "title";
            // 
            // _lblFax
            // 
            this._lblFax.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lblFax.AutoSize = true;
            this._lblFax.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblFax.Location = new System.Drawing.Point(12, 172);
            this._lblFax.Name = "_lblFax";
            this._lblFax.Size = new System.Drawing.Size(127, 18);
            this._lblFax.TabIndex = 3;
            this._lblFax.Text = "Fax: (555) 555-0101";
            // 
            // _lblPhone
            // 
            this._lblPhone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lblPhone.AutoSize = true;
            this._lblPhone.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblPhone.Location = new System.Drawing.Point(12, 154);
            this._lblPhone.Name = "_lblPhone";
            this._lblPhone.Size = new System.Drawing.Size(141, 18);
            this._lblPhone.TabIndex = 4;
            this._lblPhone.Text = "Phone: (555) 555-0100";
            // 
            // _lblCity
            // 
            this._lblCity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lblCity.AutoSize = true;
            this._lblCity.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblCity.Location = new System.Drawing.Point(12, 136);
            this._lblCity.Name = "_lblCity";
            this._lblCity.Size = new System.Drawing.Size(128, 18);
            this._lblCity.TabIndex = 5;
            this._lblCity.Text = "Anytown, ST, Country";
            // 
            // _lblAddress
            // 
            this._lblAddress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lblAddress.AutoSize = true;
            this._lblAddress.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblAddress.Location = new System.Drawing.Point(12, 118);
            this._lblAddress.Name = "_lblAddress";
            this._lblAddress.Size = new System.Drawing.Size(108, 18);
            this._lblAddress.TabIndex = 6;
            this._lblAddress.Text = "100 Example Street";
            // 
            // _lblEmail
            // 
            this._lblEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lblEmail.AutoSize = true;
            this._lblEmail.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblEmail.Location = new System.Drawing.Point(12, 190);
            this._lblEmail.Name = "_lblEmail";
            this._lblEmail.Size = new System.Drawing.Size(203, 18);
            this._lblEmail.TabIndex = 2;
            this._lblEmail.TabStop = true;
            this._lblEmail.Text = "Email: support@devicevendor.example";
            this._lblEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnEmailClicked);
            // 
            // _lblWebsite
            // 
            this._lblWebsite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lblWebsite.AutoSize = true;
            this._lblWebsite.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblWebsite.Location = new System.Drawing.Point(12, 208);
            this._lblWebsite.Name = "_lblWebsite";
            this._lblWebsite.Size = new System.Drawing.Size(219, 18);
            this._lblWebsite.TabIndex = 1;
            this._lblWebsite.TabStop = true;
            this._lblWebsite.Text = "Website: www.devicevendor.example";
            this._lblWebsite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnWebsiteClicked);
            // 
            // _btnClose
            // 
            this._btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnClose.AutoSize = true;
            this._btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnClose.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._btnClose.Image = ((System.Drawing.Image)(resources.GetObject("_btnClose.Image")));
            this._btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnClose.Location = new System.Drawing.Point(408, 198);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(75, 28);
            this._btnClose.TabIndex = 0;
            this._btnClose.Text = "Close";
            this._btnClose.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._btnClose.UseVisualStyleBackColor = true;
            // 
            // _picture
            // 
            this._picture.BackColor = System.Drawing.Color.Transparent;
            this._picture.Image = ((System.Drawing.Image)(resources.GetObject("_picture.Image")));
            this._picture.Location = new System.Drawing.Point(2, 12);
            this._picture.Name = "_picture";
            this._picture.Size = new System.Drawing.Size(199, 94);
            this._picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this._picture.TabIndex = 0;
            this._picture.TabStop = false;
            // 
            // _lblVersion
            // 
            this._lblVersion.AutoSize = true;
            this._lblVersion.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblVersion.Location = new System.Drawing.Point(207, 42);
            this._lblVersion.Name = "_lblVersion";
            this._lblVersion.Size = new System.Drawing.Size(93, 16);
            this._lblVersion.TabIndex = 10;
            this._lblVersion.Text = "software version";
            // 
            // _lblInterop
            // 
            this._lblInterop.AutoSize = true;
            this._lblInterop.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblInterop.Location = new System.Drawing.Point(207, 90);
            this._lblInterop.Name = "_lblInterop";
            this._lblInterop.Size = new System.Drawing.Size(45, 16);
            this._lblInterop.TabIndex = 11;
            this._lblInterop.Text = "interop";
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this._btnClose;
            this.ClientSize = new System.Drawing.Size(495, 235);
            this.Controls.Add(this._lblInterop);
            this.Controls.Add(this._lblVersion);
            this.Controls.Add(this._btnClose);
            this.Controls.Add(this._lblWebsite);
            this.Controls.Add(this._lblEmail);
            this.Controls.Add(this._lblFirmware);
            this.Controls.Add(this._lblCopyright);
            this.Controls.Add(this._lblTitle);
            this.Controls.Add(this._lblFax);
            this.Controls.Add(this._lblPhone);
            this.Controls.Add(this._lblCity);
            this.Controls.Add(this._lblAddress);
            this.Controls.Add(this._picture);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "AboutForm";
            this.Text = "About TALRENIX";
            ((System.ComponentModel.ISupportInitialize)(this._picture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private IContainer components;
        private PictureBox _picture;
        private Label _lblFirmware;
        private Label _lblCopyright;
        private Label _lblTitle;
        private Label _lblFax;
        private Label _lblPhone;
        private Label _lblCity;
        private Label _lblAddress;
        private LinkLabel _lblEmail;
        private LinkLabel _lblWebsite;
        private Button _btnClose;
        private Label _lblVersion;
        private Label _lblInterop;
    }
}
