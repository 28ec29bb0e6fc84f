using System;
using System.Windows.Forms;

namespace Talrenix.Autogen
{
    /// <summary>
    /// The main window. FormController takes its controls by field name and does the work.
    /// </summary>
    public partial class MainForm : Form
    {
        FormController _controller;

        public MainForm()
        {
            InitializeComponent();

            _controller = new FormController(this, OnStatus);
            _controller.HistoryUpdate += OnHistoryUpdate;
            _controller.HistoryFocus += (sender, e) => _txtHistory.Focus();
            _controller.BypassValidation += (sender, bypass) => _controller.IsTargValidationBypassed = bypass;
            Disposed += (sender, e) => _controller.Dispose();
        }

        public FormController Controller
        {
            get { return _controller; }
        }

        void OnSettings(object sender, EventArgs e)
        {
            using (var settings = new SettingsForm())
            {
                settings.Controller.AddressEnabled = _txtAddress.Visible;
                if (settings.ShowDialog(this) == DialogResult.OK)
                    _txtAddress.Visible = settings.Controller.AddressEnabled;
            }
        }

        void OnProfiles(object sender, EventArgs e)
        {
            using (var profiles = new ProfilesForm(_controller.CurrentConfig))
            {
                profiles.ShowDialog(this);
            }
        }

        void OnStatus(string status)
        {
            _lblStatus.Text = status;
        }

        void OnHistoryUpdate(object sender, HistoryEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<HistoryEventArgs>(OnHistoryUpdate), sender, e);
                return;
            }

            _txtHistory.SelectionStart = _txtHistory.TextLength;
            _txtHistory.SelectionColor = e.TextColor;
            _txtHistory.AppendText(e.HistoryEvent);
            _txtHistory.ScrollToCaret();
        }
    }
}
