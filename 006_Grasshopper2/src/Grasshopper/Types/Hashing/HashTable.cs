/*
 * HashTable wraps a Dictionary keyed by Hash, and every keyed call throws ArgumentNullException on
 * a null hash. Add keeps the first value stored for a hash, while Overwrite replaces any existing
 * value.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper.Types.Hashing {
    public class HashTable<T> {
        readonly Dictionary<Hash, T> _table=new Dictionary<Hash, T>();

        public int Count => _table.Count;

        public void Clear() {
            _table.Clear();
        }

        /// <summary>
        /// Adds entry to hash table, only if no entry already exists.
        /// </summary>
        /// <returns>True if data was successfully added. False if hash already existed.</returns>
        public bool Add(Hash hash, T data) {
            if(hash is null)
                throw new ArgumentNullException(nameof(hash));

            // A duplicate returns false and leaves the existing value in place, where
            // Dictionary.Add alone would throw.
            if(_table.ContainsKey(hash))
                return false;
            _table.Add(hash, data);
            return true;
        }

        public void Overwrite(Hash hash, T data) {
            if(hash is null)
                throw new ArgumentNullException(nameof(hash));

            // Removing the old entry first lets the following Add replace it without the
            // duplicate-key exception.
            if(_table.ContainsKey(hash))
                _table.Remove(hash);
            _table.Add(hash, data);
        }

        public bool Remove(Hash hash) {
            if(hash is null)
                throw new ArgumentNullException(nameof(hash));
            return _table.Remove(hash);
        }

        public bool Contains(Hash hash) {
            if(hash is null)
                throw new ArgumentNullException(nameof(hash));
            return _table.ContainsKey(hash);
        }

        public bool TryGetValue(Hash hash, out T value) {
            if(hash is null)
                throw new ArgumentNullException(nameof(hash));
            return _table.TryGetValue(hash, out value);
        }
    }
}
