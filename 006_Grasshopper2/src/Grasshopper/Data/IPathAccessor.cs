/*
 * Read-only access to paths by index, with first and last shortcuts; hidden from editor
 * completion.
 */
using System.ComponentModel;

namespace Grasshopper.Data
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IPathAccessor
    {
        Path this[int index] { get; }
        Path First { get; }
        Path Last { get; }
        Path Implied(int index);
    }
}
