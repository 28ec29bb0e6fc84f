using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Talrenix.Autogen;
using Talrenix.Communications;
using Xunit;

namespace Autogen.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void CommandLineFileAndConnectionReachTheWindow()
        {
            using (var form = new MainForm(Helpers.Data("data/CFM35089V1_v105.S19"), "-ip", "127.0.0.1", "2101"))
            {
                form.Show();
                Application.DoEvents();
                var history = Helpers.Field<RichTextBox>(form, "_txtHistory").Text;
                Assert.InRange(history.IndexOf("File: CFM35089V1_v105.S19"), history.IndexOf(" started at ") + 1, history.Length);
                Assert.Equal("Ethernet", Helpers.Field<ComboBox>(form, "_cmbType").Text);
                Assert.Equal("127.0.0.1", Helpers.Field<ComboBox>(form, "_cmbTarget").Text);
            }
        }

        /// <summary>
        /// Counts the record bytes it sees (a record's instruction has no name).
        /// </summary>
        const string Handler = "using Talrenix.Communications;\n" +
            "public class EndOfReply\n{\n    public static int Records;\n" +
            "    public static bool OnResponse(object sender, ResponseEventArgs e)\n" +
            "    {\n        if (e.Instruction.Name == \"\") Records++;\n        return (byte)e.Object == 13;\n    }\n}";

        static Type HandlerClass()
        {
            var field = typeof(Talrenix.Autogen.Autogen).GetField("ResponseHandler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            return ((Delegate)field.GetValue(null)).Method.DeclaringType;
        }

        [Fact]
        public void ProfileReceiveHandlerIsUsedAndABrokenOneFallsBack()
        {
            using (var device = new DeviceStandIn())
            using (var timer = new Timer())
            {
                var info = new ConnectionInfo(IPAddress.Loopback, device.Port);
                info.ConnType = ConnectionType.Ethernet;
                var config = (Configuration)Helpers.Find("CFM35089V1_v105.S19").Clone();
                int records, total;
                var boxes = Helpers.CloseMessageBoxes(timer);
                // Another working directory: the library must be found beside the program.
                Environment.CurrentDirectory = Path.GetTempPath();

                config.CustomReceiveHandler = Handler;
                Assert.True(Helpers.Program(info, new List<string>(), out records, out total, config).Passed);
                Assert.Empty(boxes);
                Assert.True((int)HandlerClass().GetField("Records").GetValue(null) > 0);

                config.CustomReceiveHandler = Handler.Replace("return", "retrun");
                Assert.True(Helpers.Program(info, new List<string>(), out records, out total, config).Passed);
                Assert.Equal(new[] { "Autogen.NET" }, boxes);
                Assert.Equal("Autogen", HandlerClass().Name);
            }
        }
    }
}
