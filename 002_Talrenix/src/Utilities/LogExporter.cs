using System;
using System.Windows.Forms;

namespace Talrenix.Utilities
{
    /// <summary>
    /// Subclasses update current and running and raise both events.
    /// </summary>
    public abstract class LogExporter
    {
        protected Control c;            // control to use for cross thread invokation
        protected string path;          // datapath to export

        protected int current;          // count for amount of items parsed
        protected bool running;         // indicator for if the exporter is still working

        /// <summary>
        /// Starts exporting the logs in a new thread
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Cancels exporting (may not be instant)
        /// </summary>
        public abstract void Cancel();


        public event EventHandler EntryParsed;
        public event EventHandler Finished;

        /// <summary>
        /// c must be non-null once anyone subscribes, because raising either event dereferences it.
        /// </summary>
        protected LogExporter(string path, Control c)
        {
            this.path = path;
            this.c = c;
        }

        #region properties

        /// <summary>
        /// Number of items successfully parsed
        /// </summary>
        public int CurrentIndex
        {
            get { return current; }
        }
        public bool IsRunning
        {
            get {return running;}
        } 

        #endregion

        protected void ThrowEntryParsedEvent()
        {
            if (EntryParsed != null)
            {
                if (c.InvokeRequired)
                {
                    // Invoke blocks the exporting thread until the handlers finish on the
                    // control's thread; handlers get null event args.
                    c.Invoke(EntryParsed, this, null);
                    return;
                }
                // Already on the control's thread, so the handlers are called directly.
                EntryParsed(this, null);
            }
        }
        protected void ThrowFinishedEvent()
        {
            if (Finished != null)
            {
                if (c.InvokeRequired)
                {
                    c.Invoke(Finished, this, null);
                    return;
                }
                Finished(this, null);
            }
        }

    }
}
