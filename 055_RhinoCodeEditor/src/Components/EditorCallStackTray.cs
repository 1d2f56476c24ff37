/*
 * Shows the editor's call stack as a single-selection tree with custom-drawn rows. Task rows show
 * a state icon, an optional lock toggle and a thread title, and frame rows show a frame icon and
 * their source position. The tray binds the tree's data store, its title, the context identity and
 * the lock tooltip to the IEditor data context. It copies tree selection back into the call-stack
 * items and reloads the tree whenever the call-stack tree collection changes. ItemCell creates and
 * binds one ItemDrawable per row and passes the tray's lock tooltip down, and each drawable
 * handles hover and clicks on its lock icon by flipping IsLockedContext on the item.
 */
using System;
using System.Collections.Specialized;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Eto.Drawing;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Execution;
using RhinoCodeEditor.Extensions;
using Binding = Eto.Forms.Binding;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Components
{
  public class EditorCallStackTray : BaseConsoleDebuggerTray
  {
    public class ItemDrawable : DebugItemDrawable<IDebugItem>
    {
      /// <summary>
      /// Icon set for the context lock toggle; OnPaint picks a variant by style (Focus for locked,
      /// Hover under the pointer).
      /// </summary>
      protected readonly IconSet m_taskLockIcons = new IconSet("editor.consoles.context.lock", IconSize.Compact);

      protected int m_iconSize;
      protected Color m_textColor = Colors.Black;
      protected Color m_activeTextColor = Colors.Black;
      protected Color m_accentTextColor = Colors.Black;
      protected Color m_accentActiveTextColor = Colors.Black;
      protected Icon m_taskAwaitingIcon;
      protected Icon m_taskPauseIcon;
      protected Icon m_taskPauseBreakpointIcon;
      protected Icon m_taskStopIcon;
      protected Icon m_taskErrorIcon;
      protected Icon m_taskUnpluggedIcon;
      protected Icon m_taskDoneIcon;
      protected Icon m_framePauseIcon;
      protected Icon m_frameErrorIcon;
      protected Icon m_frameStopIcon;
      protected Icon m_frameUnpluggedIcon;
      protected Icon m_frameStackIcon;
      protected bool m_showLock;
      protected bool m_locked;
      protected string m_taskLockTip = string.Empty;
      /// <summary>
      /// Area where the lock icon was last painted, which OnMouseMove tests against the pointer; it
      /// stays Empty until a lock icon is painted.
      /// </summary>
      protected Rectangle m_taskLockHitbox = Rectangle.Empty;
      protected bool m_taskLockHover;

      public bool IsShowingLock
      {
        get { return m_showLock; }
        set
        {
          if (m_showLock != value)
          {
            m_showLock = value;
            // Resetting the hitbox stops a hidden lock from being hovered; the next paint sets it
            // again if the lock is drawn.
            m_taskLockHitbox = Rectangle.Empty;
            OnPropertyChanged(nameof(IsShowingLock));
            Invalidate();
          }
        }
      }

      public bool IsLocked
      {
        get { return m_locked; }
        set
        {
          if (m_locked != value)
          {
            m_locked = value;
            OnPropertyChanged(nameof(IsLocked));
            Invalidate();
          }
        }
      }

      public string TaskLockTip
      {
        get { return m_taskLockTip; }
        set
        {
          var tt = value ?? string.Empty;
          if (m_taskLockTip != tt)
          {
            m_taskLockTip = tt;
            OnPropertyChanged(nameof(TaskLockTip));
          }
        }
      }

      public ItemDrawable()
      {
        // Lock visibility and lock state come from the context item, and both setters invalidate,
        // so a change on the item repaints the row.
        this.BindDataContext(c => c.ToolTip, (IDebugItem m) => m.Description);
        this.BindDataContext(c => c.IsShowingLock, (ICallStackContextItem m) => m.IsShowingContextLock);
        this.BindDataContext(c => c.IsLocked, (ICallStackContextItem m) => m.IsLockedContext);
      }

      /// <summary>
      /// Caches sizes, colors and icons for OnPaint. Each icon is replaced only when the theme
      /// supplies one, so a missing key keeps the earlier icon or leaves null, which OnPaint skips
      /// drawing.
      /// </summary>
      protected override void OnThemeChanged()
      {
        base.OnThemeChanged();

        m_iconSize = ThemeRegistry.ActiveTheme.GetIconSize(IconSize.Compact).Width;
        m_textColor = Theme.TextColor;
        m_activeTextColor = Theme.ActiveTextColor;
        m_accentTextColor = Theme.AccentTextColor;
        m_accentActiveTextColor = Theme.AccentActiveTextColor;
        m_taskLockIcons.UpdateTheme();

        if (Theme.TryGetIcon("editor.consoles.context.taskAwaiting", out var icon, IconStyle.Default, IconSize.Compact))
          m_taskAwaitingIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.taskPause", out icon, IconStyle.Default, IconSize.Compact))
          m_taskPauseIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.taskPauseBreakpoint", out icon, IconStyle.Default, IconSize.Compact))
          m_taskPauseBreakpointIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.taskStop", out icon, IconStyle.Default, IconSize.Compact))
          m_taskStopIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.taskError", out icon, IconStyle.Default, IconSize.Compact))
          m_taskErrorIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.taskUnplugged", out icon, IconStyle.Default, IconSize.Compact))
          m_taskUnpluggedIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.taskDone", out icon, IconStyle.Default, IconSize.Compact))
          m_taskDoneIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.framePause", out icon, IconStyle.Default, IconSize.Compact))
          m_framePauseIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.frameStop", out icon, IconStyle.Default, IconSize.Compact))
          m_frameStopIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.frameError", out icon, IconStyle.Default, IconSize.Compact))
          m_frameErrorIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.frameUnplugged", out icon, IconStyle.Default, IconSize.Compact))
          m_frameUnpluggedIcon = icon;
        if (Theme.TryGetIcon("editor.consoles.context.frameStack", out icon, IconStyle.Default, IconSize.Compact))
          m_frameStackIcon = icon;
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        var g = e.Graphics;
        var s = Size;
        // Padding that centres a compact icon vertically; with a row height of 24 and an icon of
        // 16, pad is 4.
        var pad = Convert.ToInt32((s.Height - m_iconSize) / 2.0f);

        var tcX = pad;
        var tcY = pad;
        // Set for the current task while it is still live; its title text is then drawn bold.
        var good = false;

        // Frame rows are indented by one extra pad and show their source position right-aligned.
        if (Item is ICallStackFrameItem frame)
        {
          tcX += pad;
          var inBounds = new Rectangle(tcX, pad, m_iconSize, m_iconSize);
          var frIcon = GetFrameIcon(frame);
          if (frIcon != null)
            g.DrawImage(frIcon, inBounds);

          var pos = frame.Frame.Reference.Position.ToString();
          var font = Theme.FontPrimary;
          var nameSize = g.MeasureString(font, pos);
          // Right-aligned with a margin of two pads; a width of 300, pad 4 and text width 20 give
          // x = 272.
          var framePosX = s.Width - pad * 2 - nameSize.Width;
          var framePosY = (s.Height - nameSize.Height) / 2.0f;
          g.DrawText(font, IsSelected ? m_accentTextColor : m_textColor, framePosX, framePosY, pos);
        }
        else if (Item is ICallStackItem ti)
        {
          var task = GetTaskIcon(ti);
          if (task != null)
            g.DrawImage(task, new Rectangle(tcX, tcY, m_iconSize, m_iconSize));

          // States ordered before Stopped count as live, so this relies on the declaration order
          // of CallStackTaskState.
          good = ti.IsCurrent && ti.State < CallStackTaskState.Stopped;

          // Task block
          if (ti is ICallStackContextItem ci)
          {
            // The lock toggle is drawn only for paused or breakpoint contexts with IsShowingLock
            // set, and it shifts the title right by one pad plus one icon.
            if (CallStackTaskState.Paused == ci.State || CallStackTaskState.Breakpoint == ci.State)
            {
              if (IsShowingLock)
              {
                tcX += pad + m_iconSize;
                m_taskLockHitbox = new Rectangle(tcX, tcY, m_iconSize, m_iconSize);
                // Focus marks a locked context and Hover a pointer over the icon; both flags can
                // apply at once.
                var stl = IsLocked ? IconStyle.Focus : 0;
                stl |= m_taskLockHover ? IconStyle.Hover : stl;
                if (m_taskLockIcons.TryGetIcon(stl, out var icon))
                  g.DrawImage(icon, m_taskLockHitbox);
              }
            }

            // A context bound to a real thread draws its Title right-aligned with a two-pad
            // margin, in bold for the current live task.
            if (ci is ICallStackContextThreadItem cti &&
                cti.Thread != ExecThread.Empty)
            {
              var sourceX = s.Width - pad;
              var ctf = good ? Theme.FontPrimary.WithStyle(FontStyle.Bold) : Theme.FontPrimary;
              var size = (Size)g.MeasureString(ctf, cti.Title);
              sourceX -= pad + size.Width;
              var siftY = (s.Height - size.Height) / 2.0f;
              g.DrawText(ctf, IsSelected ? m_accentTextColor : m_textColor, (float)sourceX, siftY, cti.Title);
            }
          }
        }

        // Task | Frame title
        if (Item?.Title is string txt)
        {
          // The title starts after the icon plus two pads; for a task row with pad 4, icon 16 and
          // no lock, x = 4 + 4 + 16 + 4 = 28.
          tcX += pad + m_iconSize + pad;
          var font = good ? Theme.FontPrimary.WithStyle(FontStyle.Bold) : Theme.FontPrimary;
          var twidth = g.MeasureString(font, txt);
          var siftY = (s.Height - twidth.Height) / 2.0f;
          g.DrawText(font, IsSelected ? m_accentActiveTextColor : m_activeTextColor, (float)tcX, siftY, txt);
        }
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);
        // Hover is recomputed on every move, so the tooltip switches between the lock tip and the
        // item description, and the repaint picks up the lock's hover style.
        m_taskLockHover = m_taskLockHitbox.Contains(e.Location);
        if (m_taskLockHover)
        {
          ToolTip = m_taskLockTip;
        }
        else
        {
          ToolTip = (Item as ICallStackContextItem)?.Description;
        }
        Invalidate();
      }

      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);
        m_taskLockHover = false;
        ToolTip = (Item as ICallStackContextItem)?.Description;
        Invalidate();
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
        base.OnMouseDown(e);
        // A press on the lock icon is marked handled; the release in OnMouseUp then toggles the
        // lock.
        if (m_taskLockHover)
        {
          e.Handled = true;
        }
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
        base.OnMouseUp(e);
        // Only context items can be locked, so a release over the hitbox on any other item does
        // nothing.
        if (m_taskLockHover)
        {
          if (Item is ICallStackContextItem cs)
          {
            cs.IsLockedContext = !cs.IsLockedContext;
          }
        }
      }

      /// <summary>
      /// Maps each task state to its icon; Awaiting and any state not listed fall back to the
      /// awaiting icon.
      /// </summary>
      protected Icon GetTaskIcon(ICallStackItem ti)
      {
        switch (ti.State)
        {
          case CallStackTaskState.Paused: return m_taskPauseIcon;
          case CallStackTaskState.Breakpoint: return m_taskPauseBreakpointIcon;
          case CallStackTaskState.Error: return m_taskErrorIcon;
          case CallStackTaskState.Done: return m_taskDoneIcon;
          case CallStackTaskState.Stopped: return m_taskStopIcon;
          case CallStackTaskState.Unplugged: return m_taskUnpluggedIcon;
          default: return m_taskAwaitingIcon;
        }
      }

      protected Icon GetFrameIcon(ICallStackFrameItem fi)
      {
        // Only the current frame mirrors its task's state. Other frames, frames without a task
        // parent, and states not listed all get the plain stack icon.
        if (fi.IsCurrent && fi.Parent is ICallStackItem ti)
        {
          switch (ti.State)
          {
            case CallStackTaskState.Paused:
            case CallStackTaskState.Breakpoint:
              return m_framePauseIcon;
            case CallStackTaskState.Awaiting:
            case CallStackTaskState.Done:
            case CallStackTaskState.Stopped:
              return m_frameStopIcon;
            case CallStackTaskState.Error:
              return m_frameErrorIcon;
            case CallStackTaskState.Unplugged:
              return m_frameUnpluggedIcon;
          }
        }

        return m_frameStackIcon;
      }
    }

    public class ItemCell : DebugItemCell<ItemDrawable, IDebugItem>
    {
      protected string m_taskLockTip = string.Empty;

      /// <summary>
      /// Tooltip for the lock icon, set by the tray from the model and passed to every drawable the
      /// cell binds.
      /// </summary>
      public string TaskLockTip
      {
        get { return m_taskLockTip; }
        set
        {
          var tt = value ?? string.Empty;
          if (m_taskLockTip != tt)
          {
            m_taskLockTip = tt;
            OnPropertyChanged(nameof(TaskLockTip));
          }
        }
      }

      protected override ItemDrawable CreateDrawable() =>
        new ItemDrawable();

      protected override void BindDrawable(ItemDrawable drawable, CellEventArgs args)
      {
        base.BindDrawable(drawable, args);
        // Binding each drawable to this cell's TaskLockTip lets one tray-level value reach every
        // row.
        drawable.Bind(c => c.TaskLockTip, this, c => c.TaskLockTip);
      }
    }

    protected readonly ItemCell m_dataCell;
    protected IEditorCallStack m_cachedvm;

    public EditorCallStackTray(CodeEditorLaunchOptions options) : base(options)
    {
      // Both inserts use index 0, so the lock toggle ends up left of this separator at the start
      // of the tray.
      m_header.LeftTray.InsertSeparatorToTray(0, true);

      var lockTasksButton = new ToggleButton(true);
      // The command comes from the data context, so the toggle follows whichever editor is bound.
      lockTasksButton.CommandBinding.BindDataContext((IEditor m) => m.Commands.ToggleLockingContextsCommand);
      lockTasksButton.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, lockTasksButton, false);

      m_dataCell = new ItemCell();
      m_column.DataCell = m_dataCell;
      m_treeControl.AllowMultipleSelection = false;
      m_treeControl.BindDataContext(c => c.DataStore, (IEditor m) => m.CallStack.Tree);

      // Only a setter is given, so the model's TaskLockTip is copied into the cell and nothing is
      // read back.
      this.BindDataContext(
        Binding.Delegate<EditorCallStackTray, string>(null, (ec, t) => m_dataCell.TaskLockTip = t),
        Binding.Property((IEditor m) => m.CallStack.TaskLockTip)
      );
      TitleBinding.BindDataContext((IEditor m) => m.CallStack.Title);
      // The context label follows the debug frame of the current code document.
      ContextIdentityBinding.BindDataContext((IEditor m) => m.Codes.Current.DebugFrame.ContextId);
    }

    protected IEditor GetModel()
    {
      return DataContext as IEditor;
    }

    /// <summary>
    /// The call stack is told to UnSelect first, and then each item selected in the tree is marked
    /// IsSelected, so the model follows the tree's selection.
    /// </summary>
    protected override void OnSelectedChanged(EventArgs e)
    {
      if (GetModel() is { } vm)
      {
        vm.CallStack.UnSelect();
        foreach (var item in m_treeControl.SelectedItems)
        {
          if (item is IDebugItem ti)
          {
            ti.IsSelected = true;
          }
        }
      }
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);
      if (DataContext is IEditor vm)
      {
        // The same call stack is already cached, so returning here keeps the collection handler
        // from being attached twice.
        if (m_cachedvm == vm.CallStack)
          return;

        CacheVM(vm.CallStack);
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

    /// <summary>
    /// Detaches from any earlier call stack before attaching, so only one tree's changes reach
    /// OnModelDataExpanded.
    /// </summary>
    private void CacheVM(IEditorCallStack vm)
    {
      DropVM();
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

    /// <summary>
    /// Any change to the call-stack tree collection reloads every row instead of updating only the
    /// changed ones, and the control is disabled while the reload runs.
    /// </summary>
    private void OnModelDataExpanded(object? sender, NotifyCollectionChangedEventArgs e)
    {
      m_treeControl.Enabled = false;
      m_treeControl.ReloadData();
      m_treeControl.Enabled = true;
    }
  }
}
