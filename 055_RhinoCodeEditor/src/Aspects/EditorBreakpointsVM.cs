/*
 * Keeps the editor's breakpoint list and a tree collection that a tree-grid view binds to in step.
 * The base aspect builds each breakpoint entry through CreateItem, which here makes leaf tree
 * items. Whenever the base reports that the items changed, the tree is reloaded from them.
 * Disposing releases the tree before the base cleans up.
 */
using System.Linq;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Represents the editor breakpoints view-model. Serves basically as a breakpoints view-plain binder.
/// </summary>
public class EditorBreakpointsVM : BreakpointsAspect, IEditorBreakpoints
{
    /// <summary>
    /// Gets the tree-collection wrapped around the view-model.
    /// This collection is bound to the view control.
    /// </summary>
    public TreeGridItemCollection Tree => m_tree;

    /// <summary>
    /// Built once with the view-model and handed out through Tree, so the view stays bound to the
    /// same instance while its contents are reloaded.
    /// </summary>
    protected readonly TreeCollection m_tree = new TreeCollection();

    public string ToggleBreakpointTooltip { get; protected set; } = Localization.LocalizeString("Toggle Breakpoint", 48);

    protected string m_defaultTitle = Localization.LocalizeString("Breakpoints", 278);

    public EditorBreakpointsVM() : base()
    {
        Title = m_defaultTitle;
    }

    protected override BreakpointItem CreateItem(DebugBreakpoint breakpoint, string title, string line)
    {
        return new TreeBreakpointItem(this, breakpoint, title, line);
    }

    /// <summary>
    /// The base handler runs first so its own updates happen before the tree is rebuilt. The cast
    /// holds for items made by CreateItem, which all implement ITreeGridItem.
    /// </summary>
    protected override void OnBreakpointItemsChanged()
    {
        base.OnBreakpointItemsChanged();

        m_tree.Reload(m_items.Cast<ITreeGridItem>());
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            m_tree.Dispose();
        }

        base.Dispose(disposing);
    }


    /// <summary>
    /// Leaf adapter for the tree grid. It reports zero children, is never expanded, ignores writes
    /// to Expanded and Parent, and throws for any child index.
    /// </summary>
    public class TreeBreakpointItem : BreakpointItem, ITreeGridItem<ITreeGridItem>
    {
        public TreeBreakpointItem(EditorBreakpointsVM vm, DebugBreakpoint breakpoint, string title, string line) : base(vm, breakpoint, title, line) { }

        public bool Expandable => false;

        int IDataStore<ITreeGridItem>.Count => 0;
        bool ITreeItem<ITreeGridItem>.Expanded
        {
            get => false;
            set { }
        }
        ITreeGridItem ITreeItem<ITreeGridItem>.Parent
        {
            get => null;
            set { }
        }
        ITreeGridItem IDataStore<ITreeGridItem>.this[int index]
        {
            get => throw new System.IndexOutOfRangeException();
        }
    }

}
