using System.IO;
using System.Windows.Forms;
using Talrenix.Autogen;
using Xunit;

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
            }
        }
    }
}
