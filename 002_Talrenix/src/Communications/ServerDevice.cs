using System;
using System.Collections.Generic;

namespace Talrenix.Communications
{
    public class ServerDevice : IDisposable
    {
        private Connection _c;
        /// <summary>Gets the <see cref="Talrenix.Communications.Connection"/> wrapping the physical serial device.</summary>
        public Connection Connection
        {
            get { return _c; }
        }


        private List<ServerClient> _list = new List<ServerClient>();
        /// <summary>Gets the <see cref="System.Collections.Generic.List{T}">List</see> containing the connected client wrappers.</summary>
        public List<ServerClient> Clients
        {
            get { return _list; }
        }
        public ServerDevice(Connection c)
        {
            _c = c;
        }

        /// <summary>Disposes the ServerDevice object.</summary>
        public void Dispose()
        {
            // The device connection is disposed before its clients. If it throws, the clients are
            // not disposed.
            _c.Dispose();
            foreach (var s in _list)
            {
                s.Dispose();
            }

            // There is no finalizer here, so this call has no effect on cleanup.
            GC.SuppressFinalize(this);
        }
    }
}
