using System;
using System.Collections.Generic;

namespace Grasshopper2.Collections
{
    /// <summary>
    /// A list that limits the number of items it can contain
    /// When the limit is reached, the oldest items are removed to make space for new items
    /// </summary>
    /// <typeparam name="T">The type of items stored in the list</typeparam>
    public sealed class BoundedList<T>
    {
        /// <summary>
        /// The count is tracked separately from the linked list and must be kept in step with it
        /// inside the lock.
        /// </summary>
        private int _count;
        private readonly LinkedList<T> _list = new LinkedList<T>();
        private readonly object _sync = new object();

        /// <summary>
        /// Initializes a new instance of the BoundedList class with the specified capacity
        /// </summary>
        /// <param name="capacity">Maximum number of items the list can hold</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when capacity is less than or equal to zero</exception>
        public BoundedList(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException("capacity", "Capacity must be greater than zero.");
            }

            Capacity = capacity;
            _count = 0;
        }

        /// <summary>
        /// Gets the maximum number of items this list can hold before removing old items
        /// </summary>
        public int Capacity { get; }

        /// <summary>
        /// Gets the current number of items in the list
        /// </summary>
        public int Count => _count;

        /// <summary>
        /// Gets the item at the specified position, where index 0 is the most recently added item
        /// </summary>
        /// <param name="index">Position of the item to retrieve</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when index is outside valid range</exception>
        public T this[int index]
        {
            get
            {
                lock (_sync)
                {
                    if (index < 0 || index >= _count)
                    {
                        throw new ArgumentOutOfRangeException("index");
                    }

                    // Lookup walks from the newest item, so cost grows linearly with the index.
                    var node = _list.First;
                    for (var i = 0; i < index; i++)
                    {
                        node = node.Next;
                    }

                    return node.Value;
                }
            }
        }

        /// <summary>
        /// Adds a new item at the beginning of the list
        /// If the list exceeds capacity, removes the oldest item
        /// </summary>
        /// <param name="item">The item to add</param>
        public void Add(T item)
        {
            lock (_sync)
            {
                // New items go to the front, so the last node is always the oldest and is the one
                // dropped when over capacity.
                _list.AddFirst(item);
                _count++;

                if (_count > Capacity)
                {
                    _list.RemoveLast();
                    _count--;
                }
            }
        }

        /// <summary>
        /// Removes the first occurrence of the specified item from the list
        /// </summary>
        /// <param name="item">The item to remove</param>
        public void Remove(T item)
        {
            lock (_sync)
            {
                // Count is only decremented when an item was actually found; removing an absent
                // item does nothing.
                if (_list.Remove(item))
                {
                    _count--;
                }
            }
        }

        /// <summary>
        /// Moves an item to the beginning of the list, shifting affected items down
        /// </summary>
        /// <param name="index">Zero-based index of the item to move</param>
        public void MoveToFront(int index)
        {
            lock (_sync)
            {
                // Out-of-range indices are ignored silently rather than throwing, unlike the
                // indexer.
                if (index < 0 || index >= _list.Count)
                {
                    return;
                }

                if (index == 0)
                {
                    return;
                }

                var node = _list.First;
                for (var i = 0; i < index; i++)
                {
                    node = node.Next;
                }

                // The existing node is relinked rather than copied, so the value moves without
                // allocating.
                _list.Remove(node);
                _list.AddFirst(node);
            }
        }
    }
}
