/*
 * Shows diagnostics in a single-column tree bound to an IEditorProblems model, with header toggles
 * wired to the model's info and warning commands. A one-way binding on the model's IsDiagnosing
 * pushes or pops a busy message in the header. The selected tree row is written back to the
 * model's Selected, and a right-click selects the row under the pointer and opens the model's menu
 * for it. The current model is cached so that its Tree CollectionChanged subscription can be
 * removed when the data context changes.
 */
using System;
using System.Linq;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Eto.Forms;
using Rhino.Runtime.Code.Diagnostics;

namespace RhinoCodeEditor.Components
{
  public class EditorProblems : ConsoleTreeTray<RhinoCodeEditor.Aspects.IEditorProblems>
  {
    protected readonly ProgressMessage m_busyMsg;
    protected readonly ItemCell m_dataCell;

    public EditorProblems()
    {
      // A fresh Guid per panel lets the busy message be popped by its own Id without touching
      // other header messages.
      m_busyMsg = new ProgressMessage(Guid.NewGuid(), ProgressMessageKind.Diagnosing);

      // Each later insert also goes to index 0 and pushes earlier items right, so the final order
      // is warning toggle, info toggle, separator.
      m_header.LeftTray.InsertSeparatorToTray(0, true)
        .ThemeBinding.Bind<EditorProblems>(this, t => t.Theme);

      var infoToggleButton = new ToggleButton(true);
      infoToggleButton.CommandBinding.BindDataContext<IEditorProblems>(m => m.ToggleInfosCommand);
      infoToggleButton.ThemeBinding.Bind<EditorProblems>(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, infoToggleButton);

      var warningToggleButton = new ToggleButton(true);
      warningToggleButton.CommandBinding.BindDataContext<IEditorProblems>(m => m.ToggleWarningsCommand);
      warningToggleButton.ThemeBinding.Bind<EditorProblems>(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, warningToggleButton);

      {
        // Sense Diagnosing updates and call the OnIsDiagnosing
        IndirectBinding<bool> isDiagDescriptor =
          Binding.Delegate<EditorProblems, bool>(null, (c, isDiag) =>
          {
            this.OnIsDiagnosingChanged(isDiag);
          });

        IndirectBinding<bool> vmDescriptor =
          Binding.Property<IEditorProblems, bool>(vm => vm.IsDiagnosing);

        // OneWay means each model change calls OnIsDiagnosingChanged, and the control never writes
        // back to IsDiagnosing.
        this.BindDataContext<bool>(isDiagDescriptor, vmDescriptor, DualBindingMode.OneWay);
      }

      m_dataCell = new ItemCell();
      m_tree.Columns.Add(m_dataCell.CreateColumn());
      m_tree.AllowMultipleSelection = false;

      m_tree.BindDataContext<ControlTree, IEditorProblems, ITreeGridStore<ITreeGridItem>>(c => c.DataStore, m => m.Tree);
      this.TitleBinding.BindDataContext<IEditorProblems>(m => m.Title);
    }

    protected virtual void OnIsDiagnosingChanged(bool isDiag)
    {
      if (isDiag)
      {
        m_header.Messages.Push(m_busyMsg);
      }
      else
      {
        // Pops by the same Id that was pushed, so only this panel's busy message is removed.
        m_header.Messages.Pop(m_busyMsg.Id);
      }
    }

    protected override void OnSelectedChanged(EventArgs e)
    {
      var vm = GetModel();
      if (vm is not null)
      {
        // A selected row that is not an IProblemItem yields null, which clears the model's
        // selection.
        vm.Selected = m_tree.SelectedItems.OfType<IProblemItem>().FirstOrDefault();
      }
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);
      if (this.DataContext is IEditorProblems vm)
      {
        // Reassigning the same model returns early so its CollectionChanged handler is not
        // attached twice.
        if (vm == m_cachedvm)
          return;
        // The old model is detached before the new one is cached, so the old Tree stops raising
        // events into this panel.
        DropVM();
        CacheVM(vm);
      }
      else
      {
        DropVM();
      }
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      m_dataCell.Theme = Theme;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      var vm = GetModel();
      if (vm is not null && e.Buttons.HasFlag(MouseButtons.Alternate))
      {
        // e.Location is relative to this control, so it is mapped through screen coordinates to
        // get the point GetCellAt expects in tree coordinates.
        var pt = m_tree.PointFromScreen(this.PointToScreen(e.Location));
        if (m_tree.GetCellAt(pt)?.Item is ITreeGridItem hitItem)
        {
          // The hit row is selected first, so the menu acts on the row that was clicked rather
          // than the previous selection.
          m_tree.SelectedItem = hitItem;
          if (hitItem is IProblemItem item)
          {
            IGroupMenu group = vm.GetMenu(item);

            var menu = new EditorMenu();
            menu.DataStoreBinding.Bind<IGroupMenu>(group, g => g.Menus);
            menu.ThemeBinding.Bind<EditorProblems>(this, m => m.Theme);
            menu.Show(this.FindParent<Window>());
          }
        }
      }

    }

    protected class ItemDrawable : ItemDrawable<IProblemItem>
    {
      protected bool m_itemHover;

      public ItemDrawable()
      {
        // The tooltip shows the diagnostic's message, or an empty string when the item has no
        // diagnostic.
        ToolTipBinding.Convert<Diagnostic>(
            null,
            d => d?.Message ?? string.Empty)
        .BindDataContext<IProblemItem>(m => m.Diagnostic);
      }
    }

    protected class ItemCell : ItemCell<ItemDrawable, IProblemItem>
    {
      protected override ItemDrawable CreateDrawable() => new();
    }

    private void CacheVM(IEditorProblems vm)
    {
      m_cachedvm = vm;
      m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
    }

    private void DropVM()
    {
      if (m_cachedvm is not null)
      {
        m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
        m_cachedvm = null;
      }
    }

    /// <summary>
    /// Non-null only while its Tree CollectionChanged event is subscribed.
    /// </summary>
    protected RhinoCodeEditor.Aspects.IEditorProblems m_cachedvm;
  }
}
