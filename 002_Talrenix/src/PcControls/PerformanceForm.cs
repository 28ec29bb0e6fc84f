/*
 * Lists performance counters from every category, filtered by optional category and counter name
 * substrings, and shows each counter's raw value in a details list. The constructor builds one
 * list item per counter and keeps the PerformanceCounter in the item's Tag. OnRefresh reads every
 * tagged counter into the Value column, whether called by the constructor, the Refresh button or
 * the timer. The Auto Refresh check box starts the timer and, through a data binding, enables the
 * interval box, whose millisecond value sets the timer period. Dispose releases the counters held
 * by the items.
 */
#region

using System;
using System.Diagnostics;
using System.Windows.Forms;

#endregion

namespace Talrenix.PcControls
{
    public class PerformanceForm : Form
    {
        #region Fields/Properties

        private System.ComponentModel.IContainer components;
        private Timer _timer;
        private ListView _listview;
        private Button _btnRefresh;

        private CheckBox _chkAutoRefresh;

        private NumericUpDown _numInterval;

        private Button _btnGarbage;

        #endregion

        #region Initialization

        public PerformanceForm() : this(null, null)
        {
        }

        /// <summary>
        /// A null or empty search string means no filter; otherwise the filter is a case-sensitive
        /// substring test, so "Processor" also matches "Processor Information".
        /// </summary>
        public PerformanceForm(string categorySearch, string counterSearch)
        {
            InitializeComponent();
            // Binding after InitializeComponent, once both controls exist, keeps the interval box
            // enabled only while Auto Refresh is checked.
            _numInterval.DataBindings.Add("Enabled", _chkAutoRefresh, "Checked");

            // Multi-instance categories are listed per instance; one with no instance has no counter
            // to read and is skipped. Mono reports every category's type as Unknown.
            foreach (var cat in PerformanceCounterCategory.GetCategories())
            {
                if (cat.CategoryType != PerformanceCounterCategoryType.MultiInstance || cat.GetInstanceNames().Length > 0)
                {
                    PerformanceCounter[] counters;
                    var instances = cat.GetInstanceNames();

                    // Counters are gathered once per instance, so a category with 4 instances and
                    // 3 counters yields 12 rows with repeated counter names.
                    if (instances.Length == 0)
                    {
                        counters = cat.GetCounters();
                    }
                    else
                    {
                        var list = new System.Collections.Generic.List<PerformanceCounter>();

                        foreach (var inst in instances)
                        {
                            list.AddRange(cat.GetCounters(inst));
                        }

                        counters = list.ToArray();
                    }

                    var matches = string.IsNullOrEmpty(categorySearch) || cat.CategoryName.Contains(categorySearch);

                    if (matches)
                    {
                        foreach (var ctr in counters)
                        {
                            var mc = string.IsNullOrEmpty(counterSearch) || ctr.CounterName.Contains(counterSearch);

                            if (mc)
                            {
                                var item = new ListViewItem(ctr.CategoryName);
                                item.SubItems.Add(ctr.CounterName);
                                // Placeholder for the Value column that OnRefresh overwrites at
                                // index 2.
                                item.SubItems.Add("");
                                // The Tag keeps the counter reachable for OnRefresh and Dispose.
                                item.Tag = ctr;

                                _listview.Items.Add(item);
                            }
                        }
                    }
                }
            }

            // Fills the Value column once so the list does not open with blank values.
            OnRefresh(null, null);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Writes each counter's RawValue, the uncalculated sample, and batches the updates between
        /// BeginUpdate and EndUpdate so the list redraws once.
        /// </summary>
        private void OnRefresh(object sender, EventArgs e)
        {
            _listview.BeginUpdate();

            foreach (ListViewItem item in _listview.Items)
            {
                var ctr = (PerformanceCounter) (item.Tag);
                item.SubItems[2].Text = ctr.RawValue.ToString();
            }

            _listview.EndUpdate();
        }

        private void OnIntervalChanged(object sender, EventArgs e)
        {
            // The designer limits the value to 1000–60000 ms, so the cast to int cannot overflow.
            _timer.Interval = (int) _numInterval.Value;
        }

        private void OnAutoRefreshChanged(object sender, EventArgs e)
        {
            _timer.Enabled = _chkAutoRefresh.Checked;
        }

        private void OnGarbageCollect(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to force a garbage collection?", "Garbage Collect?", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // WaitForPendingFinalizers blocks until the finalizers queued by this collection
                // have run.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        #endregion

        #region Base Class Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // The items own their counters, so each one is disposed with the form.
            if (disposing)
                foreach (ListViewItem item in _listview.Items)
                    ((PerformanceCounter) item.Tag).Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this._timer = new System.Windows.Forms.Timer(this.components);
            this._listview = new System.Windows.Forms.ListView();
            this._btnRefresh = new System.Windows.Forms.Button();
            this._chkAutoRefresh = new System.Windows.Forms.CheckBox();
            this._numInterval = new System.Windows.Forms.NumericUpDown();
            this._btnGarbage = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this._numInterval)).BeginInit();
            this.SuspendLayout();
            this.columnHeader1.Text = "Category";
            this.columnHeader1.Width = 200;
            this.columnHeader2.Text = "Counter";
            this.columnHeader2.Width = 200;
            this.columnHeader3.Text = "Value";
            this._timer.Interval = 10000;
            this._timer.Tick += new System.EventHandler(this.OnRefresh);
            this._listview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._listview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this._listview.Location = new System.Drawing.Point(12, 12);
            this._listview.Name = "_listview";
            this._listview.Size = new System.Drawing.Size(542, 421);
            this._listview.TabIndex = 0;
            this._listview.UseCompatibleStateImageBehavior = false;
            this._listview.View = System.Windows.Forms.View.Details;
            this._btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._btnRefresh.Location = new System.Drawing.Point(186, 439);
            this._btnRefresh.Name = "_btnRefresh";
            this._btnRefresh.Size = new System.Drawing.Size(75, 23);
            this._btnRefresh.TabIndex = 1;
            this._btnRefresh.Text = "Refresh";
            this._btnRefresh.UseVisualStyleBackColor = true;
            this._btnRefresh.Click += new System.EventHandler(this.OnRefresh);
            this._chkAutoRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._chkAutoRefresh.AutoSize = true;
            this._chkAutoRefresh.Location = new System.Drawing.Point(12, 443);
            this._chkAutoRefresh.Name = "_chkAutoRefresh";
            this._chkAutoRefresh.Size = new System.Drawing.Size(88, 17);
            this._chkAutoRefresh.TabIndex = 2;
            this._chkAutoRefresh.Text = "Auto Refresh";
            this._chkAutoRefresh.UseVisualStyleBackColor = true;
            this._chkAutoRefresh.CheckedChanged += new System.EventHandler(this.OnAutoRefreshChanged);
            this._numInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._numInterval.Location = new System.Drawing.Point(115, 442);
            this._numInterval.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this._numInterval.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this._numInterval.Name = "_numInterval";
            this._numInterval.Size = new System.Drawing.Size(65, 20);
            this._numInterval.TabIndex = 3;
            this._numInterval.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._numInterval.ValueChanged += new System.EventHandler(this.OnIntervalChanged);
            this._btnGarbage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnGarbage.Location = new System.Drawing.Point(439, 439);
            this._btnGarbage.Name = "_btnGarbage";
            this._btnGarbage.Size = new System.Drawing.Size(115, 23);
            this._btnGarbage.TabIndex = 4;
            this._btnGarbage.Text = "Garbage Collect";
            this._btnGarbage.UseVisualStyleBackColor = true;
            this._btnGarbage.Click += new System.EventHandler(this.OnGarbageCollect);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(566, 469);
            this.Controls.Add(this._btnGarbage);
            this.Controls.Add(this._numInterval);
            this.Controls.Add(this._chkAutoRefresh);
            this.Controls.Add(this._btnRefresh);
            this.Controls.Add(this._listview);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "PerformanceForm";
            this.Text = "PerformanceForm";
            ((System.ComponentModel.ISupportInitialize)(this._numInterval)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;

        #endregion
    }
}
