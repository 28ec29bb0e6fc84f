/*
 * Defines the payload types passed by connection events: a parsed object paired with its
 * instruction, a buffer slice, connect details, and an exception with its category.
 */
using System;

namespace Talrenix.Communications
{
    public struct ResponseEventArgs
    {
        private object _o;
        private Instruction _i;

        public object Object
        {
            get { return _o; }
        }

        public Instruction Instruction
        {
            get { return _i; }
        }

        public ResponseEventArgs(object o, Instruction i)
        {
            _o = o;
            _i = i;
        }
    }

    /// <summary>
    /// Holds a reference to the caller's buffer, not a copy. Offset and Count mark the valid range
    /// within it.
    /// </summary>
    public struct BufferEventArgs // Changing from EventArgs derived for performance...shouldn't be a problem elsewhere
    {
        public readonly int Count;
        public readonly int Offset;
        public byte[]   Bytes;

        public BufferEventArgs(byte[] buffer, int offset, int count)
        {
            Offset = offset;
            Count = count;
            Bytes = buffer;
        }
    }

    public class ConnectEventArgs : EventArgs
    {
        /// <summary>
        /// Settable, unlike the other members, so the count can be updated on the same instance.
        /// </summary>
        public int ConnectRetryCount { get; set; }
        private ConnectionType _type;
        public ConnectionType ConnectionType
        {
            get { return _type; }
        }
        private ConnectionInfo _info;
        // The ConnectionInfo is the same as stored in the Connection Factory
        // that is used for Executor AutoConnect.
        public ConnectionInfo ConnectionInfo
        {
            get { return _info; }
        }
        private bool _autoConnect;
        public bool AutoConnect
        {
            get { return _autoConnect; }
        }
        public ConnectEventArgs(ConnectionType type, ConnectionInfo info, bool autoConnect)
        {
            _type = type;
            _info = info;
            _autoConnect = autoConnect;
        }

        /// <summary>
        /// Takes the connection type from info.ConnType, so a null info throws here.
        /// </summary>
        public ConnectEventArgs(ConnectionInfo info, bool autoConnect)
            : this(info.ConnType, info, autoConnect)
        {
        }
    }

    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Categories that Connection.TriggerExceptionThrown attaches to reported exceptions.
        /// </summary>
        public enum ExceptionType
        {
            Open,
            Close,
            Send,
            Receive,
            Fatal,
        }

        private Exception   _e;
        public Exception Exception  { get { return _e; } }

        private ExceptionType  _t;
        public ExceptionType ErrorType { get { return _t; } }

        public ExceptionEventArgs(Exception e, ExceptionType t)
        {
            _e = e;
            _t = t;
        }
    }
}
