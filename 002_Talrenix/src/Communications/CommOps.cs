using System;
using System.Linq;
using System.Text;
using System.Net;


namespace Talrenix.Communications
{
    /// <summary>Provides convenience methods to convert or match commonly encountered Communication data in different forms.</summary>
    public static class CommOps
    {
        /// <summary>Determines whether a flag-decorated <see cref="System.Enum"/> instance has any combination of the bits of the specified value.</summary>
        /// <param name="instance">The source <see cref="System.Enum">Enum</see> instance.</param>
        /// <param name="value">The <see cref="System.Enum">Enum</see> value to match for.</param>
        public static bool Contains(Enum instance, Enum value)
        {
            // Both operands go through Convert.ToInt32, so flags above the int range throw
            // OverflowException instead of being matched.
            int full = Convert.ToInt32(instance);
            int adjusted = Convert.ToInt32(value);

            // Returns true only when every bit set in instance is also set in value, because the
            // masked result can reach full only if no bit of instance is lost. Example: instance
            // 0b0110 and value 0b0111 give 6 & 7 = 6, which is true; value 0b0010 gives 2, which
            // is false.
            return (full & adjusted) >= full; // work this out on a whiteboard or something
        }

        /// <summary>
        /// This setting is shared by the whole process, and SerialConnection copies it into each
        /// port when the port is constructed, so changing it later does not affect ports that
        /// already exist.
        /// </summary>
        private static Encoding _encoding = Encoding.UTF8;
        /// <summary>The <see cref="System.Text.Encoding"/> used for string/byte conversion. The default value is <see cref="System.Text.Encoding.UTF8"/>.</summary>
        public static Encoding Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        /// <summary>Converts the specified string into its equivalent array of bytes.</summary>
        /// <param name="data">The string to encode.</param>
        public static byte[] GetBytes(string data)
        {
            return GetBytes(data, _encoding);
        }

        /// <summary>Converts the specified array of bytes into its equivalent string representation.</summary>
        /// <param name="data">The array of bytes to convert.</param>
        public static string GetString(byte[] data)
        {
            return GetString(data, _encoding);
        }

        /// <summary>Converts an array of bytes from a start position of a specified length into its equivalent <see cref="System.String"/> representation.</summary>
        /// <param name="data">The array of bytes to convert.</param>
        /// <param name="index">The index to begin conversion.</param>
        /// <param name="length">The amount of bytes to decode.</param>
        public static string GetString(byte[] data, int index, int length)
        {
            return GetString(data, index, length, _encoding);
        }

        /// <summary>Converts an array of bytes into its equivalent <see cref="System.String"/> type representation using a preset encoding.</summary>
        /// <param name="data">The array of bytes to convert.</param>
        /// <param name="encoding">The encoding to use.</param>
        public static string GetString(byte[] data, Encoding encoding)
        {
            return encoding.GetString(data, 0, data.Length);
        }

        /// <summary>Converts an array of bytes into its equivalent <see cref="System.String"/> representation using a preset encoding.</summary>
        /// <param name="data">The array of bytes to convert.</param>
        /// <param name="index">The index to begin conversion.</param>
        /// <param name="length">The amount of bytes to decode.</param>
        /// <param name="encoding">The encoding to use.</param>
        public static string GetString(byte[] data, int index, int length, Encoding encoding)
        {
            return encoding.GetString(data, index, length);
        }

        /// <summary>Converts the specified string representation into its equivalent array of bytes using a preset encoding.</summary>
        /// <param name="data">The string to convert.</param>
        /// <param name="encoding">The encoding to use.</param>
        public static byte[] GetBytes(string data, Encoding encoding)
        {
            return encoding.GetBytes(data);
        }

        /// <summary>Generates a <see cref="ConnectEventArgs"/> instance based off the specified connection parameters.</summary>
        /// <param name="argument">A string containing the connection parameters.</param>
        public static ConnectEventArgs GenerateServerConnectEventArgs(string argument)
        {
            // The argument is expected as "address:port:device". Because IPv6 addresses contain
            // colons, they split into more pieces and fail the parse below.
            var args = argument.Split(':');

            if (args.Length > 2)
            {
                var info = new ConnectionInfo();
                if (IPAddress.TryParse(args[0], out info.IPAddress) &&
                    int.TryParse(args[1], out info.TcpPort) &&
                    int.TryParse(args[2], out info.DeviceNumber))
                {
                    return new ConnectEventArgs(ConnectionType.Server, info , true);
                }

            }
            // A null return covers both too few pieces and any field that fails to parse, so
            // callers must check for null.
            return null;
        }
    }
}
