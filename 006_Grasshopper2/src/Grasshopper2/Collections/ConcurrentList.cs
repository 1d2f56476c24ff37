using System;
using System.Collections;
using System.Collections.Generic;

namespace Grasshopper2.Collections
{
    /// <summary>
    /// A thread-safe list implementation that provides synchronized access to the underlying collection
    /// </summary>
    /// <typeparam name="T">The type of items stored in the list</typeparam>
    public class ConcurrentList<T> : IEnumerable<T>
    {
        /// <summary>
        /// Every access to the inner list goes through this lock, including the delegates passed to
        /// Apply.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<T> _list = new List<T>();

        /// <summary>
        /// Gets the number of items currently stored in the list
        /// </summary>
        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _list.Count;
                }
            }
        }

        /// <summary>
        /// Adds an item to the end of the list
        /// </summary>
        /// <param name="item">The item to add</param>
        public void Add(T item)
        {
            lock (_lock)
            {
                _list.Add(item);
            }
        }

        /// <summary>
        /// Removes an item from the list
        /// </summary>
        /// <param name="item">The item to remove</param>
        /// <returns>True if the item was found and removed, false otherwise</returns>
        public bool Remove(T item)
        {
            lock (_lock)
            {
                return _list.Remove(item);
            }
        }

        /// <summary>
        /// Determines whether the list contains a specific item
        /// </summary>
        /// <param name="item">The item to locate</param>
        /// <returns>True if the item is found in the list, false otherwise</returns>
        public bool Contains(T item)
        {
            lock (_lock)
            {
                return _list.Contains(item);
            }
        }

        /// <summary>
        /// Performs an action on the underlying list while maintaining thread safety
        /// </summary>
        /// <param name="action">The action to perform on the list</param>
        /// <exception cref="ArgumentNullException">Thrown when action is null</exception>
        public void Apply(Action<List<T>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (_lock)
            {
                // The action runs while the lock is held, so it must not keep the list for later
                // use or block on another thread that needs this lock.
                action(_list);
            }
        }

        /// <summary>
        /// Performs a function on the underlying list while maintaining thread safety and returns the result
        /// </summary>
        /// <typeparam name="TOut">The return type of the function</typeparam>
        /// <param name="function">The function to perform on the list</param>
        /// <returns>The result of the function</returns>
        /// <exception cref="ArgumentNullException">Thrown when function is null</exception>
        public TOut Apply<TOut>(Func<List<T>, TOut> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            lock (_lock)
            {
                return function(_list);
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a snapshot of the collection
        /// </summary>
        /// <returns>An IEnumerator that can be used to iterate through the collection</returns>
        public IEnumerator<T> GetEnumerator()
        {
            IEnumerable<T> snapshot;
            lock (_lock)
            {
                // Enumerating a copied array means callers iterate without holding the lock and
                // never see a collection modified while enumerating.
                snapshot = _list.ToArray();
            }

            return snapshot.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection
        /// </summary>
        /// <returns>An IEnumerator that can be used to iterate through the collection</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
