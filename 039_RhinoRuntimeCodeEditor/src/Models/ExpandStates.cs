/*
 * Records per-item expanded states in a dictionary, optionally keyed by a caller-supplied
 * comparer, and answers lookups from it; TryGetExpanded returns false for items never added.
 */
using System.Collections.Generic;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class ExpandStates<TItem> : IExpandStates<TItem> where TItem : IExpandable
    {
        protected readonly Dictionary<TItem, bool> m_expandStates;

        public ExpandStates()
        {
            m_expandStates = new Dictionary<TItem, bool>();
        }

        public ExpandStates(IEqualityComparer<TItem> comparer)
        {
            m_expandStates = new Dictionary<TItem, bool>(comparer);
        }

        public virtual bool AddItem(TItem item)
        {
            // Only expandable items that are currently expanded and not yet recorded are added, so
            // every stored value is true; a duplicate returns false and the first entry stays.
            if (!item.IsExpandable || !item.Expanded ||
                m_expandStates.ContainsKey(item)) return false;

            m_expandStates.Add(item, item.Expanded);
            return true;
        }

        /// <inheritdoc />
        public bool TryGetExpanded(TItem item, out bool expanded)
        {
            return m_expandStates.TryGetValue(item, out expanded);
        }
    }
}
