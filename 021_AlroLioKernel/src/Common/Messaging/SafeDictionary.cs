using System.Collections.Generic;

namespace BelreVia.Common.Messaging {
    /// <summary>
    /// Dictionary whose reads and writes are synchronized on one lock.
    /// </summary>
    public class SafeDictionary<TKey, TValue> {
        /// <summary>
        /// The lock is on this private dictionary, so no outside code can hold it. Each call is
        /// atomic on its own.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public bool TryGetValue(TKey key, out TValue value) {
            lock (_items) {
                return _items.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// As with Dictionary.Add, a duplicate key throws.
        /// </summary>
        public void Add(TKey key, TValue value) {
            lock (_items) {
                _items.Add(key, value);
            }
        }

        public bool Remove(TKey key) {
            lock (_items) {
                return _items.Remove(key);
            }
        }
    }
}
