/*
 * A fixed-size ring of items addressed from the oldest. _head marks the oldest slot and Count
 * marks how many follow it, so a full queue overwrites its oldest item when a new one is enqueued.
 */
using System;

namespace Bismuth.Framework.Net
{
    /// <summary>
    /// Fixed-capacity queue; enqueuing when full drops the oldest item. Index 0 is the oldest.
    /// </summary>
    public class CircularQueue<T>
    {
        private readonly T[] _items;
        private int _head;

        public CircularQueue(int capacity)
        {
            _items = new T[capacity];
        }

        public int Count { get; private set; }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index");
                // Logical indexes map onto the ring. For example, with capacity 4 and _head at 3,
                // index 2 is slot (3 + 2) % 4 = 1.
                return _items[(_head + index) % _items.Length];
            }
        }

        public void Enqueue(T item)
        {
            // When full, the oldest item is dropped first, which makes room in the slot just after
            // the newest.
            if (Count == _items.Length)
                Dequeue();
            _items[(_head + Count) % _items.Length] = item;
            Count++;
        }

        public T Dequeue()
        {
            if (Count == 0)
                throw new InvalidOperationException("The queue is empty.");
            T item = _items[_head];
            // The vacated slot is reset to default, so the queue no longer holds a reference to
            // the removed item.
            _items[_head] = default(T);
            _head = (_head + 1) % _items.Length;
            Count--;
            return item;
        }
    }
}
