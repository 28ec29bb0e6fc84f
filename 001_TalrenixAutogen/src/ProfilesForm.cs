using System.Windows.Forms;

namespace Talrenix.Autogen
{
    /// <summary>
    /// The Profiles dialog, opened on the given profile. ProfileEditController takes its controls
    /// by field name and does the work.
    /// </summary>
    public partial class ProfilesForm : Form
    {
        public ProfilesForm(Configuration config)
        {
            InitializeComponent();
            new ProfileEditController(this, config);
        }
    }
}
