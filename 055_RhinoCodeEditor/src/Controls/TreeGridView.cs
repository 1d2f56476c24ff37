/*
 * Defines items with expandable children, plus a dictionary of their expanded flags whose key
 * equality comes from IsSameExpandable, so rebuilt items can find earlier states.
 */
using Eto.Forms;
using System.Collections.Generic;

namespace RhinoCodeEditor.Controls;

public interface IExpandable<TSelf>
    where TSelf : IExpandable<TSelf>
{
    IEnumerable<TSelf> Expandables { get; }
    bool IsSameExpandable(IExpandable<TSelf>? other);
}

internal class ExpandStates<TExpandable> : Dictionary<TExpandable, bool>
    where TExpandable : class, IExpandable<TExpandable>
{
    protected ExpandStates(ExpandableComparer comparer) : base(comparer)
    {

    }

    protected abstract class ExpandableComparer : IEqualityComparer<TExpandable>
    {
        public abstract int GetHashCode(TExpandable obj);
        /// <summary>
        /// A null first argument counts as unequal, even when both are null.
        /// </summary>
        public bool Equals(TExpandable? x, TExpandable? y) => x?.IsSameExpandable(y) ?? false;
    }
}
