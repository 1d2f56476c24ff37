/*
 * Implemented by objects that hold a settable snap provider.
 */
using Grasshopper.UI.Grid;

namespace Grasshopper.UI
{
    public interface ISnapAware
    {
        ISnapProvider SnapProvider { get; set; }
    }
}
