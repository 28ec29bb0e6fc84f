/*
 * Keeps an Instruction's command and handler while gathering several responses in order, added as
 * bytes or converted from strings, and readable by index or enumeration.
 */
using System.Collections.Generic;
using System.Text;
using Talrenix.Utilities;

namespace Talrenix.Communications
{
    public class InstructionCollection : Instruction, IEnumerable<byte[]>
    {
        private List<byte[]> _responses = new List<byte[]>();

        public InstructionCollection(PredicateEventHandler<ResponseEventArgs> handler)
            : base(handler) { }

        public InstructionCollection(PredicateEventHandler<ResponseEventArgs> handler, Instruction i)
            : base(handler, i) { }

        /// <summary>
        /// Indexes the list directly, so an index outside 0..Count-1 throws.
        /// </summary>
        public string GetString(int index)
        {
            return CommOps.GetString(_responses[index]);
        }

        public byte[] GetBytes(int index)
        {
            return _responses[index];
        }

        public void AddString(string value)
        {
            _responses.Add(CommOps.GetBytes(value));
        }

        public void AddBytes(byte[] value)
        {
            _responses.Add(value);
        }

        public void Clear()
        {
            _responses.Clear();
        }

        public int Count
        {
            get { return _responses.Count; }
        }

        /// <summary>
        /// The public enumerator is the non-generic one. The generic form is reached only through
        /// IEnumerable&lt;byte[]&gt;.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _responses.GetEnumerator();
        }

        IEnumerator<byte[]> IEnumerable<byte[]>.GetEnumerator()
        {
            return _responses.GetEnumerator();
        }
    }
}
