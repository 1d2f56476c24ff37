/*
 * Base row for debugger trees; its theme hook does nothing unless a subclass overrides it.
 */
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Debugger.Views;

internal abstract class DebuggerViewItem : TreeGridItem, UI.IThemeable
{
    public virtual void UpdateTheme()
    {
        // Nothing to do.
    }
}
