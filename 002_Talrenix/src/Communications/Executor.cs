/*
 * Keeps a lock-guarded list of open connections and forwards their ObjectParsed events as its own,
 * while subclasses do the actual sending of instructions and packets. Attach opens and subscribes
 * connections, and Detach or Clear closes and drops them. An attached connection also drops itself
 * when it closes. The Execute overload that takes timeouts saves every connection's timeouts,
 * applies the given ones, runs the subclass Execute and restores the saved values in a finally
 * block.
 */
using System;
using System.Collections.Generic;

namespace Talrenix.Communications
{
    public abstract class Executor : IDisposable
    {
        /// <summary>
        /// Guarded by locking the list itself, though Count and the indexer read it without the
        /// lock.
        /// </summary>
        protected List<Connection> connections = new List<Connection>();

        public int Count { get { return connections.Count; } }
        public Connection this[int i] { get { return connections[i]; } }

        /// <summary>
        /// Raised with this executor as sender, whichever attached connection parsed the object.
        /// </summary>
        public event TypedEventHandler<object> ObjectParsed;
        /// <summary>
        /// Raised only when a subclass calls InstructionSentEvent.
        /// </summary>
        public event TypedEventHandler<Instruction> InstructionSent;

        /// <summary>
        /// Returns false if any entry is null or fails to open, but the other entries are still
        /// attached. An attached connection removes itself from the list when it closes.
        /// </summary>
        public bool Attach(params Connection[] list)
        {
            lock (connections)
            {
                bool result = true;

                foreach (var i in list)
                {
                    if (i == null)
                        result = false;

                    else if (i.Connected || i.Open())
                    {
                        // Attaching a connection already in the list adds it a second time and
                        // subscribes its handlers again.
                        connections.Add(i);
                        i.ObjectParsed += ObjectParsedEvent;
                        // The handler locks the list, and a Close from Detach or Clear still works
                        // because it re-enters a lock that the same thread already holds.
                        i.ConnectionClosed += (sender, e) => { lock (connections) connections.Remove(sender as Connection); };
                    }

                    else
                        result = false;
                }

                return result;
            }
        }

        public void Detach(params Connection[] list)
        {
            lock (connections)
                foreach (var i in list)
                    if (i != null)
                    {
                        // Close may already remove the entry through the handler Attach installed;
                        // the Remove that follows then finds nothing.
                        i.Close();
                        connections.Remove(i);
                    }
        }

        /// <summary>
        /// Throws before any timeout is changed when nothing is attached; otherwise the given
        /// timeouts hold only for this call.
        /// </summary>
        public bool Execute(int sendTimeout, int receiveTimeout, params Instruction[] instructions)
        {
            if (Count == 0)
                throw new ArgumentNullException("No connections attached.");

            int[] tempSendTimeouts = TempSendTimeouts(sendTimeout);
            int[] tempReceiveTimeouts = TempReceiveTimeouts(receiveTimeout);

            bool b;
            try
            {
                // The finally block restores the saved timeouts even when the subclass throws.
                b = Execute(instructions);
            }
            finally
            {
                RestoreReceiveTimeouts(tempReceiveTimeouts);
                RestoreSendTimeouts(tempSendTimeouts);
            }

            return b;
        }

        public abstract bool Execute(params Instruction[] instructions);

        public abstract bool SendPacket(byte[] data);

        #region TimeOut Utils

        private int[] TempSendTimeouts(int sendTimeout)
        {
            // Saved values are matched by position, so the restore relies on the list keeping the
            // same order and length during the call.
            int[] oldSendTimeouts = new int[this.connections.Count];
            for (int i = 0; i < this.connections.Count; i++)
                oldSendTimeouts[i] = this.connections[i].SendTimeout;

            // A non-positive value is never passed on; for example, 0 or -5 is applied as 1.
            if (sendTimeout <= 0)
                sendTimeout = 1;

            foreach (var conn in connections)
                conn.SendTimeout = sendTimeout;

            return oldSendTimeouts;
        }

        private int[] TempReceiveTimeouts(int receiveTimeout)
        {
            int[] oldReceiveTimeout = new int[this.connections.Count];
            for (int i = 0; i < this.connections.Count; i++)
                oldReceiveTimeout[i] = this.connections[i].ReceiveTimeout;

            if (receiveTimeout <= 0)
                receiveTimeout = 1;

            foreach (var conn in this.connections)
                conn.ReceiveTimeout = receiveTimeout;

            return oldReceiveTimeout;
        }

        private void RestoreSendTimeouts(int[] sendTimeout)
        {
            for (int i = 0; i < this.connections.Count; i++)
                this.connections[i].SendTimeout = sendTimeout[i];
        }

        private void RestoreReceiveTimeouts(int[] receiveTimeout)
        {
            for (int i = 0; i < this.connections.Count; i++)
                this.connections[i].ReceiveTimeout = receiveTimeout[i];
        }

        #endregion

        #region Event internal use

        /// <summary>
        /// Subclasses call this to raise InstructionSent with the executor as sender.
        /// </summary>
        protected void InstructionSentEvent(Instruction i)
        {
            if (InstructionSent != null) InstructionSent(this, i);
        }

        /// <summary>
        /// Re-raises a connection's event so subscribers see this executor as sender instead of the
        /// connection.
        /// </summary>
        private void ObjectParsedEvent(object sender, object o)
        {
            if (ObjectParsed != null) ObjectParsed(this, o);
        }

        #endregion

        /// <summary>
        /// Only open connections are closed, but the list is emptied either way. It runs from the
        /// end, since a closed connection removes itself from the list.
        /// </summary>
        public void Clear()
        {
            lock (connections)
            {
                for (int i = connections.Count - 1; i >= 0; i--)
                    if (connections[i].Connected)
                        connections[i].Close();
                
                connections.Clear();
            }
        }

        public void Dispose()
        {
            // Subscribers are dropped first, so nothing is forwarded while Clear closes the
            // connections.
            this.ObjectParsed = null;
            this.InstructionSent = null;

            this.Clear();

            GC.SuppressFinalize(this);
        }
    }
}
