/*
 * Contract for the two telnet-based device classes: read and change a device's network settings,
 * check or close its active session, list this machine's IPv4 addresses, and report completion
 * through NetReady, raised by ReadyNow.
 */
namespace Talrenix.Communications {
    using System;
    using System.Net.Sockets;

    public interface ITalrenixTelnet {
        event EventHandler NetReady;

        void ReadyNow(string error);

        Exception LastError { get; set; }

        int ConnState { get; set; }

        bool GetNetworkSettings(String ipAddress, out NetSettings settings);

        bool SetNetworkConfiguration(String ipAddress, NetSettings newSettings, out string newIP);

        bool IsConnected(string ipAddress, out string connectedIP, out bool isSerialConnected, out string tcpPort);

        string[] GetLocalIPAddress();

        bool CloseConnection(string ipAddress, out string connectedIP, bool connectOverride = false);
    }
}
