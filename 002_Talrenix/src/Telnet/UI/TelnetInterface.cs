/*
 * Reads and changes the network settings of a device over Telnet and manages its login sessions.
 * Each of the four device methods opens its own Client, logs in and finds the active session
 * through GetConnectionID. It then sends text commands through WriteDigi and parses the replies by
 * splitting them on runs of two spaces. Session checks compare the client IP that the device
 * reports against this PC's IPv4 addresses from GetLocalIPAddress. Exceptions are caught rather
 * than thrown and are kept in the shared LastError, which each of these methods clears on entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrimS.Telnet;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Talrenix.Utilities;

namespace Talrenix.Telnet.UI
{
    public static class TelnetInterface
    {
        /// <summary>
        /// Shared lookup for the localized error and status texts used below.
        /// </summary>
        static Talrenix.Utilities.ResourceManager RM = Talrenix.Utilities.ResourceManager.Singleton;

        /// <summary>
        /// Prompt that ends a device reply. Reads stop when it arrives or when the timeout passes.
        /// </summary>
        static readonly string terminator = "#>";

        #region Properties

        /// <summary>
        /// Holds the last caught exception or a built error. It is static and is reset at the start
        /// of each device call, and again inside GetConnectionID, so read it straight after the
        /// call that failed.
        /// </summary>
        public static Exception LastError { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Write the command and reterurn the response.
        /// </summary>
        static string WriteDigi(Client telntClient, string command)
        {
            // Nothing is written when the client is not connected, and callers then receive null
            // rather than an empty reply.
            string response = null;
            if (telntClient.IsConnected)
            {
                telntClient.WriteLine(command);
                // A short pause lets the device start answering before the terminated read begins.
                // The read then waits up to one second for the prompt.
                System.Threading.Thread.Sleep(100);
                response = telntClient.TerminatedRead(terminator, new TimeSpan(0, 0, 1), 10);
            }
            return response;
        }

        /// <summary>
        /// Reboot is only command we do not care about the return.
        /// </summary>
        static bool RebootDigi(Client telntClient)
        {
            if (telntClient != null && telntClient.IsConnected)
            {
                // The reply is not checked. True only means the reset command was sent on a live
                // connection.
                WriteDigi(telntClient, "boot action=reset");
                return true;
            }
            return false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Apply a new set of network settings to IP port device per the passed IP address.
        /// The device is rebooted after the settings are applied.
        /// </summary>
        public static bool SetNetworkConfiguration(string ipAddress, NetSettings newSettings)
        {
            bool status = false;

            LastError = null;
            try
            {
                using (Client telntClient = new Client(ipAddress, NetSettings.PORT, new CancellationToken()))
                {
                    if (telntClient.IsConnected)
                    {
                        string connectedIP = null;
                        int connexID = 0;

                        bool isSerialConnection = false;

                        // Logs in and reads the session table. An ID of 0 means the login failed
                        // or no matching session was found, and the method then returns false
                        // without sending anything.
                        connexID = GetConnectionID(telntClient, NetSettings.UserName, NetSettings.Password, out connectedIP, out isSerialConnection);
                        if (connexID > 0)
                        {
                            bool bypassCheck = false;

                            //Ensure that we are not disconnecting TCP/IP session.
                            string[] tcpipAddresses = GetLocalIPAddress();
                            // Settings are applied only when the session the device reports comes
                            // from one of this PC's own IPv4 addresses. Any other session, or a
                            // null address list, leaves status false without setting an error.
                            if (tcpipAddresses != null)
                            {
                                foreach (string tcpIP in tcpipAddresses)
                                {
                                    if (String.Compare(connectedIP, tcpIP) == 0)
                                    {
                                        bypassCheck = true;
                                    }
                                }
                            }
                            if (bypassCheck)
                            {
                                // The static flag is the inverse of the auto flag, while DHCP and
                                // auto IP both follow it. With IsAutoIP true the command sends
                                // "static=off dhcp=on autoip=on"; with it false, "static=on
                                // dhcp=off autoip=off".
                                string auto = (newSettings.IsAutoIP) ? "on" : "off";
                                string dhcp = (newSettings.IsAutoIP) ? "on" : "off";
                                string stat = (newSettings.IsAutoIP) ? "off" : "on";

                                string setCmd = string.Format("set network gateway={0} ip={1} submask={2} static={3} dhcp={4} autoip={5}",
                                    newSettings.Gateway, newSettings.IPAddress, newSettings.SubnetMask,
                                    stat, dhcp, auto);

                                string response = WriteDigi(telntClient, string.Format("{0}", setCmd));
                                // A reply containing "error" in any letter case stores a localized
                                // bad-option error and skips the reboot, so status stays false.
                                if (response.ToLower().Contains("error"))
                                {
                                    LastError = new Exception(RM.GetString("tln_ErrorBadOption"));
                                }
                                else //Reboot after setting changes..
                                {
                                    // Status becomes true as soon as the reset command has been
                                    // sent on a live connection.
                                    status = RebootDigi(telntClient);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection refusals and parsing failures end here, with status left false.
                LastError = ex;
            }

            return status;
        }

        /// <summary>
        /// Get the information from IP port device per the passed IP address.
        /// </summary>
        public static bool GetNetworkSettings(string ipAddress, out NetSettings settings)
        {
            bool status = false;

            // Settings is always assigned, so on failure the caller still gets a fresh NetSettings
            // whose fields this method did not fill.
            settings = new NetSettings();

            LastError = null;
            try
            {
                using (Client telntClient = new Client(ipAddress, NetSettings.PORT, new CancellationToken()))
                {
                    if (telntClient.IsConnected)
                    {
                        string connectedIP = null;
                        int connexID = 0;

                        bool isSerialConnection = false;

                        connexID = GetConnectionID(telntClient, NetSettings.UserName, NetSettings.Password, out connectedIP, out isSerialConnection);

                        if (connexID > 0)
                        {
                            settings.IsLoginValid = true;
                            settings.IsSerial = isSerialConnection;
                            // For a session that is not serial, SerialIP holds a localized
                            // not-connected text instead of an address.
                            settings.SerialIP = (isSerialConnection) ? connectedIP : RM.GetString("digi_NotConnected");

                            string response = WriteDigi(telntClient, "info device");
                            response = WriteDigi(telntClient, "set network");

                            //IPV4: on, 192.168.0.204 [24]
                            string[] lines = response.Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                            // Each line that contains a colon is split on double spaces into
                            // columns, and the lower-cased first column picks the field. For
                            // "mac", values[1] minus its first character becomes the MAC. For
                            // "ipaddress", values[1] minus its first character becomes the stack
                            // state and values[2] the address. "submask", "gateway" and "static"
                            // all read values[2]. Lines with fewer than two columns are skipped.
                            for (int i = 0; i < lines.Length; i++)
                            {
                                if (lines[i].Contains(':'))
                                {
                                    //MAC  :  00:40:9d:32:3b:08
                                    //IPADDRESS:         on, 192.168.0.204 [24]
                                    //submask      :     255.255.255.0
                                    //gateway      :         0.0.0.0
                                    //static       :            off (DHCP BOOTP OFF)
                                    string[] values = lines[i].Split(new string[] { "  " }, StringSplitOptions.RemoveEmptyEntries);

                                    if (values.Length > 1)
                                    {
                                        if (values[0].ToLower().StartsWith("mac "))
                                        {
                                            settings.MacAddress = values[1].Remove(0, 1).Trim();
                                        }
                                        else if (values[0].ToLower().StartsWith("ipaddress"))
                                        {
                                            settings.IPAddressStack = values[1].Remove(0, 1).Trim();
                                            settings.IPAddress = values[2].Trim();
                                        }
                                        else if (values[0].ToLower().StartsWith("submask"))
                                        {
                                            settings.SubnetMask = values[2].Trim();
                                        }
                                        else if (values[0].ToLower().StartsWith("gateway"))
                                        {
                                            settings.Gateway = values[2].Trim();
                                        }
                                        else if (values[0].ToLower().StartsWith("static"))
                                        {
                                            // "static" reading "on" means a fixed address, so
                                            // IsAutoIP is set false. Any other value, such as
                                            // "off", sets it true.
                                            settings.IsAutoIP = (values[2].Trim().ToLower().Equals("on")) ? false : true;
                                        }
                                    }
                                }
                            }
                            // Success means the login and session lookup worked. Fields whose
                            // lines were absent keep their defaults. A matched line with too few
                            // columns for the index it reads throws, and that exception is caught
                            // below as a failure.
                            status = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
            }

            return status;
        }

        /// <summary>
        /// Close the active IP Port TCP/IP instance remotly. We can change our IP Address and restablish instance with new IP address.
        /// - Use connectOverride false to close only the session opened from this PC's IP address and connectOverride true to force disconnect.
        /// </summary>
        public static bool CloseConnection(string ipAddress, out string connectedIP, bool connectOverride = false)
        {
            connectedIP = "";
            bool status = false;

            LastError = null;
            try
            {
                using (Client telntClient = new Client(ipAddress, NetSettings.PORT, new CancellationToken()))
                {
                    if (telntClient.IsConnected)
                    {
                        int connexID = 0;
                        bool isSerialConnection = false;

                        connexID = GetConnectionID(telntClient, NetSettings.UserName, NetSettings.Password, out connectedIP, out isSerialConnection);

                        if (connexID > 0)
                        {
                            bool bypassCheck = false;
                            // Without the override, the kill is sent only when the reported
                            // session comes from one of this PC's IPv4 addresses. With the
                            // override this check is skipped, and any session that was found is
                            // closed.
                            if (!connectOverride)
                            {
                                //Ensure that we are not disconnecting TCP/IP session.
                                string[] tcpipAddresses = GetLocalIPAddress();
                                if (tcpipAddresses != null)
                                {
                                    foreach (string tcpIP in tcpipAddresses)
                                    {
                                        if (String.Compare(connectedIP, tcpIP) == 0)
                                        {
                                            bypassCheck = true;
                                        }
                                    }
                                }
                            }

                            if (connectOverride | bypassCheck)
                            {
                                // The reply is ignored. Status is true once "kill" followed by the
                                // session ID has been written; for example, ID 3 sends "kill 3".
                                string response = WriteDigi(telntClient, string.Format("kill {0}", connexID));
                                status = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
            }

            return status;
        }

        static int GetConnectionID(PrimS.Telnet.Client telntClient, string user, string password, out string connectedIP, out bool isSerialConnection)
        {
            connectedIP = null;
            int iD = 0;

            LastError = null;
            isSerialConnection = false;
            try
            {
                if (telntClient.TryLogin(user, password, 1000, ">"))
                {
                    string confirm = WriteDigi(telntClient, "who");
                    string[] values = confirm.Split(new string[] { "  " }, StringSplitOptions.RemoveEmptyEntries);
                    if (confirm.Contains("serial"))
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            if (i > 1)
                            {
                                if (values[i].Contains("serial"))
                                {
                                    isSerialConnection = true;
                                    int.TryParse(values[i - 2], out iD);
                                    IPAddress ipAddress;
                                    // An IP that does not parse stops the scan with connectedIP
                                    // still null. The ID already parsed is still returned, so a
                                    // caller can see a positive ID with no address.
                                    if (!IPAddress.TryParse(values[i - 1].Trim(new char[] { ' ' }), out ipAddress))
                                    {
                                        break;
                                    }
                                    connectedIP = ipAddress.ToString();
                                    break;
                                }
                            }
                        }
                    }
                    else if (confirm.Contains("local shell")) //Active connection open.
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            if (i > 1)
                            {
                                if (values[i].Contains("local shell"))
                                {
                                    int.TryParse(values[i - 2], out iD);
                                    IPAddress ipAddress;
                                    if (!IPAddress.TryParse(values[i - 1].Trim(new char[] { ' ' }), out ipAddress))
                                    {
                                        break;
                                    }
                                    connectedIP = ipAddress.ToString();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
            }
            return iD;
        }

        /// <summary>
        /// This will only work when serial session is open, not for IP.
        /// </summary>
        public static bool IsConnected(string ipAddress, out string connectedIP, out bool isSerialConnected)
        {
            connectedIP = "";
            isSerialConnected = false;
            bool status = false;

            LastError = null;
            try
            {
                using (Client telntClient = new Client(ipAddress, NetSettings.PORT, new CancellationToken()))
                {
                    System.Threading.Thread.Sleep(500);
                    // The return value reflects only the socket state. A reachable device whose
                    // login or session lookup fails still returns true, after the warning box
                    // below has been shown.
                    status = telntClient.IsConnected;
                    if (status)
                    {
                        int connexID = 0;
                        string sessionIP = null;
                        bool isSerial = false;
                        connexID = GetConnectionID(telntClient, NetSettings.UserName, NetSettings.Password, out sessionIP, out isSerial);
                        if (connexID > 0)
                        {
                            connectedIP = sessionIP;
                            isSerialConnected = isSerial;
                        }
                        else
                        {
                            // Prefers the exception stored by GetConnectionID and otherwise shows
                            // a localized login-failed text. The modal box blocks this call until
                            // the user closes it.
                            string message = (LastError != null) ? LastError.Message : RM.GetString("tln_LoginFailed");
                            System.Windows.Forms.MessageBox.Show(message, Talrenix.PcControls.Messages.Name,
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
            }
            return status;
        }

        /// <summary>
        /// Get all IP address from computer.
        /// </summary>
        /// <returns>null if no TCP/IP connections are active.</returns>
        public static string[] GetLocalIPAddress()
        {
            List<string> lsLocalIP = new List<string>();
            // Resolves this PC's own host name through DNS. The loop below keeps only the IPv4
            // addresses, as strings.
            IPHostEntry host = (IPHostEntry)Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork && ip != null)
                {
                    lsLocalIP.Add(ip.ToString());
                }
            }

            // An empty result is returned as null, not as an empty array. Callers in this class
            // test for null before they loop.
            string[] ipAddresses = null;
            if (lsLocalIP.Count > 0)
            {
                ipAddresses = new string[lsLocalIP.Count];
                lsLocalIP.CopyTo(ipAddresses);
            }
            return ipAddresses;
        }
        #endregion


    }
}
