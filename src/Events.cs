using System;

namespace HSM {
    public enum Signal {
        // Signals reserved by HSMs
        Null,               // Event to ascend state hierarchy
        Init,               // Event to auto-transition to DEEPEST initial substate
        Entry,              // Event when state is entered
        DeepHistory,        // Event for transition to deep pseudostate
        Exit,               // Event when state is exited
        /// <summary>
        /// ProfilerEvents numbering starts at this value, so any new reserved signal must go before
        /// it, or it will collide with application events.
        /// </summary>
        User                // This must be the last of all signals always	
    }

    public enum ProfilerEvents {
        /// <summary>
        /// Application events share this numbering with Signal and are cast to it when queued, so
        /// ToString shows all of them as "User".
        /// </summary>
        ReportPressure = (int)Signal.User,

        ExtendedTooFar,
        RetractedTooFar,
        ReachedDesiredPosition,

        SD_Card_Inserted,
        Unformatted_SD_Card_inserted,
        SD_Card_Removed,
        WIFI_JoinedNetwork,
        WIFI_ConnectivityChanged,
        WIFI_TimeSetBy_NTP,

        TELNET_MoveToPosition
    }

    public class Event {
        public Signal _signal;
        public double _double;
        public int _integer;
        public String _string;

        /// <summary>
        /// These are separate objects from the BASE_HSM statics of the same name; handlers should
        /// compare _signal, not the reference.
        /// </summary>
        public static Event NullEvent = new Event(Signal.Null);
        public static Event InitEvent = new Event(Signal.Init);
        public static Event EntryEvent = new Event(Signal.Entry);
        public static Event DeepHistoryEvent = new Event(Signal.DeepHistory);
        public static Event ExitEvent = new Event(Signal.Exit);
        public static Event UserEvent = new Event(Signal.User);

        public Event() {
            _signal = Signal.Null; _double = 0.0; _integer = 0; _string = null;
        }

        public Event(Signal signal) {
            _signal = signal; _double = 0.0; _integer = 0; _string = null;
        }
        public override string ToString() {
            switch (_signal) {
                case Signal.Null:
                    return "Null";
                case Signal.Init:
                    return "Init";
                case Signal.Entry:
                    return "Entry";
                case Signal.DeepHistory:
                    return "DeepHistory";
                case Signal.Exit:
                    return "Exit";
                default:
                    return "User";
            }
        }
    }
}
