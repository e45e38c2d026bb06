using System.Collections.Generic;

namespace Bismuth.Framework
{
    /// <summary>
    /// Keeps released instances for reuse, so Fetch creates a new one only when none is free.
    /// </summary>
    public class Pool<T> where T : new()
    {
        private readonly Stack<T> _free = new Stack<T>();

        /// <summary>
        /// Number of released instances waiting for reuse.
        /// </summary>
        public int Count
        {
            get { return _free.Count; }
        }

        public T Fetch()
        {
            return _free.Count > 0 ? _free.Pop() : new T();
        }

        public void Release(T item)
        {
            _free.Push(item);
        }
    }
}
