using System.Threading; 
 
namespace HSM 
{ 
    // Class SynchronizedEventQueue
	public class SynchronizedEventQueue { 
		protected EventQueue _anEventQ;             // there is one of these for each state machine
		/// <summary>
		/// Updated only under the queue lock; the counts stop Set being called when nobody waits,
		/// which would leave a stale signal to wake a later waiter early.
		/// </summary>
		private int _consumersWaiting;				// how many threads are waiting (for deletion) since last signal
		private int _producersWaiting;				// how many threads are waiting (for insertion) since last signal
		/// <summary>
		/// Each side waits on its own event, so a wake meant for consumers is never taken by a producer.
		/// </summary>
		private AutoResetEvent _spaceAvailable;     // producers wait on this, consumers set it
		private AutoResetEvent _dataAvailable;      // consumers wait on this, producers set it
 
		// ctor
		public SynchronizedEventQueue(int capacity) {
			_anEventQ = new EventQueue(capacity);
			_spaceAvailable = new AutoResetEvent(false);
			_dataAvailable = new AutoResetEvent(false);
			_consumersWaiting = 0;
			_producersWaiting = 0;
		}

		public bool Empty() {
			lock(_anEventQ) {
				return _anEventQ.Empty(); 
			}
		}                      

		public void Add(Signal s) {
			Add(s, 0.0, 0, null);
		}
		public void Add(Signal s, double dval) {
			Add(s, dval, 0, null);
		}
		public void Add(Signal s, int ival) {
			Add(s, 0.0, ival, null);
		}
		public void Add(Signal s, int ival, string str) {
			Add(s, 0.0, ival, str);
		}

		public void Add(Signal s, double dval, int ival, string str) {

		    Monitor.Enter(_anEventQ);				// lock the queue and other threads
			try {
				while (_anEventQ.Full()) {				// wait for qspace - this is a loop because the event queue
                												// may be filled multiple times since signal
					_producersWaiting++;
					// The lock must be released before waiting, or the consumer that would make
					// room could never enter Remove.
					Monitor.Exit(_anEventQ);			// unlock the queue so others can pass beyond here
					_spaceAvailable.WaitOne();			// wait until signal received
					Monitor.Enter(_anEventQ);			// wait to reacquire the lock
					_producersWaiting--;
				}
				_anEventQ.Insert(s, dval, ival, str);
				// Signals at most one waiter per insertion; an AutoResetEvent releases a single
				// thread, and a Set on an event that is already set is lost, so each woken thread
				// passes the wake on while there is still room (below) or data (in Remove).
				if (_consumersWaiting > 0) 
					_dataAvailable.Set();				// at least one eligable consumer, so signal	
				if (_producersWaiting > 0 && !_anEventQ.Full())
					_spaceAvailable.Set();				// room left for another waiting producer
			} finally {
				Monitor.Exit(_anEventQ);
			}
		}
			
		public Event Remove() {
			Monitor.Enter(_anEventQ);				// lock the queue and other threads
			Event deleteEvent;
			try {
				while (_anEventQ.Empty()) {					// check if there is data in the Q - loop because may
				    												// have been signaled in between new events (multiple signals)

					_consumersWaiting++;
					Monitor.Exit(_anEventQ);			// unlock the queue so others can pass beyond here
					_dataAvailable.WaitOne();			// wait until signal received
					Monitor.Enter(_anEventQ);			// acquires a lock on queue
					_consumersWaiting--;
				}
				// Delete hands out the ring's slot, which a waiting producer refills at once, so
				// the caller gets a copy taken under the lock.
				Event slot = _anEventQ.Delete();	// remove this event from Q
				deleteEvent = new Event(slot._signal);
				deleteEvent._double = slot._double;
				deleteEvent._integer = slot._integer;
				deleteEvent._string = slot._string;
				if (_producersWaiting > 0) 
					_spaceAvailable.Set();				// at least one eligable producer, so signal
				if (_consumersWaiting > 0 && !_anEventQ.Empty())
					_dataAvailable.Set();				// data left for another waiting consumer
			} finally {
				Monitor.Exit(_anEventQ);
			}
			return deleteEvent;			
		}
	}     
}
