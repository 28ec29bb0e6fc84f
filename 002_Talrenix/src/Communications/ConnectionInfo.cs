using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace Talrenix.Communications
{
    /// <summary>
    /// Settings for one connection type. Unused fields keep their defaults (null or 0).
    /// </summary>
    public class ConnectionInfo
    {
        public ConnectionType ConnType;

        //
        // TCP Info
        //

        /// <summary>
        /// This is used by TCP Connections to specify which IP Address on the PC to use
        /// for communication with a device. This is also used by DigiDiscovery to specify
        /// which adapter will attempt to communicate with a Digi Port.
        /// </summary>
        public IPAddress IPLocalAdapter = null;
        public IPAddress IPAddress = null;
        public int TcpPort = 0;
        public int DeviceNumber = 0;
        public bool IsDigiModule = false;

        //
        // Serial Port Info
        //
        public string ComPort = null;
        public SerialBaudRate BaudRate = 0;

        //
        // USB Info
        //
        public string UsbSerialNumber = null;
        public uint UsbBaudRate;

        //
        // Variables used for internal auto-connection
        //
        private bool _isActive = false;


        public ConnectionInfo() {}
        public ConnectionInfo(string comPort, SerialBaudRate baudRate)
        {
            this.ComPort = comPort;
            this.BaudRate = baudRate;
        }
        public ConnectionInfo(IPAddress ip, int port, IPAddress localIP = null)
        {
            this.IPLocalAdapter = localIP;
            this.IPAddress = ip;
            this.TcpPort = port;
        }
        public ConnectionInfo(string serialnumber, uint usbbaud)
        {
            this.UsbSerialNumber = serialnumber;
            this.UsbBaudRate = usbbaud;
        }

        /// <summary>
        /// Read-and-clear: returns whether SetActive was called since the last check, then resets
        /// the flag.
        /// </summary>
        public bool IsActive()
        {
            bool t = _isActive;
            _isActive = false;
            return t;
        }

        public void SetActive()
        {
            _isActive = true;
        }
    }
}
