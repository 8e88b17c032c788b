/*
 * A Timer callback sets an AutoResetEvent, and a dedicated thread waits on it and runs OnTick. The
 * timer is already running after construction, so ticks can arrive before Start.
 */
using System.Threading;
using UTILS;

namespace HSM {
    public class Ticker {
        public delegate void Tick();
        public Tick OnTick;

        private Thread _thread;
        private TimerCallback _timerCallback;
        private Timer _timer;
        private AutoResetEvent _timeout;

        private void Timeout(object unused) {
            _timeout.Set();
        }

        private void Run() {
            while (true) {
                // Timer fires that arrive while OnTick is still running collapse into a single
                // pending wake.
                _timeout.WaitOne();
                if (_timer == null) return;         // Stop has run: the thread ends
                if (OnTick != null) OnTick();
            }

        }

        public Ticker(double tickRateIn_Hz, int delayUntilStartIn_mSecs) {
            _timeout = new AutoResetEvent(false);
            _thread = new Thread(this.Run);
            _timerCallback = this.Timeout;
            int tmr = Tools.SampleRateIn_mSec(tickRateIn_Hz);
            _timer = new Timer(_timerCallback, null, delayUntilStartIn_mSecs, tmr);
        }

        public void Start() {
            _thread.Start();
        }

        public void Stop() {
            _timer.Dispose();
            _timer = null;
            _timeout.Set();     // wakes Run, which ends once a tick under way has finished
        }
    }
}
