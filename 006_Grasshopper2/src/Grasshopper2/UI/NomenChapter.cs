using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI
{
    /// <summary>
    /// Arranges multiple objects of a shared type into tiers, categories and sections.
    /// </summary>
    /// <typeparam name="T">The objects to sort.</typeparam>
    public sealed class NomenChapter<T>
    {
        /// <summary>
        /// Sections keep the order in which they are first met within the chapter.
        /// </summary>
        private readonly List<NomenSection<T>> _sections;

        /// <summary>
        /// Initializes a new chapter sheme.
        /// </summary>
        /// <param name="name">The name of this category.</param>
        public NomenChapter(string name)
        {
            Name = name;
            _sections = new List<NomenSection<T>>();
        }

        internal void Insert(T item, Nomen nomen, StringComparison comparison)
        {
            string section = nomen.Section;

            // The search runs from the newest section down, like the chapter search in Categorise.
            for (int s = _sections.Count - 1; s >= 0; s--)
            {
                if (_sections[s].Name.Equals(section, comparison))
                {
                    _sections[s].Insert(item);
                    return;
                }
            }

            _sections.Add(new NomenSection<T>(section));
            _sections.Last().Insert(item);
        }

        /// <summary>
        /// Gets the category name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the number of sections in this category.
        /// </summary>
        public int Count => _sections.Count;

        /// <summary>
        /// Gets the section at the specified index.
        /// </summary>
        /// <param name="index">The item index.</param>
        /// <returns>The requested section or index error.</returns>
        public NomenSection<T> this[int index] => _sections[index];

        /// <summary>
        /// Iterates the sections.
        /// </summary>
        public IEnumerable<NomenSection<T>> Sections
        {
            get
            {
                for (int i = 0; i < _sections.Count; i++)
                    yield return _sections[i];
            }
        }
    }
}
