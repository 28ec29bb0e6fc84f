/*
 * Base for loggers that receive every parsed object from either an Executor or a Connection, never
 * both, through OnObjectParsed. Start, Pause, Resume and Stop subscribe or unsubscribe that
 * handler and raise StateChanged with the new state. A static LogHeader is shared by all
 * instances.
 */
using System;

namespace Talrenix.Communications
{
    public abstract class Logging : IDisposable
    {
        public event TypedEventHandler<LogState> StateChanged;
        private string _path;

        public class LogHeader
        {
            public string DateStamp { get; set; }
            public string PartNumber { get; set; }
            public string ProductID { get; set; }
            public string SoftwareVersion { get; set; }
            public string FirmwareVersion { get; set; }
            public string ProtocolVersion { get; set; }
            public float LogFileVersion { get; set; }

            public LogHeader() {}
        }
        
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Shared by every instance. Each constructor replaces it with a new, empty header.
        /// </summary>
        internal static LogHeader _logHeader = null;
        public static LogHeader LogHeaderObject
        {
            get { return _logHeader; }
            set { _logHeader = value; }
        }
        
        public LogState State
        {
            get { return _state; }
        }
        private LogState _state = LogState.Stop;

        private TypedEventHandler<object> _handler = null;
        private Executor _exe = null;
        private Connection _connection = null;
        public Connection Connection
        {
            get { return _connection; }
            set
            {
                // A non-null connection is ignored while an executor is set, so only one source is
                // ever assigned.
                if (value != null && _exe != null)
                    return;
                _connection = value;
            }
        }
        public Executor Executor
        {
            get { return _exe; }
            set 
            {
                // A non-null executor is ignored while a connection is set, the mirror of the
                // Connection setter.
                if (value != null && _connection != null)
                    return;
                _exe = value;
            }
        }

        protected Logging(string path)
        {
            _path = path;
            _logHeader = new LogHeader();
        }

        protected Logging(string path, Executor exe)
        {
            _path = path;
            _exe = exe;
            _logHeader = new LogHeader();
        }

        protected Logging(string path, Connection c)
        {
            _path = path;
            _connection = c;
            _logHeader = new LogHeader();
        }

        /// <summary>
        /// A non-null _handler means listening is active, which makes Start idempotent. Stop does
        /// nothing only once stopped, so it also stops a paused logger.
        /// </summary>
        public void Start()
        {
            if (_handler != null)
                return;

            StartListening();
            SetState(LogState.Start);
        }

        public void Stop()
        {
            if (_state == LogState.Stop)
                return;

            StopListening();
            SetState(LogState.Stop);
        }

        public void Pause()
        {
            if (_handler == null)
                return;
            // Pausing is allowed only from the Start or Resume state.
            if (_state != LogState.Start && _state != LogState.Resume)
                return;

            StopListening();
            SetState(LogState.Pause);
        }

        /// <summary>
        /// Has no state check, so it subscribes and moves to Resume from any state.
        /// </summary>
        public void Resume()
        {
            StartListening();
            SetState(LogState.Resume);
        }

        public abstract void Dispose();

        /// <summary>
        /// The new delegate equals any earlier one for the same method and instance, so the removal
        /// drops an existing subscription and leaves exactly one.
        /// </summary>
        private void StartListening()
        {
            _handler = new TypedEventHandler<object>(OnObjectParsed);
            if (_exe != null)
            {
                _exe.ObjectParsed -= _handler;
                _exe.ObjectParsed += _handler;
            }
            else if (_connection != null)
            {
                _connection.ObjectParsed -= _handler;
                _connection.ObjectParsed += _handler;
            }
        }

        private void StopListening()
        {
            // The executor takes priority over the connection, matching StartListening.
            if (_exe != null)
                _exe.ObjectParsed -= _handler;
            else if (_connection != null)
                _connection.ObjectParsed -= _handler;
            _handler = null;
        }

        protected abstract void OnObjectParsed(object sender, object o);

        private void SetState(LogState s)
        {
            _state = s;
            if (StateChanged != null)
                StateChanged(this, s);
        }
    }
}
