/*
 * Tests Ticker, which calls OnTick repeatedly on a thread of its own between Start and Stop, the
 * second constructor argument being the delay before the first tick. Stop must let a tick in
 * progress finish and must end the thread.
 */
using System.Diagnostics;
using System.Threading;
using HSM;
using Xunit;

namespace HSM.Tests {
    public class TickerTests {
        [Fact]
        public void TicksOnItsOwnThreadAfterTheDelayUntilStopped() {
            int ticks = 0, tickThread = 0;
            long firstTick_mSec = 0;
            var third = new ManualResetEvent(false);
            Stopwatch clock = Stopwatch.StartNew();
            var ticker = new Ticker(20, 300);
            ticker.OnTick = () => {
                if (ticks == 0) firstTick_mSec = clock.ElapsedMilliseconds;
                tickThread = Thread.CurrentThread.ManagedThreadId;
                if (Interlocked.Increment(ref ticks) == 3) third.Set();
            };
            // No tick may happen before Start.
            Thread.Sleep(100);
            Assert.Equal(0, ticks);
            ticker.Start();
            bool ticked = third.WaitOne(5000);
            ticker.Stop();
            Assert.True(ticked);
            // The clock started before the 100 ms sleep, so this is a loose bound around the 300
            // ms delay.
            Assert.InRange(firstTick_mSec, 280, 2000);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, tickThread);
            // After Stop returns, no further tick may run.
            int stopped = ticks;
            Thread.Sleep(200);
            Assert.Equal(stopped, ticks);
        }

        [Fact]
        public void StopLetsATickUnderWayFinishAndEndsTheThread() {
            var gate = new object();
            var inTick = new ManualResetEvent(false);
            Thread tickThread = null;
            // Zero delay starts ticking at once; each tick holds gate for 200 ms, so Stop is
            // called mid-tick.
            var ticker = new Ticker(20, 0);
            ticker.OnTick = () => {
                lock (gate) {
                    tickThread = Thread.CurrentThread;
                    inTick.Set();
                    Thread.Sleep(200);
                }
            };
            ticker.Start();
            Assert.True(inTick.WaitOne(5000));
            ticker.Stop();
            // Taking gate succeeds only once the tick has left its lock, showing it was let
            // finish.
            Assert.True(Monitor.TryEnter(gate, 5000), "the tick was frozen holding its lock");
            Monitor.Exit(gate);
            Assert.True(tickThread.Join(5000), "the ticker's thread did not end");
        }
    }
}
