using Microsoft.SPOT;

namespace HSM {
    /// <summary>
    /// A state is a handler that returns its parent when it does not consume the event, and null
    /// when it does; the top state returns null for NullEvent.
    /// </summary>
    public delegate State State(Event e);

    /// <summary>
    /// Records the last known child state for a parent state
    /// </summary>
    internal class History {
        /// <summary>
        /// Capacity bounds how many parents can hold a remembered child at once; when every slot
        /// holds another parent, Record silently drops the entry.
        /// </summary>
        const int MaxHistory = 10; // It may be useful to adjust this so that it is a fcn of the HSM depth

        private struct Entry {
            public State Parent;
            public State Child;
        }
        private Entry[] HistoryTable = new Entry[MaxHistory];

        public History() {
            // Constructor
        }

        public void Clear() {
            for (int i = 0; i < MaxHistory; i++) {
                HistoryTable[i].Parent = null;
                HistoryTable[i].Child = null;
            }
        }

        /// <summary>
        /// Records the history of child context as last known state of the parent context
        /// </summary>
        /// <param name="historyParent">the parent state for the history entry</param>
        /// <param name="historyState">the child state for the history entry</param>
        public void Record(State historyParent, State historyState) {
            for (int i = 0; i < MaxHistory; i++) {
                // Takes the first slot that is either free or already owned by this parent, so an
                // earlier entry for the same parent is overwritten, unless a later duplicate
                // exists past a freed slot.
                if (HistoryTable[i].Parent == null || HistoryTable[i].Parent == historyParent) {
                    HistoryTable[i].Parent = historyParent;
                    HistoryTable[i].Child = historyState;
                    return;
                }
            }
        }

        /// <summary>
        /// Retrieves the child context to a given parent state
        /// </summary>
        /// <param name="historyParent">the parent state know for the history entry</param>
        /// <returns>the child state recorded for a specific parent state</returns>
        public State Retrieve(State historyParent) {
            for (int i = 0; i < MaxHistory; i++) {
                if (HistoryTable[i].Parent == historyParent) {
                    State historyState = HistoryTable[i].Child;
                    // Retrieval consumes the entry, so a second history transition to the same
                    // parent finds nothing and returns null.
                    HistoryTable[i].Parent = null;
                    HistoryTable[i].Child = null;
                    return historyState;
                }
            }
            return null;
        }
    }

    // Class HSM
    /// <summary>
    /// This is the base state machine class which contains the methods for state transition, checking
    /// if an HSM is in a given state, signalling the current state, and initializing state machine.
    /// The remaining methods and state handler functions must be provided for an hsm to be complete.
    /// </summary>
    public class BASE_HSM {
        History StateHistory = new History();

        public static Event NullEvent = new Event(Signal.Null);
        public static Event InitEvent = new Event(Signal.Init);
        public static Event EntryEvent = new Event(Signal.Entry);
        public static Event DeepHistoryEvent = new Event(Signal.DeepHistory);
        public static Event ExitEvent = new Event(Signal.Exit);
        public static Event UserEvent = new Event(Signal.User);

        private State curState = null;// null state value so we can test its validity
        private State topState = null;

        protected void Initialize(State topState) {
            this.topState = topState;   // record this so we can use it to confirm valid state queries
            StateHistory.Clear();
            InitTransitionState(topState);
        }

        protected bool IsParent(State parentState, State childState) {
            do {
                // Starts from the child's parent, so a state is not its own parent; IsParent(s, s)
                // is false unless s appears higher up.
                childState = childState(NullEvent);
                if (childState == parentState)
                    return true;
            } while (childState != null);
            return false;
        }

        protected void TransitionState(State newState, bool toDeepHist) {
            State entryState1;
            State entryState2;
            if (toDeepHist) {
                // Deep history replaces the target with the recorded leaf, so the entry path runs
                // down to that leaf instead of stopping at the parent; with no leaf recorded, the
                // target stays, and its Init enters its default.
                State histState = StateHistory.Retrieve(newState);		// retrieve true state (not history pseudostate)
                if (histState != null)
                    newState = histState;
            }
            if (curState != null) {
                entryState1 = curState(NullEvent);  // here, referring to this as entry state since we 'call' the parent to enter it
                while (entryState1 != null && entryState1 != topState) {
                    // Records history for each ancestor that handles DeepHistory (returns null)
                    // and is not also an ancestor of the target, so moving within that ancestor
                    // keeps its old record.
                    if (entryState1(DeepHistoryEvent) == null &&
                        !IsParent(entryState1, newState)) {
                        StateHistory.Record(entryState1, curState);
                    }
                    entryState1 = entryState1(NullEvent);
                }

                // Exit runs leaf first, then each ancestor up to, but not including, the lowest
                // common ancestor of the current state and the target.
                curState(ExitEvent);					// exit the current state
                entryState1 = curState(NullEvent);		// get new potential parent state
                // Relies on the target lying under some ancestor of the current state; for a
                // self-transition, the state's parent becomes the common ancestor, so it exits and
                // re-enters.
                while (!IsParent(entryState1, newState)) {
                    entryState1(ExitEvent);			// not a common parent, execute exit
                    entryState1 = entryState1(NullEvent);
                }

                curState = entryState1;

            } else
                Debug.Print("TransitionState: ERROR - current state is invalid!");

            // Each pass walks up from the target to find the child of curState on its path, enters
            // it, and descends one level; e.g. with curState A and target A.B.C, B is entered,
            // then C.
            while (curState != newState) {

                entryState1 = newState(NullEvent);
                entryState2 = newState;

                while (entryState1 != curState) {
                    entryState2 = entryState1;
                    entryState1 = entryState1(NullEvent);   // transition superstate of newState
                }

                entryState2(EntryEvent);				// execute new state
                curState = entryState2;					// new current state
            }

            // The Init action is sent to the target only after all Entry actions on the path have
            // run.
            newState(InitEvent);
        }

        //the next state in the hierarchy
        protected void TransitionState(State newState) {
            TransitionState(newState, false);
        }

        /// <summary>
        /// Sets the state without any exits, so it suits only the first transition, when nothing
        /// has yet been entered.
        /// </summary>
        protected void InitTransitionState(State newState) {
            curState = newState;
            if (curState != null) {
                curState(EntryEvent);					// execute current = new state
                curState(InitEvent);
            } else
                Debug.Print("InitTransitionState: ERROR - current state is invalid!\n");
        }

        public void SignalCurrentState(Event e) {
            State returnedState;
            if (curState != null) {
                returnedState = curState;			// start at bottom-most superstate
                do {
                    // Unhandled events bubble up parent by parent; an event no state handles ends
                    // at the top state, whose parent is null.
                    returnedState = returnedState(e);		// call superstate function
                } while (returnedState != null);		// null means event was processed
            } else
                Debug.Print("SignalCurrentState: ERROR - current state is invalid!\n");
        }

        protected bool IsInState(State state) {
            State testState = curState;

            do {
                if (state == testState)
                    return true;
                // Walks to the top, so this is true for the current leaf and every ancestor.
                testState = testState(NullEvent);
            } while (testState != null);
            return false;
        }
    }
}
