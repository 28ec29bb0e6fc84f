using System;
using System.Linq;
using System.Threading;

namespace Talrenix.Utilities
{
    /// <summary>
    /// A lightweight thread-safe method to
    /// detect the activity of events.
    /// </summary>
    public class ResourceCounter : IDisposable
    {
        /// <summary>
        /// Starts signalled, so WaitOne returns at once before any Enter.
        /// </summary>
        private readonly ManualResetEvent _evt = new ManualResetEvent(true);

        private int _count;

        /// <summary>
        /// May be used as a literal number representing
        /// the amount of threads entered
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Enter and yield to this resource. To be used
        /// in the same scope as <see cref="Exit"/> method.
        /// </summary>
        public void Enter()
        {
            // Counts first and then resets, so a waiter that arrives between the two steps may
            // still pass. The lock keeps an Exit from setting the event between them.
            lock (_evt)
            {
                Count = Interlocked.Increment(ref _count);
                _evt.Reset();
            }
        }

        /// <summary>
        /// Exit and restore from this resource. If all threads
        /// have exited, the <see cref="WaitOne()"/> methods
        /// return immediately.
        /// </summary>
        public void Exit()
        {
            // Count records the value after the decrement. The event is set again when it reaches
            // zero or below; under the lock no Enter can change _count in between.
            lock (_evt)
            {
                Count = Interlocked.Decrement(ref _count);
                if (Count <= 0 || Count < _count)
                {
                    _evt.Set();
                }
            }
        }

        /// <summary>
        /// Causes the current thread to wait until all
        /// threads have returned through <see cref="Exit"/>
        /// </summary>
        public bool WaitOne()
        {
            // Blocks until every Enter has been matched by an Exit. Calling Exit more often than
            // Enter drives the count negative.
            return _evt.WaitOne();
        }

        /// <summary>
        /// Causes the current thread to wait until all
        /// threads have returned through <see cref="Exit"/> or
        /// until a specified amount of time has passed.
        /// </summary>
        /// <param name="millisecondsTimeout">
        /// The number of milliseconds to wait, or System.Threading.Timeout.Infinite -1
        /// to wait indefinitely.
        /// </param>
        public bool WaitOne(int millisecondsTimeout)
        {
            return _evt.WaitOne(millisecondsTimeout, false);
        }

        public void Dispose()
        {
            _evt.Close();
            GC.SuppressFinalize(this);
        }
    }
}
