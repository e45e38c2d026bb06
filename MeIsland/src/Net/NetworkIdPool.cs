/*
 * Hands out 16-bit IDs. It preloads a range, then reuses released IDs in release order before
 * minting new ones.
 */
using System.Collections.Generic;

namespace MeIsland.Net
{
    public class NetworkIdPool
    {
        private readonly Queue<ushort> _pool = new Queue<ushort>();
        private ushort _nextId;

        public NetworkIdPool(ushort count)
            : this(count, 0)
        {
        }

        public NetworkIdPool(ushort count, ushort firstId)
        {
            // Example: count 4 with firstId 10 queues 10 to 13 and sets _nextId to 14, the first
            // ID minted once the queue is empty.
            count += firstId;
            _nextId = count;
            for (ushort i = firstId; i < count; i++)
            {
                _pool.Enqueue(i);
            }
        }

        public int Count { get { return _pool.Count; } }

        public ushort Fetch()
        {
            if (_pool.Count > 0)
            {
                return _pool.Dequeue();
            }

            return _nextId++;
        }

        public void Release(ushort id)
        {
            _pool.Enqueue(id);
        }
    }
}
