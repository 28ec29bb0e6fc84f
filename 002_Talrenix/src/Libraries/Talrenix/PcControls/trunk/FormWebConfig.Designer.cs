namespace Talrenix.Libraries.Talrenix.PcControls.trunk {
    partial class FormWebConfig {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser _webBrowser;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton _tbExit;
        private System.Windows.Forms.ToolStripButton _tbBack;
        private System.Windows.Forms.ToolStripButton _tbForward;
        private System.Windows.Forms.ToolStripButton _tbStop;
        private System.Windows.Forms.ToolStripButton _tbRefresh;
        private System.Windows.Forms.ToolStripButton _tbGo;
        private System.Windows.Forms.ToolStripButton _tbPrintPrev;
        private System.Windows.Forms.ToolStripTextBox _tbUrl;
        private System.Windows.Forms.StatusStrip _stripStatus;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormWebConfig));
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this._tbExit = new System.Windows.Forms.ToolStripButton();
            this._tbRefresh = new System.Windows.Forms.ToolStripButton();
            this._tbBack = new System.Windows.Forms.ToolStripButton();
            this._tbForward = new System.Windows.Forms.ToolStripButton();
            this._tbUrl = new System.Windows.Forms.ToolStripTextBox();
            this._tbGo = new System.Windows.Forms.ToolStripButton();
            this._tbStop = new System.Windows.Forms.ToolStripButton();
            this._tbPrintPrev = new System.Windows.Forms.ToolStripButton();
            this._webBrowser = new System.Windows.Forms.WebBrowser();
            this._stripStatus = new System.Windows.Forms.StatusStrip();
            this.toolStrip3.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip3
            // 
            this.toolStrip3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStrip3.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tbExit,
            this._tbRefresh,
            this._tbBack,
            this._tbForward,
            this._tbUrl,
            this._tbGo,
            this._tbStop,
            this._tbPrintPrev});
            this.toolStrip3.Location = new System.Drawing.Point(0, 0);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolStrip3.Size = new System.Drawing.Size(993, 29);
            this.toolStrip3.TabIndex = 0;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // _tbExit
            // 
            this._tbExit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tbExit.Image = ((System.Drawing.Image)(resources.GetObject("_tbExit.Image")));
            this._tbExit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._tbExit.Name = "_tbExit";
            this._tbExit.Size = new System.Drawing.Size(23, 26);
            this._tbExit.Text = "Exit";
            this._tbExit.Click += new System.EventHandler(this.OnExit);
            // 
            // _tbRefresh
            // 
            this._tbRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tbRefresh.Image = ((System.Drawing.Image)(resources.GetObject("_tbRefresh.Image")));
            this._tbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._tbRefresh.Name = "_tbRefresh";
            this._tbRefresh.Size = new System.Drawing.Size(23, 26);
            this._tbRefresh.Text = "Refresh";
            this._tbRefresh.Click += new System.EventHandler(this.OnRefresh);
            // 
            // _tbBack
            // 
            this._tbBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tbBack.Image = ((System.Drawing.Image)(resources.GetObject("_tbBack.Image")));
            this._tbBack.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._tbBack.Name = "_tbBack";
            this._tbBack.Size = new System.Drawing.Size(23, 26);
            this._tbBack.Text = "Back";
            this._tbBack.Click += new System.EventHandler(this.OnGoBack);
            // 
            // _tbForward
            // 
            this._tbForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tbForward.Image = ((System.Drawing.Image)(resources.GetObject("_tbForward.Image")));
            this._tbForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._tbForward.Name = "_tbForward";
            this._tbForward.Size = new System.Drawing.Size(23, 26);
            this._tbForward.Text = "Fwrd";
            this._tbForward.Click += new System.EventHandler(this.OnGoForward);
            // 
            // _tbUrl
            // 
            this._tbUrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._tbUrl.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbUrl.Name = "_tbUrl";
            this._tbUrl.Size = new System.Drawing.Size(449, 29);
            this._tbUrl.Text = "http://";
            this._tbUrl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnNavigate);
            this._tbUrl.DoubleClick += new System.EventHandler(this.SelectAllText);
            // 
            // _tbGo
            // 
            this._tbGo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tbGo.Image = ((System.Drawing.Image)(resources.GetObject("_tbGo.Image")));
            this._tbGo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._tbGo.Name = "_tbGo";
            this._tbGo.Size = new System.Drawing.Size(23, 26);
            this._tbGo.Text = "GO";
            this._tbGo.Click += new System.EventHandler(this.OnGo);
            // 
            // _tbStop
            // 
            this._tbStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tbStop.Image = ((System.Drawing.Image)(resources.GetObject("_tbStop.Image")));
            this._tbStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._tbStop.Name = "_tbStop";
            this._tbStop.Size = new System.Drawing.Size(23, 26);
            this._tbStop.Text = "Stop";
            this._tbStop.Click += new System.EventHandler(this.OnStop);
            // 
            // _tbPrintPrev
            // 
            this._tbPrintPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tbPrintPrev.Image = ((System.Drawing.Image)(resources.GetObject("_tbPrintPrev.Image")));
            this._tbPrintPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._tbPrintPrev.Name = "_tbPrintPrev";
            this._tbPrintPrev.Size = new System.Drawing.Size(23, 26);
            this._tbPrintPrev.Text = "Print Preview...";
            this._tbPrintPrev.Click += new System.EventHandler(this.OnPrintPreview);
            // 
            // _webBrowser
            // 
            this._webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this._webBrowser.Location = new System.Drawing.Point(0, 29);
            this._webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this._webBrowser.Name = "_webBrowser";
            this._webBrowser.Size = new System.Drawing.Size(993, 643);
            this._webBrowser.TabIndex = 1;
            // 
            // _stripStatus
            // 
            this._stripStatus.Location = new System.Drawing.Point(0, 672);
            this._stripStatus.Name = "_stripStatus";
            this._stripStatus.Size = new System.Drawing.Size(993, 22);
            this._stripStatus.TabIndex = 2;
            this._stripStatus.Text = "statusStrip1";
            // 
            // FormWebConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(993, 694);
            this.Controls.Add(this._webBrowser);
            this.Controls.Add(this._stripStatus);
            this.Controls.Add(this.toolStrip3);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MinimizeBox = false;
            this.Name = "FormWebConfig";
            this.Text = "Web Configuration Utility";
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
