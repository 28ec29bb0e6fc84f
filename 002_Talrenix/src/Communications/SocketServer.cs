/*
 * Bridges attached device connections to TCP clients and advertises them over UDP. Attach
 * registers a Connection as a numbered device, and Start accepts TCP clients on TcpPort. A client
 * picks a device by sending an attach command; after that its bytes go to that device, and data
 * raised by the device is copied to every attached client. A UDP listener on UdpPort answers a
 * GetDeviceList datagram with an XML listing of devices and clients. All device and client lists
 * are shared between asynchronous callbacks and guarded by locking _devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml;

namespace Talrenix.Communications
{
    public class SocketServer : IDisposable
    {
        public const int UdpPort = 65533;
        public const int TcpPort = 65532;

        /// <summary>
        /// Compared against the whole decoded text of one UDP datagram, so extra bytes or a
        /// different delimiter make the request go unanswered.
        /// </summary>
        public static readonly string GetDeviceList = "\u0002GET_DEVICE_LIST\u0003";
        /// <summary>
        /// A device's number is its 1-based position in this list, so removing a device shifts the
        /// numbers of every device after it.
        /// </summary>
        private List<ServerDevice> _devices = new List<ServerDevice>();
        private Socket _server;
        private UdpXmlClient _udpxml;

        private static bool _logexceptions;
        private static string _logpath;

        /// <summary>
        /// Delegates built once in the constructor and reused for every asynchronous call and event
        /// subscription, instead of a new delegate per operation.
        /// </summary>
        private AsyncCallback _cacheAcceptCallback;
        private AsyncCallback _cacheClientReceiveCallback;
        private AsyncCallback _cacheRelayCallback;
        private EventHandler _cacheConnectionClosed;
        private TypedEventHandler<BufferEventArgs> _cacheConnectionDataReceived;

        /// <summary>
        /// Synchronized on a static method locks the type, so entries written by concurrent
        /// callbacks do not interleave in the shared log file.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void WriteException(Exception e)
        {
            if (_logexceptions)
            {
                // Opens the file in append mode, so each entry is added to earlier ones; nothing
                // is written until LogExceptions has enabled logging and set a path.
                using (StreamWriter w = new StreamWriter(_logpath, true))
                {
                    w.AutoFlush = true;
                    w.WriteLine(DateTime.Now.ToString());
                    w.WriteLine(e.Message);
                    w.WriteLine(e.StackTrace);
                }
            }
        }

        public event EventHandler ServerClientClosed;
        public event EventHandler ServerClientConnected;

        public List<ServerDevice> Devices
        {
            get { return _devices; }
        }

        /// <summary>
        /// Static, so the setting applies to every server instance and to the nested UDP listener.
        /// </summary>
        public static void LogExceptions(bool value, string path)
        {
            _logexceptions = value;
            _logpath = path;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SocketServer()
        {
            // The UDP listener starts answering device-list requests as soon as the object is
            // built, before Start opens the TCP side.
            _udpxml = new UdpXmlClient(new UdpXmlClient.UdpXmlDocumentHandler(GenerateUdpXmlDocument));
            _udpxml.Start();

            _cacheAcceptCallback = new AsyncCallback(OnAcceptCallback);
            _cacheClientReceiveCallback = new AsyncCallback(OnClientReceiveCallback);
            _cacheRelayCallback = new AsyncCallback(OnRelaySendCallback);
            _cacheConnectionDataReceived = new TypedEventHandler<BufferEventArgs>(OnConnectionDataReceived);
            _cacheConnectionClosed = new EventHandler(OnConnectionClosed);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Clearing _server makes a pending accept callback return without re-arming, which
            // ends the accept loop.
            _server.Close();
            _server = null;

            _udpxml.Stop();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts up the server
        /// </summary>
        public void Start()
        {
            // Listens on all IPv4 interfaces with a backlog of 10 pending connections; the accept
            // loop then keeps itself alive in OnAcceptCallback.
            _server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, TcpPort);
            _server.Bind(endpoint);
            _server.Listen(10);
            _server.BeginAccept(_cacheAcceptCallback, null);
        }

        /// <summary>
        /// Finds the device number of a connection.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public int NumberOf(Connection connection)
        {
            // Returns the same number a client must put in an attach command: the first device
            // gives 1, the third gives 3, and an unattached connection gives -1.
            lock (_devices)
            {
                int count = 1;
                foreach (ServerDevice device in _devices)
                {
                    if (device.Connection == connection)
                        return count;

                    count++;
                }
                return -1;
            }
        }

        /// <summary>
        /// Called when a client connects.
        /// </summary>
        /// <param name="ar"></param>
        private void OnAcceptCallback(IAsyncResult ar)
        {
            try
            {
                Socket server = _server;

                if (server == null)
                    return;

                // The next accept is started first, so a connection that fails to be accepted does
                // not stop the server.
                server.BeginAccept(_cacheAcceptCallback, null);
                // The accepted socket is wrapped with its own receive buffer, and the client
                // object is passed as the state so the receive callback can find it.
                ServerClient client = new ServerClient(server.EndAccept(ar));

                if (client.Socket.Connected)
                    client.Socket.BeginReceive(client.Buffer, 0, client.Buffer.Length, SocketFlags.None, _cacheClientReceiveCallback, client);
            }
            catch (Exception e)
            {
                WriteException(e);
            }
        }

        /// <summary>
        /// Received data back from the client connection.
        /// </summary>
        /// <param name="ar"></param>
        private void OnClientReceiveCallback(IAsyncResult ar)
        {
            ServerClient client = ar.AsyncState as ServerClient;

            try
            {
                int count = client.Socket.EndReceive(ar);

                // A zero-byte receive means the peer closed the connection, so the client is
                // disposed and taken out of every device's client list and the receive loop is not
                // re-armed.
                if (count == 0)
                {
                    client.Dispose();
                    lock (_devices)
                    {
                        foreach (ServerDevice d in _devices)
                        {
                            lock (d.Clients)
                            {
                                d.Clients.Remove(client);
                            }
                        }
                    }

                    if (ServerClientClosed != null)
                        ServerClientClosed(client, null);

                    return;
                }

                // The bytes are copied out before the next receive is started, because that
                // receive reuses client.Buffer and could overwrite it.
                byte[] b = new byte[count];
                Buffer.BlockCopy(client.Buffer, 0, b, 0, b.Length);
                client.Socket.BeginReceive(client.Buffer, 0, client.Buffer.Length, SocketFlags.None, _cacheClientReceiveCallback, client);

                // Only the start of each received chunk is checked, so an attach command must
                // arrive as the first 9 bytes of one receive.
                int index = IsAttachCommand(b);

                if (index > 0)
                {
                    lock (_devices)
                    {
                        // A number beyond the current device count is ignored without a reply or
                        // an event.
                        if (index > _devices.Count)
                            return;

                        ServerDevice d = _devices[index - 1];
                        d.Clients.Add(client);

                        // Later data from this client is sent to the device's connection in the
                        // else-branch below.
                        client.Connection = d.Connection;
                    }

                    if (ServerClientConnected != null)
                        ServerClientConnected(client, null);
                }
                else if (client.Connection != null)
                {
                    // Bytes from a client that has not attached are dropped.
                    client.Connection.SendPacket(b, 0, count);
                }
            }
            catch (Exception e)
            {
                WriteException(e);
            }
        }

        /// <summary>
        /// Associates a server device with a client
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public int Attach(Connection c)
        {
            // A closed connection is opened first; if opening fails the device is not added and -1
            // is returned.
            bool valid = c.Connected;

            if (!valid)
                valid = c.Open();

            if (valid)
            {
                lock (_devices)
                {
                    foreach (ServerDevice d in _devices)
                    {
                        // A connection that is already registered is refused with -1 rather than
                        // given a second number.
                        if (d.Connection == c)
                            return -1;
                    }
                    _devices.Add(new ServerDevice(c));

                    // Removing the handlers before adding them keeps exactly one subscription if
                    // the same connection is attached again after it closed.
                    c.RawDataReceived -= _cacheConnectionDataReceived;
                    c.RawDataReceived += _cacheConnectionDataReceived;
                    c.ConnectionClosed -= _cacheConnectionClosed;
                    c.ConnectionClosed += _cacheConnectionClosed;

                    // The new device is last in the list, so the count is its number; with two
                    // devices already attached it returns 3.
                    return _devices.Count;
                }
            }
            else
                return -1;
        }

        private void OnConnectionClosed(object sender, EventArgs e)
        {
            lock (_devices)
            {
                Connection c = sender as Connection;

                ServerDevice device = null;

                // The loop does not stop at a match, so if several entries matched, the last one
                // would be chosen.
                for(int i = 0; i < _devices.Count; i++)
                {
                    if (_devices[i].Connection == c)
                        device = _devices[i];
                }

                if (device != null)
                {
                    // The closed device is disposed and removed; clients that were attached to it
                    // are not told.
                    device.Dispose();
                    _devices.Remove(device);
                }
            }
        }

        /// <summary>
        /// Received data from an assigned connection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConnectionDataReceived(object sender, BufferEventArgs e)
        {
            Connection connection = sender as Connection;

            // The device list stays locked for the whole relay, so attach and close handling wait
            // until every send has been started.
            Monitor.Enter(_devices);
            
            foreach (ServerDevice device in _devices)
            {
                if (device.Connection == connection)
                {
                    for (int i = 0; i < device.Clients.Count; i++)
                    {
                        try
                        {
                            Socket client = device.Clients[i].Socket;
                            
                            if (client.Connected)
                                client.BeginSend(e.Bytes, e.Offset, e.Count, SocketFlags.None, _cacheRelayCallback, client);
                            else
                            {
                                // Clients whose sockets are no longer connected are dropped, and
                                // the index is stepped back so the next client, now moved into
                                // slot i, is not skipped.
                                device.Clients.RemoveAt(i);
                                i--;
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteException(ex);
                        }
                    }
                }
            }

            Monitor.Exit(_devices);
        }

        /// <summary>
        /// Callback from an async BeginSend call.  Used to complete the call.
        /// </summary>
        /// <param name="ar"></param>
        private void OnRelaySendCallback(IAsyncResult ar)
        {
            try
            {
                Socket d = ar.AsyncState as Socket;

                // EndSend is called only on a socket that is still connected; other failures are
                // logged.
                if (d.Connected)
                    d.EndSend(ar);
            }
            catch (Exception e)
            {
                WriteException(e);
            }
        }

        /// <summary>
        /// Generate an XML represenation of the server devices and their connections.
        /// </summary>
        /// <returns></returns>
        private byte[] GenerateUdpXmlDocument()
        {
            MemoryStream ms = new MemoryStream();
            using (XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8))
            {
                w.Formatting = Formatting.Indented;
                w.WriteStartDocument();
                w.WriteStartElement("connections");

                int count = 0;

                Monitor.Enter(_devices);
                foreach (ServerDevice device in _devices)
                {
                    w.WriteStartElement("device");
                    w.WriteStartAttribute("number");
                    // The attribute is the same 1-based position that NumberOf returns and that an
                    // attach command uses.
                    w.WriteValue(count += 1);
                    w.WriteEndAttribute();

                        w.WriteStartElement("name");
                        w.WriteValue(device.Connection.Name);
                        w.WriteEndElement();

                    int clientCount = 0;
                    foreach (ServerClient client in device.Clients)
                    {
                        w.WriteStartElement("client");
                        w.WriteStartAttribute("number");
                        w.WriteValue(clientCount += 1);
                        w.WriteEndAttribute();

                            w.WriteStartElement("name");
                            // A client's Connection was set to its device's connection when it
                            // attached, so this writes the device's name again under each client.
                            w.WriteValue(client.Connection.Name);
                            w.WriteEndElement();

                        w.WriteEndElement();
                    }

                    w.WriteEndElement();
                }

                Monitor.Exit(_devices);

                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();

                // The writer is flushed first, so the array holds the whole UTF-8 document.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Generate an attach command for a specific device number.
        /// </summary>
        /// <param name="deviceNumber"></param>
        /// <returns></returns>
        public static byte[] GenerateAttachCommand(int deviceNumber)
        {
            // Numbers up to 256 are accepted because the number is sent minus one in a single
            // byte: device 1 becomes 0x00 and device 256 becomes 0xFF.
            if (deviceNumber > 256)
                throw new ArgumentException("Only up to 255 devices is supported.");

            // The frame is STX, the ASCII letters of ATTACH, the device byte and ETX;
            // IsAttachCommand reverses this.
            byte[] d = new byte[]
            {
                0x02, 0x41, 0x54, 0x54, 0x41, 0x43, 0x48, unchecked((byte)(deviceNumber - 1)), 0x03
            };

            return d;
        }

        /// <summary>
        /// Checks to see if this buffer is an attach command.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns>-1 if not an attach command.  Otherwise, the device number.</returns>
        private static int IsAttachCommand(byte[] buffer)
        {
            // Only the first 9 bytes are examined; anything after them in the same chunk is
            // ignored.
            if (buffer.Length < 9)
                return -1;

            if ((buffer[0] != 0x02) || // STX
                (buffer[1] != 0x41) || // A
                (buffer[2] != 0x54) || // T
                (buffer[3] != 0x54) || // T
                (buffer[4] != 0x41) || // A
                (buffer[5] != 0x43) || // C
                (buffer[6] != 0x48) || // H
                (buffer[8] != 0x03))   // ETX
                return -1;

            // The stored byte is one less than the device number, so 0x00 yields device 1 and 0xFF
            // yields 256.
            return buffer[7] + 1;
        }

        /// <summary>
        /// A UDP listener that replies to each device-list request by sending the XML built by its
        /// handler back to the sender.
        /// </summary>
        private class UdpXmlClient
        {
            public delegate byte[] UdpXmlDocumentHandler();

            private const int BufferSize = 1024;
            private Socket _socket;
            private UdpXmlDocumentHandler _handler;
            private byte[] _buffer = new byte[BufferSize];
            /// <summary>
            /// Bound as the local endpoint and then reused as the ref argument that each receive
            /// fills with the sender's address.
            /// </summary>
            private EndPoint _groupendpoint = new IPEndPoint(IPAddress.Any, UdpPort);

            public UdpXmlClient(UdpXmlDocumentHandler handler)
            {
                _handler = handler;
            }

            public void Start()
            {
                // Closing any earlier socket first lets Start be called again without leaving the
                // old port bound.
                Stop();

                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _socket.Bind(_groupendpoint);
                _socket.BeginReceiveFrom(_buffer, 0, _buffer.Length, SocketFlags.None, ref _groupendpoint, new AsyncCallback(this.OnUdpReceiveFromCallback), null);
            }

            public void Stop()
            {
                if (_socket != null)
                {
                    _socket.Close();
                    _socket = null;
                }
            }

            private void OnUdpReceiveFromCallback(IAsyncResult ar)
            {
                try
                {
                    Socket socket = _socket;
                    // After Stop has cleared _socket the callback returns without re-arming, which
                    // ends the receive loop.
                    if (socket == null)
                        return;

                    int count = 0;
                    try
                    {
                        count = socket.EndReceiveFrom(ar, ref _groupendpoint);
                    }
                    // A failed receive, such as a reply that went to a closed port, still starts the
                    // next one below.
                    catch (SocketException e)
                    {
                        SocketServer.WriteException(e);
                    }
                    // The sender is captured before the next receive is started, because that
                    // receive can overwrite _groupendpoint.
                    EndPoint sender = _groupendpoint;

                    // Datagrams longer than the 1024-byte buffer arrive cut to that size and will
                    // not match the request string.
                    byte[] buf = new byte[count];
                    Buffer.BlockCopy(_buffer, 0, buf, 0, buf.Length);

                    socket.BeginReceiveFrom(_buffer, 0, _buffer.Length, SocketFlags.None, ref _groupendpoint, new AsyncCallback(OnUdpReceiveFromCallback), null);

                    string s = CommOps.GetString(buf, 0, count);

                    if (String.Equals(s, GetDeviceList))
                    {
                        byte[] doc = _handler();
                        // The reply goes to the captured sender address, not to a fixed port.
                        socket.BeginSendTo(doc, 0, doc.Length, SocketFlags.None, sender, new AsyncCallback(OnUdpSendToCallback), null);
                    }
                }
                catch (Exception e)
                {
                    SocketServer.WriteException(e);
                }
            }

            private void OnUdpSendToCallback(IAsyncResult ar)
            {
                try
                {
                    // Uses the current _socket, so a send that completes after Stop fails here and
                    // the failure is logged.
                    _socket.EndSendTo(ar);
                }
                catch (Exception e)
                {
                    SocketServer.WriteException(e);
                }
            }
        }
    }
}
