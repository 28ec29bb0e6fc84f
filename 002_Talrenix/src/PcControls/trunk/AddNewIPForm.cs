/*
 * Dialog for choosing a local IPv4 adapter and entering a device's IP address, MAC text and port
 * variant for an Ethernet connection. The constructor optionally loads translations, fills the
 * adapter combo from a dictionary keyed by adapter IP with the adapter name as value, and hooks
 * Load. On load, the preset AdapterIP, DeviceIP, MacAddress and PortNo values are pushed into the
 * controls. OK validates the input and writes it back to the same fields, which ConnectionArgs
 * turns into connection info. Callers set the properties before showing the form and read
 * ConnectionArgs after an OK result.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Talrenix.Communications;
using Talrenix.Libraries.Talrenix.PcControls.trunk;


#endregion

namespace Talrenix.PcControls.trunk
{
    public partial class AddNewIPForm : Form
    {
        #region Variables

        //PROPERTIES
        internal string AdapterIP
        {
            get
            {
                return _adapterIP;
            }
            set
            {
                _adapterIP = value;
            }
        }

        internal string AdapterName
        {
            set
            {
                // Selects the combo entry whose value, the adapter name, matches; if a
                // non-placeholder entry is selected, SelectedIndexChanged then updates _adapterIP
                // and _adapterName.
                _cmbAdaptersIPs.SelectedValue = value;
            }
            get
            {
                return _adapterName;
            }
        }

        internal string DeviceIP
        {
            get
            {
                return _deviceIP;
            }
            set
            {
                _deviceIP = value;
            }
        }

        internal int PortNo
        {
            get
            {
                return _portNo;
            }
            set
            {
                _portNo = value;
            }
        }

        internal string MacAddress
        {
            get
            {
                return _macAddress;
            }
            set
            {
                _macAddress = value;
            }
        }

        /// <summary>
        /// The Ethernet connection chosen with OK: the device IP and port, and the adapter's IP.
        /// Port 2101 is a Digi module's.
        /// </summary>
        public ConnectEventArgs ConnectionArgs
        {
            get
            {
                // IPAddress.Parse needs both stored strings to be valid address text, as the OK
                // click and adapter selection leave them.
                var info = new ConnectionInfo(IPAddress.Parse(_deviceIP), _portNo, IPAddress.Parse(_adapterIP));
                info.ConnType = ConnectionType.Ethernet;
                info.IsDigiModule = _portNo == PORT2101;
                return new ConnectEventArgs(info, false);
            }
        }

        //VARIABLES
        private string _adapterIP;
        private string _adapterName;
        private string _deviceIP;
        private int _portNo;
        private string _macAddress;
        public const int PORT2101 = 2101, PORT10001 = 10001 ;
        private Dictionary<string, string> _dictionary = new Dictionary<string, string>();
        /// <summary>
        /// Shared by every instance of the form, so translations loaded by one form are reused by
        /// later ones.
        /// </summary>
        private static Utilities.ResourceManager RM = Utilities.ResourceManager.Singleton;


        #endregion


        #region Constructors

        //Constructor
        public AddNewIPForm()
        {
            InitializeComponent();
            // Translations are loaded here only if no resource manager exists yet, the product
            // name matches a fixed name in any case and the language database sits beside the
            // executable; the new manager becomes the process-wide singleton.
            if (RM == null &&  Application.ProductName.ToUpper() == "AUTOGEN.NET")
            {
                string strDatabasePath = System.IO.Path.Combine(Application.StartupPath, "autogen-lang.db");
                if (System.IO.File.Exists(strDatabasePath))
                {
                    Utilities.ResourceManager.CultureInfo = System.Globalization.CultureInfo.GetCultureInfo(9);
                    Utilities.ResourceManager.Singleton = new Utilities.DbResourceManager(strDatabasePath);
                    RM = Utilities.ResourceManager.Singleton;
                }
            }
            if (RM != null)
            {
                this.Translate(RM, Utilities.ResourceManager.CultureInfo);
            }
            // The combo must be filled before Load so that OnFormLoad and the AdapterName setter
            // can find entries.
            FillEthernetConnections();
            Load += OnFormLoad;
        }


        #endregion

        
        #region Methods

        private void Translate(Utilities.ResourceManager resources, System.Globalization.CultureInfo cultureInfo)
        {
            // Only the title lookup passes the culture; the other lookups use the manager's
            // default overload.
            this.Text = resources.GetString("ip_AddNewIP", cultureInfo);
            _lblAdapterName.Text = resources.GetString("ip_NetAdapterName");
            _lblDevIPAddr.Text = resources.GetString("ip_DeviceIPAddress");
            _lblDevMacAddr.Text = resources.GetString("ip_DeviceMACAddress");
            _lblNetAdapter.Text = resources.GetString("ip_NetAdapter");
            _chkCfm2100.Text = resources.GetString("ip_DeviceCFM2100orCFM2103");
            _btnOK.Text = resources.GetString("RD_OK");
            _btnCancel.Text = resources.GetString("CP_Cancel");
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            
            if (this.IsHandleCreated == true)
            {
                this.BeginInvoke((MethodInvoker)(() =>
                    {
                        // With no matching key, FirstOrDefault yields a default pair with null key
                        // and value, so the selection stays null and index 0, the placeholder, is
                        // chosen; the label then shows an empty string.
                        var find = _dictionary.FirstOrDefault(t => t.Key == this.AdapterIP);
                        _cmbAdaptersIPs.SelectedItem = find;
                        if (_cmbAdaptersIPs.SelectedItem == null)
                        {
                            _cmbAdaptersIPs.SelectedIndex = 0;
                        }

                        _lblAdapterName.Text = find.Value == null ? "" : find.Value;
                        _txtDeviceIP.Text = this.DeviceIP;
                        _txtMacAddr.Text = this.MacAddress;
                        // The box is ticked only for port 10001, the same mapping the OK click
                        // uses.
                        _chkCfm2100.Checked = this._portNo == PORT10001;
                    }
                ));
            }
        }

        private void _btnOK_Click(object sender, EventArgs e)
        {
            IPAddress ipaddr;
            // Index 0 is the placeholder entry, so the user must pick a real adapter.
            if (_cmbAdaptersIPs.SelectedIndex == 0)
            {
                MessageBox.Show("Adapter IP not selected.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _cmbAdaptersIPs.Select();
                return;
            }

            if (IPAddress.TryParse(_txtDeviceIP.Text, out ipaddr) == false)
            {
                MessageBox.Show("Please enter a valid device IP address", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _txtDeviceIP.Select();
                _txtDeviceIP.SelectAll();
                return;
            }
            else
            {
                // Stores the parsed address's own text form rather than the raw box text.
                _deviceIP = ipaddr.ToString();
            }

            _macAddress = _txtMacAddr.Text;
            _portNo = _chkCfm2100.Checked ? PORT10001 : PORT2101;

            // Setting DialogResult closes the modal form with OK; the early returns above leave it
            // open.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        
        private void FillEthernetConnections()
        {
            // Placeholder added before any adapter, with value "0"; the handlers treat index 0 as
            // no selection.
            _dictionary.Add(RM == null ? "Select Adapter" : RM.GetString("ip_SelectAdapter"), "0");
            _cmbAdaptersIPs.Items.Clear();
            NetworkInterface[] devs = NetworkInterface.GetAllNetworkInterfaces();
          
            foreach (NetworkInterface ni in devs)
            {
                IPInterfaceProperties ipProperties = ni.GetIPProperties();
                foreach (var adapterIP in ipProperties.UnicastAddresses)
                {
                    // Keeps IPv4 addresses of interfaces that are up and whose name lacks "LOOP"
                    // in any case.
                    if (adapterIP.Address.AddressFamily == AddressFamily.InterNetwork &&
                        !ni.Name.ToUpper().Contains(@"LOOP") &&
                        ni.OperationalStatus == OperationalStatus.Up)
                    {
                        NetworkAdapterAssignment netAdAssignment = new NetworkAdapterAssignment(adapterIP.Address, ni.Name, ni.Description);
                        bool existing = false;
                        foreach (NetworkAdapterAssignment addrUsed in _cmbAdaptersIPs.Items)
                        {
                            if (addrUsed.IPAddr.Equals(netAdAssignment.IPAddr))
                            { 
                                existing = true;
                                break;
                            }
                        }
                        // The dictionary key is the address text, so an address reported by
                        // several interfaces is kept only for the first one.
                        if (existing == false && !_dictionary.ContainsKey(netAdAssignment.IPAddr.ToString()))
                        {
                            _dictionary.Add(netAdAssignment.IPAddr.ToString(), netAdAssignment.AdapterName);
                        }
                    }

                }
            }
            // Each dictionary pair becomes an item: Key, the IP, is displayed and Value, the
            // adapter name, is the selected value.
            this._cmbAdaptersIPs.DataSource = new BindingSource(_dictionary, null);
            this._cmbAdaptersIPs.DisplayMember = "Key";
            this._cmbAdaptersIPs.ValueMember = "Value";
            this._cmbAdaptersIPs.SelectedText = "Select Adapter";
        }

        private void _cmbAdaptersIPs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selecting the placeholder leaves the stored adapter fields unchanged.
            if (_cmbAdaptersIPs.SelectedIndex > 0 )
            {
                _adapterIP = _cmbAdaptersIPs.GetItemText(_cmbAdaptersIPs.SelectedItem);
                _adapterName = _cmbAdaptersIPs.SelectedValue.ToString();
                // Without a window handle only the fields are set and the label update is skipped.
                if (this.IsHandleCreated == true)
                {
                    this.BeginInvoke((MethodInvoker)(() =>
                        {
                            _lblAdapterName.Text = _adapterName;
                        }
                    ));
                }
            }
        }

        #endregion

    } //End AddNewIPForm class
} //End Project namespace
