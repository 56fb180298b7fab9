using System;
using System.Collections.Generic;
namespace Newtonsoft.Json.Utilities {
    /// <summary>
    /// Lazily creates one value per key. Reads take no lock. Writes copy the dictionary and swap
    /// the reference, so a dictionary that readers can see is never changed.
    /// </summary>
    internal class ThreadSafeStore<TKey, TValue> {
        // externally lock the store with this object for get/set operations
        private readonly object _lock = new object();
        // use the store reference for updates/adds
        private Dictionary<TKey, TValue> _store;
        private readonly Func<TKey, TValue> _creator;

        public ThreadSafeStore(Func<TKey, TValue> creator) {
            if (creator == null) {
                throw new ArgumentNullException("creator");
            }

            _creator = creator;
        }

        #region get/set thread safe methods
        public TValue Get(TKey key) {
            if (_store == null) {
                return AddValue(key);
            }

            TValue value;
            if (!_store.TryGetValue(key, out value)) {
                return AddValue(key);
            }

            return value;
        }

        private TValue AddValue(TKey key) {
            // create value outside of lock - could possibly create twice
            TValue value = _creator(key);

            lock (_lock) {
                if (_store == null) {
                    _store = new Dictionary<TKey, TValue> { { key, value } };
                    return value;
                } else {
                    // double check locking
                    TValue checkValue;
                    if (_store.TryGetValue(key, out checkValue)) {
                        return checkValue;
                    }

                    // create new '_store' instance so that any previous readers aren't adding to a dictionary in use
                    Dictionary<TKey, TValue> newStore = new Dictionary<TKey, TValue>(_store);
                    newStore[key] = value;

                    // Publish only after newStore is filled. Readers then see either the old
                    // dictionary or the complete new one.
                    _store = newStore;

                    return value;
                }
            }
        }
        #endregion
    }
}
