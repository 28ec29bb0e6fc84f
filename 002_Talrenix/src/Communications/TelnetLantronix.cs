/*
 * Reads and changes the network settings of a device over telnet on port 9999, using a
 * PrimS.Telnet Client opened anew in each public call. Each session is a command dialogue.
 * OpenTelnet sends the connect line and EnterMonitorMode sends M. The private helpers then send AT
 * and NC, read the setup screen, send a co change command or reset the device, and leave with QU
 * or the exit option. Every public operation except GetLocalIPAddress and ReadyNow leads to at
 * least one NetReady raise carrying the caught error text. ConnState changes as steps run, and
 * LastError keeps the last caught exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using PrimS.Telnet;
using System.Threading.Tasks;
using Talrenix.Utilities;

namespace Talrenix.Communications
{
    /// <summary>
    /// One shared instance behind Instance; ConnState and LastError belong to that instance, so
    /// each call overwrites what the previous one left.
    /// </summary>
    public sealed class TelnetLantronix : ITalrenixTelnet
    {
        #region Constants & Declarations
        /// <summary>
        /// Write treats a reply as complete at the first "?" or after its 1 s timeout.
        /// </summary>
        const string TERMINATOR = "?";
        const char NEWLINE = '\n';
        const char DELIMIT = ',';
        /// <summary>
        /// TELNET_PORT is the port every Client here opens; TCP_PORT is only written into
        /// Settings.Port and from there into the co command.
        /// </summary>
        const int TELNET_PORT = 9999;
        const int TCP_PORT = 10001;

        public event EventHandler NetReady;
        public Exception LastError { get; set; }

        private static readonly TelnetLantronix _instance = new TelnetLantronix();

        public enum NetworkState : byte { NotReady, Ready, Close, Refresh, Invalid }
        public int ConnState { get; set; }
        public string UserName { get; set; } = "";

        public string Password { get; set; } = "";
        #endregion

        private TelnetLantronix() { }

        /// <summary>
        /// Thread safe singleton access
        /// </summary>
        public static TelnetLantronix Instance { get { return _instance; } }

        #region network comm handling

        /// <summary>
        /// Raises NetReady with the message as the sender and null args; handlers get the error
        /// text, "" or null, by casting sender.
        /// </summary>
        public void ReadyNow(string error)
        {
            NetReady?.Invoke(error, null);
        }
        #endregion

        #region Data Structures & Enumerations
        /// <summary>
        /// Device setup values held as text. Port defaults to TCP_PORT's digits, "10001"; the
        /// HostBits and IPAddressDNS defaults go straight into the co command unless a caller sets
        /// them.
        /// </summary>
        public class Settings
        {
            public string IPAddress { get; set; }
            public string Gateway { get; set; }
            public string Subnetmask { get; set; }
            public string MAC { get; set; } = "00-00-00-00-00-00";
            public string Baudrate { get; set; }
            public string HostBits { get; set; } = "8";
            public string IPAddressDNS { get; set; } = "255.255.255.0";
            public string Port { get; set; } = TCP_PORT.ToString();
            public bool IsStaticIP { get; set; }
        }

        // Lantronix M (monitor) connection menu entry options
        private enum SetupOpt
        {
            Server = 0,
            Channel_1 = 1,
            E_mail = 3,
            Expert = 5,
            Security = 6,
            Defaults = 7,
            Exit_Without_Save = 8,
            Save_And_Exit = 9
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Numeric value of SetupOpt enum choice
        /// </summary>
        private string CVStr(SetupOpt option)
        {
            // Example: SetupOpt.Exit_Without_Save casts to 8 and becomes "8", the text
            // GetConnectionID sends when it leaves the setup screen.
            return ((int)option).ToString();
        }
        #endregion
        #region Serial Port Telnet methods

        /// <summary>
        /// Sends one line, waits 100 ms and blocks on TerminatedReadAsync up to "?" with a 1 s
        /// timeout. Each call sets ConnState to NotReady first; when the client is not connected it
        /// returns null and leaves ConnState unchanged.
        /// </summary>
        private string Write(Client telntClient, string command)
        {
            string telnetResponses = null;
            if (telntClient.IsConnected)
            {
                ConnState = (byte)NetworkState.NotReady;
                telntClient.WriteLine(command, "\n");
                System.Threading.Thread.Sleep(100);
                Task<string> response = telntClient.TerminatedReadAsync(TERMINATOR, new TimeSpan(0,0,1), 10);
                telnetResponses = response.Result;
            }
            return telnetResponses;
        }

        /// <summary>
        /// Sends RS and sets ConnState to Close; true only means a connected client got the
        /// command, and the reply is not checked.
        /// </summary>
        private bool Reboot(Client telntClient)
        {
            if (telntClient != null && telntClient.IsConnected)
            {
                Write(telntClient, "RS");
                ConnState = (int)NetworkState.Close;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends QU to end the dialogue; the finally blocks call it only after the dialogue got a
        /// non-null reply.
        /// </summary>
        private bool QuitTelnet(Client telntClient)
        {
            if (telntClient != null && telntClient.IsConnected)
            {
                Write(telntClient, "QU");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends a telnet line naming the device IP and port 9999 over the already-open client and
        /// returns the reply; callers treat a blank reply as failure and skip the remaining steps.
        /// </summary>
        private string OpenTelnet(Client telntClient, string ipAddress)
        {
            string connectCmd = string.Format("telnet {0} {1}", ipAddress, TELNET_PORT);
            string response = Write(telntClient, connectCmd);
            return response;
        }

        /// <summary>
        /// Sends M; GetARP_TableEntries, SetConnectionIPs and CloseConnection send it right after
        /// OpenTelnet.
        /// </summary>
        private string EnterMonitorMode(Client telntClient)
        {
            string response = Write(telntClient, "M");
            return response;
        }

        /// <summary>
        /// Builds a Settings from newSettings and passes it to SetConnectionIPs. When IsAutoIP is
        /// set, a fixed value is sent in place of newSettings.IPAddress. Once the client connects,
        /// newIP is set to the IP sent whether or not the change succeeded, and NetReady is then
        /// raised with LastError's message or "".
        /// </summary>
        public bool SetNetworkConfiguration(string ipAddress, NetSettings newSettings, out string newIP)
        {
            bool isDone = false;
            LastError = null;
            string reply = "";
            newIP = null;
            try
            {
                using (Client telnetClient = new Client(ipAddress, TELNET_PORT, System.Threading.CancellationToken.None))
                {
                    if (telnetClient.IsConnected)
                    {
                        Settings config = new Settings
                        { IPAddress = (newSettings.IsAutoIP) ? "0.0.4.0" : newSettings.IPAddress, Gateway = newSettings.Gateway, Subnetmask = newSettings.SubnetMask, Port = TCP_PORT.ToString() };
                        ConnState = (int)NetworkState.NotReady;
                        isDone = SetConnectionIPs(telnetClient, ipAddress, config);
                        if (LastError != null) { reply = LastError.Message; }
                        newIP = config.IPAddress;
                    }
                }
            }
            catch (Exception ex) { LastError = ex; reply = ex.Message; }
            ReadyNow(reply);
            return isDone;
        }

        /// <summary>
        /// Runs two sessions, each on its own client. The first reads the AT and NC replies through
        /// GetARP_TableEntries into SerialIP and IPDeviceCur, and the second reads the setup screen
        /// through GetConnectionID into the address fields. isDone depends only on the second, and
        /// because GetConnectionID resets LastError, an error from the first session is not kept.
        /// </summary>
        public bool GetNetworkSettings(string ipAddress, out NetSettings settings)
        {
            bool isDone = false;
            settings = new NetSettings();
            LastError = null;
            string reply = "";
            try
            {
                using (Client telnetClient = new Client(ipAddress, TELNET_PORT, System.Threading.CancellationToken.None))
                {
                    if (telnetClient.IsConnected)
                    {
                        ConnState = (int)NetworkState.Refresh;
                        string serialIP, deviceIP;
                        if (GetARP_TableEntries(telnetClient, ipAddress, out serialIP, out deviceIP))
                        {
                            settings.SerialIP = serialIP;
                            settings.IPDeviceCur = deviceIP;
                        }
                    }
                }

                using (Client telnetClient = new Client(ipAddress, TELNET_PORT, System.Threading.CancellationToken.None))
                {
                    if (telnetClient.IsConnected)
                    {
                        ConnState = (int)NetworkState.Refresh;
                        string response;
                        Settings config;
                        response = GetConnectionID(telnetClient, ipAddress, UserName, Password, out config);
                        // A non-blank MAC from GetConnectionID is the success test; IsSerial is
                        // set true for any successful read here.
                        if (!string.IsNullOrWhiteSpace(response))
                        {
                            settings.IsLoginValid = true;
                            settings.IsSerial = true;
                            settings.IPAddress = config.IPAddress;
                            settings.SubnetMask = config.Subnetmask;
                            settings.Gateway = config.Gateway;
                            settings.IsAutoIP = !config.IsStaticIP;
                            settings.DeviceInfo = "Lantronix XPort";
                            // FormatMAC needs at least 12 characters. A shorter MAC throws
                            // ArgumentOutOfRangeException, which the catch below stores, so isDone
                            // stays false although the other fields are already filled.
                            settings.MacAddress = FormatMAC(config.MAC);
                            isDone = true;
                        }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; reply = ex.Message; }
            ReadyNow(reply);
            return isDone;
        }

        /// <summary>
        /// Puts a dash after every two characters of the first twelve and drops any characters past
        /// them; e.g. "AABBCCDDEEFF" becomes "AA-BB-CC-DD-EE-FF".
        /// </summary>
        private string FormatMAC(string mAC)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(mAC.Substring(0, 2));
            sb.Append("-");
            sb.Append(mAC.Substring(2, 2));
            sb.Append("-");
            sb.Append(mAC.Substring(4, 2));
            sb.Append("-");
            sb.Append(mAC.Substring(6, 2));
            sb.Append("-");
            sb.Append(mAC.Substring(8, 2));
            sb.Append("-");
            sb.Append(mAC.Substring(10, 2));
            return sb.ToString();
        }

        /// <summary>
        /// Ends the session by resetting the device: OpenTelnet, M, then RS, followed by
        /// Util.WaitDelay(5000) before QU. connectedIP is returned as "", and NetReady is raised at
        /// the end with any caught message.
        /// </summary>
        public bool CloseConnection(string ipAddress, out string connectedIP, bool connectOverride=false)
        {
            connectedIP = "";
            bool isDone = false;
            LastError = null;
            string reply = "";
            try
            {
                using (Client telnetClient = new Client(ipAddress, TELNET_PORT, System.Threading.CancellationToken.None))
                {
                    if (telnetClient.IsConnected)
                    {
                        string response = null;
                        // The inner try keeps QuitTelnet in finally, so it runs whenever
                        // OpenTelnet returned non-null text, even if a later step throws.
                        try
                        {
                            response = OpenTelnet(telnetClient, ipAddress);
                            if (!string.IsNullOrWhiteSpace(response))
                            {
                                response = EnterMonitorMode(telnetClient);
                                // isDone is Reboot's result, so true means RS was sent.
                                isDone = Reboot(telnetClient);
                                Util.WaitDelay(5000);
                            }
                        }
                        catch (Exception ex) { LastError = ex; reply = ex.Message; }
                        finally
                        {
                            if (response != null) { QuitTelnet(telnetClient); }
                        }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; reply = ex.Message; }
            ReadyNow(reply);
            return isDone;
        }

        /// <summary>
        /// Reads the setup screen. After OpenTelnet the MAC is cut from the text following "MAC
        /// address"; an Enter then opens setup, and the gateway, netmask, IP, port and baud rate
        /// are cut out with Util.GetBetween. Returns the MAC when no exception was caught and the
        /// last reply was non-blank, otherwise null.
        /// </summary>
        private string GetConnectionID(Client telntClient, string ipAddr, string user, string password, out Settings settings)
        {
            LastError = null;
            settings = new Settings();
            string response = null;
            try
            {
                response = OpenTelnet(telntClient, ipAddr);
                if (!string.IsNullOrWhiteSpace(response))
                {
                    settings.MAC = Util.GetBetween(response, "MAC address", NEWLINE);
                    
                    response = Write(telntClient, Environment.NewLine);//press Enter for setup mode
                    if (!string.IsNullOrWhiteSpace(response))
                    {
                        settings.Gateway = Util.GetBetween(response, "gateway", DELIMIT);
                        settings.Subnetmask = Util.GetBetween(response, "netmask", NEWLINE);
                        settings.IPAddress = Util.GetBetween(response, "IP addr", DELIMIT);

                        // Static is inferred from the IP text: if it contains "DHCP", the address
                        // counts as automatic.
                        settings.IsStaticIP = !settings.IPAddress.Contains("DHCP");

                        settings.Port = Util.GetBetween(response, "Port", NEWLINE, 0, 3);//TCP port 10001
                        settings.Baudrate = Util.GetBetween(response, "Baudrate", DELIMIT);
                    }
                }
            }
            catch (Exception ex) { LastError = ex; }
            finally
            {
                // Sends "8" plus a newline only when the last reply was non-null; this runs even
                // after an exception.
                if (response != null) { Write(telntClient, CVStr(SetupOpt.Exit_Without_Save) + Environment.NewLine); }
            }
            return (LastError == null && !string.IsNullOrWhiteSpace(response)) ? settings.MAC : null;
        }

        /// <summary>
        /// After OpenTelnet and M, sends AT and NC and cuts one address out of each reply; isDone
        /// is true if either one is found.
        /// </summary>
        private bool GetARP_TableEntries(Client telntClient, string ipAddress, out string connectedIP, out string deviceIP)
        {
            connectedIP = null;
            deviceIP = null;
            bool isDone = false;
            LastError = null;
            string response = null;
            try
            {
                response = OpenTelnet(telntClient, ipAddress);
                if (!string.IsNullOrWhiteSpace(response))
                {
                    response = EnterMonitorMode(telntClient);
                    if (!string.IsNullOrWhiteSpace(response))
                    {
                        response = Write(telntClient, "AT");
                        if (!string.IsNullOrWhiteSpace(response))
                        {
                            // The first space-separated piece of the AT reply is split on
                            // newlines, and its second line is taken. Example: reply "AT\nX Y"
                            // gives pieces "AT\nX" and "Y", then lines "AT" and "X", so
                            // connectedIP is "X".
                            string[] items = response.Split(new char[] { ' ' });
                            if (items.Length > 0)
                            {
                                string[] ips = items[0].Split(new char[] { '\n' });
                                if (ips.Length > 1)
                                {
                                    connectedIP = ips[1];
                                    isDone = true;
                                }
                            }
                        }
                        // NC is sent even when AT gave nothing, and the second space-separated
                        // piece of its reply becomes deviceIP; e.g. "A B C" gives "B".
                        response = Write(telntClient, "NC");
                        if (!string.IsNullOrWhiteSpace(response))
                        {
                            string[] items = response.Split(new char[] { ' ' });
                            if (items.Length > 1)
                            {
                                deviceIP = items[1];
                                isDone = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; }
            finally
            {
                // QU goes out only when the last reply was non-null, so a null NC reply skips it.
                if (response != null) { QuitTelnet(telntClient); }
            }
            return isDone;
        }

        /// <summary>
        /// Sends one co command with IP, HostBits, gateway, port and IPAddressDNS, with spaces
        /// stripped from the address fields. Success means an empty or null reply within Write's
        /// timeout; any text back counts as failure.
        /// </summary>
        private bool SetConnectionIPs (Client telntClient, string ipAddress, Settings config)
        {            
            bool isDone = false;
            LastError = null;
            string response = null;
            try
            {
                response = OpenTelnet(telntClient, ipAddress);
                if (!string.IsNullOrWhiteSpace(response))
                {
                    response = EnterMonitorMode(telntClient);
                    if (!string.IsNullOrWhiteSpace(response))
                    {
                        // A null Gateway, IPAddress or IPAddressDNS makes Replace throw; the catch
                        // stores the exception in LastError and isDone stays false.
                        string changeCmd = $"co {(config.IPAddress).Replace(" ", "")} {config.HostBits} {(config.Gateway).Replace(" ", "")} {config.Port} {(config.IPAddressDNS).Replace(" ", "")}";
                        response = Write(telntClient, changeCmd);
                        if (string.IsNullOrEmpty(response)) { isDone = true; }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; }
            return isDone;
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Returns whether the socket to port 9999 connected, not whether the setup screen was
        /// read, and fills only tcpPort, from the setup screen. A failed read shows a modal warning
        /// box that blocks the calling thread until it is dismissed, and NetReady then carries the
        /// same text.
        /// </summary>
        public bool IsConnected(string ipAddress, out string connectedIP, out bool isSerialConnected, out string tcpPort)
        {
            tcpPort = ""; connectedIP = ""; isSerialConnected = false;
            bool isDigiConnected = false;
            LastError = null;
            string reply = "";
            try
            {
                using (Client telnetClient = new Client(ipAddress, TELNET_PORT, System.Threading.CancellationToken.None))
                {
                    isDigiConnected = telnetClient.IsConnected;
                    if (isDigiConnected)
                    {
                        string response;
                        Settings config;
                        response = GetConnectionID(telnetClient, ipAddress, UserName, Password, out config);
                        if (!string.IsNullOrWhiteSpace(response))
                        {
                            tcpPort = config.Port;
                        }
                        else
                        {
                            reply = (LastError != null) ? $"{LastError.Message}" : "Login failed";
                            MessageBox.Show(reply, "Telnet", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; reply = ex.Message; }
            ReadyNow(reply);
            return isDigiConnected;
        }

        /// <summary>
        /// IPv4 addresses of this host as text, or null when there are none; callers check for null
        /// before comparing.
        /// </summary>
        public string[] GetLocalIPAddress()
        {
            var localIPs = new List<string>();
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork && ip != null){localIPs.Add(ip.ToString());}
            }
            string[] localIP = null;
            if (localIPs.Count > 0)
            {
                localIP = new string[localIPs.Count];
                localIPs.CopyTo(localIP);
            }
            return localIP;
        }

        /// <summary>
        /// Goes through CloseConnection, so checking resets the device. Returns true only when
        /// CloseConnection succeeded and named a holder IP that is not among this machine's
        /// addresses. NetReady fires from CloseConnection and again here with null.
        /// </summary>
        public bool IsTcpConnAlreadyInUse(string ipAddress)
        {
            bool isConnUsed = false;
            string lastConnectedIP = "";
            bool isDigiConnected = false;
            if (!string.IsNullOrWhiteSpace(ipAddress))
            {
                isDigiConnected = CloseConnection(ipAddress, out lastConnectedIP);
            }
            if (isDigiConnected && !string.IsNullOrWhiteSpace(lastConnectedIP))
            {
                bool isConnLocal=false;
                string[] localIPs= GetLocalIPAddress();
                if (localIPs != null)
                {                    
                    foreach (string localIP in localIPs)
                    {
                        if (string.Compare(lastConnectedIP, localIP)==0) { isConnLocal = true; }
                    }
                }
                isConnUsed = !isConnLocal;
            }
            ReadyNow(null);
            return isConnUsed;
        }

        /// <summary>
        /// Resets the device through CloseConnection with override set. On failure lastError takes
        /// LastError's message, and NetReady is raised again with it after CloseConnection's own
        /// raise.
        /// </summary>
        public bool OverrideTcpConnection(string ipAddress, out string lastError)
        {
            lastError = "";
            string lastConnectedIP = "";
            if (CloseConnection(ipAddress, out lastConnectedIP, true))
            {
                return true;
            }
            else{ if (LastError != null) { lastError = LastError.Message; } }
            ReadyNow(lastError);
            return false;
        }
        #endregion
    }
}
