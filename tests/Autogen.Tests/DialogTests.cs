using System.Windows.Forms;
using Talrenix.Autogen;
using Xunit;

namespace Autogen.Tests
{
    public class DialogTests
    {
        [Fact]
        public void SettingsShowsTheRegistryPutsDefaultsAndSavesOnOK()
        {
            var registry = Talrenix.Autogen.Autogen.Registry;
            registry.ErrorRetry = 2;
            registry.PauseTimeout = 50;
            using (var form = new SettingsForm())
            {
                form.Show();
                var retry = Helpers.Field<NumericUpDown>(form, "_numericErrorRetry");
                var pause = Helpers.Field<NumericUpDown>(form, "_numericPause");
                Assert.Equal(2, retry.Value);
                Assert.Equal(50, pause.Value);

                Helpers.Field<Button>(form, "_btnDefaults").PerformClick();
                Assert.Equal(0, pause.Value);
                Assert.Equal(1000, Helpers.Field<NumericUpDown>(form, "_numericReceiveTimeout").Value);
                Assert.Equal(2000, Helpers.Field<NumericUpDown>(form, "_numericSendTimeout").Value);

                retry.Value = 3;
                Helpers.Field<Button>(form, "_btnOK").PerformClick();
            }

            registry.ErrorRetry = 0;
            Assert.True(registry.Reload());
            Assert.Equal(3, registry.ErrorRetry);
            Assert.Equal(0, registry.PauseTimeout);
        }

        [Fact]
        public void ProfilesListsTheProfilesAndShowsTheChosenOne()
        {
            using (var form = new ProfilesForm(Helpers.Find("LPA56B_v5_2_1.S19")))
            {
                var profiles = Helpers.Field<ComboBox>(form, "_cboProfiles");
                var pattern = Helpers.Field<TextBox>(form, "_txtFileRegex");
                Assert.Equal(3, profiles.Items.Count);
                Assert.Equal("^LPA56B.*\\.S", pattern.Text);

                profiles.SelectedIndex = 0;
                Assert.Equal("^CFM35089.*\\.S", pattern.Text);
                Assert.Equal("115200", Helpers.Field<TextBox>(form, "_txtBaudRate").Text);
                Assert.Equal("1000", Helpers.Field<TextBox>(form, "_txtRxTimeout").Text);
            }

            // The first profile is the one that binding has already selected.
            using (var form = new ProfilesForm(Helpers.Find("CFM35089V1_v105.S19")))
                Assert.Equal("^CFM35089.*\\.S", Helpers.Field<TextBox>(form, "_txtFileRegex").Text);
        }
    }
}
