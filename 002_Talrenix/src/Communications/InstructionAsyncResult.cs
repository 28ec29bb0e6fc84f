/*
 * Tracks one BeginProcess request: the instructions, the callback and state, and a manual-reset
 * event that is set once every instruction has accepted a response. Connection feeds parsed
 * objects to TriggerResponseHandlers, its worker waits on the event and fires the callback, and
 * EndProcess calls Wait before the worker disposes the event.
 */
using System;
using System.Threading;

namespace Talrenix.Communications
{
    public class InstructionAsyncResult : IAsyncResult, IDisposable
    {
        private object _o;
        private readonly Instruction[] _ins;
        private readonly AsyncCallback _cb;
        private ProcessError _pe;
        /// <summary>
        /// Records whether Wait has already blocked once.
        /// </summary>
        private bool _waited;
        ManualResetEvent _evt = new ManualResetEvent(false);

        public Instruction[] Instructions
        {
            get { return _ins; }
        }

        public object AsyncState
        {
            get { return _o; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return _evt; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        /// <summary>
        /// Polls the event with a zero timeout, so it becomes true once TriggerResponseHandlers
        /// sets it.
        /// </summary>
        public bool IsCompleted
        {
            get { return _evt.WaitOne(0, false); }
        }

        public ProcessError Error
        {
            get { return _pe; }
            internal set { _pe = value; }
        }

        internal InstructionAsyncResult(Instruction[] instructions, AsyncCallback callback, object state)
        {
            _ins = instructions;
            _cb = callback;
            _o = state;
        }

        /// <summary>
        /// Only the first call blocks. Later calls just report the current state, so a second
        /// EndProcess does not block again.
        /// </summary>
        internal bool Wait(int timeout)
        {
            if (_waited)
                return IsCompleted;

            _waited = true;
            return _evt.WaitOne(timeout, false);
        }

        internal void TriggerCallback(IAsyncResult ar)
        {
            if (_cb != null)
                _cb(ar);
        }

        internal void TriggerResponseHandlers(object sender, object obj)
        {
            // Every instruction sees each object, even ones already completed, and a completed
            // flag never goes back to false.
            for (int i = 0; i < Instructions.Length; ++i)
            {
                if (Instructions[i].ResponseHandler(sender, new ResponseEventArgs(obj, Instructions[i])))
                    Instructions[i].completed = true;
            }

            // Completion requires every instruction to be complete. An empty array passes on the
            // first object.
            bool t = true;
            foreach (Instruction i in Instructions)
                t = t & i.completed;

            if (t)
                _evt.Set();
        }

        public void Dispose()
        {
            _evt.Close();
            GC.SuppressFinalize(this);
        }
    }
}
