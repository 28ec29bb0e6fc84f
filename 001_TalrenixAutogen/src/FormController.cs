/*
 * Runs a Windows Forms screen that programs firmware into a device through the static Autogen
 * engine. It subscribes to the engine's status, error, progress and finish events, and it drives
 * the form's buttons and combo boxes. Open matches a configuration to the chosen file name, builds
 * the instruction list and enables Start. OnStart builds serial, USB or Ethernet connection info,
 * connects, optionally reads and checks the device's product id, and then calls
 * Autogen.BeginWriting. Engine handlers re-post themselves through _progress.BeginInvoke when
 * called off the UI thread. Reset returns the controls to idle after a finish, a cancel or a
 * failure, and every log line leaves through the HistoryUpdate event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Talrenix.Communications;
using Talrenix.PcControls;
using Talrenix.Utilities;

namespace Talrenix.Autogen
{
    /// <summary>
    /// Has no Windows Forms base class. All the UI it changes belongs to the parent form passed to
    /// the constructor, and most programming state lives in static Autogen members that are shared
    /// beyond this instance.
    /// </summary>
    public class FormController
    {
        #region Constants
        /// <summary>
        /// File-name prefixes that OnStart compares case-sensitively to choose TargetDev, and with
        /// it the validation routine to run.
        /// </summary>
        const string CFM = "CFM35089";
        const string LPA_56 = "LPA56B";
        const string LPA_BLACK = "Black";
        const string LPA_BLUE = "Blue";
        #endregion

        #region Private Members
        /// <summary>
        /// True while the cancel button is meant to be wired to OnCancel, false while it is wired
        /// to OnCloseAutoGen. SwitchCloseToCancel checks this flag so each handler is attached at
        /// most once. It starts true with no handler attached, so the first
        /// SwitchCloseToCancel(true) does nothing. The first Reset, through
        /// SwitchCloseToCancel(false), makes the initial Close wiring.
        /// </summary>
        bool _cancelButtonState = true;
        /// <summary>
        /// Instruction records built by Open. It is null until a file is opened and empty when no
        /// configuration matched. Its Count sets the progress maximum and the record-count
        /// denominator, and it gates the Start button.
        /// </summary>
        System.Collections.Generic.List<Talrenix.Communications.Instruction> _firmware;
        /// <summary>
        /// A Forms timer, so its ticks run on the UI thread and OnPortRefresh can touch controls
        /// directly. EnableStartButton starts and stops it together with the Start button.
        /// </summary>
        System.Windows.Forms.Timer _portRefresh = new System.Windows.Forms.Timer();
        System.Windows.Forms.ProgressBar _progress;
        System.Windows.Forms.Label _lblCount;
        System.Windows.Forms.Label _lblFirmware;
        System.Windows.Forms.Button _btnCancel;
        System.Windows.Forms.Button _btnStart;
        System.Windows.Forms.Button _btnStartAuto;
        System.Windows.Forms.Button _btnOpen;
        System.Windows.Forms.TextBox _txtFilename;
        System.Windows.Forms.TextBox _txtip;
        System.Windows.Forms.TextBox _txtAddress;
        System.Windows.Forms.ComboBox _cmbType;
        System.Windows.Forms.ComboBox _cmbTarget;
        System.Windows.Forms.ComboBox _cmbBaud;
        /// <summary>
        /// Receives short status-bar text such as erasing, time remaining and completion. An empty
        /// string clears the previous message.
        /// </summary>
        Action<string> _statusHandler;
        /// <summary>
        /// TCP port for the Ethernet target. It comes from the IP dialog in OnTypeChanged, or from
        /// command-line or remembered settings in OnFormController_Shown, and OnStart copies it
        /// into the connection.
        /// </summary>
        private int _digiPort;
        /// <summary>
        /// Set only by StartUnattended. It suppresses both expert-mode prompts and makes
        /// OnAutogenFinished close the form instead of reporting the result.
        /// </summary>
        private bool _isRunSilent;
        /// <summary>
        /// True only while OnAutoStart is polling for a device. It pauses OnPortRefresh and skips
        /// the expert-mode prompts in the OnStart run it triggers.
        /// </summary>
        private bool _isAutoStartOnConnect;
        /// <summary>
        /// Cleared at each OnStart and set once the user accepts an expert-mode prompt. The second
        /// expert-mode check, made after the product id is read, therefore doesn't ask again.
        /// </summary>
        private bool _isExpertModeAlertAck;
        /// <summary>
        /// Static, so its value is shared by every FormController. The first record event of a run
        /// sets it, Reset clears it, and IsWriting reports it.
        /// </summary>
        static bool _isWriting;
        private Form _parent;
        /// <summary>
        /// Optional sink set through SetDebugger. When present, each processed record's command and
        /// response text is passed to it.
        /// </summary>
        private Action<string> _debughandler;
        #endregion

        #region Events
        /// <summary>
        /// Raised from OnAutogenFinished with whether the run passed. A silent run closes the form
        /// instead and never raises it.
        /// </summary>
        public event EventHandler<bool> ProgramFinished;
        /// <summary>
        /// Raised by Open with a null sender. The value is true unless the matched configuration's
        /// name starts with "Crimp" or "Laser".
        /// </summary>
        public event EventHandler<bool> BypassValidation;
        /// <summary>
        /// Carries every history line together with its color. UpdateHistory raises it, and when
        /// nobody subscribes the line is dropped.
        /// </summary>
        public event EventHandler<HistoryEventArgs> HistoryUpdate;
        /// <summary>
        /// Raised when the cancel button is switched to "Cancel", which happens as a run starts.
        /// </summary>
        public event EventHandler HistoryFocus;
        #endregion

        #region Properties
        /// <summary>
        /// Set in OnStart from the file-name prefix before the product id is read. It chooses which
        /// validation routine runs.
        /// </summary>
        public Target TargetDev { get; set; }
        /// <summary>
        /// Optional. When set before the form is shown, OnFormController_Shown uses it instead of
        /// the registry's remembered connection and copies its baud rate into the registry.
        /// </summary>
        public ConnectEventArgs ConnectionArgs { get; set; }
        /// <summary>
        /// The configuration that Open matched from the file name, or null when nothing matched.
        /// When non-null it is also stored in Autogen.CF.
        /// </summary>
        public Configuration CurrentConfig { get; private set; }
        /// <summary>
        /// When true, OnStart skips reading and checking the product id and starts writing right
        /// after connecting. Open resets it to false. It is also required for the auto-start button
        /// to be enabled.
        /// </summary>
        public bool IsTargValidationBypassed { get; set; }

        /// <summary>
        /// The values double as item indexes of _cmbType: 0 serial, 1 USB, 2 Ethernet. Code
        /// compares SelectedIndex against these casts, so the combo's item order must match this
        /// order.
        /// </summary>
        enum PortType
        {
            Serial,
            USB,
            Ethernet
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The order of steps matters. The control fields are used right after
        /// ReflectionCache.SetFields and nothing else here assigns them. Cancel-button wiring is
        /// left to the first Reset. Setting _cmbType.SelectedIndex fires OnTypeChanged, which needs
        /// the other combo boxes ready.
        /// </summary>
        public FormController(System.Windows.Forms.Control parent, Action<string> statusHandler)
        {
            ReflectionCache.SetFields(this, parent);
            _statusHandler = statusHandler;

            // look for local autogen-profiles.xml
            string path = Path.Combine(Application.StartupPath, "autogen-profiles.xml");
            // Each XML file is loaded only when it exists next to the executable. A missing file
            // is skipped without any message.
            if (File.Exists(path) == true)
            {
                Autogen.LoadConfiguration(path);
            }

            string baudsPath = Path.Combine(Application.StartupPath, "autogen-bauds.xml");
            if (File.Exists(baudsPath) == true)
            {
                Autogen.LoadBaudrates(baudsPath);
            }
            
            // Removing a handler that isn't attached does nothing, so these removals only affect
            // handlers of this same instance. TimeRemaining is removed but not re-added here,
            // because OnStart attaches it for each run and OnAutogenFinished detaches it.
            Autogen.Erasing -= OnAutogenErasing;
            Autogen.RecordProcessed -= OnAutogenRecordSent;
            Autogen.Finished -= OnAutogenFinished;
            Autogen.TimeRemaining -= OnTimeRemaining;
            Autogen.ErrorCodeDetection -= OnAutogenErrorCodeDetection;
            Autogen.ExceptionThrown -= OnAutogen_ExceptionThrown;
            Autogen.ProgramStatus -= OnAutogen_ProgramStatus;

            Autogen.ProgramStatus += OnAutogen_ProgramStatus;
            Autogen.ExceptionThrown += OnAutogen_ExceptionThrown;
            Autogen.ErrorCodeDetection += OnAutogenErrorCodeDetection;
            Autogen.Erasing += OnAutogenErasing;
            Autogen.RecordProcessed += OnAutogenRecordSent;
            Autogen.Finished += OnAutogenFinished;

            // The cancel button is not wired here. Reset's SwitchCloseToCancel(false) attaches
            // OnCloseAutoGen when the form is first shown.
            _btnOpen.Click += OnOpen;
            _btnStart.Click += OnStart;
            _btnStartAuto.Click += OnAutoStart;
            _cmbType.SelectedIndexChanged += OnTypeChanged;

            _parent = (Form)parent;
            _parent.Shown += this.OnFormController_Shown;
            

            // When the index changes, this runs OnTypeChanged and lists the serial ports before
            // the form appears.
            _cmbType.SelectedIndex = 0;

            _parent.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);

            // Ticks once per second. EnableStartButton stops the timer whenever Start is disabled,
            // for example during a run.
            _portRefresh.Interval = 1000;
            _portRefresh.Tick += OnPortRefresh;
            _portRefresh.Start();
        }
        #endregion

        /// <summary>
        /// Waits up to 60 seconds for the selected device to accept a connection, then starts
        /// programming through OnStart. Connection attempts repeat back to back on the calling
        /// thread until one succeeds or the deadline passes.
        /// </summary>
        private void OnAutoStart(object sender, EventArgs e)
        {
            // Only a Button sender proceeds, so a call with a null sender returns at once.
            if(sender as Button == null)
            {
                return;
            }

            if (MessageBox.Show("Enable Auto-start on connect?", "Autogen.NET", MessageBoxButtons.YesNo,
                              MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Set before the steps are shown: while the device is switched off the port list
                // is not refreshed, so the selected device is the one that is waited for.
                _isAutoStartOnConnect = true;
                // Used both in the user instructions and as the polling deadline below.
                var longSeconds = 60;
                UpdateHistory(Environment.NewLine + "Auto-start trigger READY", Color.Green);
                UpdateHistory("...switch device back ON within " + longSeconds + " seconds...", Color.Black);
                
                MessageBox.Show(string.Format("Auto-start trigger READY. Follow steps:{0}" +
                    " 1. Switch device OFF{0} 2. Click the OK button{0} 3. Switch device ON within " + longSeconds + " seconds.", Environment.NewLine), 
                    "Autogen.NET", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                // Only USB is handled specially. Any other type, Ethernet included, is treated as
                // a serial port here.
                var connInfo = new Talrenix.Communications.ConnectionInfo();

                // adjust settings per connection type...    
                if (_cmbType.SelectedIndex == (int)PortType.USB)
                {
                    // The Tag list is filled by OnTypeChanged in the same order as the combo
                    // items, so SelectedIndex addresses the matching device.
                    var list = _cmbTarget.Tag as IList<FT_DeviceInfo>;
                    // get the serial number
                    connInfo.UsbSerialNumber = list[_cmbTarget.SelectedIndex].SerialNumber;
                    // Uses the configuration's baud rate rather than the baud combo box that
                    // OnStart reads.
                    connInfo.UsbBaudRate = Autogen.CF.BaudRate;
                    connInfo.ConnType = Talrenix.Communications.ConnectionType.Usb;
                }
                else
                {
                    connInfo.ConnType = Talrenix.Communications.ConnectionType.Serial;
                    connInfo.BaudRate = (SerialBaudRate)Autogen.CF.BaudRate;
                    connInfo.ComPort = _cmbTarget.SelectedItem as String;
                }

                // start timer and try to connect to the device
                var success = false;
                // Example: if the user clicks OK at time T, attempts keep going until T plus 60
                // seconds and then stop.
                var expirationTime = DateTimeOffset.UtcNow.Add(TimeSpan.FromSeconds(longSeconds));

                while (!success && DateTimeOffset.UtcNow < expirationTime)
                {
                    Connection conn;
                    // The probe connection is closed at once, and OnStart opens its own. With a
                    // null sender OnStart follows the same path as the Start button, and because
                    // _isAutoStartOnConnect is still true its expert-mode prompts are skipped.
                    success = Autogen.ConnectHandler(new ConnectEventArgs(connInfo, false), out conn);
                    if(success)
                    {
                        Autogen.CloseConnection(conn);
                        OnStart(null, null);
                    }
                }

                UpdateHistory("");
                // Cleared after polling ends, whether or not it succeeded, so that port refresh
                // resumes.
                _isAutoStartOnConnect = false;

                if (!success)
                {
                    var msgFail = "Auto-start trigger timed out waiting for a connection";
                    UpdateHistory(msgFail, Color.Red);
                    MessageBox.Show(msgFail, "Autogen.NET", MessageBoxButtons.OK,
                             MessageBoxIcon.Asterisk);
                    return;
                }
            }
        }

        /// <summary>
        /// Lists the serial ports or USB devices of the chosen type again when that set has
        /// changed, keeping the selected one.
        /// </summary>
        private void OnPortRefresh(object sender, EventArgs e)
        {
            // Skips polling while auto-start is waiting and while Start is disabled. A disabled
            // Start covers both a running job and the case where no usable file is loaded.
            if (_isAutoStartOnConnect || !_btnStart.Enabled)
                return;

            var ports = new List<string>();
            // Ethernet targets are entered through a dialog, so there is nothing to poll and that
            // type returns early.
            if (_cmbType.SelectedIndex == (int)PortType.Serial)
            {
                ports.AddRange(SerialPort.GetPortNames());
            }
            else if (_cmbType.SelectedIndex == (int)PortType.USB)
            {
                Exception err;
                var devList = UsbConnection.GetDeviceList(out err);
                if (devList != null)
                    foreach (var dev in devList)
                        ports.Add(dev.SerialNumber);
            }
            else
            {
                return;
            }

            // The comparison is order-sensitive. For example, old items COM3, COM4 against new
            // names COM4, COM3 count as a change and the list is rebuilt.
            if (ports.SequenceEqual(_cmbTarget.Items.Cast<string>()))
                return;

            var selected = _cmbTarget.SelectedItem;
            // OnTypeChanged clears and refills the items, updates Tag for USB and selects the
            // first entry. The previous selection is then put back when it is still listed.
            OnTypeChanged(sender, e);
            if (selected != null && _cmbTarget.Items.Contains(selected))
                _cmbTarget.SelectedItem = selected;
        }

        void OnAutogen_ProgramStatus(object sender, HistoryEventArgs e)
        {
            var textClr = e == null ? Color.Green : e.TextColor;
            UpdateHistory(e.HistoryEvent, textClr);
        }

        void OnAutogen_ExceptionThrown(object sender, EventArgs e)
        {
            // The engine passes the exception itself as the sender, not in the event args. Any
            // other sender type shows nothing.
            var exception = sender as System.Exception;
            if (exception != null)
            {
                // MessageBoxOptions.ServiceNotification makes the box appear on the active desktop
                // even without an owner window.
                MessageBox.Show(exception.Message, "Autogen.NET", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                                MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            }
        }

        void OnAutogenErrorCodeDetection(object sender, EventArgs e)
        {
            // The engine passes the error text as the sender. A non-string sender is ignored.
            var error = sender as string;
            if (error != null)
            {
                UpdateHistory(error, Color.Red);
            }
        }

        /// <summary>
        /// Wired to the cancel button while it reads "Close". Closing the form then runs
        /// OnFormClosing, which resets and cancels again.
        /// </summary>
        private void OnCloseAutoGen(object sender, EventArgs e)
        {
            Autogen.Reset();
            Autogen.Cancel();
            _parent.Close();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if(_progress.InvokeRequired)
            {
                _progress.BeginInvoke(new EventHandler(OnCancel), sender, e);
                return;
            }

            // While a run is active in expert mode, whether forced or set in the registry, the
            // close request is refused without asking.
            if (Autogen.Running)
            {
                if (Autogen.ForceExpertCmdOn || Autogen.Registry.ExpertCommand)
                {
                    // Auto-cancel came thru before the user, so no message
                    e.Cancel = true;
                    return;
                }
            }

            // Any other active run asks for confirmation, except during a Windows shutdown, which
            // closes without asking. Answering No keeps the form open and brings it forward.
            if (Autogen.Running && e.CloseReason != CloseReason.WindowsShutDown && 
                Messages.SureCancel() == DialogResult.No)
            {
                e.Cancel = true;
                _parent.Activate();
                return;
            }

            // Reached when the form is idle or the user has confirmed. The closing time is logged
            // and the engine is reset and cancelled.
            UpdateHistory(string.Format("AutoGen closed at {0}", DateTime.Now.ToString("h:mm:ss tt  (dd-MMM-yy)")));
            Autogen.Reset();
            Autogen.Cancel();

        }

        /// <summary>
        /// Restores the previous connection settings to the controls, logs the start with the
        /// assembly version, and calls Reset to put the buttons into their idle state.
        /// </summary>
        private void OnFormController_Shown(object sender, EventArgs e)
        {
            try
            {
                // connection args set from the command line
                ConnectionInfo connInfo = null;
                
                // The default comes from the registry's remembered connection type. Command-line
                // ConnectionArgs override it.
                Talrenix.Communications.ConnectionType type = (Communications.ConnectionType)Autogen.Registry.AC.ConnectionType;
                if (ConnectionArgs != null)
                {
                    connInfo = ConnectionArgs.ConnectionInfo;
                    type = ConnectionArgs.ConnectionType;
                    
                    // The command-line baud rate is written back into the registry and shown in
                    // the baud box. Ethernet leaves the baud rate unchanged.
                    if (type == Talrenix.Communications.ConnectionType.Usb)
                        Autogen.Registry.AC.BaudRate = (int)ConnectionArgs.ConnectionInfo.UsbBaudRate;
                    else if (type == Talrenix.Communications.ConnectionType.Serial)
                        Autogen.Registry.AC.BaudRate = (int)ConnectionArgs.ConnectionInfo.BaudRate;

                    _cmbBaud.Text = Autogen.Registry.AC.BaudRate.ToString();
                }

                // for displying 'remembered' connection settings
                if (type == Talrenix.Communications.ConnectionType.Serial)
                {
                    // Setting the index runs OnTypeChanged first, which refreshes the port list,
                    // and the remembered port is then selected.
                    _cmbType.SelectedIndex = (int)PortType.Serial;
                    _cmbTarget.SelectedItem = (connInfo != null) ? connInfo.ComPort : Autogen.Registry.AC.ComPort;
                }
                else if (type == Talrenix.Communications.ConnectionType.Usb)
                {
                    _cmbType.SelectedIndex = (int)PortType.USB;
                    var list = _cmbTarget.Tag as IList<FT_DeviceInfo>;
                    if (list != null)
                    {
                        int ndx = 0;
                        var serNum = (connInfo != null) ? connInfo.UsbSerialNumber : Autogen.Registry.AC.UsbSerialNumber;
                        // The loop has no break, so with duplicate serial numbers the last match
                        // wins. With no match, the first-item selection made by OnTypeChanged
                        // stays.
                        foreach (var dev in list)
                        {
                            if (dev.SerialNumber == serNum)
                            {
                                _cmbTarget.SelectedIndex = ndx;
                            }
                            ndx++;
                        }
                    }
                }
                else if (type == Talrenix.Communications.ConnectionType.Ethernet)
                {
                    // this is here because of an odd defect in winforms when you set
                    // the index of the _cmbType and the selectedIndexChanged event is
                    // handled, the method is handled twice. Probably from the Load and
                    // finishing the Load events.
                    if (connInfo != null)
                        _cmbType.SelectedIndexChanged -= OnTypeChanged;

                    // Setting this index normally runs OnTypeChanged, which opens the IP dialog.
                    // With command-line args the handler is detached first, so the given address
                    // is used without a dialog. With registry settings the dialog still opens and
                    // the remembered address is added after its result.
                    _cmbType.SelectedIndex = (int)PortType.Ethernet;
                    var ipAddress = (connInfo != null) ? connInfo.IPAddress.ToString() : Autogen.Registry.AC.IPAddress;
                    _cmbTarget.Items.Add(ipAddress);
                    // Selects the address just appended, which is the last item even if the dialog
                    // added one before it.
                    _cmbTarget.SelectedIndex = _cmbTarget.Items.Count - 1;
                    _digiPort = (connInfo != null) ? connInfo.TcpPort : Autogen.Registry.AC.TcpPort;
                    
                    if (connInfo != null)
                    {
                        _cmbType.SelectedIndexChanged += OnTypeChanged;
                    }
                }
            }
            catch { }

            Reset();
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            UpdateHistory(string.Format("AutoGen (v{0}) started at {1}", version, DateTime.Now.ToString("h:mm:ss tt  (dd-MMM-yy)")));
        }

        /// <summary>
        /// Builds a status line from the minutes and seconds parts of the remaining time. Example:
        /// 2:05 gives "Estimated 2 minute(s) 5 second(s) remaining ...". An hour count is left out,
        /// so 1:02:00 gives "Estimated 2 minute(s) remaining ...". Half a second gives "Estimated
        /// remaining ...", and zero sends nothing.
        /// </summary>
        private void OnTimeRemaining(object sender, TimeRemainingEventArgs e)
        {
            if (_progress.InvokeRequired)
            {
                _progress.BeginInvoke(new EventHandler<TimeRemainingEventArgs>(OnTimeRemaining), sender, e);
                return;
            }

            System.Text.StringBuilder builder = new StringBuilder();

            // TimeSpan.Minutes and Seconds are components rather than totals, so each is always
            // below 60.
            if (e.Remaining.Minutes > 0)
            {
                builder.Append(e.Remaining.Minutes);
                builder.Append(" minute(s) ");
            }

            if (e.Remaining.Seconds > 0)
            {
                builder.Append(e.Remaining.Seconds);
                builder.Append(" second(s) ");
            }

            if (e.Remaining.TotalSeconds > 0)
            {
                builder.Insert(0, "Estimated ");
                builder.Append("remaining ...");
            }

            if (builder.ToString().Length > 0)
                _statusHandler.Invoke(builder.ToString());
        }

        /// <summary>
        /// Shows a waiting message while the device erases flash. OnAutogenRecordSent clears it at
        /// record index 3.
        /// </summary>
        private void OnAutogenErasing(object sender, EventArgs e)
        {
            if (_progress.InvokeRequired)
            {
                _progress.BeginInvoke(new EventHandler(OnAutogenErasing), sender, e);
                return;
            }

            _statusHandler.Invoke("Erasing flash. Waiting for reply...");
        }

        /// <summary>
        /// Runs once a job ends. It clears the forced expert flag, reports pass, fail or cancel,
        /// raises ProgramFinished, detaches TimeRemaining and resets the controls.
        /// </summary>
        private void OnAutogenFinished(object sender, FinishedEventArgs e)
        {
            if (_progress.InvokeRequired)
            {
                _progress.BeginInvoke(new EventHandler<FinishedEventArgs>(OnAutogenFinished), sender, e);
                return;
            }

            Autogen.ForceExpertCmdOn = false;

            // A silent run waits 5 seconds so that late device error codes can still reach the
            // history, resets, waits 1 more second and closes the form. Both pauses block the UI
            // thread for their whole length.
            if (_isRunSilent == true)
            {
                Autogen.TimeRemaining -= OnTimeRemaining;

                // hang around a little to see if the device sends any error codes
                Thread.Sleep(5000);

                Reset();
                Thread.Sleep(1000);
                OnCloseAutoGen(null, null);

                return;
            }

            string status = null;

            if (e.Passed == true)
            {
                status = "Programming complete!";
                _statusHandler.Invoke(status);
                UpdateHistoryEnd();
                Messages.UpdateSucceeded();

                // A configuration whose name contains "LPA58", in any case, shows one more message
                // after success.
                if(Autogen.CF.Name.ToUpper().Contains("LPA58"))
                { 
                    // extra step for LPA
                    Messages.WaitForLPA();
                }
            }
            else if (e.Cancelled == false)
            {
                status = "Programming failed!";
                _statusHandler.Invoke(status);
                UpdateHistory(string.Format("{0} at {1}", status, DateTime.Now.ToString("h:mm:ss tt  (dd-MMM-yy)")), Color.Red);
                UpdateHistory(string.Format("Records: {0}{1}", _lblCount.Text, Environment.NewLine), Color.Red);
                Messages.UpdateFailed();
            }
            else
            {
                // A cancelled run passes null to the status handler. OnCancel has already written
                // the cancel lines to the history.
                _statusHandler.Invoke(status);
            }

            UpdateHistory(""); // add blank line
            UpdateHistory(""); // add blank line

            if (ProgramFinished != null)
                ProgramFinished(this, e.Passed);

            // OnStart attaches this handler for each run, so it is removed here to avoid duplicate
            // attachments on the next run.
            Autogen.TimeRemaining -= OnTimeRemaining;
            Reset();

            _parent.Activate();
        }

        /// <summary>
        /// Swaps the cancel button between "Cancel", wired to OnCancel, and "Close", wired to
        /// OnCloseAutoGen. A call that asks for the state already held changes nothing.
        /// </summary>
        private void SwitchCloseToCancel(bool isCancel = true)
        {
            if (isCancel == true && _cancelButtonState == false)
            {
                _cancelButtonState = true;
                _btnCancel.Text = "Cancel";
                _btnCancel.Click += OnCancel;
                _btnCancel.Click -= OnCloseAutoGen;

                // The button stays disabled in expert mode, so a programming run can't be
                // cancelled from it.
                _btnCancel.Enabled = !Autogen.ForceExpertCmdOn && !Autogen.Registry.ExpertCommand;

                if (HistoryFocus != null)
                    HistoryFocus(this, EventArgs.Empty);
            }
            else if (isCancel == false && _cancelButtonState == true)
            {
                _cancelButtonState = false;
                _btnCancel.Text = "Close";
                _btnCancel.Click += OnCloseAutoGen;
                _btnCancel.Click -= OnCancel;

                _btnCancel.Enabled = true;
            }
        }

        /// <summary>
        /// Updates the progress bar and the record counter for each processed record, and forwards
        /// the instruction text to the debug sink when one is set.
        /// </summary>
        private void OnAutogenRecordSent(object sender, RecordProcessedEventArgs e)
        {
            if (_progress.InvokeRequired)
            {
                _progress.BeginInvoke(new EventHandler<RecordProcessedEventArgs>(OnAutogenRecordSent), sender, e);
                return;
            }

            // Set back to false by Reset when the run ends.
            _isWriting = true;
            // e.Index must lie between 0 and _progress.Maximum, which Open set to the firmware
            // record count.
            _progress.Value = e.Index;

            if (Autogen.Registry.ExpertCommand || Autogen.ForceExpertCmdOn)
            {
                // users were accidentally cancelling in the middle of programming, so the button stays disabled.
                // the window can still be closed, and closing asks whether to really cancel.
                _btnCancel.Enabled = false;
            }

            // Example: index 42 of 1234 records shows "00042/01234".
            if (_firmware != null)
                SetRecCount(e.Index.ToString().PadLeft(5, '0'));

            // Index 3 is the point at which the erasing message is cleared from the status bar.
            if (e.Index == 3)
            {
                // send a blank string to remove the erasing message
                _statusHandler.Invoke("");
            }

            if (_debughandler != null)
            {
                _debughandler.Invoke(e.Instruction.CommandToString());
                _debughandler.Invoke(e.Instruction.ResponseToString());
            }
        }

        /// <summary>
        /// Rebuilds the target list for the selected connection type and selects its first entry.
        /// For USB the device list is also stored in Tag so that indexes match the items. Ethernet
        /// opens the IP dialog, and cancelling it leaves the list empty.
        /// </summary>
        private void OnTypeChanged(object sender, EventArgs e)
        {
            _cmbTarget.Items.Clear();

            List<String> list = new List<string>();
            if (_cmbType.SelectedIndex == (int)PortType.Serial)
            {
                _cmbBaud.Enabled = true;
                list.AddRange(SerialPort.GetPortNames());
            }
            else if (_cmbType.SelectedIndex == (int)PortType.USB)
            {
                Exception err;
                var devList = UsbConnection.GetDeviceList(out err);
                // When the USB lookup returns null, both the baud box's enabled state and the old
                // Tag list are left unchanged.
                if(devList != null)
                {
                    _cmbBaud.Enabled = true;
                    _cmbTarget.Tag = devList;
                    foreach (var dev in devList)
                    {
                        list.Add(dev.SerialNumber);
                    }
                }
            }
            else if (_cmbType.SelectedIndex == (int)PortType.Ethernet)
            {
                _cmbBaud.Enabled = false;
                using (var tcpIPControl = new Talrenix.PcControls.trunk.AddNewIPForm())
                {
                    if (tcpIPControl.ShowDialog() == DialogResult.OK)
                    {
                        list.Add(tcpIPControl.ConnectionArgs.ConnectionInfo.IPAddress.ToString());
                        _digiPort = tcpIPControl.ConnectionArgs.ConnectionInfo.TcpPort;
                    }
                }
            }

            foreach (String s in list)
                _cmbTarget.Items.Add(s);

            if (_cmbTarget.Items.Count > 0)
                _cmbTarget.SelectedIndex = 0;

            // Auto-start is enabled only when Start is, USB is chosen, a device is selected and
            // validation is bypassed.
            _btnStartAuto.Enabled = _btnStart.Enabled && _cmbType.SelectedIndex == (int)PortType.USB && 
                _cmbTarget.SelectedIndex != -1 && IsTargValidationBypassed == true;
        }

        private void OnOpen(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog())
            {
                // Matches any extension starting with ".S". The chosen folder is stored in the
                // registry and offered the next time the dialog opens.
                ofd.Filter = "S Record File|*.S*";
                ofd.InitialDirectory = Autogen.Registry.LastPath;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // remember path for later
                    Autogen.Registry.LastPath = Path.GetDirectoryName(ofd.FileName);
                    Open(ofd.FileName);
                }
            }

            _parent.Activate();
        }

        /// <summary>
        /// Loads a firmware file. Matching uses only the file name, without its directory. On
        /// success the configuration becomes Autogen.CF and the records are generated. On failure
        /// the label shows the error and Start stays disabled because the record list is empty.
        /// </summary>
        public void Open(String filename)
        {
            _txtFilename.Text = Path.GetFileName(filename);

            string error = null;

            // find the configuration
            CurrentConfig = Autogen.Find(_txtFilename.Text);
            if (CurrentConfig == null)
            {
                error = "Unrecognized firmware file.";
                _lblFirmware.Text = error;
            }
            else
            {
                Autogen.CF = CurrentConfig;

                // Set the recieve timeout to be no less than what the product says
                if (Autogen.Registry.ReceiveTimeout < Autogen.CF.MinimumReceiveTimeout)
                {
                    Autogen.Registry.ReceiveTimeout = Autogen.CF.MinimumReceiveTimeout;
                }

                _lblFirmware.Text = CurrentConfig.Name;

                // LPA58 FIX
                if (CurrentConfig.Name.ToUpper().Contains("LPA58"))
                {
                    Autogen.CF.ForceAutoDetectPower = true;
                }
            }

            // Without a configuration no records are made, so the error stays and Start stays
            // disabled.
            _firmware = CurrentConfig == null ? new List<Instruction>() : Autogen.GenerateFirmware(Autogen.CF.STX, filename, out error);
            _progress.Maximum = _firmware.Count;

            // reset
            IsTargValidationBypassed = false;

            if(CurrentConfig != null && !string.IsNullOrWhiteSpace(CurrentConfig.Name))
            {
                // Example: a name starting with "Crimp" raises false, and any other non-blank name
                // raises true.
                var bypass = !CurrentConfig.Name.StartsWith("Crimp") && !CurrentConfig.Name.StartsWith("Laser");
                BypassValidation?.Invoke(null, bypass);
            }
            
            // Always offers 115200 and 230400 and adds the configuration's own rate when it is
            // different. Example: a rate of 57600 gives three items with 57600 selected. When this
            // file didn't match, Autogen.CF still holds the earlier configuration.
            _cmbBaud.Items.Clear();
            _cmbBaud.Items.Add("115200");
            _cmbBaud.Items.Add("230400");

            string newBaudRate = Autogen.CF.BaudRate.ToString();
            if (!_cmbBaud.Items.Contains(newBaudRate))
                _cmbBaud.Items.Add(newBaudRate);
            
            _cmbBaud.SelectedItem = newBaudRate;

            _parent.Activate();

            EnableStartButton();
            SetRecCount(null);

            var color = Color.Red;

            // A null error is logged in green as "Verified as OK!". Any other error is logged in
            // red under the file name, and an empty error string logs nothing.
            if(error == null)
            {
                error = "Verified as OK!";
                color = Color.Green;
            }

            if (!String.IsNullOrEmpty(error))
                UpdateHistory("\r\nFile: " + _txtFilename.Text + ":\r\n" + error, color);
        }

        /// <summary>
        /// Start needs a non-empty firmware label and at least one record. An unrecognized file
        /// fails this test because its label shows error text but its record list is empty. The
        /// port refresh timer follows the Start button, and the cancel button is always enabled
        /// here.
        /// </summary>
        public void EnableStartButton()
        {
            // No file has been opened yet while _firmware is null.
            var enable = _lblFirmware.Text.Length > 0 && _firmware != null && _firmware.Count > 0;
            _btnStart.Enabled = enable;
            _btnStartAuto.Enabled = enable && _cmbType.SelectedIndex == (int)PortType.USB && _cmbTarget.SelectedIndex != -1
                 && IsTargValidationBypassed == true;

            if (_btnStart.Enabled == true)
                _portRefresh.Start();
            else
                _portRefresh.Stop();

            _btnCancel.Enabled = true;
        }

        public bool IsWriting()
        {
            return _isWriting;
        }

        /// <summary>
        /// Starts at once without any expert-mode prompts. Nothing in this class clears
        /// _isRunSilent afterwards, so the end of the run closes the form.
        /// </summary>
        public void StartUnattended()
        {
            _isRunSilent = true;
            OnStart(null, null);
        }

        /// <summary>
        /// Starts a programming run. It builds connection info from the chosen type and target,
        /// asks about expert mode if needed, then connects. Unless validation is bypassed, it reads
        /// the device id, checks it against the file name and retries once at the other baud rate
        /// if the read fails. Writing begins only after these steps pass. Any failure resets the
        /// controls and leaves the loop.
        /// </summary>
        private void OnStart(object sender, EventArgs e)
        {
            string id = null;
            // The address is used only when its box is visible and not empty. It is padded to two
            // digits, so "7" becomes "07" while "123" stays unchanged.
            if (_txtAddress.Visible == true && String.IsNullOrEmpty(_txtAddress.Text) == false)
                id = _txtAddress.Text.Trim().PadLeft(2, '0');

            var connInfo = new Talrenix.Communications.ConnectionInfo();

            // adjust settings per connection type...    
            if (_cmbType.SelectedIndex == (int)PortType.USB)
            {
                if (_cmbTarget.SelectedIndex == -1)
                {
                    MessageBox.Show("Please select an available USB port from the drop-down list.", "Autogen.NET",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _cmbTarget.Focus();
                    return;
                }

                var list = _cmbTarget.Tag as IList<FT_DeviceInfo>;
                if (list != null)
                {
                    // get the serial number
                    connInfo.UsbSerialNumber = list[_cmbTarget.SelectedIndex].SerialNumber;

                    uint uintVal;
                    // The baud rate comes from the baud box, and the configuration's rate is used
                    // when the text isn't a number.
                    if (UInt32.TryParse(_cmbBaud.Text, out uintVal) == true)
                        connInfo.UsbBaudRate = uintVal;
                    else // super-paranoid safety net
                        connInfo.UsbBaudRate = Autogen.CF.BaudRate;

                    UpdateHistory(String.Format("Using baud rate {0}", connInfo.UsbBaudRate), Color.Black);

                    connInfo.ConnType = Talrenix.Communications.ConnectionType.Usb;
                }
            }
            else if (_cmbType.SelectedIndex == (int)PortType.Ethernet)
            {
                IPAddress ip;
                // Ethernet reads the typed combo text, not a list selection, and it must parse as
                // an IP address.
                if (IPAddress.TryParse(_cmbTarget.Text, out ip) == false)
                {
                    MessageBox.Show("Please enter a device IP address: select Ethernet again.", "Autogen.NET",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _cmbTarget.Focus();
                    return;
                }

                connInfo.IPAddress = ip;
                connInfo.TcpPort = _digiPort;
                connInfo.ConnType = Talrenix.Communications.ConnectionType.Ethernet;
            }
            else // serial connection
            {
                connInfo.ComPort = _cmbTarget.SelectedItem as String;
                if (connInfo.ComPort == null)
                {
                    MessageBox.Show("Please select an available serial port from the drop-down list.",
                        "Autogen.NET",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _cmbTarget.Focus();
                    return;
                }

                uint uintVal;
                if (UInt32.TryParse(_cmbBaud.Text, out uintVal) == true)
                    connInfo.BaudRate = (SerialBaudRate)uintVal;
                else // super-paranoid safety net
                    connInfo.BaudRate = (SerialBaudRate)Autogen.CF.BaudRate;

                connInfo.ConnType = Talrenix.Communications.ConnectionType.Serial;
            }

            // ensure that the user knew all along if we are going to be console
            // logging to a file; just as a safety precaution
            Autogen.ForceExpertCmdOn = this._txtFilename.Text.ToLower().Contains("bootcode");
            _isExpertModeAlertAck = false;

            if (IsExpertModeAlertCancel())
                return;

            SwitchCloseToCancel(true);

            Connection conn;
            string serialcode = null, bootVersion = null;
            bool success = false, suggestBaud = false;
            // Loops only for the single baud-rate retry. Every other path either sets success,
            // returns or breaks, so the loop runs at most twice.
            while (success == false)
            {
                if (Autogen.ConnectHandler(new ConnectEventArgs(connInfo, false), out conn))
                {
                    UpdateHistoryStart(connInfo, Autogen.Registry.ExpertCommand || Autogen.ForceExpertCmdOn, _txtFilename.Text, _lblFirmware.Text);
                    
                    // read product id
                    if (IsTargValidationBypassed == false)
                    {
                        var filename = this._txtFilename.Text;
                        // The target type comes from the file name prefix; the comparison is
                        // case-sensitive, so a lower-case "lpa56b..." file gets Target.Unknown.
                        this.TargetDev = filename.StartsWith(CFM) ? Target.CFM :
                            (filename.StartsWith(LPA_56) ? Target.LPA : Target.Unknown);
                        var isValid = false;

                        string productInfo, comErr;
                        bool isReadIDFail;
                        // Fills productInfo on success. On a read failure, isReadIDFail marks the
                        // case that can be retried at the other baud rate. comErr carries a
                        // communication error message.
                        if (Autogen.ReadID(conn, connInfo, this.TargetDev, out productInfo, out comErr, out isReadIDFail) == true)
                        {
                            success = true;
                            string detail = null;
                            Exception err = null;

                            // For Target.Unknown neither check runs, so isValid stays false and the
                            // run stops below.
                            if (this.TargetDev == Target.CFM)
                            {
                                // The out values land in serialcode, which receives the
                                // three-digit version from the file name, and bootVersion, which
                                // receives the leading digits of the device's reply.
                                isValid = IsTargetValid_CFM(productInfo, filename, out detail, out serialcode, out bootVersion, out err);
                            }
                            else if (this.TargetDev == Target.LPA)
                            {
                                isValid = IsTargetValid_LPA(productInfo, filename, out detail, out err);
                            }

                            // check validation
                            if (isValid == true)
                            {
                                UpdateHistory(detail, Color.Green);
                            }
                            else
                            {
                                conn.Close();

                                // show error if there is one
                                string errMsg = null;
                                // An exception message takes priority over the detail text. When
                                // there is neither, the run stops without any message.
                                if (err != null)
                                    errMsg = err.Message;
                                else if (detail != null)
                                    errMsg = detail + Environment.NewLine + "Please select a compatible program file.";

                                if (errMsg != null)
                                {
                                    UpdateHistory(errMsg, Color.Red);

                                    MessageBox.Show("STOP: " + errMsg, "Autogen.NET", MessageBoxButtons.OK,
                                         MessageBoxIcon.Stop);
                                }

                                Reset();
                                break;
                            }
                        }
                        else if (isReadIDFail == true && suggestBaud==false)
                        {
                            // so we can't read the product, lets switch baud rate
                           conn.Close();

                           // Toggles between the two offered rates. For example, 115200 becomes
                           // 230400 and 230400 becomes 115200, and any other value, such as 57600,
                           // becomes 230400. suggestBaud allows this retry only once per start.
                           if (connInfo.ConnType == Communications.ConnectionType.Usb)
                           {
                               connInfo.UsbBaudRate = (connInfo.UsbBaudRate == 230400) ? 115200u : 230400u;
                               UpdateHistory("Switching baud rate to " + connInfo.UsbBaudRate, Color.Black);
                           }
                           else if (connInfo.ConnType == Communications.ConnectionType.Serial)
                           {
                               connInfo.BaudRate = ((int)connInfo.BaudRate == 230400) ? SerialBaudRate.Cbr115200 :
                                   SerialBaudRate.Cbr230400;
                               UpdateHistory("Switching baud rate to " + (int)connInfo.BaudRate, Color.Black);
                           }

                           suggestBaud = true;
                           continue;

                        }
                        else
                        {
                            // Without comErr the failure was an exception, already shown by
                            // OnAutogen_ExceptionThrown.
                            conn.Close();
                            if (comErr != null)
                            {
                                UpdateHistory(comErr, Color.Red);

                                MessageBox.Show(comErr, "Autogen.NET", MessageBoxButtons.OK,
                                 MessageBoxIcon.Warning);
                            }
                            Reset();
                            break;
                        }


                        // detect baudrate override to enable expert mode
                        if (isValid == true && this.TargetDev == Target.CFM && !string.IsNullOrWhiteSpace(serialcode))
                        {
                            var strbaudrate = (connInfo.ConnType == Communications.ConnectionType.Usb) ? connInfo.UsbBaudRate.ToString() : 
                                                ((int)connInfo.BaudRate).ToString();

                            if (Autogen.CfmBauds != null)
                            {
                                bool baudChanged, bootVerChanged;
                                if (Autogen.IsExpertModeRequired(connInfo.ConnType, serialcode, bootVersion, strbaudrate,
                                    out baudChanged, out bootVerChanged) == true)
                                {
                                    if (baudChanged || bootVerChanged)
                                    {
                                        Autogen.ForceExpertCmdOn = true;
                                        string detail = null;
                                        if (baudChanged)
                                        {
                                            detail = "Expert Mode forced ON since baud rate will change";
                                            UpdateHistory(detail, Color.SteelBlue);
                                        }

                                        if (bootVerChanged)
                                        {
                                            detail = "Expert Mode forced ON since bool-loader version will change";
                                            UpdateHistory(detail, Color.SteelBlue);
                                        }
                                    }

                                    // warn user that device will get locked if they cancel
                                    var warnUser = false;
                                    // Asks again only when no expert-mode prompt was accepted
                                    // before the connection. A refusal closes the connection and
                                    // resets.
                                    if (!_isExpertModeAlertAck)
                                    {
                                        warnUser = IsExpertModeAlertCancel();
                                    }
                                        
                                    if (warnUser == true)
                                    {
                                        conn.Close();

                                        var detail = "User cancelled programming.";
                                        UpdateHistory(detail, Color.Black);
                                        MessageBox.Show(detail, "Autogen.NET", MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning);
                                        Reset();
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // flag the user that the XML wasn't found, so expert mode is NOT forced ON for the user
                                var detail = "Missing or corrupted baud rate XML file.";
                                UpdateHistory(detail, Color.Red);
                            }
                        }
                    }

                    // Attached for each run and detached again in OnAutogenFinished. The controls
                    // are then locked until Reset runs.
                    Autogen.TimeRemaining += OnTimeRemaining;
                    Autogen.BeginWriting(conn, _firmware, id);
                    _btnStartAuto.Enabled = false;
                    _btnStart.Enabled = false;
                    _btnOpen.Enabled = false;
                    _cmbTarget.Enabled = false;
                    _cmbType.Enabled = false;
                    _btnCancel.Enabled = true;

                    // validation bypassed; nothing left to do
                    if (IsTargValidationBypassed == true)
                        return;
                }
                else
                {
                    // The connection failed: the engine is cancelled, the controls are reset and
                    // the user is told.
                    Autogen.Cancel();
                    Reset();
                    Messages.CannotConnect();
                    break;
                }
            }

            _parent.Activate();
        }

        /// <summary>
        /// Returns true when the user declines an expert-mode prompt. Silent runs and auto-start
        /// runs skip both prompts. The boot-code prompt comes first, then the general expert-mode
        /// warning, and accepting either one sets _isExpertModeAlertAck.
        /// </summary>
        private bool IsExpertModeAlertCancel()
        {
            // splash a message if in expert mode
            if (_isRunSilent == false && _isAutoStartOnConnect == false)
            {
                if (Autogen.ForceExpertCmdOn)
                {
                    if (MessageBox.Show("This file contains Boot code and requires programming in Expert mode",
                        "Autogen.NET", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
                    {
                        return true;
                    }

                    // set flag so we don't get the message more than once
                    _isExpertModeAlertAck = true;
                }

                if (Autogen.Registry.ExpertCommand || Autogen.ForceExpertCmdOn)
                {
                    if (MessageBox.Show("WARNING: Expert Mode is enabled. Do NOT interrupt power " +
                        "to this unit until the upgrade is complete!" + Environment.NewLine +
                        "Do you want to continue?",
                        "Autogen.NET", MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        return true;
                    }

                    // set flag so we don't get the message more than once
                    _isExpertModeAlertAck = true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares a CFM file name against the device's product reply. Example name
        /// "core1_0_v3_r105.elf" gives a name part of "cor", an op type of "v3" from index 8 and a
        /// version of "105" from index 12. The device board name must contain the name part
        /// (case-sensitive), and "V" plus the reply character after "PF2" must equal the op type,
        /// ignoring case. Any out-of-range substring lands in the catch and returns false.
        /// </summary>
        private bool IsTargetValid_CFM(string productInfo, string fileName, out string details, out string fileVersion, 
            out string firmVersion, out Exception error)
        {
            bool isValid = false;
            fileVersion = null;
            firmVersion = null;
            details = null;
            error = null;

            try
            {
                if (string.IsNullOrWhiteSpace(fileName) || fileName.Length < 10 || string.IsNullOrWhiteSpace(productInfo))
                {
                    details = "WARNING! Unable to determine if target device is valid";
                    return false;
                }

                // A name exactly 10 characters long passes the check above but fails this one, so
                // it gets the naming-convention error.
                if (fileName.Length > 10)
                {
                    var firmName = fileName.Substring(0, 3); // feai, fuse or core1
                    var firmIdx = fileName.Substring(3, 5); // .0_v3, 0_v3, 1_v3
                    var firmOpType = fileName.Substring(8, 2); // v3, v2
                    var ver = fileName.Replace(".elf", "").Substring(12, 3);

                    int outVer;
                    // A non-numeric version records an error but checking still continues. isValid
                    // can therefore be true with error set, and OnStart only reads error when
                    // isValid is false.
                    if (Int32.TryParse(ver, out outVer))
                        fileVersion = ver;
                    else
                    {
                        details = "Not a valid CFM program file. Invalid version format.";
                        error = new Exception(details);
                    }

                    int idx = productInfo.IndexOf("PF2");
                    // Needs more than 30 characters from the "PF2" match onward. That covers every
                    // fixed offset read below, the furthest being idx + 16 for the 12-character
                    // field.
                    if (idx != -1 && productInfo.Length - idx > 30)
                    {
                        var pf2 = productInfo.Substring(idx, 5);
                        var fuse = productInfo.Substring(idx+5, 12);
                        var opType = "V" + productInfo.Substring(idx + 5, 1); // 'v' or 'V'
                        var prodType = productInfo.Substring(idx + 19, 1); // '1', '2', '3', ...

                        // convert '3' to CORE...
                        var prodEnum = GetProductEnum(prodType);              // target device type
                        var board = prodEnum.ToString();

                        // compare 'core <v3>' to 'CORE V3'
                        isValid = board.Contains(firmName) &&
                            opType.Equals(firmOpType, StringComparison.OrdinalIgnoreCase);
                        string sValid = (isValid == true) ? "Valid" : "NOT VALID";
                        details = String.Format("Target device is {0}: {1} {2} ", sValid, board, opType);

                        // The 12 characters after the 5-character marker field supply the device's
                        // version digits, and also the op-type character at their first position.
                        firmVersion = ExtractVer(fuse);
                    }
                    else
                    {
                        // no product data
                        details = String.Format("Invalid target response: {0}", productInfo);
                        error = new Exception(details);
                    }
                }
                else
                {
                    details = "Not a valid CFM program file. Please check file naming convention.";
                    error = new Exception(details);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            return isValid;
        }

        /// <summary>
        /// Removes dots, then keeps digits up to the first non-digit. Example: "1.2.3x..." gives
        /// "123". A first character that isn't a digit gives null.
        /// </summary>
        private string ExtractVer(string firmVer)
        {
            string retVal = null;

            firmVer = firmVer.Replace(".", "");

            foreach (var c in firmVer)
            {
                int outNum;
                var isNum = Int32.TryParse(c.ToString(), out outNum);
                if (!isNum)
                    break;

                retVal += outNum.ToString();
            }

            return retVal;
        }

        /// <summary>
        /// Checks an LPA file name against the device reply. The first 6 characters of the file
        /// name must equal the 6 characters starting at "LPA" in the reply, ignoring case. The
        /// character that follows in the reply must not be whitespace. File names of 14 characters
        /// or fewer are rejected as badly named.
        /// </summary>
        private bool IsTargetValid_LPA(string productInfo, string fileName, out string details, out Exception error)
        {
            bool isValid = false;
            details = null;
            error = null;

            try
            {
                if (string.IsNullOrWhiteSpace(fileName) || fileName.Length < 10 || string.IsNullOrWhiteSpace(productInfo))
                {
                    details = "WARNING! Unable to determine if target device is valid";
                    return false;
                }

                // lpa56b_v5_2_1.elf
                // lpa56bblack_v2_1_1.elf
                // lpa56bblue_v2_1_1.elf

                if (fileName.Length > 14)
                {
                    var firmName = fileName.Substring(0, 6); // LPA56B
                    var firmIdx = fileName.Substring(8, 5);  // 5_2_1
                    var firmOpType = fileName.Substring(6, 1); // b

                    // check target information
                    int idx = productInfo.IndexOf("LPA");
                    // Needs more than 20 characters from the "LPA" match onward. The longest read,
                    // the first Substring, also relies on the reply being longer than 6
                    // characters.
                    if (idx != -1 && productInfo.Length - idx > 20)
                    {
                        var opID = productInfo.Substring(0, productInfo.Length - 6); // LPA56b
                        var opType = productInfo.Substring(idx, 6); // LPAb
                        var opVer = productInfo.Substring(idx + 6, 1); // 5.2.1

                        // compare 'core <v3>' to 'CORE V3'
                        isValid = opType.Equals(firmName, StringComparison.OrdinalIgnoreCase) &&
                            !string.IsNullOrWhiteSpace(opVer); // allow blank for now 2014-07-15

                        string sValid = (isValid == true) ? "Valid" : "NOT VALID";
                        details = String.Format("Target device is {0}: {1} ver: '{2}' ", sValid, opType, opVer);
                    }
                    else
                    {
                        // no product data
                        details = String.Format("Invalid target response: {0}", productInfo);
                        error = new Exception(details);
                    }
                }
                else
                {
                    details = "Not a valid LPA program file. Please check file naming convention.";
                    error = new Exception(details);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            return isValid;
        }


        /// <summary>
        /// Parses ignoring case. As with any Enum.TryParse, a numeric string such as "3" maps to
        /// that underlying value even if no member is defined for it. Text that matches no member
        /// gives ProductId.Unknown.
        /// </summary>
        private ProductId GetProductEnum(string id)
        {
            ProductId prod;
            if (Enum.TryParse<ProductId>(id, true, out prod))
                return prod;

            return ProductId.Unknown;
        }


        private void UpdateHistoryStart(ConnectionInfo cinfo, bool forceExpertCmdOn, string file, string device)
        {
            var s = new System.Text.StringBuilder();
            s.Append(String.Format("Programming initiated at {0}{1}",
                DateTime.Now.ToString("h:mm:ss tt  (dd-MMM-yy)"), Environment.NewLine));
            s.Append(String.Format("File: {0}{1}", @file, Environment.NewLine));
            s.Append(String.Format("Device: {0}{1}", device, Environment.NewLine));
            s.Append(String.Format("Expert Mode is {0}{1}", forceExpertCmdOn ? "ON" : "OFF", Environment.NewLine));

            // Adds one line for the connection type in use. Any other type adds nothing.
            switch (cinfo.ConnType)
            {
                case Talrenix.Communications.ConnectionType.Ethernet:
                    s.Append(String.Format("Ethernet IP = {0}; Port = {1}{2}", cinfo.IPAddress, cinfo.TcpPort, Environment.NewLine));
                    break;
                case Talrenix.Communications.ConnectionType.Serial:
                    s.Append(String.Format("Serial Port = {0}{1}", cinfo.ComPort, Environment.NewLine));
                    break;
                case Talrenix.Communications.ConnectionType.Usb:
                    s.Append(String.Format("USB Port = {0}", cinfo.UsbSerialNumber));
                    break;
            }

            UpdateHistory(s.ToString(), Color.SteelBlue);
        }

        private void UpdateHistoryEnd()
        {
            var s = new System.Text.StringBuilder();
            s.Append(String.Format("Programming completed at {0}{1}",
                DateTime.Now.ToString("h:mm:ss:tt"), Environment.NewLine));
            s.Append(String.Format("Records: {0}", _lblCount.Text));
            UpdateHistory(s.ToString(), Color.Green);
        }

        /// <summary>
        /// Called with no arguments, it logs a blank black line. OnAutogenFinished uses that to
        /// space out runs.
        /// </summary>
        public void UpdateHistory(string message = "", bool appendNewLine = true)
        {
            // default textColor
            UpdateHistory(message, Color.Black, appendNewLine);
        }

        /// <summary>
        /// Builds the event args with an optional trailing newline and raises HistoryUpdate, which
        /// runs on the caller's thread.
        /// </summary>
        public void UpdateHistory(string message, Color textColor, bool appendNewLine = true)
        {
            string append = appendNewLine ? Environment.NewLine : "";

            var eventArgs = new HistoryEventArgs()
            {
                HistoryEvent = message + append,
                TextColor = textColor
            };

            if (HistoryUpdate != null)
                HistoryUpdate(this, eventArgs);
        }

        /// <summary>
        /// Asks for confirmation first, and any answer other than Yes leaves the run going. On Yes
        /// it logs the cancel time and the record count reached, cancels the engine and resets the
        /// controls.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            if (_progress.InvokeRequired)
            {
                _progress.BeginInvoke(new EventHandler(OnCancel), sender, e);
                return;
            }

            if (Messages.SureCancel() != DialogResult.Yes)
            {
                _parent.Activate();
                return;
            }

            UpdateHistory(string.Format("Programming cancelled at {0}", DateTime.Now.ToString("h:mm:ss tt  (dd-MMM-yy)")), Color.Red);
            UpdateHistory(string.Format("Records: {0}{1}", _lblCount.Text, Environment.NewLine), Color.Red);

            Autogen.Cancel();
            Reset();
        }

        /// <summary>
        /// Returns the controls to idle. EnableStartButton enables the cancel button, then
        /// SwitchCloseToCancel(false) turns it into "Close". Reversing the two calls would leave
        /// Close enabled only by EnableStartButton's line, with the same result. It also zeroes the
        /// progress bar and clears the writing and forced expert flags.
        /// </summary>
        void Reset()
        {
            _isWriting = false;
            Autogen.ForceExpertCmdOn = false;
            EnableStartButton();
            SwitchCloseToCancel(false);
            SetRecCount(null);

            _btnOpen.Enabled = true;
            _cmbTarget.Enabled = true;
            _cmbType.Enabled = true;

            _progress.Value = 0;

            _parent.Activate();
        }

        /// <summary>
        /// Example: with 1234 records, SetRecCount("00042") shows "00042/01234" and SetRecCount()
        /// shows "00000/01234". Before any file is opened it shows "00000/00000".
        /// </summary>
        private void SetRecCount(string recs = null)
        {
            if (recs != null && this._firmware != null)
                _lblCount.Text = recs + "/" + _firmware.Count.ToString().PadLeft(5, '0');
            else if (this._firmware != null)
                _lblCount.Text = "00000/" + _firmware.Count.ToString().PadLeft(5, '0');
            else
                _lblCount.Text = "00000/00000";
        }

        /// <summary>
        /// Detaches the erase, record, finish and time-remaining handlers and cancels any running
        /// job. The class does not implement IDisposable, so a caller must invoke this method
        /// explicitly.
        /// </summary>
        public void Dispose()
        {
            Autogen.Erasing -= OnAutogenErasing;
            Autogen.RecordProcessed -= OnAutogenRecordSent;
            Autogen.Finished -= OnAutogenFinished;
            Autogen.TimeRemaining -= OnTimeRemaining;
            Autogen.Cancel();
        }

        /// <summary>
        /// Passing null turns the per-record debug output off again.
        /// </summary>
        public void SetDebugger(Action<string> handler)
        {
            _debughandler = handler;
        }
    }
}
