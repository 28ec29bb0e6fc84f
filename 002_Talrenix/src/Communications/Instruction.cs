/*
 * Describes one command to send and the predicate that decides whether a parsed object answers it.
 * Connection calls ResponseHandler for each parsed object and records the outcome in Status, while
 * InstructionAsyncResult uses the completed flag.
 */
using System.Text;

namespace Talrenix.Communications
{
    public class Instruction
    {
        /// <summary>
        /// Set by InstructionAsyncResult when the handler accepts an object. Nothing here resets
        /// it.
        /// </summary>
        internal bool completed;

        private object _tag;
        private byte[] _response;
        private byte[] _command;
        private ProcessError _status;
        private PredicateEventHandler<ResponseEventArgs> _responsehandler;

        private string _name = "";

        public Instruction(PredicateEventHandler<ResponseEventArgs> handler)
        {
            _responsehandler = handler;
        }

        /// <summary>
        /// Copies the command, response and name from i, keeping the same array references. Tag and
        /// Status are not copied.
        /// </summary>
        public Instruction(PredicateEventHandler<ResponseEventArgs> handler, Instruction i)
            : this(handler)
        {
            _command = i.Command;
            _response = i.Response;
            _name = i._name;
        }

        public PredicateEventHandler<ResponseEventArgs> ResponseHandler
        {
            get { return _responsehandler; }
            set { _responsehandler = value; }
        }

        public byte[] Response
        {
            get { return _response; }
            set { _response = value; }
        }

        public byte[] Command
        {
            get { return _command; }
            set { _command = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public ProcessError Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public override string ToString()
        {
            return Name + " - " + this.CommandToString();
        }

        public string ResponseToString()
        {
            // A null response gives an empty string, while CommandToString passes Command through
            // even when it is null.
            if (Response == null)
                return "";
            return CommOps.GetString(Response);
        }

        public string CommandToString()
        {
            return CommOps.GetString(Command);
        }

        /// <summary>
        /// Unlike Connection.DefaultTextChecksum, this sums every character. Example: "AB" gives
        /// 65+66=131; masking to 7 bits gives 3, which is below 0x20, so 0x23 ('#') is returned.
        /// </summary>
        public static char GetChecksum(string data)
        {
            int chk = 0;

            for (int i = 0; i < data.Length; i++)
                chk += data[i];

            chk &= 0x7F; // remove bit 7

            if (chk < 0x20)
                chk += 0x20; // make it useable

            return (char)chk;
        }
    }
}
