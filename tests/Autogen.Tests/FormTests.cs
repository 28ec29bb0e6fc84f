using System.IO;
using System.Windows.Forms;
using Talrenix.Autogen;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Autogen.Tests
{
    public class FormTests
    {
        [Fact]
        public void OpenVerifiesFileFindsProfileAndReportsBadLine()
        {
            using (var form = new MainForm())
            {
                form.Controller.Open(Helpers.Data("data/CFM35089V1_v105.S19"));
                Assert.Equal("Crimp Force Monitor CFM35089", Helpers.Field<Label>(form, "_lblFirmware").Text);
                Assert.Equal("00000/00026", Helpers.Field<Label>(form, "_lblCount").Text);
                Assert.Contains("Verified as OK!", Helpers.Field<RichTextBox>(form, "_txtHistory").Text);

                form.Controller.Open(Helpers.Data("data/CFM35089V1_v106.S19"));
                Assert.Contains("Verify failed at line 6", Helpers.Field<RichTextBox>(form, "_txtHistory").Text);

                var unknown = Path.Combine(Helpers.NewFolder(), "Unknown_v1.S19");
                File.Copy(Helpers.Data("data/CFM35089V1_v105.S19"), unknown);
                form.Controller.Open(unknown);
                Assert.EndsWith("Unrecognized firmware file.\n", Helpers.Field<RichTextBox>(form, "_txtHistory").Text);
                Assert.False(Helpers.Field<Button>(form, "_btnStart").Enabled);
            }
        }

        [Fact]
        public void StartWithoutADeviceAddressAsksForOne()
        {
            using (var form = new MainForm())
            using (var timer = new Timer())
            {
                Talrenix.Autogen.Autogen.Registry.AC.ConnectionType = (int)Talrenix.Communications.ConnectionType.Serial;
                form.Show();
                var boxes = Helpers.CloseMessageBoxes(timer);
                Helpers.Field<ComboBox>(form, "_cmbType").SelectedIndex = 2;
                form.Controller.Open(Helpers.Data("data/CFM35089V1_v105.S19"));
                Helpers.Field<Button>(form, "_btnStart").PerformClick();
                Assert.Equal("Autogen.NET", boxes[boxes.Count - 1]);
                Assert.Equal("Close", Helpers.Field<Button>(form, "_btnCancel").Text);
            }
        }
    }
}
