using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Talrenix.Communications;
using Talrenix.Communications.Digi;
using Xunit;

namespace Autogen.Tests
{
    public class NetworkTests
    {
        static string Receive(Socket socket, string until)
        {
            var text = "";
            var buffer = new byte[4096];
            socket.ReceiveTimeout = 5000;
            while (!text.Contains(until))
                text += Encoding.UTF8.GetString(buffer, 0, socket.Receive(buffer));
            return text;
        }

        static string DeviceList()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Client.ReceiveTimeout = 5000;
                var request = Encoding.UTF8.GetBytes(SocketServer.GetDeviceList);
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, SocketServer.UdpPort));
                var from = new IPEndPoint(IPAddress.Any, 0);
                return Encoding.UTF8.GetString(udp.Receive(ref from));
            }
        }

        [Fact]
        public void SocketServerRelaysAnAttachedDeviceAndListsItsClients()
        {
            using (var device = new DeviceStandIn())
            {
                var conn = ConnectionFactory.CreateTcpConnection(IPAddress.Loopback, device.Port);
                var server = new SocketServer();
                server.Start();
                Assert.Equal(1, server.Attach(conn));
                Assert.Equal(1, server.NumberOf(conn));

                var closed = new ManualResetEvent(false);
                server.ServerClientClosed += (s, e) => closed.Set();
                using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    client.Connect(IPAddress.Loopback, SocketServer.TcpPort);
                    client.Send(SocketServer.GenerateAttachCommand(1));
                    Thread.Sleep(300);
                    client.Send(Encoding.UTF8.GetBytes("\u0002PF001)\r"));
                    Assert.Contains("PF2001.05-CFM-BRD004", Receive(client, "SN0001234567"));
                    Assert.Contains("<client number=\"1\">", DeviceList());
                }

                Assert.True(closed.WaitOne(5000));
                var list = DeviceList();
                Assert.Contains("<name>127.0.0.1:" + device.Port + "</name>", list);
                Assert.DoesNotContain("<client", list);
                server.Dispose();
            }

            // Dispose frees the UDP port, also on a server that was never asked for its list.
            var idle = new SocketServer();
            idle.Start();
            idle.Dispose();
            Assert.DoesNotContain(":" + SocketServer.UdpPort.ToString("X4") + " ", File.ReadAllText("/proc/net/udp"));
        }

        [Fact]
        public void ServerConnectArgumentsComeFromIpPortAndDevice()
        {
            var args = CommOps.GenerateServerConnectEventArgs("127.0.0.1:65532:2");
            Assert.Equal(ConnectionType.Server, args.ConnectionType);
            Assert.Equal(IPAddress.Loopback, args.ConnectionInfo.IPAddress);
            Assert.Equal(65532, args.ConnectionInfo.TcpPort);
            Assert.Equal(2, args.ConnectionInfo.DeviceNumber);
            Assert.Null(CommOps.GenerateServerConnectEventArgs("127.0.0.1:65532"));
        }

        [Fact]
        public void DiscoveryReportsEachReplyToItsProbesAndParsesDigiSegments()
        {
            DeviceDiscovery.LantronixGroupAddress = IPAddress.Loopback;
            DeviceDiscovery.DigiGroupAddress = IPAddress.Loopback;
            var replies = new List<byte[]>();
            Action<Pair<IPEndPoint, byte[]>, IPAddress> onReply = (p, local) => { lock (replies) replies.Add(p.B); };
            DeviceDiscovery.BroadcastReceived += onReply;
            try
            {
                DeviceDiscovery.Scan(500, IPAddress.Loopback);
                Thread.Sleep(800);
                Assert.Empty(replies);

                // DIGI header, then type, length and value fields; the last one is cut short.
                var digiReply = new byte[] { 0x44, 0x49, 0x47, 0x49, 0, 2, 0, 12, 1, 3, 0x61, 0x62, 0x63, 2, 2, 0x64, 0x65, 3, 5, 0x66 };
                using (var digi = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2362)))
                {
                    DeviceDiscovery.Scan(1000, IPAddress.Loopback);
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    digi.Client.ReceiveTimeout = 5000;
                    Assert.Equal(14, digi.Receive(ref from).Length);
                    digi.Send(digiReply, digiReply.Length, from);
                    Thread.Sleep(300);
                }

                Assert.Equal(digiReply, Assert.Single(replies));
                var segments = DigiDiscovery.ParseSegments(replies[0], 0, replies[0].Length);
                Assert.Equal(new[] { "abc", "de" }, new List<byte[]>(segments).ConvertAll(b => Encoding.ASCII.GetString(b)));
            }
            finally
            {
                DeviceDiscovery.BroadcastReceived -= onReply;
            }
        }

        const string Reply = "<rci_reply version=\"1.1\"><query_setting><system><contact>Ann</contact>" +
            "<location>Lab</location><description>Press 4</description></system></query_setting>" +
            "<query_state><device_info><mac>00:40:9D:00:00:01</mac><product>ConnectPort</product>" +
            "<company>Digi</company><vendorid>1</vendorid><boot>1.1</boot><post>1.2</post>" +
            "<firmware>2.3</firmware></device_info></query_state></rci_reply>";

        [Fact]
        public void RciRequestIsPostedAndItsReplyParsedUnlessRefused()
        {
            var port = Helpers.FreePort();

            string posted = null;
            var http = Helpers.Serve("http://127.0.0.1:" + port + "/UE/", context =>
            {
                var user = (HttpListenerBasicIdentity)context.User.Identity;
                if (user.Name != "root" || user.Password != "dbps")
                {
                    context.Response.StatusCode = 401;
                }
                else
                {
                    posted = new StreamReader(context.Request.InputStream).ReadToEnd();
                    var body = Encoding.UTF8.GetBytes(Reply);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
            }, AuthenticationSchemes.Basic);

            XmlDocument parsed = null;
            Action<XmlDocument> onParsed = doc => parsed = doc;
            DigiConfig.ResponseParsed += onParsed;
            try
            {
                Assert.True(DigiConfig.SendRequest(DigiConfig.GenerateSystemAndDeviceInfoRequest(), "127.0.0.1:" + port));
                Assert.Contains("<device_info/>", posted);
                Thread.Sleep(100);
                var info = new DigiInfo(parsed);
                Assert.Equal("Press 4", info.SystemInfo.Description);
                Assert.Equal("ConnectPort", info.DeviceInfo.Product);
                Assert.Equal("2.3", info.DeviceInfo.Firmware);

                Assert.False(DigiConfig.SendRequest(DigiConfig.GenerateCompleteConfigRequest(), "127.0.0.1:" + port, "root", "wrong", 2000));
            }
            finally
            {
                DigiConfig.ResponseParsed -= onParsed;
                http.Close();
            }
        }

        [Fact]
        public void DigiConfigurationsSerializeToTheModulesXml()
        {
            var set = new DigiXmlSetConfig();
            set.Settings.Boot.IPAddress = "10.0.0.5";
            set.Settings.Serial.BaudRate = 115200;
            var writer = new StringWriter();
            new XmlSerializer(typeof(DigiXmlSetConfig)).Serialize(writer, set);
            var doc = new XmlDocument();
            doc.LoadXml(writer.ToString());
            Assert.Equal("rci_request", doc.DocumentElement.Name);
            Assert.Equal("1.1", doc.DocumentElement.GetAttribute("version"));
            Assert.Equal("10.0.0.5", doc.SelectSingleNode("/rci_request/set_setting/boot/ip").InnerText);
            Assert.Equal("off", doc.SelectSingleNode("/rci_request/set_setting/boot/static").InnerText);
            Assert.Equal("115200", doc.SelectSingleNode("/rci_request/set_setting/serial/baud").InnerText);
            Assert.Equal("2101", doc.SelectSingleNode("/rci_request/set_setting/tcp_server/port").InnerText);

            writer = new StringWriter();
            new XmlSerializer(typeof(DigiXmlQueryConfig)).Serialize(writer, new DigiXmlQueryConfig());
            doc.LoadXml(writer.ToString());
            Assert.NotNull(doc.SelectSingleNode("/rci_request/query_setting/addp/port"));
        }
    }
}
