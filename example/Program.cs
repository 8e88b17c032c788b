using System;
using System.Collections.Generic;
using HSM;

namespace Example {
    /// <summary>
    /// A profiler that is Idle until told to move, then extends and retracts between its limits;
    /// an SD card put back in returns it, through deep history, to where it was when it stopped.
    /// </summary>
    class Profiler : BASE_HSM {
        public Profiler() {
            Initialize(Top);
        }

        // The name of the innermost state that the machine is in.
        public string CurrentStateName() {
            if (IsInState(Extending)) return "Extending";
            if (IsInState(Retracting)) return "Retracting";
            return IsInState(Moving) ? "Moving" : "Idle";
        }

        // Prints Entry and Exit, and tells whether the event was one of them.
        static bool Traced(string name, Event e) {
            if (e._signal != Signal.Entry && e._signal != Signal.Exit) return false;
            Console.WriteLine("  " + name + " " + e);
            return true;
        }

        State Top(Event e) {
            Traced("Top", e);
            if (e._signal == Signal.Init) InitTransitionState(Idle);
            if (e._signal == (Signal)ProfilerEvents.ReportPressure) Console.WriteLine("  pressure: " + e._double + " dbar");
            return null;
        }

        State Idle(Event e) {
            if (Traced("Idle", e)) return null;
            switch ((ProfilerEvents)e._signal) {
                case ProfilerEvents.TELNET_MoveToPosition: TransitionState(Moving); return null;
                case ProfilerEvents.SD_Card_Inserted: TransitionState(Moving, true); return null;
            }
            return Top;
        }

        State Moving(Event e) {
            if (Traced("Moving", e) || e._signal == Signal.DeepHistory) return null;
            if (e._signal == Signal.Init) {
                InitTransitionState(Extending);
                return null;
            }
            switch ((ProfilerEvents)e._signal) {
                case ProfilerEvents.ReachedDesiredPosition:
                case ProfilerEvents.SD_Card_Removed: TransitionState(Idle); return null;
            }
            return Top;
        }

        State Extending(Event e) {
            if (Traced("Extending", e)) return null;
            if (e._signal != (Signal)ProfilerEvents.ExtendedTooFar) return Moving;
            TransitionState(Retracting);
            return null;
        }

        State Retracting(Event e) {
            if (Traced("Retracting", e)) return null;
            if (e._signal != (Signal)ProfilerEvents.RetractedTooFar) return Moving;
            TransitionState(Extending);
            return null;
        }
    }

    class Program {
        // Posts each ProfilerEvents name in args, one a tick; the main thread hands them to the profiler.
        static void Main(string[] args) {
            var events = new List<ProfilerEvents>();
            foreach (string arg in args) {
                if (Enum.IsDefined(typeof(ProfilerEvents), arg))
                    events.Add((ProfilerEvents)Enum.Parse(typeof(ProfilerEvents), arg));
                else
                    Console.WriteLine("Not a ProfilerEvents name, skipped: " + arg);
            }

            var queue = new SynchronizedEventQueue(4);
            int posted = 0;
            var ticker = new Ticker(10, 100);
            ticker.OnTick = () => {
                if (posted < events.Count) queue.Add((Signal)events[posted++], 12.5);
            };

            var profiler = new Profiler();
            ticker.Start();
            for (int i = 0; i < events.Count; i++) {
                Event e = queue.Remove();
                Console.WriteLine((ProfilerEvents)e._signal + ":");
                profiler.SignalCurrentState(e);
                Console.WriteLine("  now in " + profiler.CurrentStateName());
            }
            ticker.Stop();
        }
    }
}
