using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Grasshopper2.Extensions;

namespace Grasshopper2.Collections
{
    /// <summary>
    /// A list for objects with unique identifiers
    /// </summary>
    /// <typeparam name="T">Type of objects to store</typeparam>
    public sealed class IdList<T>
    {
        /// <summary>
        /// The number of buckets; each bucket holds parallel arrays of items and their IDs.
        /// </summary>
        private const int CacheSize = 16384;
        private readonly Func<T, Guid> _toKey;
        /// <summary>
        /// _dataT and _dataG are parallel: for each bucket, position i in both refers to the same
        /// object.
        /// </summary>
        private readonly T[][] _dataT;
        private readonly Guid[][] _dataG;

        /// <summary>
        /// Creates a new ID-based list
        /// </summary>
        /// <param name="keyGenerator">Function to extract ID from objects</param>
        /// <exception cref="ArgumentNullException">Thrown when keyGenerator is null</exception>
        public IdList(Func<T, Guid> keyGenerator)
        {
            // Convert objects to IDs.
            _toKey = keyGenerator ?? throw new ArgumentNullException(nameof(keyGenerator));

            // Create the data store
            _dataT = new T[CacheSize][];
            _dataG = new Guid[CacheSize][];

            Count = 0;
        }

        /// <summary>
        /// Converts an ID into an array index
        /// </summary>
        /// <param name="value">The ID to convert</param>
        /// <returns>Array index</returns>
        private static unsafe int GuidToIndex(Guid value)
        {
            var pb = (int*)&value;
            // The top bit of the last four bytes is masked off so the modulo result is never
            // negative and always in 0..16383.
            return (pb[3] & 2147483647) % CacheSize;
        }

        /// <summary>
        /// Gets the number of items in this list
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets all items in this list
        /// </summary>
        public IEnumerable<T> Values
        {
            get
            {
                // Items come out in bucket order, not insertion order.
                for (var i = 0; i < _dataT.Length; i++)
                {
                    var slot = _dataT[i];
                    if (slot == null) continue;

                    for (var j = 0; j < slot.Length; j++)
                    {
                        yield return slot[j];
                    }
                }
            }
        }

        /// <summary>
        /// Converts the list contents to an array
        /// </summary>
        /// <returns>Array of all items</returns>
        public T[] ToArray()
        {
            var answer = new T[Count];

            var n = 0;
            for (var i = 0; i < _dataT.Length; i++)
            {
                var slot = _dataT[i];
                if (slot == null) continue;

                for (var j = 0; j < slot.Length; j++)
                {
                    // This relies on Count matching the total bucket contents; a mismatch would
                    // overflow or leave default entries.
                    answer[n++] = slot[j];
                }
            }

            return answer;
        }

        /// <summary>
        /// Removes all items from this list
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < _dataT.Length; i++)
            {
                _dataT[i] = null;
                _dataG[i] = null;
            }

            Count = 0;
        }

        /// <summary>
        /// Checks if an object exists in this list
        /// </summary>
        /// <param name="instance">Object to check for</param>
        /// <returns>True if instance is the list, false otherwise</returns>
        public bool Contains(T instance) => Contains(_toKey(instance));

        /// <summary>
        /// Checks if an object exists in this list
        /// </summary>
        /// <param name="id">Object ID to check for</param>
        /// <returns>True if object exists, false otherwise</returns>
        public bool Contains(Guid id)
        {
            var index = GuidToIndex(id);
            var slot = _dataG[index];
            if (slot != null)
            {
                for (var i = 0; i < slot.Length; i++)
                {
                    if (slot[i] == id)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds an object if no other object with the same ID is present
        /// </summary>
        /// <param name="instance">Object to add</param>
        public void Add(T instance)
        {
            var id = _toKey(instance);
            var index = GuidToIndex(id);
            var gott = _dataT[index];
            var gotg = _dataG[index];

            if (gott == null)
            {
                // Arrays are replaced rather than grown in place, so each add to a bucket
                // allocates.
                _dataT[index] = new[] { instance };
                _dataG[index] = new[] { id };
                Count++;
                return;
            }

            for (var i = 0; i < gott.Length; i++)
            {
                // Duplicate IDs are ignored, so the first instance with an ID wins.
                if (gotg[i] == id) return;
            }

            _dataT[index] = gott.Append(instance);
            _dataG[index] = gotg.Append(id);
            Count++;
        }

        /// <summary>
        /// Adds or updates an object, replacing any existing object with the same ID
        /// </summary>
        /// <param name="instance">Object to add or update</param>
        public void Set(T instance)
        {
            var id = _toKey(instance);
            var index = GuidToIndex(id);
            var gott = _dataT[index];
            var gotg = _dataG[index];

            if (gott == null)
            {
                _dataT[index] = new[] { instance };
                _dataG[index] = new[] { id };
                Count++;
                return;
            }

            for (var i = 0; i < gott.Length; i++)
            {
                if (gotg[i] == id)
                {
                    // Only the item is replaced; the stored ID already equals the new key.
                    gott[i] = instance;
                    return;
                }
            }

            _dataT[index] = gott.Append(instance);
            _dataG[index] = gotg.Append(id);
            Count++;
        }

        /// <summary>
        /// Removes an object from the list
        /// </summary>
        /// <param name="instance">Object to remove</param>
        /// <returns>True if removed, false if not found</returns>
        public bool Remove(T instance) => Remove(_toKey(instance));

        /// <summary>
        /// Removes an object by ID
        /// </summary>
        /// <param name="id">ID of object to remove</param>
        /// <returns>True if removed, false if not found</returns>
        public bool Remove(Guid id)
        {
            var index = GuidToIndex(id);
            var gott = _dataT[index];
            var gotg = _dataG[index];

            if (gott != null)
            {
                for (var i = 0; i < gott.Length; i++)
                {
                    if (gotg[i] == id)
                    {
                        // An emptied bucket is set back to null, which Add and Set treat as the
                        // empty case.
                        if (gott.Length == 1)
                        {
                            _dataT[index] = null;
                            _dataG[index] = null;
                        }
                        else
                        {
                            _dataT[index] = gott.RemoveAt(i);
                            _dataG[index] = gotg.RemoveAt(i);
                        }

                        Count--;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Updates an object internally if the parameter ID was obsolete
        /// </summary>
        /// <param name="oldId">The obsolete ID</param>
        public bool Update(Guid oldId)
        {
            // The item is still stored under its old ID, so it is looked up by that ID before its
            // current key is read.
            if (!Find(oldId, out T instance)) return false;

            var newId = _toKey(instance);

            if (newId == oldId) return false;

            // Remove must happen before Add so the item is rehashed into the bucket for its new
            // ID.
            Remove(oldId);
            // If another item already has the new ID, Add ignores this one and it drops out of the
            // list.
            Add(instance);
            return true;
        }

        /// <summary>
        /// Tries to find an object by ID
        /// </summary>
        /// <param name="id">ID to look for</param>
        /// <param name="instance">Found object, if successful</param>
        /// <returns>True if found, false otherwise</returns>
        public bool Find(Guid id, out T instance)
        {
            var index = GuidToIndex(id);
            var gotg = _dataG[index];
            if (gotg != null)
            {
                for (var i = 0; i < gotg.Length; i++)
                {
                    if (gotg[i] != id) continue;
                    instance = _dataT[index][i];
                    return true;
                }
            }

            instance = default;
            return false;
        }
    }
}
