/*
 * Presents the debugger's scopes and variables as a tree collection for a tree-grid view. The base
 * aspect calls the factory overrides to create scope, value and slot items. Each item is an
 * adapter that reads its children, parent and expanded state from the model, so the view walks the
 * same hierarchy the base builds. After each change to the scope items the tree is reloaded. Error
 * text, scope titles and the per-item copy menu are localized here, and CheckCanPreview flags
 * values that can be shown as Rhino geometry.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.UI;

using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Represents the editor variables view-model. Serves basically as a variables view-plain binder.
/// </summary>
public class EditorVariablesVM : VariablesAspect, IEditorVariables
{
    public string SearchPlaceholder { get; protected set; } = Localization.LocalizeString("Search", 208);
    public string PinVariableTooltip { get; protected set; } = Localization.LocalizeString("Pin/Unpin Variable", 58);

    public IEditorExprCard ExprCard
    {
        get => m_exprCardVM;
        protected set
        {
            // On interfaces, == compares references, so assigning the same card instance raises no
            // change notification.
            if (m_exprCardVM == value) return;
            m_exprCardVM = value;
            OnPropertyChanged(nameof(ExprCard));
        }
    }

    /// <summary>
    /// Gets the tree-collection wrapped around the view-model.
    /// This collection is bound to the view control.
    /// </summary>
    public TreeGridItemCollection Tree => m_tree;

    protected readonly TreeCollection m_tree = new TreeCollection();

    protected string m_defaultTitle = Localization.LocalizeString("Variables", 279);

    protected string m_globScopeTitle = Localization.LocalizeString("<globals>", 55);
    protected string m_privScopeTitle = Localization.LocalizeString("<non-public>", 56);

    protected IEditorExprCard m_exprCardVM = new ExprCardVM();

    public EditorVariablesVM() : base()
    {
        Title = m_defaultTitle;
    }

    public virtual IGroupMenu GetMenu(IExecExprItem item)
    {
        var menu = new CommandGroupMenu("editor.variables.menu", string.Empty);
        menu.Add(new CopyValueCommand(item));
        return menu;
    }

    /// <summary>
    /// Module scopes get the localized "&lt;globals&gt;" title. Every other kind, not only private
    /// members, gets "&lt;non-public&gt;".
    /// </summary>
    protected override ExecScopeItem CreateScopeItem(ScopeItemKind kind, bool expanded)
    {
        return new TreeScopeItem(this, kind, kind == ScopeItemKind.Module ? m_globScopeTitle : m_privScopeTitle, expanded);
    }

    protected override ExecScopeItem CreateScopeItem(ScopeItemKind kind, ExecValue value, bool expanded)
    {
        return new TreeScopeItem(this, kind, value, kind == ScopeItemKind.Module ? m_globScopeTitle : m_privScopeTitle, expanded);
    }

    /// <summary>
    /// Value and slot items pass the modified flag and message through to their base unchanged and
    /// only add preview and description handling.
    /// </summary>
    protected override ExecValueItem CreateValueItem(ScopeItemKind kind, ExecValue value, bool isModified, Message message)
    {
        return new TreeWatchItem(this, kind, value, isModified, message);
    }

    protected override ExecVSlotItem CreateVSlotItem(ScopeItemKind kind, ExecSlot slot, bool isModified, Message message)
    {
        return new TreeVSlotItem(this, kind, slot, isModified, message);
    }

    protected override string GetMissingErrorMessage()
    {
        return Localization.LocalizeString("Error resolving expression", 59);
    }

    protected override string GetEvalErrorMessage()
    {
        return Localization.LocalizeString("Error getting variable/member value", 60);
    }

    protected override void InvokeEvent(Action action)
    {
        Eto.Forms.Application.Instance.Invoke(action);
    }

    /// <summary>
    /// The base refresh runs before the reload, so the tree is rebuilt from the items as they stand
    /// after the update.
    /// </summary>
    protected override void OnScopeItemsChanged()
    {
        base.OnScopeItemsChanged();

        m_tree.Reload(m_items.Cast<ITreeGridItem>());
    }

    /// <summary>
    /// Returns true for a RhinoObject or GeometryBase value. A Guid counts only if there is an
    /// active document and an object with that id exists in it, so with no active document the
    /// null-conditional leaves obj null and the result is false. Any other value returns false.
    /// </summary>
    protected static bool CheckCanPreview(ExecValue value)
    {
        if (value.TryGetValue<RhinoObject>(out var objVal)) return true;
        if (value.TryGetValue<GeometryBase>(out var geoVal)) return true;
        if (value.TryGetValue<Guid>(out var docId))
        {
            var obj = RhinoDoc.ActiveDoc?.Objects.FindId(docId);
            if (obj is null) return false;
            return true;
        }
        return false;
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
    /// Tree adapter for a scope node. Its expandability, child count, children and parent all come
    /// from the base item's state, so the grid shows whatever the base has loaded into m_childs.
    /// </summary>
    public class TreeScopeItem : ExecScopeItem, ITreeGridItem<ITreeGridItem>
    {
        public TreeScopeItem(EditorVariablesVM vm, ScopeItemKind kind, string title, bool expanded) : base(vm, kind, title, expanded) { }
        public TreeScopeItem(EditorVariablesVM vm, ScopeItemKind kind, ExecValue value, string title, bool expanded) : base(vm, kind, value, title, expanded) { }

        public bool Expandable => IsExpandable;

        int IDataStore<ITreeGridItem>.Count => m_childs.Count;
        bool ITreeItem<ITreeGridItem>.Expanded
        {
            get => Expanded;
            // Writes from the tree control are ignored, so expansion state is owned by the model's
            // Expanded and not by the view.
            set { }
        }
        ITreeGridItem ITreeItem<ITreeGridItem>.Parent
        {
            get => Parent as ITreeGridItem;
            set { }
        }
        ITreeGridItem IDataStore<ITreeGridItem>.this[int index]
        {
            // An out-of-range index throws from m_childs, and a child that is not an ITreeGridItem
            // comes back as null because of the as cast.
            get => m_childs[index] as ITreeGridItem;
        }
    }

    public class TreeWatchItem : ExecValueItem, ITreeGridItem<ITreeGridItem>
    {
        public TreeWatchItem(EditorVariablesVM vm, ScopeItemKind kind, ExecValue value, bool isModified, Message message) : base(vm, kind, value, isModified, message)
        {
            // Preview is decided once, from the value the item is created with.
            CanPreview = CheckCanPreview(value);
        }

        /// <summary>
        /// Overridden as empty, so a change in error kind leaves watch items as they are, unlike
        /// slot items, which recompute their description.
        /// </summary>
        protected override void OnErrorKindChanged() { }

        protected override string GetExpandErrorMessage(IExecExprItem item)
        {
            return Localization.LocalizeString("Error evaluating expression", 49);
        }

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

    public class TreeVSlotItem : ExecVSlotItem, ITreeGridItem<ITreeGridItem>
    {
        public TreeVSlotItem(EditorVariablesVM vm, ScopeItemKind kind, ExecSlot slot, bool isModified, Message message) : base(vm, kind, slot, isModified, message)
        {
            CanPreview = CheckCanPreview(slot);
            // Set once at creation and again in OnErrorKindChanged, so the description follows the
            // item's latest state.
            Description = GetItemDescription(this);
        }

        protected override void OnErrorKindChanged()
        {
            Description = GetItemDescription(this);
        }

        protected override string GetExpandErrorMessage(IExecExprItem item)
        {
            return Localization.LocalizeString("Error expanding variable/member", 50);
        }

        /// <summary>
        /// Member and private-member slots read "Static Member" when the slot's access has the
        /// Static flag. Expression slots always get an empty description. Module, frame and any
        /// other kind read "Static Variable" when static. Every non-static slot gets an empty
        /// string.
        /// </summary>
        protected virtual string GetItemDescription(ISlotItem item)
        {
            var isStatic = item.Slot.Id.Access.HasFlag(ExecSlotAccess.Static);
            switch (item.ScopeKind)
            {
                case ScopeItemKind.Member:
                case ScopeItemKind.MemberPrivate:
                    if (isStatic) return Localization.LocalizeString("Static Member", 51);
                    return string.Empty;
                case ScopeItemKind.Expression:
                    return string.Empty;
                case ScopeItemKind.Module:
                case ScopeItemKind.Frame:
                default:
                    if (isStatic) return Localization.LocalizeString("Static Variable", 52);
                    return string.Empty;
            }
        }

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


    [CommandIdentity("editor.variablesCopyOne", CommandExposure.Public)]
    public class CopyValueCommand : Rhino.Runtime.Code.Editor.Commands.Command
    {
        protected readonly IExecExprItem m_item;

        public CopyValueCommand(IExecExprItem item)
        {
            m_item = item;
            Title = Localization.LocalizeString("Copy Value", 53);
            Description = Localization.LocalizeString("Copy variable value", 54);
            CanExecute = true;
        }

        public override Task Execute(CancellationToken token)
        {
            try
            {
                string val;
                // A value that cannot be read copies an empty string, so the clipboard is still
                // overwritten instead of keeping old content.
                if (m_item.Value.TryGetValue(out object vValue))
                {
                    val = vValue.ToString();
                }
                else val = string.Empty;

                UI.Extensions.SetClipboardText(val);
            }
            catch (Exception exc)
            {
                RhinoCode.Logger.Error($"Error copying variable value | {exc}");
            }
            return Task.CompletedTask;
        }
    }

}
