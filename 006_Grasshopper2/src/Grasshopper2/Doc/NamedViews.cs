/*
 * Document-level list of named views, held as an array that is replaced or edited under a lock.
 * Readers get copies, so they can enumerate while other threads add or remove views. Add replaces
 * a view whose name matches ignoring case and otherwise appends; Remove drops the first such
 * match. OrderedViews takes its ordering from NamedView.CompareTo.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.Doc
{
    public sealed class NamedViews : IStorable
    {
        #region constructors and fields
        NamedView[] _views;
        public NamedViews() => _views = Array.Empty<NamedView>();

        /// <summary>
        /// A null array from the reader becomes an empty list.
        /// </summary>
        public NamedViews(IReader reader) => _views = reader.StorableArray<NamedView>("Views") ?? Array.Empty<NamedView>();

        readonly object _lock = new object();

        public void Store(IWriter writer) => writer.StorableArray("Views", _views);
        #endregion

        #region properties
        /// <summary>
        /// Returns a copy taken under the lock, so the caller does not see later changes.
        /// </summary>
        public IEnumerable<NamedView> Views
        {
            get
            {
                NamedView[] ar;
                lock (_lock)
                {
                    ar = _views.Duplicate();
                }
                return ar;
            }
        }

        public IEnumerable<NamedView> OrderedViews
        {
            get
            {
                NamedView[] ar;
                lock (_lock)
                {
                    ar = _views.Duplicate();
                }
                // Sorting happens outside the lock, on the private copy.
                Array.Sort(ar);
                return ar;
            }
        }

        public int Count => _views.Length;
        #endregion

        #region methods
        /// <summary>
        /// Name matching ignores case, and only the first matching view is removed.
        /// </summary>
        public bool Remove(string name)
        {
            lock (_lock)
            {
                for (int i = 0; i < _views.Length; i++)
                {
                    if (string.Equals(name, _views[i].Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _views = _views.RemoveAt(i);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false only for null. Otherwise the view either replaces a same-name entry in
        /// place or is appended, and true is returned.
        /// </summary>
        public bool Add(NamedView view)
        {
            if (view == null) { return false; }

            lock (_lock)
            {
                for (int i = 0; i < _views.Length; i++)
                {
                    if (string.Equals(view.Name, _views[i].Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _views[i] = view;
                        return true;
                    }
                }

                _views = _views.Append(view);
                return true;
            }
        }
        #endregion
    }
}
