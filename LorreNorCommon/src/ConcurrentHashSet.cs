using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LorreNor.Common
{
    /// <summary>
    /// A thread-safe set: each value is held once, as a key of a ConcurrentDictionary.
    /// </summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        private readonly ConcurrentDictionary<T, byte> _items = new ConcurrentDictionary<T, byte>();

        /// <summary>
        /// Returns false when the value was already in the set.
        /// </summary>
        public bool Add(T item) => _items.TryAdd(item, 0);

        public void Clear() => _items.Clear();

        public IEnumerator<T> GetEnumerator() => _items.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
