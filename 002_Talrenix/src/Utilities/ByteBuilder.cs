/*
 * Growable byte buffer backed by a List<byte>: bytes are appended singly, whole or as a slice of
 * an array, read by index, cut out with Remove and copied out with ToBytes, all acting on the one
 * list.
 */
using System.Collections.Generic;

namespace Talrenix.Utilities
{
    public sealed class ByteBuilder
    {
        private readonly List<byte> _buffer;

        public ByteBuilder()
        {
            _buffer = new List<byte>();
        }
        public ByteBuilder(byte[] data)
        {
            _buffer = new List<byte>(data);
        }
        public ByteBuilder(int capacity)
        {
            _buffer = new List<byte>(capacity);
        }

        public int Length
        {
            get { return _buffer.Count; }
        }

        public byte this[int index]
        {
            get { return _buffer[index]; }
        }

        public ByteBuilder Remove(int startIndex, int length)
        {
            _buffer.RemoveRange(startIndex, length);
            return this;
        }

        public void Append(byte value)
        {
            _buffer.Add(value);
        }

        public void Append(byte[] data)
        {
            Append(data, 0, data.Length);
        }

        public void Append(byte[] data, int offset, int length)
        {
            // Adds data[offset] through data[offset + length - 1] in order; offset 2 and length 3
            // add data[2], data[3] and data[4].
            for (int i = offset; i < offset + length; i++) _buffer.Add(data[i]);
        }

        public byte[] ToBytes(int index, int count)
        {
            // GetRange builds a new list, so the returned array does not change with later Append
            // or Remove calls.
            return _buffer.GetRange(index, count).ToArray();
        }
    }
}
