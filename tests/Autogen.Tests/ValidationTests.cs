using System;
using Talrenix.Autogen;
using Xunit;

namespace Autogen.Tests
{
    public class ValidationTests
    {
        static bool Cfm(FormController controller, string reply, out string details)
        {
            var args = new object[] { reply, "CFM35089V1_v105.S19", null, null, null, null };
            var valid = (bool)Helpers.Call(controller, "IsTargetValid_CFM", args);
            details = (string)args[2] ?? ((Exception)args[5]).Message;
            return valid;
        }

        static bool Lpa(FormController controller, string reply, out string details)
        {
            var args = new object[] { reply, "LPA56B_v5_2_1.S19", null, null };
            var valid = (bool)Helpers.Call(controller, "IsTargetValid_LPA", args);
            details = (string)args[2] ?? ((Exception)args[3]).Message;
            return valid;
        }

        [Fact]
        public void CfmReplyMustNameTheFilesBoardAndOpType()
        {
            using (var form = new MainForm())
            {
                string details;
                Assert.True(Cfm(form.Controller, "\u0002PF001)PF2001.05-CFM-BRD004-SN0001234567", out details));
                Assert.Equal("Target device is Valid: CFM2103 V1 ", details);
                Assert.False(Cfm(form.Controller, "PF2002.05-CFM-BRD004-SN0001234567", out details));
                Assert.StartsWith("Target device is NOT VALID", details);
                Assert.False(Cfm(form.Controller, "PF2001.05-CFM-BRD004", out details));
                Assert.StartsWith("Invalid target response", details);
            }
        }

        [Fact]
        public void LpaReplyMustNameTheFilesDevice()
        {
            using (var form = new MainForm())
            {
                string details;
                Assert.True(Lpa(form.Controller, ":ID%LPA56B5.2.1-SN000123456", out details));
                Assert.False(Lpa(form.Controller, "LPA57B5.2.1-SN000123456", out details));
                Assert.StartsWith("Target device is NOT VALID", details);
                Assert.False(Lpa(form.Controller, "LPA56B5.2.1", out details));
                Assert.StartsWith("Invalid target response", details);
            }
        }
    }
}
