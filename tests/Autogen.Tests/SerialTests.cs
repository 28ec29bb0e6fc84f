using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Talrenix.Autogen;
using Talrenix.Communications;
using Xunit;

namespace Autogen.Tests
{
    /// <summary>
    /// Runs against the device stand-in on a pseudo-terminal; needs stubs/libptymodem.so preloaded.
    /// </summary>
    public class SerialTests : IDisposable
    {
        const string Port = "/dev/ttyUSB77";

        /// <summary>
        /// The killed stand-in leaves its link behind, which would show in every port list.
        /// </summary>
        public void Dispose()
        {
            File.Delete(Port);
        }

        [Fact]
        public void FirmwareWrittenOverSerialPassesWithEveryRecordSent()
        {
            using (new DeviceStandIn("--serial " + Port))
            {
                var info = new ConnectionInfo(Port, SerialBaudRate.Cbr115200);
                info.ConnType = ConnectionType.Serial;
                int records, total;
                var result = Helpers.Program(info, new List<string>(), out records, out total);
                Assert.True(result.Passed);
                Assert.Equal(total, records);
            }
        }

        [Fact]
        public void UnansweredIdSwitchesBaudRateAndProgramming()
        {
            using (new DeviceStandIn("--serial " + Port + " --baud 230400"))
            using (var form = new MainForm())
            {
                var history = new List<string>();
                form.Controller.HistoryUpdate += (s, e) => history.Add(e.HistoryEvent);
                Talrenix.Autogen.Autogen.Registry.AC.ConnectionType = (int)ConnectionType.Serial;
                form.Show();
                form.Controller.Open(Helpers.Data("data/CFM35089V1_v105.S19"));
                var target = Helpers.Field<ComboBox>(form, "_cmbTarget");
                target.Items.Add(Port);
                target.SelectedItem = Port;
                Helpers.Field<ComboBox>(form, "_cmbBaud").Text = "115200";

                form.Controller.StartUnattended();
                while (!history.Exists(h => h.StartsWith("AutoGen closed")))
                    Application.DoEvents();

                var text = string.Concat(history);
                Assert.Contains("Switching baud rate to 230400", text);
                Assert.Contains("Expert Mode forced ON since baud rate will change", text);
                Assert.Contains("Expert mode set.", text);
            }
        }

        [Fact]
        public void ExpertModeIsRequiredWhenTheSerialBaudRateDiffersFromTheBaudsFile()
        {
            bool baudChanged, bootChanged;
            Talrenix.Autogen.Autogen.IsExpertModeRequired(ConnectionType.Serial, "105", "105", "115200", out baudChanged, out bootChanged);
            Assert.False(baudChanged);
            Talrenix.Autogen.Autogen.IsExpertModeRequired(ConnectionType.Serial, "105", "105", "230400", out baudChanged, out bootChanged);
            Assert.True(baudChanged);
        }
    }
}
