using System.Collections.Generic;
using System.Net;
using System.Threading;
using Talrenix.Autogen;
using Talrenix.Communications;
using Xunit;

namespace Autogen.Tests
{
    public class EthernetTests
    {
        public EthernetTests()
        {
            Helpers.DetachAutogenEvents();
        }

        /// <summary>
        /// Connects as the main window does, then runs the write loop to its end.
        /// </summary>
        static FinishedEventArgs Program(DeviceStandIn device, List<string> errors, out int records, out int total)
        {
            Talrenix.Autogen.Autogen.CF = Talrenix.Autogen.Autogen.Find("CFM35089V1_v105.S19");
            string error;
            var firmware = Talrenix.Autogen.Autogen.GenerateFirmware(Talrenix.Autogen.Autogen.CF.STX, Helpers.Data("data/CFM35089V1_v105.S19"), out error);
            Assert.Null(error);
            total = firmware.Count;

            var info = new ConnectionInfo(IPAddress.Loopback, device.Port);
            info.ConnType = ConnectionType.Ethernet;
            Connection conn;
            Assert.True(Talrenix.Autogen.Autogen.ConnectHandler(new ConnectEventArgs(info, false), out conn));

            FinishedEventArgs result = null;
            int count = 0;
            var done = new ManualResetEvent(false);
            Talrenix.Autogen.Autogen.RecordProcessed += (s, e) => count = e.Index;
            Talrenix.Autogen.Autogen.ErrorCodeDetection += (s, e) => errors.Add((string)s);
            Talrenix.Autogen.Autogen.Finished += (s, e) => { result = e; done.Set(); };

            Assert.True(Talrenix.Autogen.Autogen.BeginWriting(conn, firmware));
            Assert.True(done.WaitOne(30000));
            records = count;
            return result;
        }

        [Fact]
        public void FirmwareWrittenOverTcpPassesWithEveryRecordSent()
        {
            using (var device = new DeviceStandIn())
            {
                int records, total;
                var result = Program(device, new List<string>(), out records, out total);
                Assert.True(result.Passed);
                Assert.Equal(total, records);
            }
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
                var result = Program(device, errors, out records, out total);
                Assert.False(result.Passed);
                Assert.StartsWith(firstError, errors[0]);
                Assert.Equal(3, records);
            }
        }
    }
}
