/*
 * Base for debugger trees whose rows are items; after the control's own theme update, each
 * themeable top-level row of the root is refreshed.
 */
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Debugger.Views;

internal abstract class DebuggerItemView<TItem, TRoot> : DebuggerView<TRoot>
    where TItem : DebuggerViewItem
    where TRoot : TreeGridItem, new()
{
    public override void UpdateTheme()
    {
        base.UpdateTheme();

        foreach (var item in m_root.Children.OfType<UI.IThemeable>())
        {
            item.UpdateTheme();
        }
    }
}
