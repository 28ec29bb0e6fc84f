/*
 * Sends fixed UDP discovery probes from a chosen local address and reports each reply through the
 * static BroadcastReceived event. Scan builds one Packet per probe through Send, which binds a
 * fresh socket, starts an asynchronous receive and then sends the probe. AsyncCallbackReceive
 * copies each reply, starts the next receive and then raises the event. A background thread closes
 * every socket after the timeout, which ends the receive loops. All probes and callbacks share the
 * static _ep field.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Talrenix.Communications
{
    public static class DeviceDiscovery
    {
        // Configuration: where the probes go; a run on one machine points them at 127.0.0.1.

        private static IPAddress _lantronixGroupAddress = IPAddress.Parse("255.255.255.255");      //EDS 2000
        private static IPAddress _digiGroupAddress = IPAddress.Parse("224.0.5.128");              //ConnectPort X2000

        /// <summary>
        /// Scan reads both addresses when it builds its probes, so a change applies from the next
        /// Scan on.
        /// </summary>
        public static IPAddress LantronixGroupAddress
        {
            get { return _lantronixGroupAddress; }
            set { _lantronixGroupAddress = value; }
        }
        public static IPAddress DigiGroupAddress
        {
            get { return _digiGroupAddress; }
            set { _digiGroupAddress = value; }
        }
        
        /// <summary>
        /// Holds one probe's socket, its 1024-byte receive buffer and its destination; the Disposed
        /// flag lets the receive callback tell a closed socket from a live one.
        /// </summary>
        private class Packet : IDisposable
        {
            public const int Size = 1024;

            public readonly byte[] Buffer = new byte[Size];
            public readonly Socket Socket;
            public IPEndPoint GroupEndPoint;

            private bool _disposed;

            public Packet(IPAddress address, int port)
            {
                this.GroupEndPoint = new IPEndPoint(address, port);
                this.Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                this.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                this.Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 128);
            }

            public bool Disposed { get { return this._disposed; } }

            public void Dispose()
            {
                // The flag is set before Close, so a receive callback that runs after the close
                // finds it set and skips EndReceiveFrom.
                this._disposed = true;
                this.Socket.Close();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Raised from the socket's completion callback, not the caller's thread; the first
        /// argument pairs the sender with its own copy of the reply bytes.
        /// </summary>
        public static event Action<Pair<IPEndPoint, byte[]>, IPAddress> BroadcastReceived;       // Remote Endpoint, Local Endpoint

        /// <summary>
        /// ipEndPoint is the local address each probe socket binds to; timeout is in milliseconds
        /// and counts from after all four probes are sent. Scan returns at once.
        /// </summary>
        public static void Scan(int timeout, IPAddress ipEndPoint)
        {
            var packets = new[]
            { 
                Send(ipEndPoint, LantronixGroupAddress, new byte[] { 0x01, 0x01, 0, 0, 0, 0xFF, 0, 0 }, 43282),    //EDS 1 MB
                Send(ipEndPoint, LantronixGroupAddress, new byte[] { 0x00, 0x00, 0x00, 0xF6 }, 30718),              //EDS 1100 / 1200 / 1700 / 2100 / 3200 / 3500 / 4100 / 4200 / 4500 / MD4100 / MD4450 / MD6450 / MD59000 / MD510250
                Send(ipEndPoint, LantronixGroupAddress, new byte[] { 0x00, 0x00, 0x00, 0xF4 }, 30718),
                Send(ipEndPoint, DigiGroupAddress, new byte[] { 68, 73, 71, 73, 0, 1, 0, 6, 255, 255, 255, 255, 255, 255 }, 2362)  // Digi Connect Passport x2000
                // Device fields may be; device name, IP address, device name: Port1, IP address(P1), device name: port2, ,IP address(P2)
            };

            // A background thread does not keep the process alive while it waits.
            new Thread(() =>
            {
                Thread.Sleep(timeout);
                foreach (var t in packets) t.Dispose();
            }) { IsBackground = true }.Start();
        }

        private static Packet Send(IPAddress ipEndPoint, IPAddress address, byte[] data, int port)
        {
            var packet = new Packet(address, port);

            // Port 0 lets the system pick a free port for each socket, so all four can bind the
            // same local address; the socket must be bound before BeginReceiveFrom.
            _ep = new IPEndPoint(ipEndPoint, 0);
            packet.Socket.Bind(_ep);
            packet.Socket.BeginReceiveFrom(packet.Buffer, 0, packet.Buffer.Length, SocketFlags.None, ref _ep, AsyncCallbackReceive, packet);
            packet.Socket.SendTo(data, packet.GroupEndPoint);

            return packet;
        }

        static EndPoint _ep;
        private static void AsyncCallbackReceive(IAsyncResult async)
        {
            // Any exception is swallowed. One raised before the next receive starts ends listening
            // on that socket. One thrown by an event handler does not, since the next receive has
            // already begun.
            try
            {
                var packet = async.AsyncState as Packet;
                if (!packet.Disposed)
                {
                    var ep = _ep;
                    var buffSize = packet.Socket.EndReceiveFrom(async, ref ep);
                    // The reply is copied out because the receive started on the next line reuses
                    // packet.Buffer.
                    var buff = new byte[buffSize];
                    Buffer.BlockCopy(packet.Buffer, 0, buff, 0, buffSize);
                    packet.Socket.BeginReceiveFrom(packet.Buffer, 0, packet.Buffer.Length, SocketFlags.None, ref _ep, AsyncCallbackReceive, packet);

                    if (BroadcastReceived != null) BroadcastReceived(new Pair<IPEndPoint, byte[]>(ep as IPEndPoint, buff), (packet.Socket.LocalEndPoint as IPEndPoint).Address);
                }
            }
            catch { }
        }
    }
}
