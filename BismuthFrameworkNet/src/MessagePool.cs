using System.Collections.Generic;

namespace Bismuth.Framework.Net
{
    /// <summary>
    /// Reuses messages: Fetch hands out a pooled or new one, Release clears it and takes it back.
    /// </summary>
    public class MessagePool<T> where T : NetworkMessage, new()
    {
        private readonly Stack<T> _messages = new Stack<T>();

        /// <summary>
        /// Messages waiting in the pool.
        /// </summary>
        public int Count
        {
            get { return _messages.Count; }
        }

        public T Fetch()
        {
            return _messages.Count > 0 ? _messages.Pop() : new T();
        }

        public void Release(T message)
        {
            message.Reset();
            _messages.Push(message);
        }
    }
}
