/*
 * A tree grid node whose children are of its own type, which the self-referencing constraint
 * enforces, plus a test for whether two nodes are the same.
 */
using Eto.Forms;

namespace RhinoCodeEditor.Controls;

interface IExpandable<TExpandable> : ITreeGridItem
    where TExpandable : IExpandable<TExpandable>
{
    IEnumerable<TExpandable> Expandables { get; }
    bool IsSameExpandable(IExpandable<TExpandable> other);
}
