/*
 * Defines what every debugger panel offers and a generic base that binds a tree grid to one root
 * item it owns. Callers push code and debug controls through View and the three session hooks.
 * Clear resets the cached frame and the rows, and disposal calls Clear. Column widths are
 * recomputed on each resize so the columns share the control width.
 */
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views;

internal interface IDebuggerView : IDisposable
{
    public abstract event EventHandler<EventArgs> SelectionChanged;
}

internal abstract class DebuggerView : Components.ControlTree, IDebuggerView
{
    public abstract int Count { get; }

    public abstract void View(Rhino.Runtime.Code.Code code, IDebugControls controls);

    public abstract void OnDebugStarted(Rhino.Runtime.Code.Code code, IDebugControls controls);

    public abstract void OnDebugStopped(Rhino.Runtime.Code.Code code, IDebugControls controls);

    public abstract void OnDebugUpdated(Rhino.Runtime.Code.Code code, IDebugControls controls);

    public abstract void Clear();
}

internal abstract class DebuggerView<TRoot> : DebuggerView
    where TRoot : TreeGridItem, new()
{
    public override int Count => m_root.Children.Count;

    protected readonly TRoot m_root = new();

    /// <summary>
    /// Starts as Empty and is reset to Empty by Clear.
    /// </summary>
    protected ExecFrame m_currentFrame = ExecFrame.Empty;

    public DebuggerView()
    {
        // The root is the data store, so rows added to m_root.Children appear once ReloadData
        // runs.
        DataStore = m_root;
        RowHeight = UI.Theme.ItemHeight;
    }

    public override void Clear()
    {
        m_currentFrame = ExecFrame.Empty;
        m_root.Children.Clear();
        ReloadData();
        FixWidths();
    }

    protected override void OnSizeChanged(EventArgs e) => FixWidths();

    protected virtual void FixWidths()
    {
        var totalWidth = Width - UI.Theme.LayoutPadding;
        // Clamped to zero so a control narrower than the padding does not produce negative widths.
        totalWidth = totalWidth < 0 ? 0 : totalWidth;

        // The width is split evenly and the remainder goes to the last column; for example, 203
        // pixels over 4 columns gives 50, 50, 50 and 53.
        var columnWidth = totalWidth / Columns.Count;
        var rest = totalWidth % Columns.Count;

        for (var i = 0; i < Columns.Count; ++i)
        {
            var column = Columns[i];

            column.Width = columnWidth;

            if (i == Columns.Count - 1)
            {
                column.Width += rest;
            }
        }

    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Clear();
        }
        base.Dispose(disposing);
    }
}
