using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talrenix.Autogen;
using Talrenix.Communications;
using Xunit;

namespace Autogen.Tests
{
    /// <summary>
    /// Runs through the FTDI stand-in (stubs/libftd2xx.so on LD_LIBRARY_PATH) to device stand-ins.
    /// </summary>
    public class UsbTests
    {
        static FinishedEventArgs Program(string serial, uint baud, out int records, out int total)
        {
            var info = new ConnectionInfo(serial, baud);
            info.ConnType = ConnectionType.Usb;
            return Helpers.Program(info, new List<string>(), out records, out total);
        }

        [Theory]
        [InlineData(115200u)]
        [InlineData(230400u)]
        public void FirmwareWrittenOverUsbAtTheDevicesBaudRatePasses(uint baud)
        {
            using (var device = new DeviceStandIn())
            {
                Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "FTA=" + device.Port + "@" + baud);
                int records, total;
                Assert.True(Program("FTA", baud, out records, out total).Passed);
                Assert.Equal(total, records);
            }
        }

        [Fact]
        public void UsbSerialNumberIsSelectedAgainAtTheNextStart()
        {
            using (var first = new DeviceStandIn())
            using (var second = new DeviceStandIn())
            {
                Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "FTA=" + first.Port + ",FTB=" + second.Port);
                int records, total;
                Talrenix.Autogen.Autogen.Registry.AC.UsbSerialNumber = null;
                Program("FTB", 115200, out records, out total);
                Talrenix.Autogen.Autogen.Registry.Reload();

                using (var form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    Assert.Equal("FTB", Helpers.Field<ComboBox>(form, "_cmbTarget").SelectedItem);
                }
            }
        }

        [Fact]
        public void DeviceListIsKeptWhileStartIsDisabled()
        {
            using (var device = new DeviceStandIn())
            using (var form = new MainForm())
            {
                Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "FTA=" + device.Port);
                Talrenix.Autogen.Autogen.Registry.AC.ConnectionType = (int)ConnectionType.Usb;
                form.Show();
                form.Controller.Open(Helpers.Data("data/CFM35089V1_v105.S19"));
                Helpers.Field<Button>(form, "_btnStart").Enabled = false;

                Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "FTB=" + device.Port + ",FTA=" + device.Port);
                Helpers.Call(form.Controller, "OnPortRefresh", null, EventArgs.Empty);
                Assert.Equal(new object[] { "FTA" }, Helpers.Field<ComboBox>(form, "_cmbTarget").Items.Cast<object>());
            }
        }
    }
}
