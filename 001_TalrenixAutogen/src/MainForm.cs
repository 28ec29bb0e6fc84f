using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Talrenix.Communications;

namespace Talrenix.Autogen
{
    /// <summary>
    /// The main window. FormController takes its controls by field name and does the work.
    /// </summary>
    public partial class MainForm : Form
    {
        FormController _controller;

        /// <summary>
        /// Takes the command line: a firmware file to open, a connection (-serial PORT BAUD,
        /// -usb SERIAL BAUD or -ip ADDRESS PORT) and -unattended, which programs the device once
        /// the window is shown and closes the program when it finishes.
        /// </summary>
        public MainForm(params string[] args)
        {
            InitializeComponent();

            _controller = new FormController(this, OnStatus);
            _controller.HistoryUpdate += OnHistoryUpdate;
            _controller.HistoryFocus += (sender, e) => _txtHistory.Focus();
            _controller.BypassValidation += (sender, bypass) => _controller.IsTargValidationBypassed = bypass;
            Disposed += (sender, e) => _controller.Dispose();

            string file = null;
            bool unattended = false;
            for (int i = 0; i < args.Length; i++)
            {
                ConnectionInfo info;
                switch (args[i])
                {
                    case "-serial":
                        info = new ConnectionInfo(args[++i], (SerialBaudRate)int.Parse(args[++i]));
                        info.ConnType = ConnectionType.Serial;
                        break;
                    case "-usb":
                        info = new ConnectionInfo(args[++i], uint.Parse(args[++i]));
                        info.ConnType = ConnectionType.Usb;
                        break;
                    case "-ip":
                        info = new ConnectionInfo(IPAddress.Parse(args[++i]), int.Parse(args[++i]));
                        info.ConnType = ConnectionType.Ethernet;
                        break;
                    case "-unattended":
                        unattended = true;
                        continue;
                    default:
                        file = Path.GetFullPath(args[i]);
                        continue;
                }
                _controller.ConnectionArgs = new ConnectEventArgs(info, false);
            }

            // After the controller's own Shown handler, so the file's lines follow the "started" one.
            Shown += (sender, e) =>
            {
                if (file != null)
                    _controller.Open(file);
                if (unattended)
                    _controller.StartUnattended();
            };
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
