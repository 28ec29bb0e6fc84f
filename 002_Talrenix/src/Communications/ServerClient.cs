using System;
using System.Net.Sockets;

namespace Talrenix.Communications
{
    public class ServerClient : IDisposable
    {

        /// <summary>
        /// This is the fixed size of each client's receive buffer, so no single socket receive can
        /// deliver more than 1024 bytes.
        /// </summary>
        public const int BufferSize = 1024;

        private Socket _s;
        /// <summary>Gets the raw <see cref="System.Net.Sockets.Socket"/> object for this client.</summary>
        public Socket Socket
        {
            get { return _s; }
        }


        private byte[] _b = new byte[BufferSize];
        /// <summary>Gets the buffer used by the server to receive raw socket data. Intended for internal use only.</summary>
        public byte[] Buffer
        {
            get { return _b; }
        }


        private Connection _c;
        /// <summary>Gets or sets the <see cref="Talrenix.Communications.Connection"/> which wraps the client socket.</summary>
        public Connection Connection
        {
            get { return _c; }
            set { _c = value; }
        }

        public ServerClient(Socket s)
        {
            _s = s;
        }

        /// <summary>Disposes the ServerClient object.</summary>
        public void Dispose()
        {
            // A socket that is already disconnected is closed without a shutdown.
            if (_s.Connected)
            {
                _s.Shutdown(SocketShutdown.Both);
            }
            _s.Close();
            GC.SuppressFinalize(this);
        }
    }
}
