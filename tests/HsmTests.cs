/*
 * Builds a small hierarchy on BASE_HSM whose states log their Entry, Exit and Init events, then
 * checks the order of those events on start, on plain and deep-history transitions, and as
 * unhandled events climb to parents. It also checks the error an unstarted machine prints, the
 * hierarchy queries and Event.ToString. Each handler returns its parent for an event it leaves
 * alone and null for one it consumes. Started gives a machine resting in A1 with an empty log, so
 * each test's log holds only its own steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HSM;
using Xunit;

namespace HSM.Tests {
    /// <summary>
    /// Top holds A and B; A holds A1, its initial child, and A2; A2 holds A21. A and A2 handle
    /// DeepHistory.
    /// </summary>
    class Machine : BASE_HSM {
        /// <summary>
        /// Every traced event in arrival order; tests compare it whole, so order and count both
        /// matter.
        /// </summary>
        public readonly List<string> Log = new List<string>();

        /// <summary>
        /// Wrappers the tests call in place of the BASE_HSM members they forward to.
        /// </summary>
        public void Start() { Initialize(Top); }
        public void Send(Signal s) { SignalCurrentState(new Event(s)); }
        public void Go(State target, bool toDeepHist = false) { TransitionState(target, toDeepHist); }
        public bool In(State s) { return IsInState(s); }
        public bool Above(State parent, State child) { return IsParent(parent, child); }

        // Logs and consumes Entry, Exit and Init; any other signal goes to the parent.
        State Handle(string name, Event e, State parent) {
            // Top passes null as its parent, so Top consumes every signal it gets.
            if (e._signal != Signal.Entry && e._signal != Signal.Exit && e._signal != Signal.Init)
                return parent;
            Log.Add(name + " " + e);
            return null;
        }

        public State Top(Event e) {
            // Checked before Handle so that Top logs User; the A1 test relies on User climbing
            // here from A1 through A.
            if (e._signal == Signal.User) {
                Log.Add("Top User");
                return null;
            }
            State parent = Handle("Top", e, null);
            // Runs after Handle, so "Top Init" is logged before the entries this transition
            // causes.
            if (e._signal == Signal.Init) InitTransitionState(A);
            return parent;
        }
        public State A(Event e) {
            State parent = Handle("A", e, Top);
            if (e._signal == Signal.Init) InitTransitionState(A1);
            return e._signal == Signal.DeepHistory ? null : parent;
        }
        public State A1(Event e) {
            // Only ExtendedTooFar stops at A1; every other signal goes through Handle, which logs
            // or passes it to A.
            if (e._signal != (Signal)ProfilerEvents.ExtendedTooFar) return Handle("A1", e, A);
            Log.Add("A1 handled");
            return null;
        }
        public State A2(Event e) {
            State parent = Handle("A2", e, A);
            return e._signal == Signal.DeepHistory ? null : parent;
        }
        /// <summary>
        /// A21 sets no initial child, yet the deep-history test still expects "A21 Init" to be
        /// logged when it is entered.
        /// </summary>
        public State A21(Event e) { return Handle("A21", e, A2); }
        public State B(Event e) { return Handle("B", e, Top); }
    }

    public class HsmTests {
        static Machine Started() {
            var m = new Machine();
            m.Start();
            m.Log.Clear();
            return m;
        }

        /// <summary>
        /// Restores Console.Out in finally, so a throwing action leaves later tests writing to the
        /// real console.
        /// </summary>
        static string Printed(Action action) {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try {
                action();
            } finally {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void InitializeEntersTopThenFollowsEachInitDown() {
            var m = new Machine();
            m.Start();
            // Each Init handler logs before calling InitTransitionState, so every Entry follows
            // its parent's Init; A1 sets no child, so its Init ends the chain.
            Assert.Equal(new[] { "Top Entry", "Top Init", "A Entry", "A Init", "A1 Entry", "A1 Init" }, m.Log);
            Assert.True(m.In(m.A1));
        }

        [Fact]
        public void AnUnhandledEventGoesUpToTheStateThatHandlesIt() {
            var m = Started();
            m.Send((Signal)ProfilerEvents.ExtendedTooFar);
            m.Send(Signal.User);
            Assert.Equal(new[] { "A1 handled", "Top User" }, m.Log);
        }

        [Fact]
        public void TransitionExitsUpToTheCommonAncestorAndEntersDownToTheTarget() {
            var m = Started();
            m.Go(m.A2);
            m.Go(m.B);
            m.Go(m.B);
            m.Go(m.A2);
            // Traced: A1 to A2 shares A, so only A1 exits. A2 to B exits A2 and A. B to B exits
            // and re-enters B. B to A2 enters A then A2, and stops there because A2 sets no child.
            Assert.Equal(new[] {
                "A1 Exit", "A2 Entry", "A2 Init",
                "A2 Exit", "A Exit", "B Entry", "B Init",
                "B Exit", "B Entry", "B Init",
                "B Exit", "A Entry", "A2 Entry", "A2 Init" }, m.Log);
        }

        [Fact]
        public void DeepHistoryReturnsToTheLeafThatWasLeftOrElseEntersTheDefault() {
            var m = Started();
            m.Go(m.A, true);
            // Exits up through A and re-enters it by A's Init to A1.
            Assert.Equal(new[] { "A1 Exit", "A Exit", "A Entry", "A Init", "A1 Entry", "A1 Init" }, m.Log);

            m.Go(m.A21);
            m.Go(m.B);
            m.Log.Clear();
            m.Go(m.A, true);
            // Having left A21 for B, the deep-history entry into A goes straight down A, A2 and
            // A21 without A Init, and only A21 is sent Init.
            Assert.Equal(new[] { "B Exit", "A Entry", "A2 Entry", "A21 Entry", "A21 Init" }, m.Log);
        }

        [Fact]
        public void ErrorsArePrintedAndLeaveTheStateAsItWas() {
            var idle = new Machine();
            // Start was never called, so Send prints the error, no handler runs and the log stays
            // empty.
            Assert.StartsWith("SignalCurrentState: ERROR - current state is invalid!", Printed(() => idle.Send(Signal.User)));
            Assert.Empty(idle.Log);
        }

        [Fact]
        public void IsInStateAndIsParentFollowTheHierarchy() {
            var m = Started();
            Assert.True(m.In(m.A1) && m.In(m.A) && m.In(m.Top));
            Assert.False(m.In(m.A2) || m.In(m.B));
            Assert.True(m.Above(m.A, m.A1) && m.Above(m.Top, m.A1));
            // IsParent is strict and follows only the chain upward: a state is not above itself, a
            // child or a sibling.
            Assert.False(m.Above(m.A1, m.A) || m.Above(m.A, m.A) || m.Above(m.A, m.B));
        }

        [Fact]
        public void ToStringNamesReservedSignalsAndUserForApplicationEvents() {
            var signals = new[] { Signal.Null, Signal.Init, Signal.Entry, Signal.DeepHistory, Signal.Exit, (Signal)ProfilerEvents.TELNET_MoveToPosition };
            Assert.Equal(new[] { "Null", "Init", "Entry", "DeepHistory", "Exit", "User" }, signals.Select(s => new Event(s).ToString()));
            // Every application signal prints "User"; ReportPressure, cast to Signal, is expected
            // to equal Signal.User itself.
            Assert.Equal((int)Signal.User, (int)ProfilerEvents.ReportPressure);
        }
    }
}
