/*
 * Shared helpers: two fixed brand colours with a chosen alpha, colour inversion, and creating a
 * file's folder before the file is used.
 */
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Talrenix.Utilities
{
    public static class Util
    {
        /// <summary>
        /// LogoBlue with alpha component.
        /// </summary>
        /// <param name="alpha">Alpha value within [0, 255]</param>
        public static Color LogoBlueLight(int alpha = 255)
        {
            return Color.FromArgb(alpha, 135, 162, 209);
        }

        /// <summary>
        /// LogoBlue with alpha component.
        /// </summary>
        /// <param name="alpha">Alpha value within [0, 255]</param>
        public static Color LogoBlue(int alpha = 255)
        {
            return Color.FromArgb(alpha, 27, 83, 160);
        }

        public static Color Invert(Color color)
        {
            // Applying ~ to a byte gives an int, and the cast keeps the low 8 bits, which equals
            // 255 minus the channel: 27 becomes 228. Alpha is kept.
            return Color.FromArgb(color.A, (byte)~color.R, (byte)~color.G, (byte)~color.B);
        }

        public static void CheckDirectoryExists(string filepath)
        {
            // Any exception, for example from an invalid path, is swallowed, so callers get no
            // sign the folder is missing.
            try
            {
                FileInfo fi = new FileInfo(filepath);
                if (!fi.Directory.Exists)
                {
                    Directory.CreateDirectory(fi.DirectoryName);
                }
            }
            catch 
            {
            }
        }
    }
}
