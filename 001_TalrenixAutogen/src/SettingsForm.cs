using System.Windows.Forms;

namespace Talrenix.Autogen
{
    /// <summary>
    /// The Settings dialog. SettingsController takes its controls by field name and does the work.
    /// </summary>
    public partial class SettingsForm : Form
    {
        SettingsController _controller;

        public SettingsForm()
        {
            InitializeComponent();
            _controller = new SettingsController(this);
        }

        public SettingsController Controller
        {
            get { return _controller; }
        }
    }
}
