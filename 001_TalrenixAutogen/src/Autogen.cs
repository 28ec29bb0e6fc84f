using Microsoft.CSharp;
using Talrenix.Communications;
using Talrenix.Utilities;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Talrenix.Autogen
{
    /// <summary>
    /// This static class is used to send firmware programming instructions
    /// to a device using the serial or USB communication port of a computer.
    /// </summary>
    public static class Autogen
    {
        #region Members

        /// <summary>
        /// The name of this library.
        /// </summary>
        public const string Name = "Autogen.NET";

        private static readonly AutogenRegistry _reg;
        
		private static Configuration _config = new Configuration();

        private static System.Xml.Serialization.XmlSerializer _serial;

        private static IList<Configuration> _configs = null;
        private static IList<CfmBaudrate> _cfmBauds = null;

        private static Connection _connection = null;
        
        private static PredicateEventHandler<ResponseEventArgs> ResponseHandler=DefaultResponseHandler;
        
        private static ByteBuilder _bbBuff = new ByteBuilder();

        private const int ErrorTolerance = 3;
        
        private const int TimeInterval = 1000;

        private const int AutoPowerInterval=1000;
        
        private const int MsgDelay = 300;
        
        private static int _count = 0;
        
        private static bool _cancelled = false;
        
        private static Thread _thread;
        
        private static string _address;
        
        private static Connection _conn;
        
        private static System.Collections.Generic.List<Instruction> _firmware;
        
        private static Queue<TimeSpan> _times = new Queue<TimeSpan>();
        
        private static System.Threading.Timer _timer = new System.Threading.Timer(TimerTick, null,
            System.Threading.Timeout.Infinite, TimeInterval);

        #endregion

        #region Constructors

        static Autogen()
        {
            if (!Directory.Exists(AutogenRegistry.DirPath))
            {
                Directory.CreateDirectory(AutogenRegistry.DirPath);
            }

            _reg = new AutogenRegistry();
            _reg.Reload();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The configuration object containing information for the device being upgraded.
        /// </summary>
        public static Configuration CF
        {
            get { return _config; }
            set { _config = value; }
        }
        
        /// <summary>
        /// The Autogen configuration registry object.
        /// </summary>
        public static AutogenRegistry Registry
        {
            get { return _reg; }
        }

        /// <summary>
        /// The <see cref="System.Collections.Generic.IList{T}"/> list of 
        /// Autogen configurations.
        /// </summary>
        public static IList<Configuration> Configs
        {
            get { return _configs; }
        }

        /// <summary>
        /// The <see cref="System.Collections.Generic.IList{T}"/> list of
        /// Crypton baudrates.
        /// </summary>
        public static IList<CfmBaudrate> CfmBauds
        {
            get { return _cfmBauds; }
        }

        /// <summary>
        /// Returns a <see cref="System.Xml.Serialization.XmlSerializer"/> for serializing
        /// Autogen objects to XML documents.
        /// </summary>
        public static System.Xml.Serialization.XmlSerializer Serializer
        {
            get 
            {
                if (_serial == null)
                {
                    _serial = new System.Xml.Serialization.XmlSerializer(typeof(Configuration));
                }

                return _serial; 
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the configuration files specified in the autogen configuration file.
        /// </summary>
        /// <param name="configPath">The path to the directory containing the configuration files.</param>
        /// <returns><code>true</code> if config file list is greater than 0; otherwise <code>false</code>.</returns>
        public static bool LoadConfiguration(string configPath)
        {
            _configs = Configuration.Parse(configPath);

            CF.ForceAutoDetectPower = false;

            if (Registry.ReceiveTimeout < CF.MinimumReceiveTimeout)
            {
                Registry.ReceiveTimeout = CF.MinimumReceiveTimeout;
            }

            return _configs.Count > 0;
        }

        public static bool LoadBaudrates(string baudPath)
        {
            _cfmBauds = CfmBaudrate.Parse(baudPath);

            return _cfmBauds.Count > 0;
        }

        public static Connection GetConnection()
        {
            return _connection;
        }

        public static bool ConnectHandler(ConnectEventArgs e, out Connection c)
        {
            c = null;

            switch (e.ConnectionType)
            {
                case ConnectionType.Ethernet:
                    c = ConnectionFactory.CreateTcpConnection(e.ConnectionInfo.IPAddress, e.ConnectionInfo.TcpPort);
                    
                    Registry.AC.IPAddress = e.ConnectionInfo.IPAddress.ToString();
                    Registry.AC.TcpPort = e.ConnectionInfo.TcpPort;
                    Registry.AC.IsDigiModule = e.ConnectionInfo.IsDigiModule;
                    break;

                case ConnectionType.Serial:
                    SerialConnection serialcon = ConnectionFactory.CreateSerialConnection(e.ConnectionInfo.ComPort, 
                        e.ConnectionInfo.BaudRate, SerialConnection.ReceiveMode.SynchronizedLoop);
                    
                    c = serialcon;
                    
                    Registry.AC.ComPort = e.ConnectionInfo.ComPort;
                    break;

                case ConnectionType.Usb:
                    UsbConnection usbconnection = ConnectionFactory.CreateUsbConnection(e.ConnectionInfo.UsbSerialNumber,
                        e.ConnectionInfo.UsbBaudRate);

                    usbconnection.LatencyTimer = CF.UsbLatencyTimer;
                    c = usbconnection;

                    Registry.AC.UsbSerialNumber = e.ConnectionInfo.UsbSerialNumber;

                    break;
                default:
                    break;
            }

            if (c != null)
            {
                c.BufferHandler = new BufferEventHandler(BufferHandler);

                if (!string.IsNullOrEmpty(CF.CustomReceiveHandler))
                {
                    var response = CodeGenerator.CSharpGenerate(CF.CustomReceiveHandler);

                    if (response == null)
                    {
                        MessageBox.Show("The custom receive handler defined in the configuration " +
                            "did not compile properly, reverting to default handler.", Name, 
                            MessageBoxButtons.OK, MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button1);

                        ResponseHandler = DefaultResponseHandler;
                    }
                    else
                    {
                        ResponseHandler = response;
                    }
                }
                else
                {
                    ResponseHandler = DefaultResponseHandler;
                }

                try
                {
                    c.SendTimeout = Registry.SendTimeout;
                    c.ReceiveTimeout = Registry.ReceiveTimeout;
                }
                catch (NotSupportedException)
                {
                }
                
                _connection = c;

                if (c.Open())
                {
                    Registry.AC.ConnectionType = (int)e.ConnectionType; // set here so value is available upon return
                    Registry.Save();
                    return true;
                }
                else
                {
                    c.Dispose();
                }
            }

            return false;
        }

        public static void CloseConnection(Connection c)
        {
            if (c != null)
            {
                c.Dispose();
                _connection = null;
            }
        }

        static System.Collections.IEnumerable BufferHandler(object o, BufferEventArgs bea)
        {
            for (int i = bea.Offset; i < bea.Count; i++)
            {
                yield return bea.Bytes[i];
            }
        }

        public static void WaitDelay(double millSecs)
        {
            DateTime dtStart = DateTime.Now;
            TimeSpan diffTime = DateTime.Now - dtStart;
            while (diffTime.TotalMilliseconds < millSecs)
            {
                diffTime = DateTime.Now - dtStart;
            }
        }

        private static bool DefaultResponseHandler(object o, ResponseEventArgs e)
        {
            // Device will echo back every character sent to it, so easier to also 
            // check on received data here.
            if (e.Instruction.Name == "PF001" || e.Instruction.Name == "ID")
            {
                _bbBuff.Append((byte)e.Object);

                if (_bbBuff[_bbBuff.Length - 1] == 0x0D)
                {
                    _bbBuff.Remove(0, _bbBuff.Length);

                    return true;
                }

                return false;
            }
            else
            {
                if ((byte)e.Object == 0x0D)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private static Instruction SendCommand(char stx, string command, string address=null)
        {
            Instruction inst = new Instruction(ResponseHandler);

            var sb = new System.Text.StringBuilder();

            sb.Append(stx);
            
            if (!String.IsNullOrEmpty(address))
            {
                sb.Append(address);
            }
            
            sb.Append(command);
            sb.Append(Instruction.GetChecksum(sb.ToString()));

            sb.Append("\r");
            
            inst.Command = CommOps.GetBytes(sb.ToString());

            inst.Name = command;

            return inst;
        }

        public static List<Instruction> GenerateFirmware(char stx, string path, out string errMsg)
        {
            errMsg = null;
            List<Instruction> firmware = new List<Instruction>();

            using (StreamReader sr = new StreamReader(path))
            {
                int lineNo=1;
                bool eof = false;
                String line;

                while (!sr.EndOfStream)
                {
                    while (!string.IsNullOrEmpty(line = sr.ReadLine()))
                    {
                        if (eof)
                        {
                            Messages.FileRecsMissing(lineNo, out errMsg) ;
                            return firmware;
                        }
                        else if (!IsLineVerified(line, lineNo++, out errMsg))
                        {
                            return firmware;
                        }
                    }

                    eof = true;
                } // check at line level
                
                sr.BaseStream.Position = 0;
                
                while (!string.IsNullOrEmpty(line = sr.ReadLine()))
                {
                    line = stx + line.Substring(0, line.Length - 2);
                    char checksum = Instruction.GetChecksum(line);

                    Instruction inst = new Instruction(ResponseHandler); // must create the firmware object first
                    inst.Command = CommOps.GetBytes(line + checksum + "\r");

                    firmware.Add(inst);
                }
            }

            return firmware;
        }
        
        private static bool IsLineVerified(string line, int lineNo, out string errMsg)
        {
            errMsg = null;

            try
            {
                int length = line.Length - 4;
                
                if ((length % 2) == 0)
                {
                    string data = line.Substring(2, length);
                    int lastByte = int.Parse(line.Substring(line.Length - 2), System.Globalization.NumberStyles.HexNumber);
                    
                    int checksum = 0;
                    
                    for (int i = 0; i < length; i += 2)
                    {
                        string byteData = data.Substring(i, 2);
                        checksum += int.Parse(byteData, System.Globalization.NumberStyles.HexNumber);
                        checksum = (checksum & 0xFF);
                    }
                    
                    checksum = 0xFF - checksum;
                    
                    if (checksum != lastByte && lineNo > 1) // MK400 v1.0.59 weirdness
                    {
                        Messages.FileDataError(lineNo, out errMsg);
                        
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    Messages.FileDataError(lineNo, out errMsg);
                    
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Name, MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            }
            return false;
        }

        public static Configuration Find(string filename)
        {
            foreach (Configuration c in Configs)
            {
                if (c != null)
                {
                    if (Regex.IsMatch(filename, c.RegexPattern,  RegexOptions.IgnoreCase))
                    {
                        return c;
                    }
                }
            }

            return null;
        }
        
        public static bool IsExpertModeRequired(ConnectionType connType, string newVer, string oldVer, 
            string workingBaudrate, out bool isBaudChanged, out bool isBootVerChange)
        {
            bool isExpertMode = false;
            isBootVerChange = false;
            isBaudChanged = false;

            string newBaudrate = null;
            string oldBootloadVer = null;
            string newBootloadVer = null;

            string minFWVer = CfmBauds[0].FirmwareVer;
            string maxFWVer = CfmBauds[CfmBauds.Count-1].FirmwareVer;


            if (String.Compare(newVer, minFWVer) < 0)
            {
                // forces default working baudrate
                newVer = minFWVer;
            }

            if (String.Compare(oldVer, minFWVer) < 0)
            {
                // forces default working baudrate
                oldVer = minFWVer;
            }

            foreach (CfmBaudrate c in CfmBauds)
            {
                if (c != null)
                {
                    if (String.Compare(newVer, c.FirmwareVer) >= 0)
                    {
                        if (connType == ConnectionType.Usb)
                        {
                            newBaudrate= c.BaudrateUSB;
                        }
                        else if (connType == ConnectionType.Serial)
                        {
                            newBaudrate = c.BaudrateCOM;
                        }
                    }

                    if (String.Compare(oldVer, c.FirmwareVer) >= 0)
                    {
                        oldBootloadVer = c.BootloadVer;
                    }

                    if (String.Compare(newVer, c.FirmwareVer) >= 0)
                    {
                        newBootloadVer = c.BootloadVer;
                    }
                }
            }

            if (connType != ConnectionType.Ethernet)
            {
                if (!workingBaudrate.Equals(newBaudrate))
                {
                    isBaudChanged = true;
                    isExpertMode = true;
                }
            }

            if ( (oldBootloadVer != null) && (newBootloadVer != null))
            {
                isBootVerChange = !oldBootloadVer.Equals(newBootloadVer);

                isExpertMode = true;
            }

            return isExpertMode;
        }

        #endregion

        #region Events
        /// <summary>
        /// Occurs when the device being programmed enters the erase
        /// loop.
        /// </summary>
        public static event EventHandler Erasing;

        /// <summary>
        /// Occurs when a record has been processed by a device
        /// during the programming loop.
        /// </summary>
        public static event EventHandler<RecordProcessedEventArgs> RecordProcessed;
        
        /// <summary>
        /// Occurs when the write progress has completed.
        /// </summary>
        public static event EventHandler<FinishedEventArgs> Finished;
        
        /// <summary>
        /// Occurs when time remaining has been calculated in the programming loop.
        /// </summary>
        public static event EventHandler<TimeRemainingEventArgs> TimeRemaining;
        
        /// <summary>
        /// Occurs when an exception has been thrown in the programming loop.
        /// </summary>
        public static event EventHandler ExceptionThrown;
        
        /// <summary>
        /// Occurs when the device reports an error in the programming loop.
        /// </summary>
        public static event EventHandler ErrorCodeDetection;

        public static event EventHandler<HistoryEventArgs> ProgramStatus;

        #endregion

        #region Write Interface

        /// <summary>
        /// Gets a value indicating whether the write loop is currently executing.
        /// </summary>
        public static bool Running
        {
            get { return (_thread != null); }
        }

        public static bool ForceExpertCmdOn { get; set; }

        /// <summary>
        /// Initiates the device write loop.
        /// </summary>
        /// <param name="c">The <see cref="Connection"/> object to use to send messages to the device.</param>
        /// <param name="firmware">The list of coded <see cref="Instruction"/> objects to send to the device.</param>
        /// <param name="address">The targeted device address.</param>
        /// <returns>A value indicating whether the write process has started successfully.</returns>
        public static bool BeginWriting(Connection c, List<Instruction> firmware, string address = null)
        {
            // Ensure timer is not still active
            Monitor.Enter(_timer);
            Monitor.Exit(_timer);

            _timer.Change(TimeRemaining == null ? System.Threading.Timeout.Infinite : TimeInterval, TimeInterval);
            
            _cancelled = false;
            
            _conn = c;
            _firmware = firmware;
            // Records are made when the file is opened, before the connection sets its handler.
            foreach (Instruction record in firmware)
                record.ResponseHandler = ResponseHandler;
            _address = address;
            _times.Clear();

            if (!_conn.Connected)
            {
                if (!_conn.Open())
                {
                    return false;
                }
            }

            _thread = new System.Threading.Thread(WriteThread);
            _thread.IsBackground = true;
            _thread.Start();

            return true;
        }

        static void TimerTick(object state)
        {
            TimeSpan elapsedTime = new TimeSpan(0, 0, 0); // zero

            try
            {
                int recs = _times.Count;

                while (_times.Count>0)
                {
                    elapsedTime = elapsedTime.Add(new TimeSpan(0, 0, 0, 0, (int)_times.Dequeue().TotalMilliseconds));
                }

                if (recs > 0)
                {
                    float seconds = (float)elapsedTime.TotalMilliseconds / recs / 1000;
                    int remaining = (int)(((_firmware.Count - _count) * seconds) + 0.5F);

                    TimeRemaining.Invoke(null, new TimeRemainingEventArgs(new TimeSpan(0, 0, remaining)));
                }
            }
            catch { }
        }

        /// <summary>
        /// Cancels the firmware programming loop.
        /// </summary>
        public static void Cancel()
        {
            _cancelled = true;

            _conn?.CancelProcess();
        }
        
        /// <summary>
        /// Resets this object.
        /// </summary>
        public static void Reset()
        {
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
            }

            _conn = null;
            _firmware = null;
            _thread = null;
        }

        public static bool ReadID(Connection c, ConnectionInfo cinfo, Target targetDev, out string productInfo, out string errMsg, out bool checkBaud)
        {
            bool isTargetIdentified=false;
            productInfo = null;
            checkBaud = false;

            errMsg = null;
            _cancelled = false;

            try
            {
                _conn = c;

                if (!_conn.Connected)
                {
                    if (!_conn.Open())
                    {
                        errMsg = "Failed to open communication channel. Please check connection settings.";
                        return false;
                    }
                }

                Instruction idInstruction = null;

                if (targetDev == Target.CFM)
                {
                    idInstruction = SendCommand(CF.STX, "PF001");
                }
                else if (targetDev == Target.LPA)
                {
                    idInstruction = SendCommand(CF.STX_LPA_ID, "ID");
                }

                if (targetDev == Target.Unknown)
                {
                    errMsg = "File specifies invalid target device. Please select a compatible program file.";
                }
                else
                {
                    if (idInstruction != null)
                    {
                        if (_cancelled)
                        {
                            errMsg = "User cancelled programming sequence.";
                            _cancelled = false;
                        }
                        else
                        {
                            UpdateProgramStatus("Sent ReadID command: " + idInstruction.Name + " ...", Color.Black);

                            int timeout = cinfo.ConnType == ConnectionType.Usb ? 1000 : CF.MinimumReceiveTimeout;
                            
                            if (_conn.Process(timeout, idInstruction) == ProcessError.None)
                            {
                                productInfo = CommOps.GetString(_conn.ReceivedData.ToArray()).Replace("\r", "");

                                UpdateProgramStatus("Target resp: " + productInfo, Color.Green);

                                isTargetIdentified = true;
                            }
                            else
                            {
                                checkBaud = (cinfo.ConnType != ConnectionType.Ethernet);
                                errMsg = "Failed to receive target information. Please check connection settings.";

                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (ExceptionThrown != null)
                {
                    ExceptionThrown(ex, null);
                }
            }
            
            return isTargetIdentified;
        }

        public static void UpdateProgramStatus(string message, Color textColor)
        {
            HistoryEventArgs e = new HistoryEventArgs();
            e.HistoryEvent = message;
            e.TextColor = textColor;

            ProgramStatus?.Invoke(null, e);
        }

        static void WriteThread()
        {
            bool lastStateOk = false;
            
            try
            {
                Monitor.Enter(_timer);

                Instruction startInstruction = null;
                
                bool isModeSet = false;
                bool autoPower;

                if (!string.IsNullOrEmpty(CF.StartCommand))
                {
                    autoPower = CF.AutoDetectPower == null ? Registry.AutoPower : CF.AutoDetectPower.Value;

                    if (CF.ForceAutoDetectPower == true)
                    {
                        autoPower = true;
                    }

                    int siCount = 0;

                    startInstruction = SendCommand(CF.STX, CF.StartCommand, _address);

                    while (true)
                    {
                        // Send start command
                        if (_cancelled)
                        {
                            return;
                        }

                        siCount++;

                        UpdateProgramStatus("Sent start command: " + startInstruction.Name + " ...", Color.Black);
                        
                        if (_conn.Process(_conn.ReceiveTimeout, startInstruction) == ProcessError.None)
                        {
                            isModeSet = true;

                            System.Threading.Thread.Sleep(MsgDelay);

                            UpdateProgramStatus("Programming mode is set.", Color.Green);
                            
                            if (RecordProcessed != null)
                            {
                                RecordProcessed(null, new RecordProcessedEventArgs(0, startInstruction));
                            }
                        }

                        if ((isModeSet == true) || (autoPower == false))
                        {
                            break;
                        }
                        else
                        {
                            if (siCount > 5)
                            {
                                // Prompt once only (kludge)
                                siCount = 0;

                                MessageBox.Show("Failed to set program mode. Please check baud rate setting.", 
                                    Autogen.Name, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                            MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);

                                break;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(AutoPowerInterval);
                            }
                        }
                    }
                }
                
                int startupCmdTimeout = Registry.StartCommandTimeout;
                
                if (startupCmdTimeout > 0)
                {
                    System.Threading.Thread.Sleep(startupCmdTimeout);
                }

                if (isModeSet)
                {
                    //  Only send "QUERY BOOTLOADER MODEL" while bootloader is active
                    if (Registry.ExpertCommand ||
                        Autogen.ForceExpertCmdOn)
                    {
                        Instruction expertInstruction = Autogen.SendCommand(CF.STX, CF.ExpertCommand, null);
                        
                        UpdateProgramStatus("Sent Expert command: " + CF.ExpertCommand + " ...", Color.Black);

                        var pe = _conn.Process(expertInstruction);

                        if (pe == ProcessError.None)
                        {
                            System.Threading.Thread.Sleep(MsgDelay);

                            UpdateProgramStatus("Expert mode set.", Color.Green);
                            
                            if (RecordProcessed != null)
                            {
                                RecordProcessed(null, new RecordProcessedEventArgs(0, expertInstruction));
                            }
                        }
                        else if (pe == ProcessError.ReceiveTimeout)
                        {
                            if (ErrorCodeDetection != null)
                            {
                                ErrorCodeDetection("Expert command receive timeout.", null);
                            }
                        }
                    }
                }

                if (!isModeSet)
                {
                    if (ErrorCodeDetection != null)
                    {
                        ErrorCodeDetection("Failed to respond to Start command: " + startInstruction.Name, null);
                    }
                }
                else
                {
                    int pauseTimeout = Registry.PauseTimeout;
                    
                    int errRetries = 0;
                    int sent = 0;

                    _count = 0;

                    int recordsToSend = _firmware.Count;
                    
                    if (recordsToSend > 0)
                    {
                        System.Threading.Thread.Sleep(Autogen.MsgDelay);

                        UpdateProgramStatus("Erasing program...", Color.Red);

                        if (Erasing != null)
                        {
                            Erasing(null, null);
                        }
                    }

                    for (int i = 0; i < recordsToSend; ++i)
                    {
                        if (pauseTimeout > 0)
                        {
                            System.Threading.Thread.Sleep(pauseTimeout);
                        }

                        var timeAtSend = DateTime.Now;

                        int receiveTimeout;
                        var slowErase = false;
                        
                        if ((_firmware[i].Command[2] == 0x37) || 
                            (_firmware[i].Command[2] == 0x38) || 
                            (_firmware[i].Command[2] == 0x39))
                        {
                            slowErase = true;
                            receiveTimeout = 500;

                            sent++;
                        }
                        else
                        {
                            receiveTimeout = _conn.ReceiveTimeout;
                        }
 
                        var retMsg = ""; 
                        var rcvStatus = AGErrorCodes.Error;
                        var aborted = false;

                        var err = _conn.Process(receiveTimeout, _firmware[i]); // send newline delimited instructions that have already been formatted

                        if (i == 0)
                        {
                            if (!_cancelled)
                            {
                                UpdateProgramStatus("Programming...", Color.Black);
                            }
                        }
                        
                        while (true)
                        {
                            if (_cancelled)
                            {
                                return;
                            }
                            
                            if (!slowErase)
                            {
                                if (err != ProcessError.None)
                                {
                                    rcvStatus = AGErrorCodes.Illegal;
                                    var errString = GetProcessErrorString(err);
                                 
                                    if (!string.IsNullOrEmpty(errString))
                                    {
                                        retMsg = string.Format("{0}: {1}", errString, 
                                            _firmware[i].ToString().Substring(4,12));
                                        errRetries++;
                                    }
                                }
                                else
                                {
                                    rcvStatus = EvaluateResponse(_conn.ReceivedData);
                                 
                                    if (Autogen.CF.IgnoreChecksum != null)
                                    {
                                        if (Autogen.CF.IgnoreChecksum == true)
                                        {
                                            rcvStatus = AGErrorCodes.Ignore;
                                        }
                                    }
                                    
                                    switch (rcvStatus)
                                    {
                                        case AGErrorCodes.Checksum:
                                            errRetries++;
                                            retMsg = string.Format("Checksum error. Retry {0}: {1}", errRetries,
                                                _firmware[i].ToString().Substring(4, 12));
                                            break;
                                        case AGErrorCodes.Error:
                                            errRetries++;
                                            retMsg = string.Format("Program error. Retry {0}: {1}", errRetries, 
                                                _firmware[i].ToString().Substring(4, 12));
                                            break;
                                        case AGErrorCodes.Illegal:
                                            errRetries++;
                                            retMsg = string.Format("Illegal command: {0}." +
                                                " Programming aborted.", _firmware[i].ToString());
                                            break;
                                        case AGErrorCodes.None:
                                        case AGErrorCodes.Ignore:
                                            errRetries = 0;
                                            sent++;
                                            break;
                                        default:
                                            errRetries = 0;
                                            sent++;
                                            break;
                                    }
                                }
                            }// otherwise assume OK with zero retry
                            
                            _conn.ReceivedData.Clear();

                            var timeAtReceive = DateTime.Now;
                            _times.Enqueue(timeAtReceive - timeAtSend);

                            // halt after too many receive errors
                            if (errRetries > Autogen.ErrorTolerance)
                            {
                                aborted = true;
                                break;
                            }
                            else if (((rcvStatus == AGErrorCodes.Illegal) || (errRetries > 0)) && !string.IsNullOrEmpty(retMsg))
                            {
                                if (ErrorCodeDetection != null)
                                {
                                    ErrorCodeDetection(retMsg, null);
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        if (aborted)
                        {
                            break;
                        }

                        if (RecordProcessed != null)
                        {
                            RecordProcessed(null, new RecordProcessedEventArgs(++_count, _firmware[i]));
                        }
                    }

                    lastStateOk = (sent >= recordsToSend);
                }
            }
            catch (System.Exception ex)
            {
                if (ExceptionThrown != null)
                {
                    ExceptionThrown(ex, null);
                }
            }
            finally
            {
                _timer.Change(System.Threading.Timeout.Infinite, TimeInterval);

                Reset();

                if (Finished != null)
                {
                    Finished(null, new FinishedEventArgs(lastStateOk, _cancelled));
                }

                Monitor.Exit(_timer);
            }
        }

        private static string GetProcessErrorString(ProcessError pe)
        {
            string str = null;

            switch (pe)
            {
                case ProcessError.Cancelled:
                    str = "Cancelled by user";
                    break;
                case ProcessError.DisconnectedUsb:
                    str = "USB disconnected";
                    break;
                case ProcessError.FatalException:
                    str = "Fatal exception error";
                    break;
                case ProcessError.None:
                    str = "No error";
                    break;
                case ProcessError.ReceiveError:
                    str = "Receive error";
                    break;
                case ProcessError.ReceiveTimeout:
                    str = "Receive timeout";
                    break;
                case ProcessError.SendError:
                    str = "Send error";
                    break;
                case ProcessError.SendTimeout:
                    str = "Send timeout";
                    break;
                default:
                    str = "Unknown error";
                    break;

            }

            return str;
        }

        /// <summary>
        /// Given the <see cref="System.Collections.Generic.List{T}"/> object containing
        /// raw bytes, evaluates the target device response.
        /// </summary>
        /// <param name="response">The <see cref="System.Collections.Generic.List{T}"/>
        /// object containing the device response to evaluate.</param>
        /// <returns>An <see cref="AGErrorCodes"/> enumeration member.</returns>
        static AGErrorCodes EvaluateResponse(List<byte> response)
        {
            if (response != null)
            {
                if (response.Count > 1)
                {
                    for (int i = (response.Count - 1); i >= 0; --i)
                    {
                        if (response[i] == (byte)AGErrorCodes.None)
                        {
                            if (i - 1 >= 0)
                            {
                                return (AGErrorCodes)Convert.ToChar(response[i - 1]);
                            }
                        }
                    }
                }
            }

            return AGErrorCodes.Error;
        }
        #endregion

        
    }
}
