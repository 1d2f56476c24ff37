/*
 * Keeps an ordered list of Content in which each chapter's items stay together and chapters follow
 * the names given to the constructor. Add inserts each item at the end of its chapter's run, or
 * before the first item of a later chapter. Modify maps items in place. Both raise ItemsChanged,
 * which ContentGrid uses to rebuild its tiles.
 */
using Grasshopper.UI.Icon;
using System;
using System.Collections.Generic;
using Grasshopper.Extensions;

namespace Grasshopper.UI.ContentBrowser
{
    public sealed class ContentSet
    {
        public ContentSet(params string[] ordering)
        {
            // A null or empty ordering throws ArgumentNullException.
            if (ordering.IsNullOrEmpty()) throw new ArgumentNullException(nameof(ordering));
            this._order = ordering;
        }
        public event EventHandler ItemsChanged;
        public void Add(Nomen nomen, IIcon icon, object tag = null)
            => this.Add(new Content(nomen, icon, tag));
        /// <summary>
        /// If a run of the same chapter is followed by another item, the new item is inserted right
        /// after that run. Otherwise the chapter must appear in the ordering, or ArgumentException
        /// is thrown, and the item goes before the first item of a later chapter or at the end.
        /// Example with ordering A, B, C: adding B1 to [A1, C1] gives [A1, B1, C1].
        /// </summary>
        public void Add(Content content)
        {
            bool degraded = false;
            for (int i = 0; i < this._content.Count; i++)
            {
                if (string.Equals(this._content[i].Nomen.Chapter, content.Nomen.Chapter, StringComparison.InvariantCulture))
                    degraded = true;
                else if (degraded)
                {
                    // this condition is true when we find the first item after a sequence of items of the same chapter
                    this._content.Insert(i, content);
                    this.ItemsChanged?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }
            var chapterIndex = this.OrderIndex(content.Nomen.Chapter);
            if (chapterIndex < 0) throw new ArgumentException("Content must have a known chapter name.");
            for (int i = 0; i < this._content.Count; i++)
            {
                if (this.OrderIndex(this._content[i].Nomen.Chapter) > chapterIndex)
                {
                    this._content.Insert(i, content);
                    this.ItemsChanged?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }
            this._content.Add(content);
            this.ItemsChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Compares names culture-invariantly and returns -1 when the name is absent.
        /// </summary>
        private int OrderIndex(string section)
        {
            for (int i = 0; i < this._order.Length; i++)
            {
                if (string.Equals(this._order[i], section, StringComparison.InvariantCulture))
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// Returns the internal list itself, in grouped order.
        /// </summary>
        public IEnumerable<Content> Items => this._content;
        /// <summary>
        /// A different reference replaces the item and a null result removes it. ItemsChanged is
        /// raised only when some reference changed. Nothing is re-sorted, so a map that changes
        /// chapters can break the grouping that Add keeps.
        /// </summary>
        public void Modify(Func<Content, Content> map)
        {
            bool changed = false;
            for (int i = 0; i < this._content.Count; i++)
            {
                var mapped = map(this._content[i]);
                if (!ReferenceEquals(mapped, this._content[i]))
                {
                    this._content[i] = mapped;
                    changed = true;
                }
            }
            this._content.RemoveAll(c => c == null);
            if (changed) this.ItemsChanged?.Invoke(this, EventArgs.Empty);
        }
        private readonly string[] _order;
        private readonly List<Content> _content = new List<Content>();
    }
}
