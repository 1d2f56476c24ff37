/*
 * Holds the editor's diagnostics and exposes them as a flat tree collection for a tree-grid view.
 * The base aspect turns each Diagnostic into an entry through CreateItem and raises its change
 * notifications through InvokeEvent, which moves them onto the Eto UI thread. After each change
 * the title shows the problem count and the tree is reloaded from the current items. A context
 * menu per item offers a command that copies the item's Title to the clipboard.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Represents the editor problems view-model. Serves basically as a problems view-plain binder.
/// </summary>
public class EditorProblemsVM : ProblemsAspect, IEditorProblems
{
    /// <summary>
    /// Gets the tree-collection wrapped around the view-model.
    /// This collection is bound to the view control.
    /// </summary>
    public TreeGridItemCollection Tree => m_tree;

    protected readonly TreeCollection m_tree = new TreeCollection();

    protected string m_defaultTitle = Localization.LocalizeString("Problems", 277);

    public EditorProblemsVM() : base()
    {
        Title = m_defaultTitle;
    }

    /// <summary>
    /// A new menu is built on every call, holding one copy command bound to the given item.
    /// </summary>
    public virtual IGroupMenu GetMenu(IProblemItem item)
    {
        var menu = new CommandGroupMenu("editor.problems.menu", string.Empty);
        menu.Add(new CopyValueCommand(item));
        return menu;
    }

    protected override ProblemItem CreateItem(Diagnostic diagnostic)
    {
        return new TreeProblemItem(this, diagnostic);
    }

    /// <summary>
    /// Eto's Invoke runs the action on the UI thread and blocks until it finishes, so handlers that
    /// touch bound controls run on the thread that owns them.
    /// </summary>
    protected override void InvokeEvent(Action action)
    {
        Eto.Forms.Application.Instance.Invoke(action);
    }

    protected override void OnDiagnosticItemsChanged()
    {
        base.OnDiagnosticItemsChanged();
        // With three items the title becomes the default title plus " (3)". With zero items it
        // falls back to the plain default, so no "(0)" suffix is shown.
        if (Count > 0)
        {
            Title = m_defaultTitle + string.Format(" ({0})", Count);
        }
        else
        {
            Title = m_defaultTitle;
        }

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
    /// Leaf adapter like the breakpoint item: it has no children, is never expanded, drops writes
    /// to Expanded and Parent, and throws for any child index.
    /// </summary>
    public class TreeProblemItem : ProblemItem, ITreeGridItem<ITreeGridItem>
    {
        public TreeProblemItem(EditorProblemsVM vm, Diagnostic diagnostic) : base(vm, diagnostic) { }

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


    [CommandIdentity("editor.problemsCopyOne", CommandExposure.Public)]
    public class CopyValueCommand : Rhino.Runtime.Code.Editor.Commands.Command
    {
        protected readonly IProblemItem m_item;

        public CopyValueCommand(IProblemItem item)
        {
            m_item = item;
            Title = Localization.LocalizeString("Copy Message", 46);
            Description = Localization.LocalizeString("Copy diagnostic message", 47);
            CanExecute = true;
        }

        /// <summary>
        /// A clipboard failure is logged and not rethrown, and a completed task is returned either
        /// way, so the menu caller never sees a faulted task.
        /// </summary>
        public override Task Execute(CancellationToken token)
        {
            try
            {
                UI.Extensions.SetClipboardText(m_item.Title);
                return Task.CompletedTask;
            }
            catch (System.Exception exc)
            {
                RhinoCode.Logger.Error($"Error copying diagnostic message | {exc}");
            }
            return Task.CompletedTask;
        }
    }

}
