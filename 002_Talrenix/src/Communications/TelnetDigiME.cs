/*
 * Talks to a network device over telnet on port 23 through a PrimS.Telnet Client, opening a new
 * connection in each public call. Each operation connects, logs in and runs GetConnectionID, which
 * parses the reply to who to find the session number and the IP address holding that session; that
 * result decides what follows. Settings are read by parsing the set network listing into a
 * NetSettings. They are written by sending set network and then a reset, but only when the
 * holder's IP is one of this machine's IPv4 addresses from GetLocalIPAddress. Failures are caught
 * and kept in LastError, and the bool results report success.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Talrenix.Communications;
using Talrenix.Utilities;
using PrimS.Telnet;

namespace Talrenix.Communications
{
    /// <summary>
    /// One shared instance, reached through Instance behind a private constructor. LastError is a
    /// single property that each operation resets at its start, so calls on the instance overwrite
    /// each other's error.
    /// </summary>
    public sealed class TelnetDigiME : ITalrenixTelnet
    {
        /// <summary>
        /// Port used by every connection this class opens.
        /// </summary>
        public static readonly int TCP_PORT = 23;

        public event EventHandler NetReady;
        public Exception LastError { get; set; }

        public enum NetworkState : byte { NotReady, Ready, Close, Refresh, Invalid }
        public int ConnState { get; set; }

        /// <summary>
        /// Credentials that GetConnectionID passes to TryLoginAsync; callers can replace the
        /// defaults before an operation.
        /// </summary>
        public string UserName { get; set; } = "root";

        public string Password { get; set; } = "dbps";

        private static readonly TelnetDigiME _instance = new TelnetDigiME();
        /// <summary>
        /// Prompt text that ends each reply Write reads; GetConnectionID reads only up to "&gt;"
        /// instead.
        /// </summary>
        private readonly string _terminator = "#>";

        private TelnetDigiME() { }

        /// <summary>
        /// Thread safe singleton access
        /// </summary>
        public static TelnetDigiME Instance { get { return _instance; } }

        /// <summary>
        /// Raises NetReady with the error text as the sender and null event args, so handlers get
        /// the message by casting sender; no method in this class calls it.
        /// </summary>
        public void ReadyNow(string error)
        {
            NetReady?.Invoke(error, null);
        }

        /// <summary>
        /// Sends one command line, waits 100 ms, then blocks on TerminatedReadAsync up to the
        /// prompt with a 1 s timeout. Returns null when the client is not connected, so a caller
        /// that splits or lower-cases the result throws and lands in its catch.
        /// </summary>
        private string Write(Client telntClient, string command)
        {
            string telnetResponses = null;
            if (telntClient.IsConnected)
            {
                telntClient.WriteLine(command, "\n");
                System.Threading.Thread.Sleep(100);
                Task<string> response = telntClient.TerminatedReadAsync(_terminator,new TimeSpan(0,0,1), 10);
                telnetResponses = response.Result;
            }

            return telnetResponses;
        }

        /// <summary>
        /// Sends the reset command without checking the reply; true only means a connected client
        /// got it.
        /// </summary>
        private bool Reboot(Client telntClient)
        {
            if (telntClient != null && telntClient.IsConnected)
            {
                Write(telntClient, "boot action=reset");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies new address settings: logs in, confirms that the device session belongs to one
        /// of this machine's IPv4 addresses, sends one set network command and, if the reply has no
        /// "error", reboots. Returns false with LastError still null when login fails, no session
        /// is found or another host holds the session.
        /// </summary>
        public bool SetNetworkConfiguration(string ipAddress, NetSettings newSettings, out string newIP)
        {
            bool isDone = false;
            LastError = null;
            newIP = null;
            try
            {
                using (Client telntClient = new Client(ipAddress, TCP_PORT, System.Threading.CancellationToken.None))
                {
                    if (telntClient.IsConnected)
                    {
                        string serialDigiIp;
                        bool isSerialConn;
                        int connID = GetConnectionID(telntClient, UserName, Password, out serialDigiIp, out isSerialConn);
                        // connID stays 0 when login failed, no session line was found in the who
                        // listing or its number did not parse.
                        if (connID > 0)
                        {
                            bool isDigiConnectedByMe = false;
                            string[] localIPs = GetLocalIPAddress();
                            if (localIPs != null)
                            {
                                foreach (string localIP in localIPs)
                                {
                                    if (string.Compare(serialDigiIp, localIP) == 0) { isDigiConnectedByMe = true; }
                                }
                            }
                            if (isDigiConnectedByMe)
                            {
                                //[set network [mac <mac-addr>] [gateway <addr>] [ip <addr>] [submask <submask>] [static [on|off]] [autoip [on|off]] [dhcp [on|off]]]
                                string autoDCHP = (newSettings.IsAutoIP) ? "on" : "off";
                                string autoIP = (newSettings.IsAutoIP) ? "on" : "off";
                                string staticIP = (newSettings.IsAutoIP) ? "off" : "on";//on if IPAuto off.
                                // Worked mapping: IsAutoIP true sends static=off dhcp=on
                                // autoip=on, and false sends static=on dhcp=off autoip=off. The
                                // address fields are sent as given in both cases.
                                string cmd = string.Format("set network gateway={0} ip={1} submask={2} static={3} dhcp={4} autoip={5}",
                                    newSettings.Gateway, newSettings.IPAddress, newSettings.SubnetMask, staticIP, autoDCHP, autoIP);
                                string result = Write(telntClient, $"{cmd}");
                                // "error" in the reply, in any letter case, stops the reboot;
                                // newIP is set only on the success path and stays null otherwise.
                                if (result.ToLower().Contains("error")) { LastError = new Exception("Telnet error: bad option."); }
                                else
                                {
                                    newIP = newSettings.IPAddress;
                                    // The return value is Reboot's result, so true means the reset
                                    // was sent, not that the device answers on newIP.
                                    isDone = Reboot(telntClient);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; }
            return isDone;
        }

        /// <summary>
        /// Logs in and fills a NetSettings from the set network listing. settings is a fresh
        /// NetSettings on every path, so after a failure the caller gets its defaults with
        /// IsLoginValid false.
        /// </summary>
        public bool GetNetworkSettings(string ipAddress, out NetSettings settings)
        {
            bool isDone = false;
            settings = new NetSettings();
            LastError = null;
            try
            {
                using (Client telntClient = new Client(ipAddress, TCP_PORT, System.Threading.CancellationToken.None))
                {
                    if (telntClient.IsConnected)
                    {
                        string serialDigiIp;
                        bool isSerialConn;
                        int connID = GetConnectionID(telntClient, UserName, Password, out serialDigiIp, out isSerialConn);
                        if (connID > 0)
                        {
                            settings.IsLoginValid = true;
                            settings.IsSerial = isSerialConn;
                            // SerialIP carries the holder's IP only for a serial-driver session; a
                            // local shell session gets placeholder text.
                            settings.SerialIP = (isSerialConn) ? serialDigiIp : "Not connected";
                            settings.DeviceInfo = "Digi Connect ME";
                            string response = Write(telntClient, "info device");
                            response = Write(telntClient, "set network");
                            // The listing is split into CRLF lines, and each line containing a
                            // colon is split on runs of two spaces, so items[0] is the setting
                            // name and items[1] and items[2] are its columns. Example: pieces
                            // ["IPaddress", ":cur", "stored"] give IPDeviceCur "cur" after its
                            // first character is dropped, and IPAddress "stored".
                            string[] lines = response.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < lines.Length; i++)
                            {
                                if (lines[i].Contains(":"))
                                {
                                    string[] items = lines[i].Split(new string[] { "  " }, StringSplitOptions.RemoveEmptyEntries);
                                    if (items.Length > 1)
                                    {
                                        if (items[0].ToLower().StartsWith("mac "))
                                        {
                                            settings.MacAddress = items[1].Remove(0, 1).Trim();
                                        }
                                        else if (items[0].ToLower().StartsWith("ipaddress"))
                                        {
                                            settings.IPDeviceCur = items[1].Remove(0, 1).Trim();
                                            // A matching line with only two pieces throws
                                            // IndexOutOfRangeException here and in the branches
                                            // below; the outer catch stores it and isDone stays
                                            // false.
                                            settings.IPAddress = items[2].Trim();
                                        }
                                        else if (items[0].ToLower().StartsWith("submask"))
                                        {
                                            settings.SubnetMask = items[2].Trim();
                                        }
                                        else if (items[0].ToLower().StartsWith("gateway"))
                                        {
                                            settings.Gateway = items[2].Trim();
                                        }
                                        else if (items[0].ToLower().StartsWith("static"))
                                        {
                                            // IsAutoIP is true whenever the static column holds
                                            // anything but "on".
                                            settings.IsAutoIP = !(items[2].Trim().ToLower().Equals("on"));
                                        }
                                    }
                                }
                            }
                            // Success needs only a valid login and a session; settings missing
                            // from the listing keep their NetSettings defaults.
                            isDone = true;
                        }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; }
            return isDone;
        }

        /// <summary>
        /// Kills the device session that GetConnectionID finds. Without connectOverride the kill is
        /// sent only when the holder's IP is one of this machine's; with it, any session found is
        /// killed. connectedIP returns the holder's IP, null if GetConnectionID ran but read none,
        /// or "" if it never ran.
        /// </summary>
        public bool CloseConnection(string ipAddress, out string connectedIP, bool connectOverride = false)
        {
            connectedIP = "";
            bool isDone = false;
            LastError = null;
            try
            {
                using (Client telntClient = new Client(ipAddress, TCP_PORT, System.Threading.CancellationToken.None))
                {
                    // Waits 500 ms after connecting before checking IsConnected and logging in.
                    System.Threading.Thread.Sleep(500);
                    if (telntClient.IsConnected)
                    {
                        bool isSerialConn;
                        int connID = GetConnectionID(telntClient, UserName, Password, out connectedIP, out isSerialConn);
                        if (connID > 0)
                        {
                            // Only kill a connection that I have made!!!
                            bool isDigiConnectedByMe = false;
                            if (!connectOverride)
                            {
                                string[] localIPs = GetLocalIPAddress();
                                if (localIPs != null)
                                {
                                    foreach (string localIP in localIPs)
                                    {
                                        if (string.Compare(connectedIP, localIP) == 0) { isDigiConnectedByMe = true; }
                                    }
                                }
                            }
                            if (connectOverride || isDigiConnectedByMe)
                            {
                                // The kill reply is not checked, so isDone means only that the
                                // command was sent.
                                string response = Write(telntClient, $"kill {connID}");
                                isDone = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; }
            return isDone;
        }

        /// <summary>
        /// Logs in with a 3000 ms timeout, sends who and reads up to "&gt;". Returns the session
        /// number, or 0 when login fails, the reply is blank, no session line is found or the
        /// number does not parse. Exceptions are caught into LastError, which is reset here first.
        /// </summary>
        private int GetConnectionID(Client telntClient, string user, string password, out string connectedIP, out bool isSerialConnection)
        {
            connectedIP = null;
            int connID = 0;
            LastError = null;
            isSerialConnection = false;
            Task<bool> isLoggedIn = null;
            Task<string> response = null;
            try
            {
                isLoggedIn = telntClient.TryLoginAsync(user, password, 3000, "\n");
                if (isLoggedIn.Result)
                {
                    telntClient.WriteLine("who", "\n");
                    response = telntClient.TerminatedReadAsync(">", new TimeSpan(0, 0, 1), 10);
                    string responses = response.Result;
                    if (!string.IsNullOrWhiteSpace(responses))
                    {
                        // if serial driver use this
                        string[] lines = responses.Split(new string[] { "  " }, StringSplitOptions.RemoveEmptyEntries);
                        // Serial-driver sessions are checked first, and only that case sets
                        // isSerialConnection; a local shell session is used only when "serial"
                        // appears nowhere in the reply. Example: pieces [..., "3", "<ip>", "serial
                        // ..."] give connID 3 and connectedIP "<ip>".
                        if (responses.Contains("serial"))
                        {
                            for (int i = 0; i < lines.Length; i++)
                            {
                                // i > 1 keeps i - 2 in range, and the first matching piece wins.
                                if (i > 1 && lines[i].Contains("serial"))
                                {
                                    isSerialConnection = true;
                                    int.TryParse(lines[i - 2], out connID);
                                    IPAddress address;
                                    // If the IP piece does not parse, connID is already set and
                                    // connectedIP stays null, so callers still go ahead with the
                                    // session number.
                                    if (!IPAddress.TryParse(lines[i - 1].Trim(new char[] { ' ' }), out address)) { break; }
                                    connectedIP = address.ToString();
                                    break;
                                }
                            }
                        }
                        else if (responses.Contains("local shell"))
                        {
                            for (int i = 0; i < lines.Length; i++)
                            {
                                if (i > 1 && lines[i].Contains("local shell"))
                                {
                                    int.TryParse(lines[i - 2], out connID);
                                    IPAddress address;
                                    if (!IPAddress.TryParse(lines[i - 1].Trim(new char[] { ' ' }), out address)) { break; }
                                    connectedIP = address.ToString();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; }

            return connID;
        }

        /// <summary>
        /// Returns whether the telnet socket connected, not whether login succeeded. connectedIP
        /// and isSerialConnected are filled only when a session is found, and tcpPort is always
        /// returned empty.
        /// </summary>
        public bool IsConnected(string ipAddress, out string connectedIP, out bool isSerialConnected, out string tcpPort)
        {
            tcpPort = ""; connectedIP = ""; isSerialConnected = false;
            bool isDigiConnected = false;
            LastError = null;
            try
            {
                using (Client telntClient = new Client(ipAddress, TCP_PORT, System.Threading.CancellationToken.None))
                {
                    System.Threading.Thread.Sleep(500);
                    isDigiConnected = telntClient.IsConnected;
                    if (isDigiConnected)
                    {
                        string serialDigiIp;
                        bool isSerialConn;
                        int connID = GetConnectionID(telntClient, UserName, Password, out serialDigiIp, out isSerialConn);
                        if (connID > 0)
                        {
                            connectedIP = serialDigiIp;
                            isSerialConnected = isSerialConn;
                        }
                    }
                }
            }
            catch (Exception ex) { LastError = ex; }
            return isDigiConnected;
        }

        /// <summary>
        /// Resolves this machine's host name and keeps only the IPv4 addresses, as text. Returns
        /// null, not an empty array, when there are none, which is why each caller checks for null
        /// before comparing.
        /// </summary>
        public string[] GetLocalIPAddress()
        {
            var localIPs = new List<string>();
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork && ip != null) { localIPs.Add(ip.ToString()); }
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
        /// Reports whether the device session belongs to another host. It works through
        /// CloseConnection without override, so a session held by this machine is killed along the
        /// way. Example: a holder IP outside GetLocalIPAddress gives true, while a local holder or
        /// no holder gives false.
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
            // CloseConnection returns false for a connection held elsewhere, but still names its
            // holder, which decides here.
            if (!string.IsNullOrWhiteSpace(lastConnectedIP))
            {
                bool isConnLocal = false;
                string[] localIPs = GetLocalIPAddress();
                if (localIPs != null)
                {
                    foreach (string localIP in localIPs)
                    {
                        if (string.Compare(lastConnectedIP, localIP) == 0) { isConnLocal = true; }
                    }
                }
                isConnUsed = !isConnLocal;
            }
            return isConnUsed;
        }

        /// <summary>
        /// Kills whatever session is found, whoever holds it. On false, lastError takes LastError's
        /// message; it stays "" when login failed or no session was found, because those paths set
        /// no LastError.
        /// </summary>
        public bool OverrideTcpConnection(string ipAddress, out string lastError)
        {
            lastError = "";
            string lastConnectedIP = "";
            if (CloseConnection(ipAddress, out lastConnectedIP, true))
            {
                return true;
            }
            else { if (LastError != null) { lastError = LastError.Message; } }
            return false;
        }
    }

    /// <summary>
    /// Record used by both telnet classes: GetNetworkSettings fills it, and SetNetworkConfiguration
    /// reads IPAddress, SubnetMask, Gateway and IsAutoIP from it. The defaults remain for any field
    /// a device reply did not supply.
    /// </summary>
    public class NetSettings
    {
        public bool IsSerial { get; set; }
        public bool IsLoginValid { get; set; }
        public string SerialIP { get; set; } = "0.0.0.0";
        /// <summary>
        /// IPDeviceCur and IPAddress come from different sources: the second and third columns of
        /// the TelnetDigiME listing, or the NC reply and the setup screen in TelnetLantronix.
        /// </summary>
        public string IPDeviceCur { get; set; } = "0.0.0.0";
        public string IPAddress { get; set; } = "0.0.0.0";
        public string SubnetMask { get; set; } = "0.0.0.0";
        public string Gateway { get; set; } = "0.0.0.0";
        /// <summary>
        /// True means the address is not static; both classes derive it by negating a static flag.
        /// </summary>
        public bool IsAutoIP { get; set; } = true;//DHCP
        public string DeviceInfo { get; set; } = "Tcp Module";
        public string MacAddress { get; set; } = "00-00-00-00-00-00";
    }
}
