/*
 * Implemented by objects that add their own items to a context menu.
 */
using Rhino;

using Eto.Forms;

namespace Grasshopper.UI
{
    public interface IContextMenuAware
    {
        void AppendToMenu(ContextMenu menu);
    }
}
