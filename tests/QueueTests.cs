/*
 * Tests EventQueue, a fixed-capacity first-in first-out queue that throws on overflow and
 * underflow, and SynchronizedEventQueue, whose Add waits while it is full and Remove waits while
 * it is empty. Within runs a call on a pool thread and fails after 5 s, so a deadlock fails the
 * test instead of hanging it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using HSM;
using Xunit;

namespace HSM.Tests {
    public class QueueTests {
        static T Within<T>(Func<T> call) {
            Task<T> task = Task.Run(call);
            Assert.True(task.Wait(5000), "deadlocked");
            return task.Result;
        }

        [Fact]
        public void EventQueueKeepsOrderAcrossTheWrap() {
            var q = new EventQueue(3);
            q.Insert(Signal.User, 0, 1, null);
            q.Insert(Signal.User, 0, 2, null);
            // Deleting before the later inserts moves the queue's start, so 3 and 4 must wrap
            // around the capacity of 3 and still come out after 2.
            Assert.Equal(1, q.Delete()._integer);
            q.Insert(Signal.User, 0, 3, null);
            q.Insert(Signal.User, 0, 4, null);
            Assert.True(q.Full());
            Assert.Equal(3, q.Count);
            Assert.Equal(new[] { 2, 3, 4 }, new[] { q.Delete()._integer, q.Delete()._integer, q.Delete()._integer });
            Assert.True(q.Empty());
        }

        [Fact]
        public void EventQueueThrowsWhenFullWhenEmptyAndForABadCapacity() {
            var q = new EventQueue(1);
            Assert.Throws<EventQueueEmptyException>(() => q.Delete());
            q.Insert(Signal.User, 0, 1, null);
            // Capacity 1: Delete on empty and a second Insert both throw; capacity 0 is refused.
            Assert.Throws<EventQueueOverflowException>(() => q.Insert(Signal.User, 0, 2, null));
            q.Clear();
            Assert.True(q.Empty() && q.Count == 0);
            Assert.Throws<ArgumentException>(() => new EventQueue(0));
        }

        [Fact]
        public void RemoveWaitsForAnAddAndAddOnAFullQueueWaitsForARemove() {
            var q = new SynchronizedEventQueue(1);
            Task<Event> removed = Task.Run(() => q.Remove());
            // Still blocked after 200 ms; the Add must release it.
            Assert.False(removed.Wait(200));
            q.Add(Signal.Init);
            Assert.True(removed.Wait(5000));
            Assert.Equal(Signal.Init, removed.Result._signal);

            q.Add(Signal.User, 2.5);
            // The queue already holds 2.5, so the first of these Adds must wait for a Remove.
            Task added = Task.Run(() => { q.Add(Signal.User, 7); q.Add(Signal.User, 8, "s"); });
            Assert.False(added.Wait(200));
            // Each Remove frees a slot for the next waiting Add; 2.5 lands in _double, 7 in
            // _integer, and 8 with "s" in _integer and _string.
            Assert.Equal(2.5, Within(q.Remove)._double);
            Assert.Equal(7, Within(q.Remove)._integer);
            Event last = Within(q.Remove);
            Assert.Equal(new object[] { 8, "s" }, new object[] { last._integer, last._string });
            Assert.True(q.Empty());
        }

        [Fact]
        public void BackToBackAddsWakeEachWaitingRemoveAndBackToBackRemovesEachWaitingAdd() {
            var q = new SynchronizedEventQueue(2);
            for (int i = 0; i < 10; i++) {
                // Two Removes wait on an empty queue; each of two back-to-back Adds must wake one
                // of them. The loop repeats so different interleavings are tried.
                Task[] removes = { Task.Run(() => q.Remove()), Task.Run(() => q.Remove()) };
                Thread.Sleep(50);
                q.Add(Signal.User);
                q.Add(Signal.User);
                Assert.True(Task.WaitAll(removes, 5000), "a Remove sleeps while an event is queued");

                // Fills capacity 2 so both Adds below wait; two Removes must release both, and the
                // last two Removes empty the queue for the next round.
                q.Add(Signal.User);
                q.Add(Signal.User);
                Task[] adds = { Task.Run(() => q.Add(Signal.User)), Task.Run(() => q.Add(Signal.User)) };
                Thread.Sleep(50);
                q.Remove();
                q.Remove();
                Assert.True(Task.WaitAll(adds, 5000), "an Add sleeps while the queue has room");
                q.Remove();
                q.Remove();
            }
        }

        [Fact]
        public void EveryEventCrossesThreadsOnceInOrderWithItsValues() {
            const int count = 20000;
            // Capacity 1 makes nearly every Add and Remove wait on the other side; the consumer
            // counts any event whose integer or string does not match its position.
            var q = new SynchronizedEventQueue(1);
            Task producer = Task.Run(() => {
                for (int i = 0; i < count; i++)
                    q.Add(Signal.User, i, "s" + i);
            });
            Task<int> wrong = Task.Run(() => {
                int n = 0;
                for (int i = 0; i < count; i++) {
                    Event e = q.Remove();
                    if (e._integer != i || e._string != "s" + i) n++;
                }
                return n;
            });
            Assert.True(Task.WaitAll(new Task[] { producer, wrong }, 20000), "deadlocked");
            Assert.Equal(0, wrong.Result);
        }
    }
}
