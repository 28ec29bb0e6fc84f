using System.Net.Sockets;
using System.Collections.Generic;

namespace Talrenix.Communications
{
    public static class DigiDiscovery
    {
        /// <summary>
        /// Reads the values of the type, length and value fields that follow the 8-byte header,
        /// starting at the first field's length byte 9 bytes past offset. Parsing stops at the first
        /// segment that would overrun offset+count or the buffer.
        /// </summary>
        public static IList<byte[]> ParseSegments(byte[] buffer, int offset, int count)
        {
            byte[] seg;
            List<byte[]> segList = new List<byte[]>();
            int end = offset + count;
            if (end > buffer.Length)
                end = buffer.Length;
            for (int i = offset + 9; i < end; i++)
            {
                if (i < 0)
                    break;
                int length = buffer[i];
                if (i + 1 + length > end)
                    break;
                seg = new byte[length];
                for (int j = 0; j < length; j++)
                    seg[j] = buffer[i + j + 1];
                // Together with the loop's own increment, this skips the length byte, the payload
                // and the next field's type byte, landing on that field's length byte.
                i += length + 1;
                segList.Add(seg);
            }
            return segList;
        }
    }
}
