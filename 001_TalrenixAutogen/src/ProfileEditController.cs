using System;
using System.Windows.Forms;
using Talrenix.Utilities;

namespace Talrenix.Autogen
{
    public class ProfileEditController
    {
        ComboBox _cboProfiles;
        TextBox _txtFileRegex;
        TextBox _txtBaudRate;
        TextBox _txtStartCmd;
        TextBox _txtRxTimeout;
        TextBox _txtStxChar;
        RadioButton _radExpertOn;
        RadioButton _radExpertOff;
        Button _cmdOK;
        Button _cmdCancel;

        public ProfileEditController(Control parent, Configuration config)
        {
            ReflectionCache.SetFields(this, parent);

            // Set combobox control properties
            _cboProfiles.DisplayMember = nameof(Configuration.Name);
            // DataSource is set between DisplayMember and ValueMember; the handler is attached
            // only after binding, so binding itself does not fill the text boxes.
            _cboProfiles.DataSource = Autogen.Configs;
            _cboProfiles.ValueMember = nameof(Configuration.Name);
            _cboProfiles.SelectedIndexChanged += OnProfiles_SelectedIndexChanged;

            if (config != null)
            {
                // Selecting by name fills the boxes, also when the binding had already selected
                // that profile and no change is raised; with a null config the binding's own
                // default item stays selected and the boxes stay empty.
                _cboProfiles.SelectedValue = config.Name;
                OnProfiles_SelectedIndexChanged(_cboProfiles, EventArgs.Empty);
            }  
        }

        private void OnProfiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox c = sender as ComboBox;
            if (c != null)
            {
                // Items come from the bound list, so SelectedItem is a Configuration or null when
                // nothing is selected.
                var config = (Configuration)c.SelectedItem;
                if (config != null)
                {
                    _txtRxTimeout.Text = config.MinimumReceiveTimeout.ToString();
                    _txtBaudRate.Text = config.BaudRate.ToString();
                    _txtFileRegex.Text = config.RegexPattern;
                }
                else
                {
                    // Clearing keeps stale values from a previous profile from showing.
                    _txtRxTimeout.Text = "";
                    _txtBaudRate.Text = "";
                    _txtFileRegex.Text = "";
                }
            }
        }
    }
}
