/*
 * Shows a debugger breakpoint list as a themed tree inside a console tray, with toolbar buttons
 * and one custom-drawn row per breakpoint. The toolbar buttons, the tree's data store, the title
 * and the toggle tooltip all come from bindings on an IEditorBreakpoints view model. Each row
 * tracks whether the mouse is over the row and over its toggle hitbox, and a click on the hitbox
 * calls Toggle on that row's breakpoint item. The view keeps a reference to the current view model
 * so it can unsubscribe from that model's Tree.CollectionChanged before it attaches to another.
 */
using System;

using Eto.Forms;
using Eto.Drawing;

using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using System.Linq;

namespace RhinoCodeEditor.Components
{
  public class EditorBreakpoints : ConsoleTreeTray<IEditorBreakpoints>
  {
    protected class ItemDrawable : ItemDrawable<IBreakpointItem>
    {
      protected string m_toggleTooltip;
      protected bool m_toggleHover;
      protected bool m_itemHover;

      public BindableBinding<ItemDrawable, string> ToggleTooltipBinding
      {
        get { return new BindableBinding<ItemDrawable, string>(this, Binding.Property<string>(nameof(ToggleTooltip))); }
      }

      public string ToggleTooltip
      {
        get { return m_toggleTooltip; }
        set
        {
          // A null value is stored as an empty string, so setting null and then empty raises no
          // second change notification.
          var newval = value ?? string.Empty;
          if (m_toggleTooltip != newval)
          {
            m_toggleTooltip = newval;
            OnPropertyChanged(nameof(ToggleTooltip));
            Invalidate();
          }
        }
      }

      protected RectangleF m_toggleHitbox = RectangleF.Empty;
      public ItemDrawable()
      {
        // The delegate ignores the bound value and only forces a redraw whenever the row's Title
        // or Line changes.
        var invalidate_binding = Binding.Delegate<ItemDrawable, string>(null, (d, _) => Invalidate());
        this.BindDataContext(invalidate_binding, Binding.Property((IBreakpointItem m) => m.Title));
        this.BindDataContext(invalidate_binding, Binding.Property((IBreakpointItem m) => m.Line));
      }

      protected override void OnSizeChanged(EventArgs e)
      {
        base.OnSizeChanged(e);
        // Hover state is worked out again from the current mouse position only when the size is
        // non-zero, because a resized row may now sit under the cursor without any mouse-move
        // event.
        if (this.Size.Width > 0 && this.Size.Height > 0)
        {
          if (DataContext != null)
          {
            var mp = Mouse.Position;
            var lp = PointFromScreen(mp);

            m_toggleHover = m_toggleHitbox.Contains(lp);
            m_itemHover = Bounds.Contains((Point)lp);
          }
          else
          {
            m_toggleHover = false;
            m_itemHover = false;
          }
        }
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);

        m_toggleHover = m_toggleHitbox.Contains(e.Location);
        // The tooltip is shown only while the pointer is inside the toggle hitbox, so the rest of
        // the row has no tooltip.
        if (m_toggleHover) ToolTip = m_toggleTooltip;
        else ToolTip = null;

        m_itemHover = true;

        Invalidate();
      }

      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);
        m_toggleHover = false;
        m_itemHover = false;
        ToolTip = null;
        Invalidate();
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
        base.OnMouseDown(e);
        // A press on the toggle hitbox is marked handled, so it is not passed on as an ordinary
        // press on the row.
        if (m_itemHover && m_toggleHover) e.Handled = true;
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
        base.OnMouseUp(e);
        // Both flags must still be set at release, so a press that leaves the row first, which
        // clears them in OnMouseLeave, toggles nothing.
        if (m_itemHover && m_toggleHover)
        {
          Item?.Toggle();
        }
        Invalidate();
      }

      protected bool TryGetIcon(IBreakpointItem item, out Icon icon)
      {
        // The ?? binds tighter than ?:, so an item with no breakpoint, where IsActive is null,
        // falls back to false and gets the off icon.
        var active_icon = item.Breakpoint?.IsActive ?? false ? UI.Icons.BreakpointActive : UI.Icons.BreakpointOff;
        return Theme.TryGetIcon(active_icon, out icon);
      }
    }

    protected class ItemCell : ItemCell<ItemDrawable, IBreakpointItem>
    {
      protected string m_toggleTooltip;
      public string ToggleTooltip
      {
        get { return m_toggleTooltip; }
        set
        {
          var newval = value ?? string.Empty;
          if (m_toggleTooltip != newval)
          {
            m_toggleTooltip = newval;
            OnPropertyChanged(nameof(ToggleTooltip));
          }
        }
      }

      protected override ItemDrawable CreateDrawable()
      {
        return new ItemDrawable();
      }

      protected override void BindDrawable(ItemDrawable drawable, CellEventArgs args)
      {
        base.BindDrawable(drawable, args);
        // Each drawable created for a row takes its tooltip from this cell, so one value set on
        // the cell reaches every row.
        drawable.ToggleTooltipBinding.Bind(this, ic => ic.ToggleTooltip);
      }
    }

    protected readonly ItemCell m_dataCell;
    protected IEditorBreakpoints m_cachedvm;

    public EditorBreakpoints()
    {
      // Every insert goes to index 0, so the tray ends up in reverse order of these calls:
      // toggle-breakpoints, toggle-context, clear, separator, pause-on-exception, separator.
      m_header.LeftTray.InsertSeparatorToTray(0).ThemeBinding.Bind(this, t => t.Theme);

      var break_button = new PushButton(true);
      break_button.CommandBinding.BindDataContext((IEditorBreakpoints m) => m.SwitchPauseOnExceptionPolicyCommand);
      break_button.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, break_button, false);

      m_header.LeftTray.InsertSeparatorToTray(0).ThemeBinding.Bind(this, t => t.Theme);

      var remove_button = new PushButton(true);
      remove_button.CommandBinding.BindDataContext((IEditorBreakpoints m) => m.ClearCommand);
      remove_button.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, remove_button, false);

      var togglec_button = new ToggleButton(true);
      togglec_button.CommandBinding.BindDataContext((IEditorBreakpoints m) => m.ToggleShowContextCommand);
      togglec_button.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, togglec_button, false);

      var togglei_button = new ToggleButton(true);
      togglei_button.CommandBinding.BindDataContext((IEditorBreakpoints m) => m.ToggleBreakpointsCommand);
      togglei_button.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, togglei_button, false);

      m_dataCell = new ItemCell();

      m_tree.Columns.Add(m_dataCell.CreateColumn());
      m_tree.AllowMultipleSelection = false;

      m_tree.DataStoreBinding.BindDataContext((IEditorBreakpoints m) => m.Tree);

      // The view model's tooltip text is copied into the shared cell, and from there it flows to
      // each row drawable through ToggleTooltipBinding.
      this.BindDataContext(
        Binding.Delegate<EditorBreakpoints, string>(null, (p, c) => p.m_dataCell.ToggleTooltip = c),
        Binding.Property((IEditorBreakpoints m) => m.ToggleBreakpointTooltip));

      TitleBinding.BindDataContext((IEditorBreakpoints m) => m.Title);
    }

    protected override void OnSelectedChanged(EventArgs e)
    {
      var model = GetModel();
      if (model != null)
      {
        // Multiple selection is off, so the first selected breakpoint item is the only one, or
        // null when nothing is selected.
        model.Selected = m_tree.SelectedItems.OfType<IBreakpointItem>().FirstOrDefault();
      }
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      var vm = DataContext as IEditorBreakpoints;
      if (vm != null)
      {
        // Returning here for the same view model stops the CollectionChanged handler from being
        // attached twice.
        if (vm == m_cachedvm) return;
        DropVM();
        CacheVM(vm);
      }
      else
      {
        DropVM();
      }
    }

    /// <summary>
    /// DropVM must run before this, or the handler stays attached to the previous model's Tree.
    /// </summary>
    private void CacheVM(IEditorBreakpoints vm)
    {
      m_cachedvm = vm;
      m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
    }

    private void DropVM()
    {
      if (m_cachedvm != null)
      {
        m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
        m_cachedvm = null;
      }
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      // The data cell has no theme binding, so the current theme is pushed to it here.
      m_dataCell.Theme = Theme;
    }
  }
}
