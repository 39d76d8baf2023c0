using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Se7enRedLines.Collections {
    /// <summary>
    /// Values by string key; can be filled from the public properties of an object.
    /// </summary>
    public class DataValueDictionary<T> : Dictionary<string, T> {
        public DataValueDictionary() { }

        public DataValueDictionary(object properties) {
            // A null source leaves the dictionary empty.
            if (properties == null) return;
            // The cast throws when a property value is not a T. This includes a null value when T
            // is a value type.
            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(properties))
                this[p.Name] = (T)p.GetValue(properties);
        }

        public TValue GetValue<TValue>(string key, TValue defaultValue = default(TValue)) {
            T value;
            // Returns defaultValue when the key is missing, when the stored value is another type,
            // or when the stored value is null. The cast goes through object because T and TValue
            // are unrelated.
            return TryGetValue(key, out value) && value is TValue ? (TValue)(object)value : defaultValue;
        }
    }

    /// <summary>
    /// String-keyed values that tell bindings (e.g. {Binding Commands[name]}) when an entry changes.
    /// </summary>
    public class ObservableDataValueDictionary<T> : INotifyPropertyChanged, INotifyCollectionChanged, IEnumerable<KeyValuePair<string, T>> {
        private readonly Dictionary<string, T> _items = new Dictionary<string, T>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public T this[string key] {
            // A missing key gives default(T) instead of throwing, so a binding to an absent name
            // shows nothing.
            get { T value; _items.TryGetValue(key, out value); return value; }
            // The setter adds or replaces the entry and always notifies, even when the value is
            // unchanged.
            set { _items[key] = value; OnChanged(); }
        }

        public int Count { get { return _items.Count; } }
        public IEnumerable<string> Keys { get { return _items.Keys; } }

        /// <summary>
        /// A duplicate key throws before any event is raised.
        /// </summary>
        public void Add(string key, T value) { _items.Add(key, value); OnChanged(); }
        public bool ContainsKey(string key) { return _items.ContainsKey(key); }
        public bool TryGetValue(string key, out T value) { return _items.TryGetValue(key, out value); }

        public bool Remove(string key) {
            // Removing a key that is not there raises no events.
            if (!_items.Remove(key)) return false;
            OnChanged();
            return true;
        }

        /// <summary>
        /// Clear notifies even when the dictionary is already empty.
        /// </summary>
        public void Clear() { _items.Clear(); OnChanged(); }

        private void OnChanged() {
            var handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs("Count"));
                // "Item[]" is the property name that WPF bindings watch for indexer changes.
                handler(this, new PropertyChangedEventArgs("Item[]"));
            }
            var collectionHandler = CollectionChanged;
            // Reset, because no per-item details are tracked.
            if (collectionHandler != null) collectionHandler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<KeyValuePair<string, T>> GetEnumerator() { return _items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
    }
}
