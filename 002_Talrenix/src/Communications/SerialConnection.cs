using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;


namespace Talrenix.Communications
{

	/// <summary>Describes a connection type wrapped around the <see cref="System.IO.Ports.SerialPort">SerialPort</see> Object.</summary>
    public class SerialConnection : Connection
    {
        /// <summary>Describes the supported data receiving modes.</summary>
        public enum ReceiveMode : int
        {
            DataReceivedEvent,
            SynchronizedLoop,
            Hybrid,
            AsynchronousRead
        }

        public static string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        public static bool PortExists(string port)
        {
            return Array.IndexOf(GetPortNames(), port) > -1;
        }
      
        private SerialPort _port;
        private ReceiveMode _mode;

        /// <summary>Gets a value indicating whether the underlying port connection is open or not.</summary>
        public override bool Connected
        {
            get { return _port.IsOpen; }
        }

        /// <summary>Gets a reference to the internal <see cref="System.IO.Ports.SerialPort"/> object.</summary>
        public SerialPort BasePort
        {
            get { return _port; }
        }
        
        /// <summary>Gets the data send/receive mode used by the <see cref="SerialConnection"/> instance. </summary>
        public ReceiveMode DataReceiveMode
        {
            get { return _mode; }
        }


        private int _tickinterval = 4;

        /// <summary>Gets or sets the interval between data receive polls of the serial port in milliseconds if the <see cref="DataReceiveMode"/> is <c>ReceiveMode.Hybrid</c> or <c>ReceiveMode.SynchronizedLoop</c>.</summary>
        public int TickInterval
        {
            get { return _tickinterval; }
            set { _tickinterval = value; }
        }

        /// <summary>Gets or sets the number of serial receive ticks before the receive buffer is cleared. A value of 0 indicates infinite receipt. Not used in Asynchronous packet capture.</summary>
        public int ThrottleRate { set; get; } 

        /// <summary>Initializes an instance of the <see cref="SerialConnection"/> class using the specified parameters.</summary>
        /// <param name="portName">The name of the port on the host platform.</param>
        /// <param name="baudRate">The speed of the serial connection in bits per second.</param>
        /// <param name="mode">The data receive mode of the connection.</param>
        internal SerialConnection(string portName, SerialBaudRate baudRate, ReceiveMode mode)
        {
            // Colons are stripped from the name, so "COM3:" becomes "COM3".
            if (portName.IndexOf(':') > -1)
            {
                portName = portName.Replace(":", "");
            }

            _port = new SerialPort(portName);

            _port.BaudRate = (int)baudRate;
            _port.ReadTimeout = DefaultReceiveTimeout;
            _port.WriteTimeout = DefaultSendTimeout;
            _port.Encoding = CommOps.Encoding;
            // A threshold of 1 raises DataReceived for every byte that arrives, which lets the
            // event and hybrid modes react to single-byte replies. The other modes poll, and Mono
            // does not implement the setting.
            if (mode == ReceiveMode.DataReceivedEvent || mode == ReceiveMode.Hybrid)
                _port.ReceivedBytesThreshold = 1;
            _mode = mode;
            ThrottleRate = 0; // default as of 3.1.2

            this.Name = portName;
            Descriptor = new SerialDescriptor(portName, baudRate);
        }

        private bool _running;
        private AutoResetEvent _evt;
        private Queue<byte[]> _buffers;

        /// <summary>Opens the port for data reception.</summary>
        public override bool Open()
        {
          
            try
            {
                if (!PortExists(_port.PortName))
                    return false; // comm exception on port.Open()-->Port doesn't exist

            
  

                // These timeouts replace the 5000 ms values set in the constructor with the
                // connection's own settings each time the port is opened.
                _port.ReadTimeout = ReceiveTimeout;
                _port.WriteTimeout = SendTimeout;
                _port.Open();
                // Suppressing the stream's finalizer while the port is open is paired with
                // ReRegisterForFinalize in Close, and the two must stay balanced.
                GC.SuppressFinalize(_port.BaseStream);
                _running = true;

                // AsynchronousRead has no case here, so in that mode opening the port attaches no
                // receive path at all.
                switch (_mode)
                {
                    case ReceiveMode.DataReceivedEvent: _port.DataReceived += OnDataReceived;
                        break;
                    case ReceiveMode.SynchronizedLoop:
                        var proc = new Thread(ThreadSynchronizedLoop);
                        proc.IsBackground = true;
                        proc.Start();
                        break;
                    case ReceiveMode.Hybrid:
                        _buffers = new Queue<byte[]>();
                        _evt = new AutoResetEvent(false);
                        _port.DataReceived += OnDataReceivedHybrid;
                        var proc2 = new Thread(ThreadHybrid);
                        proc2.IsBackground = true;
                        proc2.Priority = ThreadPriority.Normal;
                        proc2.Start();
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                TriggerExceptionThrown(ex, ExceptionEventArgs.ExceptionType.Open);
                return false;
            }
        }

        /// <summary>Closes the port and releases all underlying resources.</summary>
        public override void Close()
        {
            try
            {
                CancelProcess();

                // Close is guarded by the _running flag so that only the first call tears the port
                // down. Later calls skip straight to raising the closed event.
                lock (Descriptor)
                {
                    if (_running)
                    {
                        _running = false;
                        _port.DataReceived -= OnDataReceivedHybrid;
                        _port.DataReceived -= OnDataReceived;
                        if (_evt != null)
                        {
                            // Setting the event wakes the hybrid thread out of WaitOne so that it
                            // sees _running set to false, exits and closes the event.
                            _evt.Set();
                        }
                        GC.ReRegisterForFinalize(_port.BaseStream);
                        _port.DiscardInBuffer();
                        _port.DiscardOutBuffer();

                        // Disposing under the port lock stops a receive handler that is part of
                        // the way through a read from racing the dispose.
                        lock (_port)
                        {
                            _port.Dispose();
                        }
                    }
                }
              
            }
            catch (System.IO.IOException ex)
            {
                TriggerExceptionThrown(ex, ExceptionEventArgs.ExceptionType.Close);
            }
            catch (Exception ex)
            {
                TriggerExceptionThrown(ex, ExceptionEventArgs.ExceptionType.Close);
            }
            finally
            {
                ConnectionClosedEvent();  
            }

        }

        /// <summary>Processes the specified <see cref="Instruction"/> reference using serial port semantics with built-in error handling.</summary>
        /// <param name="instruction">The instruction to process.</param>
        public override ProcessError Process(Instruction instruction)
        {
            ProcessError status = ProcessError.None;

            try
            {
                PreProcess(instruction);

                try
                {
                    // A send failure returns early, but the finally block still calls PostProcess
                    // with SendError.
                    _port.Write(instruction.Command, 0, instruction.Command.Length);
                    RawDataSentEvent(instruction.Command, 0, instruction.Command.Length);
                }
                catch (Exception ex)
                {
                    TriggerExceptionThrown(ex, ExceptionEventArgs.ExceptionType.Send);
                    status = ProcessError.SendError;
                    return status;
                }

                status = ReceiveWaitHelper();
            }
            catch (Exception ex)
            {
                TriggerExceptionThrown(ex, ExceptionEventArgs.ExceptionType.Send);
                status = ProcessError.ReceiveError;
            }
            finally
            {
                PostProcess(status);
            }
            return status;
        }

        #region Receive Modes

        private void ThreadSynchronizedLoop()
        {
            while (_running && _port.IsOpen)
            {

                // The loop calls the event handler directly with null arguments, so it must never
                // touch sender or e.
                OnDataReceived(null, null);
                Thread.Sleep(TickInterval);
            }
        }

        private void ThreadHybrid()
        {

            while (_running)
            {
                _evt.WaitOne();
                while (true)
                {
                    byte[] next = null;
                    lock (_buffers)
                    {
                        // new in 3.1.2 to prevent massive data walls
                        if (ThrottleRate > 0)
                        {
                            int depth = 0;
                            foreach (byte[] b in _buffers)
                                depth += b.Length;

                            if (depth > ThrottleRate)
                                _buffers.Clear();
                        }

                        if (_buffers.Count > 0)
                            next = _buffers.Dequeue();
                    }

                    // The inner loop drains every queued chunk each time it is woken, because one
                    // Set can stand for several enqueues.
                    if (next == null)
                        break;

                    try
                    {
                        // Delegates run outside the buffers lock, so slow handlers do not block
                        // the serial event thread from enqueuing more data.
                        TriggerBufferDelegates(next, 0, next.Length);
                    }
                    catch (Exception ex)
                    {
                        TriggerExceptionThrown(ex, ExceptionEventArgs.ExceptionType.Receive);
                    }
                }
            }

            // Under the port lock, so a receive handler is not part of the way to its Set.
            lock (_port)
            {
                _evt.Close();
            }
        }

        private void OnDataReceivedHybrid(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_port)
            {
                try
                {
                    int count;
                    while (_port.IsOpen && (count = _port.BytesToRead) > 0)
                    {
                        byte[] b = new byte[count];
                        _port.Read(b, 0, count);
                        lock (_buffers)
                        {
                            _buffers.Enqueue(b);
                        }
                    }
                }
                catch (Exception x)
                {
                   TriggerExceptionThrown(x, ExceptionEventArgs.ExceptionType.Receive);
                }
                // This runs even after a read error, so the consumer still drains whatever was
                // queued before the failure. After Close the hybrid thread may have closed the event.
                if (_running)
                    _evt.Set();
            }
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_port)
            {
                try
                {
                    int c;


                    // Each chunk is delivered while the port lock is held, so handlers run on the
                    // serial event thread and block further reads until they return.
                    while ((c = _port.BytesToRead) > 0)
                    {
                        var buffer = new byte[c];
                        _port.Read(buffer, 0, c);
                        
                        TriggerBufferDelegates(buffer, 0, c);
                    }
                    return;
                }
                catch (Exception exc)
                {
                    TriggerExceptionThrown(exc, ExceptionEventArgs.ExceptionType.Receive);
                }
            }
        }
        #endregion
    
        /// <summary>Sends the contents of the specified byte array using serial port semantics with built-in error handling.</summary>
        /// <param name="data">The bytes to send.</param>
        /// <param name="offset">The offset in the byte array to start transmission.</param>
        /// <param name="size">The amount of the specified buffer to send.</param>
        public override bool SendPacket(byte[] data, int offset, int size)
        {
            try
            {
                _port.Write(data, offset, size);
                RawDataSentEvent(data, offset, size);
                return true;
            }
            catch (Exception exc)
            {
                TriggerExceptionThrown(exc, ExceptionEventArgs.ExceptionType.Send);
                return false;
            }
        }
    }
}
