using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a call stack frame item,
/// </summary>
public interface IExecFrameItem : IDebugItem
{
    /// <summary>
    /// The expansion methods are asynchronous because child items may be loaded on demand.
    /// </summary>
    Task TryToggleExpand();

    /// <summary>
    /// Expands the item, loading children if needed.
    /// </summary>
    Task TryExpand();

    /// <summary>
    /// Collapses the item.
    /// </summary>
    Task TryReduce();
}
