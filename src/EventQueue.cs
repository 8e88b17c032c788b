/*
 * Holds events in a fixed-capacity ring of Event objects that are allocated once in the
 * constructor and reused afterwards. Insert writes its values into the slot at _tail, and Delete
 * hands back the slot object at _head. Both indices advance modulo the capacity. Inserting into a
 * full queue throws EventQueueOverflowException, and deleting from an empty one throws
 * EventQueueEmptyException.
 */
using System;
using Microsoft.SPOT;

namespace HSM {
    [Serializable()]
    public class EventQueueOverflowException : Exception {
        public EventQueueOverflowException() { }
        public EventQueueOverflowException(string message) : base(message) { }
        public EventQueueOverflowException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable()]
    public class EventQueueEmptyException : Exception {
        public EventQueueEmptyException() { }
        public EventQueueEmptyException(string message) : base(message) { }
        public EventQueueEmptyException(string message, Exception inner) : base(message, inner) { }
    }

    // Class EventQueue
    public class EventQueue {
        protected Event[] _events;              // queue contents
        int _head;                              // first full location in queue
        int _tail;                              // first empty location in queue

        public int Capacity { get; private set; }          // size of array
        /// <summary>
        /// _head equals _tail both when the queue is empty and when it is full, so Empty and Full
        /// go by this count instead.
        /// </summary>
        public int Count { get; private set; }              // how many events in queue

        // CTOR
        public EventQueue(int capacity) {

            if (capacity <= 0)
                throw new System.ArgumentException("Must be greater than zero", "capacity");

            this.Capacity = capacity;

            _events = new Event[capacity];
            for (int i = 0; i < capacity; i++) {
                _events[i] = new Event();
            }
            Clear();
        }

        public void Clear() {
            Count = 0;
            _head = 0;
            _tail = 0;
        }

        public bool Empty() {
            return Count == 0;
        }

        public bool Full() {
            return Count == Capacity;
        }

        public void Insert(Signal s, double dval, int ival, string str) {        // add to tail, q entry must be initialized before calling
            if (!Full()) {
                _events[_tail]._signal = s;
                _events[_tail]._double = dval;
                _events[_tail]._integer = ival;
                _events[_tail]._string = str;
                // The index wraps around the ring. With capacity 4 and _tail 3, it becomes 4 % 4 =
                // 0.
                _tail = ++_tail % _events.Length;
                Count++;
            } else {
                throw new EventQueueOverflowException();
            }
        }

        public Event Delete() {              // take from head
            if (!Empty()) {
                // This is the stored slot itself, not a copy. Once a later Insert wraps around to
                // this slot, it overwrites the fields, so callers must read them before that
                // happens.
                Event topEvt = _events[_head];
                _head = ++_head % _events.Length;
                Count--;
                return topEvt;
            } else {
                throw new EventQueueEmptyException();
            }
        }
    }
}
