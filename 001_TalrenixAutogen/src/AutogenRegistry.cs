using System;
using System.Xml.Serialization;
using Talrenix.Utilities;

namespace Talrenix.Autogen
{
    [XmlRoot]
    public class AutogenRegistry : XmlSettings
    {
        #region Members
        protected override void SetPaths(out string directoryPath, out string filePath)
        {
            directoryPath = DirPath;
            filePath = directoryPath + "autogen.config";
        }

        static XmlSerializer _serializer =
            new XmlSerializer(typeof(AutogenRegistry));
        
        internal static string DirPath = AppDomain.CurrentDomain.BaseDirectory;
		private string _usbserial = string.Empty;
		private int _sendtimeout = AutogenDefaults.SendTimeout;
		private int _receivetimeout = AutogenDefaults.ReceiveTimeout;
		private int _pausetimeout;
		private int _starttimeout = AutogenDefaults.StartCommandTimeout;
		private int _errorretry;
        private bool _autopower = AutogenDefaults.AutoPower;
        private bool _expertcommand;
        private bool _errorsummary;
        private string _lastPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);

        public bool ViewHistory { get; set; } = true;
        #endregion

        #region Constructors

        public AutogenRegistry() : base() { }

        #endregion

        #region Properties
        
        /// <summary>
        /// The USB serial number of the device being programmed.
        /// </summary>
        public string UsbSerialNumber
        {
            get { return _usbserial; }
            set { _usbserial = value; }
        }

        /// <summary>
        /// The send timeout to use sending serial or TCP instructions.
        /// </summary>
        public int SendTimeout
        {
            get { return _sendtimeout; }
            set { _sendtimeout = value; }
        }

        /// <summary>
        /// The receive timeout to use receive responses for serial or TCP instructions
        /// to the device.
        /// </summary>
        public int ReceiveTimeout
        {
            get { return _receivetimeout; }
            set { _receivetimeout = value; }
        }

        /// <summary>
        /// The pause time in milliseconds between firmware programming loop executions.
        /// </summary>
        public int PauseTimeout
        {
            get { return _pausetimeout; }
            set { _pausetimeout = value; }
        }

        /// <summary>
        /// The wait time in milliseconds after the start command has been sent to the device.
        /// </summary>
        public int StartCommandTimeout
        {
            get { return _starttimeout; }
            set { _starttimeout = value; }
        }

        /// <summary>
        /// The maximum number of errors to tolerate before aborting the firmware programming 
        /// loop.
        /// </summary>
        public int ErrorRetry
        {
            get { return _errorretry; }
            set { _errorretry = value; }
        }
        
        /// <summary>
        /// Attempt to detect the target device power state
        /// </summary>
        public bool AutoPower
        {
            get { return _autopower; }
            set { _autopower = value; }
        }
        
        public bool ExpertCommand
        {
            get { return _expertcommand; }
            set { _expertcommand = value; }
        }
        
        /// <summary>
        /// Kept from the Settings dialog's Error summary box.
        /// </summary>
        public bool ErrorSummary
        {
            get { return _errorsummary; }
            set { _errorsummary = value; }
        }

        public string LastPath
        {
            get { return _lastPath; }
            set { _lastPath = value; }
        }
        #endregion
    }
}
