/*
 * Stores a settings object as XML on disk and keeps a backup copy beside it. A derived class names
 * its directory and file through SetPaths during construction. Save serializes the whole derived
 * object with an XmlSerializer built from its runtime type, writes it to the file and copies it to
 * the backup. Reload reads the file, or the backup when that fails, and copies its readable,
 * writable properties onto this instance. Delete removes both files and stops later saves, and
 * SetRegistry fills the AC connection settings from a connect event.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System;
using System.Reflection;
using Talrenix.Communications;

namespace Talrenix.Utilities
{

    /// <summary>
    /// Property bag with a public parameterless constructor, so XmlSerializer can write and read it
    /// as the AC element of the settings.
    /// </summary>
    public class AutoConnectSettings
    {
        private bool _enabled;
        private int _baudrate;        
        private string _com;
        private int _devicenumber;
        private string _ip;
        private int _port;
        private int _type;
        private string _usbserial;
        private bool _isdigimodule;

        public int BaudRate
        {
            get { return _baudrate; }
            set { _baudrate = value; }
        }
        public string ComPort
        {
            get { return _com; }
            set { _com = value; }
        }
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        public int DeviceNumber
        {
            get { return _devicenumber; }
            set { _devicenumber = value; }
        }
        public string IPAddress
        {
            get { return _ip; }
            set { _ip = value; }
        }
        public int TcpPort
        {
            get { return _port; }
            set { _port = value; }
        }
        public int ConnectionType
        {
            get { return _type; }
            set { _type = value; }
        }
        public string UsbSerialNumber
        {
            get { return _usbserial; }
            set { _usbserial = value; }
        }
        public bool IsDigiModule
        {
            get { return _isdigimodule; }
            set { _isdigimodule = value; }
        }
    }


    [XmlRoot]
    public abstract class XmlSettings
    {
        private bool _deleted;
        private int _cultureid;
        private int _id;
        private string _directoryPath;
        private string _filePath;
        private XmlSerializer _s;

        /// <summary>
        /// Also used as the lock object by Serializer and Save.
        /// </summary>
        private AutoConnectSettings _ac = new AutoConnectSettings();
       
        protected abstract void SetPaths(
            out string directoryPath,
            out string filePath);

        public int CultureId
        {
            get { return _cultureid; }
            set { _cultureid = value; }
        }

        public AutoConnectSettings AC
        {
            get { return _ac; }
            set { _ac = value; }
        }

        /// <summary>
        /// Has only a getter, so neither XmlSerializer nor Reload restores it; it always comes from
        /// the constructor.
        /// </summary>
        public int Id
        {
            get { return _id; }
        }

        public bool ReversePlot1 { get; set; }
        public bool ReversePlot2 { get; set; }

        protected XmlSettings() : this(0) 
        {
        }

        protected XmlSettings(int id) 
        {
            _id = id;
            // Runs in the base constructor, before the derived constructor body, so the override
            // can rely only on field initializers and the id.
            SetPaths(out _directoryPath, out _filePath);
            if (!System.IO.Directory.Exists(_directoryPath))
            {
                System.IO.Directory.CreateDirectory(_directoryPath);
            }
        }

        private XmlSerializer Serializer
        {
            get
            {
                lock (_ac)
                {
                    // Built lazily from GetType(), so it covers the derived class and all its
                    // public read-write members, not just the base ones.
                    if (_s == null)
                        _s = new XmlSerializer(GetType());
                    return _s;
                }
            }
        }

        /// <summary>
        /// Prefixes "copy-" to the file name, in the same folder.
        /// </summary>
        private static string GetCopyPath(string path)
        {
            return Path.Combine(Path.GetDirectoryName(path), "copy-" + Path.GetFileName(path));
        }

        private static bool IsCreateCopy(string path)
        {
            FileInfo fi = new FileInfo(path);
            // A missing or empty file counts as a failed write: no copy is made and false is
            // returned, which makes Save try again.
            if (fi.Exists && fi.Length > 0L)
            {
                fi.CopyTo(GetCopyPath(path), true);
                return true;
            }
            else return false;
        }

        private static void TryLoading(XmlSerializer serializer, string path, ref object o)
        {
            if (File.Exists(path))
            {
                try
                {
                    // Any read or XML error leaves o unchanged, so Reload moves on to the copy.
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        o = serializer.Deserialize(fs);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Serializes the object and saves its contents to permanant storage.
        /// Will also create a copy of the settings.
        /// </summary>
        public virtual void Save()
        {
            lock (_ac)
            {
                // Once Delete has run, Save does nothing, so the files stay removed.
                if (_deleted) return;
                try
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        Serializer.Serialize(ms, this);

                        int tries = 0;
                        bool complete = false;
                        // Up to three attempts; the loop ends as soon as the written file is
                        // non-empty and copied. An exception ends the save quietly with no further
                        // attempt.
                        while ((tries++) < 3 && !complete)
                        {
                            using (FileStream fs = new FileStream(_filePath, FileMode.Create))
                            {
                                ms.Position = 0L;
                                byte[] bytes = ms.ToArray();
                                fs.Write(bytes, 0, bytes.Length);
                                fs.Flush();
                                fs.Close();
                            }
                            complete = IsCreateCopy(_filePath);
                        }
                    }
                }
                catch { }
            }
        }

        public virtual bool Reload()
        {
            object o = null;
            TryLoading(Serializer, _filePath, ref o);
            // The copy is read only when the main file is missing or could not be deserialized.
            if (o == null) TryLoading(Serializer, GetCopyPath(_filePath), ref o);
            if (o != null)
            {
                try
                {
                    PropertyInfo[] pis = o.GetType().GetProperties();
                    foreach (PropertyInfo pi in pis)
                    {
                        // Copies each public property that has both a getter and a setter,
                        // including AC and ReversePlot1/2; an exception here can leave some
                        // properties already updated and returns false.
                        if (pi.CanWrite && pi.CanRead)
                            pi.SetValue(this, pi.GetValue(o, null), null);
                    }
                    return true;
                }
                catch { }
            }
            return false;
        }

        public virtual void Delete()
        {
            if (File.Exists(_filePath))
                File.Delete(_filePath);
            string copyPath = GetCopyPath(_filePath);
            if (File.Exists(copyPath))
                File.Delete(copyPath);
            _deleted = true;
        }

        public static void SetRegistry(XmlSettings settings, ConnectEventArgs e)
        {
            // A null ComPort or IPAddress keeps the stored value; the other fields are always
            // overwritten.
            if (e.ConnectionInfo.ComPort != null)
                settings.AC.ComPort = e.ConnectionInfo.ComPort;
            if (e.ConnectionInfo.IPAddress != null)
                settings.AC.IPAddress = e.ConnectionInfo.IPAddress.ToString();
            settings.AC.BaudRate = (int)e.ConnectionInfo.BaudRate;
            settings.AC.Enabled = e.AutoConnect;
            settings.AC.TcpPort = e.ConnectionInfo.TcpPort;
            settings.AC.DeviceNumber = e.ConnectionInfo.DeviceNumber;
            settings.AC.UsbSerialNumber = e.ConnectionInfo.UsbSerialNumber;
            settings.AC.ConnectionType = (int)e.ConnectionType;
        }

    }
}
