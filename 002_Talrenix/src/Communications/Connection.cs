/*
 * Defines the shared base for a device link; subclasses supply Open, Close, Connected, SendPacket
 * and Process, while this class holds the timeouts, events and receive path. Received bytes enter
 * through TriggerBufferDelegates. It raises RawDataReceived, runs BufferHandler under a lock on
 * Builder to turn bytes into objects, then offers each object to the instruction in progress, to
 * each pending asynchronous request and to ObjectParsed. A synchronous Process is meant to call
 * PreProcess, wait in ReceiveWaitHelper, then call PostProcess. BeginProcess sends on a
 * thread-pool thread and finishes when every instruction's handler accepts a response or
 * ReceiveTimeout elapses.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Talrenix.Utilities;

namespace Talrenix.Communications
{
    public abstract class Connection : IDisposable
    {
        #region Private Data
        /// <summary>
        /// Bytes from each received buffer, minus zero bytes, are appended here under the Builder
        /// lock after BufferHandler has run. Nothing in this class removes them.
        /// </summary>
        public List<byte> ReceivedData = new List<byte>(4096);

        /// <summary>
        /// Auto-reset: one Set releases one waiter in ReceiveWaitHelper and then resets. A Set with
        /// no waiter stays pending until the next wait.
        /// </summary>
        protected AutoResetEvent receiveWait = new AutoResetEvent(false);
        /// <summary>
        /// Besides holding parse state, this object is the lock taken around BufferHandler and the
        /// ReceivedData append.
        /// </summary>
        protected ByteBuilder _bb = new ByteBuilder(8192);
        private int _ct = DefaultConnectTimeout;
        private int _rt = DefaultReceiveTimeout;
        private int _st = DefaultSendTimeout;
        /// <summary>
        /// Zero by default, so BeginProcessWorker sends the commands back to back.
        /// </summary>
        private int _asyncWait;

        private string _name;
        private Descriptor _descriptor;
        private object _tag;
        private BufferEventHandler _bufferHandler;
        /// <summary>
        /// Set by PreProcess and cleared by PostProcess. TriggerBufferDelegates reads it to hand
        /// parsed objects to the synchronous instruction's ResponseHandler.
        /// </summary>
        protected Instruction lastInstruction;
        /// <summary>
        /// Lets ReceiveWaitHelper tell a wake-up from CancelProcess apart from a real response.
        /// PreProcess resets it for each instruction.
        /// </summary>
        protected bool cancelled;
        /// <summary>
        /// Pending BeginProcess results. Every access locks the list itself, because the receive
        /// path, the worker and EndProcess run on different threads.
        /// </summary>
        private List<InstructionAsyncResult> _asynclist = new List<InstructionAsyncResult>();
        #endregion
        #region Events
        public event TypedEventHandler<object>                  ObjectParsed;
        public event TypedEventHandler<BufferEventArgs>         RawDataReceived;
        public event TypedEventHandler<BufferEventArgs>         RawDataSent;
        public event EventHandler                               ConnectionClosed;
        public event EventHandler<ExceptionEventArgs>           ExceptionThrown;
        #endregion
        /// <summary>
        /// Lets subclasses report an exception together with its category. Nothing is raised when
        /// no handler is attached.
        /// </summary>
        protected void TriggerExceptionThrown(Exception e, ExceptionEventArgs.ExceptionType type)
        {
            if (ExceptionThrown != null)
                ExceptionThrown(this, new ExceptionEventArgs(e, type));
        }
        #region Static Methods
        public const int DefaultConnectTimeout = 2000; // ms
        public const int DefaultSendTimeout = 5000; // ms
        public const int DefaultReceiveTimeout = 5000; // ms

        /// <summary>
        /// Sums every byte except the last two, keeps 7 bits and lifts values below 0x20 by 0x20,
        /// then compares the result with the second-to-last byte. Example: for {0x02, 0x41, ck,
        /// 0x03} the sum is 0x43, so ck must be 0x43. A sum of 0x90 becomes 0x10 and then 0x30.
        /// </summary>
        public static bool DefaultTextChecksum(byte[] data)
        {
            int chk = 0;

            for (int i = 0; i < data.Length - 2; i++)
                chk += data[i];

            chk &= 0x7F; // remove bit 7

            if (chk < 0x20) chk += 0x20; // make it useable

            // If we have more than 3 bytes (sotx, command, cksum, eotx), check checksum
            bool matches = true;
            // With zero or one bytes there is no checksum position, so the result stays true.
            if (data.Length > 1)
                matches &= (chk == data[data.Length - 2]);

            return matches;
        }

        /// <summary>
        /// Same computation as the byte overload, summing char values instead. An empty or
        /// one-character string returns true.
        /// </summary>
        public static bool DefaultTextChecksum(string data)
        {
            int chk = 0;

            for (int i = 0; i < data.Length - 2; i++)
                chk += data[i];

            chk &= 0x7F; // remove bit 7

            if (chk < 0x20) chk += 0x20; // make it useable

            // If we have more than 3 bytes (sotx, command, cksum, eotx), check checksum
            bool matches = true;
            if (data.Length > 1)
                matches &= (chk == data[data.Length - 2]);

            return matches;
        }

        /// <summary>
        /// Identical to the byte-array text checksum: 7-bit sum of all but the last two bytes,
        /// lifted by 0x20 when below 0x20, compared with the second-to-last byte.
        /// </summary>
        public static bool DefaultBinaryChecksum(byte[] data)
        {
            int chk = 0;

            for (int i = 0; i < data.Length - 2; i++)
                chk += data[i];

            chk &= 0x7F; // remove bit 7

            if (chk < 0x20) chk += 0x20; // make it useable

            bool matches = true;
            if (data.Length > 1)
                matches &= (chk == data[data.Length - 2]);

            return matches;
        }
        #endregion
        #region Public Variables
        public int ConnectTimeout
        {
            get { return _ct; }
            set { _ct = value; }
        }

        /// <summary>
        /// Used by ReceiveWaitHelper, by the asynchronous worker's wait and as the default timeout
        /// of EndProcess.
        /// </summary>
        public int ReceiveTimeout
        {
            get { return _rt; }
            set { _rt = value; }
        }

        public int SendTimeout
        {
            get { return _st; }
            set { _st = value; }
        }

        public BufferEventHandler BufferHandler
        {
            get { return _bufferHandler; }
            set { _bufferHandler = value; }
        }

        public Descriptor Descriptor
        {
            get { return _descriptor; }
            protected set { _descriptor = value; }
        }

        public ByteBuilder Builder
        {
            get { return _bb; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// The time in ms between sending each command using the Asynchronous Process function.
        /// </summary>
        public int AsyncWait
        {
            get { return _asyncWait; }
            set { _asyncWait = value; }
        }
        #endregion
        #region Public Methods
        public abstract bool            Connected { get; }
        /// <summary>
        /// Subclasses are expected to run PreProcess, send the command, wait through
        /// ReceiveWaitHelper and finish with PostProcess.
        /// </summary>
        public abstract ProcessError    Process(Instruction instruction);
        public abstract bool            Open();
        public abstract void            Close();
        public abstract bool            SendPacket(byte[] data, int offset, int size);

        /// <summary>
        /// Has no effect while disconnected. The flag is set before the signal, so the woken
        /// ReceiveWaitHelper sees it and returns Cancelled.
        /// </summary>
        public void CancelProcess()
        {
            if (Connected)
            {
                cancelled = true;
                receiveWait.Set();
            }
        }

        /// <summary>
        /// Sends the whole array. A null array throws when Length is read.
        /// </summary>
        public bool SendPacket(byte[] data)
        {
            return SendPacket(data, 0, data.Length);
        }
        #endregion
        #region Connection Name
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
            
        protected void RawDataSentEvent(byte[] data, int offset, int length)
        {
            if (RawDataSent != null)
             RawDataSent(this, new BufferEventArgs(data, offset, length));
        }

        protected void ConnectionClosedEvent()
        {
            if (ConnectionClosed != null)
                ConnectionClosed(this, null);
        }

        /// <summary>
        /// Drops every subscriber to all five events; Dispose relies on this.
        /// </summary>
        public void ClearEvents()
        {
            ObjectParsed = null;
            RawDataReceived = null;
            RawDataSent = null;
            ConnectionClosed = null;
            ExceptionThrown = null;
        }
        #endregion
        #region Dispose
        // Track whether Dispose has been called.
        private bool _isDisposing = false;

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Only the first call does work, in this order: Close the link, close receiveWait,
            // clear the events, then run the subclass hook.
            if (!_isDisposing)
            {
                _isDisposing = true;
                Close();

                // Dispose of unmanaged resources.
                receiveWait.Close();

                // Clear Event List;
                ClearEvents();

                Dispose(true);

                // Suppress finalization.
                GC.SuppressFinalize(this);
            }
        }

        // Use C# destructor syntax for finalization code.
        ~Connection()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        /// <summary>
        /// Hook for subclasses. The finalizer passes false and skips Close, the event-handle close
        /// and the event clearing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

        }
        #endregion

        /// <summary>
        /// Returns Name, which is null until set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #region Private
        protected void TriggerBufferDelegates(byte[] data, int offset, int length)
        {
            TriggerBufferDelegates(new BufferEventArgs(data, offset, length));
        }

        /// <summary>
        /// Without a BufferHandler only RawDataReceived fires; no parsing happens and ReceivedData
        /// is not touched.
        /// </summary>
        private void TriggerBufferDelegates(BufferEventArgs bea)
        {
            if (RawDataReceived != null)
                RawDataReceived(this, bea);

            if (BufferHandler != null)
            {
                // Lock the ReceivedData list first. Ensures data added and removed from buffer remain in sync.
                System.Collections.IEnumerable l;
                // Parsing and the ReceivedData append share one lock, so concurrent receives
                // cannot interleave their updates.
                lock (Builder)
                {
                    l = BufferHandler(this, bea);

                    // We have what we've parsed in the ByteBuilder. Add the rest to Received Data
                    foreach (byte b in bea.Bytes)
                    {
                        if (b != 0) // Ignore byte 0's
                            ReceivedData.Add(b);
                    }
                }

                // Each parsed object is dispatched after the lock is released, in this order: the
                // synchronous instruction, the pending async requests, then ObjectParsed.
                foreach (object o in l)
                {
                    // Reading the field once keeps the null check and the call on the same
                    // reference even if PostProcess clears it meanwhile.
                    Instruction i = lastInstruction;
                    // A true result from the handler marks the response as complete and wakes the
                    // waiting Process.
                    if ((i != null) && (i.ResponseHandler(this, new ResponseEventArgs(o, i))))
                        receiveWait.Set();

                    // Asynchronous Parsing
                    lock (_asynclist)
                    {
                        // Results that are already complete are skipped. TriggerResponseHandlers
                        // sets the handle once all of a result's instructions have accepted a
                        // response.
                        foreach (InstructionAsyncResult iar in _asynclist)
                            if (!iar.IsCompleted)
                                iar.TriggerResponseHandlers(this, o);
                    }

                    // If we have an ObjectParsed handler, trigger it
                    if (ObjectParsed != null)
                        ObjectParsed(this, o);
                }
            }
        }

        #region Asynchronous Processing
        public IAsyncResult BeginProcess(AsyncCallback callback, params Instruction[] i)
        {
            return BeginProcess(callback, null, i);
        }

        public IAsyncResult BeginProcess(AsyncCallback callback, object state, params Instruction[] instructions)
        {
            InstructionAsyncResult iar = new InstructionAsyncResult(instructions, callback, state);

            return StartBeginProcess(iar);
        }

        /// <summary>
        /// The result is registered before the worker is queued, so responses to the first packet
        /// are already routed to it.
        /// </summary>
        private IAsyncResult StartBeginProcess(InstructionAsyncResult iar)
        {
            // Add this result to the list
            lock (_asynclist)
            {
                _asynclist.Add(iar);
            }

            // Process that IAR - on a different thread
            ThreadPool.QueueUserWorkItem(new WaitCallback(BeginProcessWorker), iar);
            return iar;
        }

        private void BeginProcessWorker(object o)
        {
            InstructionAsyncResult iar = o as InstructionAsyncResult;

            // Commands go out in array order, with an AsyncWait pause after each one, including
            // the last.
            foreach (Instruction i in iar.Instructions)
            {
                SendPacket(i.Command);
                if (_asyncWait > 0)
                    Thread.Sleep(_asyncWait);
            }

            // The worker waits on the handle itself, so an EndProcess that waits first does not cut
            // its wait short.
            iar.Error = iar.AsyncWaitHandle.WaitOne(ReceiveTimeout, false) ?
                ProcessError.None : ProcessError.ReceiveTimeout;

            // The callback runs after Error is set but before the result is removed and disposed,
            // so it can still read Error and Instructions.
            iar.TriggerCallback(iar);

            // Taking the iar lock makes disposal wait for an EndProcess already inside its Wait.
            // An EndProcess that arrives after removal finds nothing and returns null.
            lock (iar)
            {
                lock (_asynclist)
                    _asynclist.Remove(iar);
                iar.Dispose();
            }
        }

        public Instruction[] EndProcess(IAsyncResult result)
        {
            return EndProcess(result, ReceiveTimeout);
        }

        /// <summary>
        /// Returns null when the result is not in the pending list, for example because the worker
        /// has already finished. Otherwise it returns the instructions whether or not the wait
        /// timed out.
        /// </summary>
        public Instruction[] EndProcess(IAsyncResult result, int timeout)
        {
            InstructionAsyncResult iar = null;
            lock (_asynclist)
            {
                foreach (InstructionAsyncResult i in _asynclist)
                    if (i == result)
                    {
                        iar = i;
                        break;
                    }
            }

            Instruction[] instructions;
            if (iar != null)
            {
                lock (iar)
                {
                    iar.Wait(timeout);
                    instructions = iar.Instructions;
                }
            }
            else
                return null;

            return instructions;
        }
        #endregion
        #region Shortcut Process Functions
        /// <summary>
        /// Swaps ReceiveTimeout for the length of the call and puts the old value back afterwards.
        /// </summary>
        public ProcessError Process(int receivetimeout, Instruction instruction)
        {
            int r = ReceiveTimeout;
            ReceiveTimeout = receivetimeout;

            ProcessError pe = Process(instruction);

            ReceiveTimeout = r;
            return pe;
        }

        /// <summary>
        /// Sets SendTimeout, then delegates to the receive-timeout overload, so both values are
        /// restored in reverse order.
        /// </summary>
        public ProcessError Process(int receivetimeout, int sendtimeout, Instruction instruction)
        {
            int s = SendTimeout;
            SendTimeout = sendtimeout;

            ProcessError pe = Process(receivetimeout, instruction);

            SendTimeout = s;
            return pe;
        }
        #endregion
        /// <summary>
        /// The monitor is taken on the Descriptor instance, so Process calls on connections sharing
        /// that same object run one at a time. PostProcess must be called on the same thread to
        /// release it.
        /// </summary>
        protected void PreProcess(Instruction instruction)
        {
            System.Threading.Monitor.Enter(_descriptor);
            lastInstruction = instruction;
            cancelled = false;
        }

        /// <summary>
        /// Records the outcome on the instruction, clears it, then releases the monitor taken by
        /// PreProcess.
        /// </summary>
        protected void PostProcess(ProcessError result)
        {
            lastInstruction.Status = result;
            lastInstruction = null;
            System.Threading.Monitor.Exit(_descriptor);
        }

        /// <summary>
        /// Common code used to wait for the receiveWait event to be set.
        /// Takes into account the ReceiveTimeout and cancelled parameters.
        /// </summary>
        /// <returns>Returns a ProcesError according to the results of the Wait function.</returns>
        protected ProcessError ReceiveWaitHelper()
        {
            // A signal with cancelled set means CancelProcess woke the wait. No signal within
            // ReceiveTimeout yields ReceiveTimeout.
            if (receiveWait.WaitOne(ReceiveTimeout, false))
            {
                if (!cancelled)
                    return ProcessError.None;
                else
                    return ProcessError.Cancelled;
            }
            else
                return ProcessError.ReceiveTimeout;
        }
        #endregion
    }
}
