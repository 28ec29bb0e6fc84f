using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Talrenix.Autogen;
using Talrenix.Communications;
using Xunit;

namespace Autogen.Tests
{
    public class EthernetTests
    {
        static ConnectionInfo Info(DeviceStandIn device)
        {
            var info = new ConnectionInfo(IPAddress.Loopback, device.Port);
            info.ConnType = ConnectionType.Ethernet;
            return info;
        }

        [Fact]
        public void FirmwareWrittenOverTcpPassesWithEveryRecordSent()
        {
            using (var device = new DeviceStandIn())
            {
                int records, total;
                var result = Helpers.Program(Info(device), new List<string>(), out records, out total);
                Assert.True(result.Passed);
                Assert.Equal(total, records);
            }
        }

        [Fact]
        public void ConnectionResetByTheDeviceIsClosed()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var conn = ConnectionFactory.CreateTcpConnection(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var closed = new ManualResetEvent(false);
            conn.ConnectionClosed += (s, e) => closed.Set();
            Assert.True(conn.Open());
            using (var device = listener.AcceptSocket())
                device.LingerState = new LingerOption(true, 0);
            listener.Stop();
            Assert.True(closed.WaitOne(5000));
            Assert.False(conn.Connected);
        }

        [Theory]
        [InlineData("C", "Checksum error. Retry 1")]
        [InlineData("I", "Illegal command")]
        public void DeviceErrorCodeAbortsProgramming(string code, string firstError)
        {
            using (var device = new DeviceStandIn("--error 4:" + code))
            {
                var errors = new List<string>();
                int records, total;
                var result = Helpers.Program(Info(device), errors, out records, out total);
                Assert.False(result.Passed);
                Assert.StartsWith(firstError, errors[0]);
                Assert.Equal(3, records);
            }
        }
    }
}
