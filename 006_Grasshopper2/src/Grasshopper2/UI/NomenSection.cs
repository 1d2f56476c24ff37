using System.Collections.Generic;

namespace Grasshopper2.UI
{
    /// <summary>
    /// Groups objects together in a named section.
    /// </summary>
    /// <typeparam name="T">The type of object to group.</typeparam>
    public sealed class NomenSection<T>
    {
        /// <summary>
        /// Items keep the order in which they were inserted.
        /// </summary>
        private readonly List<T> _items;

        /// <summary>
        /// Initializes a new section.
        /// </summary>
        /// <param name="name">The name of this section.</param>
        public NomenSection(string name)
        {
            Name = name;
            _items = new List<T>();
        }

        internal void Insert(T item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// Gets the section name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the number of objects in this section.
        /// </summary>
        public int Count => _items.Count;

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        /// <param name="index">The item index.</param>
        /// <returns>The requested item or index error.</returns>
        public T this[int index] => _items[index];

        /// <summary>
        /// Iterates the items.
        /// </summary>
        public IEnumerable<T> Items
        {
            get
            {
                for (int i = 0; i < _items.Count; i++)
                    yield return _items[i];
            }
        }
    }
}
