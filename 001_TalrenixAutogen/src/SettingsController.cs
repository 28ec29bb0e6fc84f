/*
 * Binds a settings dialog's controls to the values stored in Autogen.Registry. The constructor
 * sets up the control fields from the parent, wires the two buttons and loads the stored values
 * into the controls. OnOK copies the values back and saves them, while OnDefaults only resets the
 * controls from AutogenDefaults. The address checkbox is never loaded from or saved to the
 * registry; its state is kept in a local flag exposed through AddressEnabled.
 */
using System;
using System.Windows.Forms;
using Talrenix.Utilities;

namespace Talrenix.Autogen
{
    public class SettingsController
    {
        NumericUpDown _numericPause;
        NumericUpDown _numericReceiveTimeout;
        NumericUpDown _numericSendTimeout;
        NumericUpDown _numericUgPause;
        NumericUpDown _numericErrorRetry;
        CheckBox _chkAutoPower;
        CheckBox _chkExpertMode;
        CheckBox _chkErrors;
        CheckBox _chkAddressEnable;
        Button _btnDefaults;
        Button _btnOK;

        bool _isAddressEnabled;

        public SettingsController(Control parent)
        {
            // Every control field is used right after this call, so it must run first.
            ReflectionCache.SetFields(this, parent);

            _btnDefaults.Click += OnDefaults;
            _btnOK.Click += OnOK;

            _numericReceiveTimeout.Value = Autogen.Registry.ReceiveTimeout;
            _numericSendTimeout.Value = Autogen.Registry.SendTimeout;
            _numericPause.Value = Autogen.Registry.PauseTimeout;
            _numericUgPause.Value = Autogen.Registry.StartCommandTimeout;
            _numericErrorRetry.Value = Autogen.Registry.ErrorRetry;
            _chkExpertMode.Checked = Autogen.Registry.ExpertCommand;
            _chkErrors.Checked = Autogen.Registry.ErrorSummary;
            // Forced auto-detection in the configuration overrides the stored choice, so the box
            // shows as checked and is locked below.
            _chkAutoPower.Checked = Autogen.Registry.AutoPower || Autogen.CF.ForceAutoDetectPower == true;

            if (Autogen.CF.ForceAutoDetectPower == true)
            {
                _chkAutoPower.Enabled = false;
            }
            else
            {
                _chkAutoPower.Enabled = true;
            }
        }

        public bool AddressEnabled
        {
            get
            {
                return _isAddressEnabled;
            }
            set
            {
                // Setting the property also ticks the checkbox, and OK reads the box back, so a
                // change the user makes in the dialog wins over this value.
                _isAddressEnabled = value;
                _chkAddressEnable.Checked = value;
            }
        }

        void OnOK(object sender, EventArgs e)
        {
            _isAddressEnabled = _chkAddressEnable.Checked;

            // Each decimal control value is cast to int, dropping any fraction, before Save
            // persists the whole set at once.
            Autogen.Registry.ReceiveTimeout = (int)_numericReceiveTimeout.Value;
            Autogen.Registry.SendTimeout = (int)_numericSendTimeout.Value;
            Autogen.Registry.PauseTimeout = (int)_numericPause.Value;
            Autogen.Registry.StartCommandTimeout = (int)_numericUgPause.Value;
            Autogen.Registry.ExpertCommand = _chkExpertMode.Checked;
            Autogen.Registry.AutoPower = _chkAutoPower.Checked;
            Autogen.Registry.ErrorRetry = (int)_numericErrorRetry.Value;
            Autogen.Registry.ErrorSummary = _chkErrors.Checked;
            Autogen.Registry.Save();
        }

        void OnDefaults(object sender, EventArgs e)
        {
            // The values only reach the registry if OK is pressed afterwards.
            _numericPause.Value = AutogenDefaults.PauseTimeout;
            _numericReceiveTimeout.Value = AutogenDefaults.ReceiveTimeout;
            _numericSendTimeout.Value = AutogenDefaults.SendTimeout;
            _numericUgPause.Value = AutogenDefaults.StartCommandTimeout;
            _numericErrorRetry.Value = AutogenDefaults.ErrorRetry;
            _chkAutoPower.Checked = AutogenDefaults.AutoPower;
            _chkExpertMode.Checked = AutogenDefaults.ExpertCommand;
            _chkErrors.Checked = AutogenDefaults.ErrorSummary;
        }

    }
}
