/*
 * Event argument types carrying whether something passed or was cancelled, the index and
 * Instruction of a processed record, a remaining time span, and a history line with its text
 * colour.
 */
using System;
using Talrenix.Communications;
using System.Drawing;

namespace Talrenix.Autogen {
    /// <summary>
    /// These first three types are filled only through their constructors and expose read-only
    /// properties.
    /// </summary>
    public class FinishedEventArgs : EventArgs {
        private bool _c;
        private bool _p;

        public bool Passed {
            get { return _p; }
        }
        public bool Cancelled {
            get { return _c; }
        }

        public FinishedEventArgs(bool pass, bool cancelled) {
            _p = pass;
            _c = cancelled;
        }
    }

    public class RecordProcessedEventArgs : EventArgs {
        private int _i;
        private Instruction _ins;

        public int Index {
            get { return _i; }
        }

        public Instruction Instruction {
            get { return _ins; }
        }

        public RecordProcessedEventArgs(int index, Instruction ins) {
            _i = index;
            _ins = ins;
        }
    }

    public class TimeRemainingEventArgs : EventArgs {
        private TimeSpan _t;

        public TimeSpan Remaining {
            get { return _t; }
        }

        public TimeRemainingEventArgs(TimeSpan span) {
            _t = span;
        }
    }

    /// <summary>
    /// Unlike the other argument types, both properties are settable, so values are assigned after
    /// construction.
    /// </summary>
    public class HistoryEventArgs : EventArgs {
        public string HistoryEvent { get; set; }
        public Color TextColor { get; set; }
    }
}
