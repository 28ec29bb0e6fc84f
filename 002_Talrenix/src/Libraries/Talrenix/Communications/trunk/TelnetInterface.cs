/*
 * Finds and optionally ends a device session over Telnet through the PrimS.Telnet Client. Each
 * public call opens its own client, waits half a second, and then calls GetConnectionID to log in,
 * send "who" and parse the reply into a session number and IP address. CloseConnection sends "kill
 * <id>" only when that IP equals one of this machine's IPv4 addresses from GetLocalIPAddress, or
 * when the override is set. Failures are not thrown but stored in the shared static LastError,
 * which each call resets to null, so it describes only the latest call.
 */
#region USINGS

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using PrimS.Telnet;

#endregion USINGS

namespace Talrenix.Libraries.Talrenix.Communications.trunk
{
    public static class TelnetInterface
    {
        /// <summary>
        /// The last error.
        /// </summary>
        public static Exception LastError { get; set; }

        /// <summary>
        /// Closes the connection held on the device.
        /// </summary>
        /// <param name="ipAddress">The IP address.</param>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <param name="connectedIP">The connected IP.</param>
        /// <param name="port">The port.</param>
        /// <param name="connectOverride">if set to <c>true</c> [connect override].</param>
        /// <returns></returns>
        public static bool CloseConnection(string ipAddress, string user, string password, out string connectedIP,
            int port = 23, bool connectOverride = false)
        {
            // The out value starts empty, but GetConnectionID overwrites it and can leave it null
            // when no session row yields a valid address.
            connectedIP = "";
            bool success = false;
            LastError = null;

            try
            {
                using (Client telntClient = new Client(ipAddress, port, CancellationToken.None))
                {
                    if (telntClient.IsConnected)
                    {
                        Thread.Sleep(500);
                        bool isSerialConnection;
                        var connectionID = GetConnectionID(telntClient, user, password, out connectedIP,
                            out isSerialConnection);
                        // A result of 0 means no session was found or its number failed to parse,
                        // because GetConnectionID starts at 0 and int.TryParse yields 0 on
                        // failure.
                        if (connectionID > 0)
                        {
                            bool connected = false;
                            if (!connectOverride)
                            {
                                var adddresses = GetLocalIPAddress();
                                if (adddresses != null)
                                {
                                    foreach (var address in adddresses)
                                    {
                                        if (String.Compare(connectedIP, address) == 0)
                                            connected = true;
                                    }
                                }
                            }
                            if (connectOverride || connected)
                            {
                                // The reply is never read, so true means the kill command was
                                // written, not that the device ended the session.
                                telntClient.WriteLine(string.Format("kill {0}", connectionID));
                                success = true;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions from connecting, DNS lookup or writing are swallowed here, and the
                // method returns false.
                LastError = err;
            }

            return success;
        }

/// <summary>
/// Gets the Telnet connection identifier.
/// </summary>
/// <param name="telntClient">The telnt client.</param>
/// <param name="user">The user.</param>
/// <param name="password">The password.</param>
/// <param name="connectedIP">The connected IP.</param>
/// <param name="isSerialConnection">if set to <c>true</c> [is serial connection].</param>
/// <returns></returns>
        private static int GetConnectionID(Client telntClient, string user, string password, out string connectedIP,
            out bool isSerialConnection)
        {
            connectedIP = null;
            int connectionID = 0;
            LastError = null;
            isSerialConnection = false;
            try
            {
                // A failed login within 1000 ms, or no ">" prompt, skips parsing, and the method
                // returns 0.
                if (telntClient.TryLogin(user, password, 1000,">"))
                {
                    telntClient.WriteLine("who");
                    string result = telntClient.TerminatedRead(">", TimeSpan.FromSeconds(1), 10);
                    var results = result.Split(new string[] {"  "}, StringSplitOptions.RemoveEmptyEntries).ToArray();
                    // A serial session takes priority; local shell rows are examined only when
                    // "serial" appears nowhere in the reply.
                    if (result.Contains("serial"))
                    {
                        for (int IDX = 0; IDX < results.Length; IDX++)
                        {
                            // IDX > 1 guarantees two earlier fields. The session number is
                            // expected two fields before the match and the address one field
                            // before, and only the first matching field is used.
                            if (IDX > 1 && results[IDX].Contains("serial"))
                            {
                                isSerialConnection = true;
                                // The session number is kept even if the address fails to parse,
                                // in which case connectedIP stays null.
                                int.TryParse(results[IDX - 2], out connectionID);
                                IPAddress ip;
                                if (!IPAddress.TryParse(results[IDX - 1].Trim(' '), out ip))
                                    break;
                                connectedIP = ip.ToString();
                                break;
                            }
                        }
                    }
                    else if (result.Contains("local shell"))
                    {
                        for (int IDX = 0; IDX < results.Length; IDX++)
                        {
                            // Same field layout as the serial case, but isSerialConnection stays
                            // false.
                            if (IDX > 1 && results[IDX].Contains("local shell"))
                            {
                                int.TryParse(results[IDX - 2], out connectionID);
                                IPAddress ip;
                                if (!IPAddress.TryParse(results[IDX - 1].Trim(' '), out ip))
                                    break;
                                connectedIP = ip.ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read timeout or other failure is recorded, and any session number already
                // parsed is still returned.
                LastError = ex;
            }
            return connectionID;
        }


        /// <summary>
        /// Determines whether the specified ip address is connected.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <param name="connectedIP">The connected Reader IP.</param>
        /// <param name="port">The port.</param>
        /// <returns></returns>
        public static bool IsConnected(string ipAddress, string user, string password, out string connectedIP,
            int port = 23)
        {
            connectedIP = "";
            bool success = false;
            LastError = null;

            try
            {
                using (Client telntClient = new Client(ipAddress, port, CancellationToken.None))
                {
                    Thread.Sleep(500);
                    // The result reflects only the TCP connection, so it is true even when login
                    // fails or no session is found.
                    success = telntClient.IsConnected;
                    if (success)
                    {
                        // A separate local keeps the caller's out value at "" instead of null when
                        // no session number is found.
                        string connectedIp;
                        bool isSerialConnection;
                        var connectionID = GetConnectionID(telntClient, user, password, out connectedIp,
                            out isSerialConnection);
                        if (connectionID > 0)
                        {
                            connectedIP = connectedIp;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LastError = err;
            }

            return success;
        }

        /// <summary>
        /// Load the local IPv4 addresses.
        /// </summary>
        /// <returns></returns>
        public static string[] GetLocalIPAddress()
        {
            var addresses = new List<string>();
            IPHostEntry host;
            // Resolving this machine's own host name can throw here; CloseConnection catches that,
            // but direct callers do not get that protection.
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                // Only IPv4 addresses are kept, so a session listed under an IPv6 address never
                // matches.
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (ip != null)
                    {
                        addresses.Add(ip.ToString());
                    }
                }
            }
            // When no IPv4 address is found, the method returns null rather than an empty array,
            // so callers must check for null.
            string[] IPs = null;
            if (addresses.Count > 0)
            {
                IPs = new string[addresses.Count];
                addresses.CopyTo(IPs);
            }
            return IPs;
        }
    }
}
