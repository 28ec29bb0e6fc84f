using System.Windows.Forms;

namespace Talrenix.Autogen
{
    /// <summary>
    /// The texts and message boxes that Autogen and FormController give the user.
    /// </summary>
    public static class Messages
    {
        public static void FileRecsMissing(int line, out string msg)
        {
            msg = string.Format("Verify failed at line {0}: records follow a blank line, so records are missing.", line);
        }

        public static void FileDataError(int line, out string msg)
        {
            msg = string.Format("Verify failed at line {0}: the record's length or checksum is wrong.", line);
        }

        public static DialogResult SureCancel()
        {
            return MessageBox.Show("Are you sure you want to cancel programming?", Autogen.Name,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        public static void UpdateSucceeded()
        {
            MessageBox.Show("Programming complete!", Autogen.Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void UpdateFailed()
        {
            MessageBox.Show("Programming failed!", Autogen.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void CannotConnect()
        {
            MessageBox.Show("Cannot connect to the device. Please check the connection settings.", Autogen.Name,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void WaitForLPA()
        {
            MessageBox.Show("Wait for the LPA to restart before switching it off.", Autogen.Name,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
