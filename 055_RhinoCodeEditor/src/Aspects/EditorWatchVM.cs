/*
 * Backs the editor's watch panel. The base aspect creates one entry per watched expression through
 * CreateItem, pairing the expression with its evaluated result, and raises its events on the Eto
 * UI thread through InvokeEvent. After each change the tree collection bound to the view is
 * reloaded from those entries. Two display flags for slot types and slot value types raise change
 * notifications for bound views.
 */
using System.Linq;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution;
using Rhino.UI;

using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Represents the editor watch-items view-model. Serves basically as a watch-items view-plain binder.
/// </summary>
public class EditorWatchVM : WatchAspect, IEditorWatch
{
    /// <summary>
    /// Both flags start false and notify only on a real change, so bound views refresh only when
    /// the setting flips.
    /// </summary>
    public bool ShowSlotTypes
    {
        get => m_showSlotTypes;
        set
        {
            if (m_showSlotTypes != value)
            {
                m_showSlotTypes = value;
                OnPropertyChanged(nameof(ShowSlotTypes));
            }
        }
    }

    public bool ShowSlotValueTypes
    {
        get => m_showSlotValueTypes;
        set
        {
            if (m_showSlotValueTypes != value)
            {
                m_showSlotValueTypes = value;
                OnPropertyChanged(nameof(ShowSlotValueTypes));
            }
        }
    }

    /// <summary>
    /// Gets the tree-collection wrapped around the view-model.
    /// This collection is bound to the view control.
    /// </summary>
    public TreeGridItemCollection Tree => m_tree;

    protected readonly TreeCollection m_tree = new TreeCollection();

    protected string m_defaultTitle = Localization.LocalizeString("Watch", 302);
    protected bool m_showSlotTypes;
    protected bool m_showSlotValueTypes;

    public EditorWatchVM() : base()
    {
        Title = m_defaultTitle;
    }

    protected override WatchItem CreateItem(ExecExpression expression, ExecValue result)
    {
        return new TreeVarItem(this, expression, result);
    }

    protected override void InvokeEvent(System.Action action)
    {
        Eto.Forms.Application.Instance.Invoke(action);
    }

    /// <summary>
    /// The base handler runs first and the tree is then reloaded from the updated list. The cast
    /// holds for items made by CreateItem.
    /// </summary>
    protected override void OnWatchItemsChanged()
    {
        base.OnWatchItemsChanged();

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
    /// Tree adapter for a watch entry. Its child count, children and parent come from the base
    /// item, writes to Expanded and Parent from the view are ignored, and children that are not
    /// ITreeGridItem come back as null.
    /// </summary>
    public class TreeVarItem : WatchItem, ITreeGridItem<ITreeGridItem>
    {
        public TreeVarItem(EditorWatchVM vm,  ExecExpression expression, ExecValue result) : base(vm, expression, result) { }

        public bool Expandable => IsExpandable;

        int IDataStore<ITreeGridItem>.Count => m_childs.Count;
        bool ITreeItem<ITreeGridItem>.Expanded
        {
            get => Expanded;
            set { }
        }
        ITreeGridItem ITreeItem<ITreeGridItem>.Parent
        {
            get => Parent as ITreeGridItem;
            set { }
        }
        ITreeGridItem IDataStore<ITreeGridItem>.this[int index]
        {
            get => m_childs[index] as ITreeGridItem;
        }
    }

}
