using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper2.Extensions;

namespace Grasshopper2.Collections
{
    /// <summary>
    /// Represents a pre-allocated _array with a maximum capacity. It is useful as a history tracker.
    /// </summary>
    /// <typeparam name="T">The type of items to add. This can be a reference type or value type.</typeparam>
    public class CircularArray<T> : IEnumerable<T>
    {
        private readonly T[] _array;
        private int _index;
        private readonly object _sync = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="CircularArray{T}"/> class.
        /// </summary>
        /// <param name="capacity">The maximum capacity of the list.</param>
        /// <exception cref="ArgumentException">An exception will occur if the capacity is less than one.</exception>
        public CircularArray(int capacity)
        {
            // Zero is rejected because Add and Newest index the buffer and need at least one slot.
            if (capacity <= 0)
                throw new ArgumentException("capacity must be a positive integer");

            Capacity = capacity;
            _array = new T[capacity];
            // _index points at the newest item, so -1 means nothing has been written yet and the
            // first Add lands on slot 0.
            _index = -1;
            Count = 0;
        }

        /// <summary>
        /// Gets the maximum capacity of the history tracker.
        /// </summary>
        public int Capacity { get; }

        /// <summary>
        /// Gets the number of items in the history tracker.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets the item that was added most recently.
        /// </summary>
        public T Newest => Count > 0 ? _array[_index] : default;

        /// <summary>
        /// Gets the item that was added the least recently.
        /// </summary>
        public T Oldest
        {
            get
            {
                if (Count == 0) return default;

                // Until the buffer first fills, nothing has wrapped and the oldest item is still
                // in slot 0.
                if (Count < Capacity)
                    return _array[0];

                // Once full, the slot after the newest is the next to be overwritten and so holds
                // the oldest; with capacity 3 and _index 2 that is slot 0.
                var i = _index + 1;
                if (i >= Capacity)
                    i = 0;
                return _array[i];
            }
        }

        /// <summary>
        /// Gets an IEnumerable that produces items from newest to oldest.
        /// </summary>
        /// <returns>The items from newest to oldest.</returns>
        public IEnumerable<T> ItemsNewest
        {
            get
            {
                int index, count;
                T[] duplicate;
                // Index, count and contents are copied under the lock so a concurrent Add cannot
                // mix old and new state while the caller iterates.
                lock (_sync)
                {
                    index = _index;
                    count = Count;
                    duplicate = _array.Duplicate();
                }

                for (var i = 0; i < count; i++)
                {
                    var index2 = index - i;
                    // Walks backwards from the newest and wraps; with capacity 4, _index 1 and
                    // three items it yields slots 1, 0, 3.
                    if (index2 < 0) index2 += Capacity;

                    yield return duplicate[index2];
                }
            }
        }

        /// <summary>
        /// Gets an IEnumerable that produces items from oldest to newest.
        /// </summary>
        /// <returns>The items from oldest to newest.</returns>
        public IEnumerable<T> ItemsOldest
        {
            get
            {
                int index, count;
                T[] duplicate;
                lock (_sync)
                {
                    index = _index;
                    count = Count;
                    duplicate = _array.Duplicate();
                }

                // While not full, items sit in insertion order from slot 0, so no wrap handling is
                // needed.
                if (count < Capacity)
                {
                    for (var i = 0; i < count; i++)
                    {
                        yield return duplicate[i];
                    }
                }
                else
                {
                    for (var i = 0; i < count; i++)
                    {
                        // When full, reading starts just past the newest slot; with capacity 4 and
                        // _index 1 it yields slots 2, 3, 0, 1.
                        var index2 = index + i + 1;
                        if (index2 >= Capacity) index2 -= Capacity;

                        yield return duplicate[index2];
                    }
                }
            }
        }

        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public void Clear()
        {
            lock (_sync)
            {
                Count = 0;
                _index = -1;

                // Slots are reset to default so the buffer does not keep references to cleared
                // items alive.
                for (var i = 0; i < Capacity; i++)
                    _array[i] = default;
            }
        }

        /// <summary>
        /// Appends an item to the list.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(T item)
        {
            lock (_sync)
            {
                // Count stops growing at Capacity; beyond that each Add overwrites the oldest
                // slot.
                if (Count < Capacity)
                {
                    Count++;
                }

                _index++;

                if (_index >= Capacity)
                    _index = 0;

                _array[_index] = item;
            }
        }

        /// <summary>
        /// Converts the current list to an array.
        /// </summary>
        /// <returns>An array.</returns>
        public T[] ToArray()
        {
            // Count is read outside the lock here, so a concurrent Add can make this return an
            // empty array.
            if (Count == 0) return new T[0];

            lock (_sync)
            {
                var answer = new T[Count];

                // With _index at the last slot the buffer is already in oldest-to-newest order and
                // a single copy suffices.
                if (Count < Capacity || _index == Capacity - 1)
                {
                    Array.Copy(_array, answer, Count);
                }
                else
                {
                    // Copies the tail after the newest slot first, then the head up to it;
                    // capacity 5, _index 1 gives slots 2..4 then 0..1.
                    var length = Capacity - _index - 1;

                    Array.Copy(_array, _index + 1, answer, 0, length);
                    Array.Copy(_array, 0, answer, length, _index + 1);
                }
                return answer;
            }
        }

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration works on a snapshot, so adding items during a foreach does not affect
            // it.
            var items = ToArray();
            if (items.Length == 0) yield break;

            foreach (var item in items)
            {
                yield return item;
            }
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
