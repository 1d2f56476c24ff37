/*
 * Adds rename and remove buttons and click-to-expand to library rows in a tree. The cell holds
 * both commands and binds them onto every drawable it creates. The drawable tracks hover over the
 * button hitboxes and shows the hovered command's description as a tool tip. It skips the
 * primary-click expand when a button is hovered and runs the hovered command on mouse up. It also
 * picks a theme icon from the item's state.
 */
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using System;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Represents a drawable for a <see cref="ISiteItem"/> in a <see cref="TreeGridView"/>.
  /// </summary>
  /// <typeparam name="TItem"></typeparam>
  public abstract class SiteItemDrawable<TItem> : LibraryItemDrawable<TItem>
    where TItem : class, ISiteItem
  {
    protected IOneCommand<Window, ILibraryItem> m_renameOneCmd;
    protected IOneCommand<Window, ILibraryItem> m_removeOneCmd;

    protected bool m_renameButtonHover;
    protected bool m_removeButtonHover;

    protected bool m_itemHover;

    public IOneCommand<Window, ILibraryItem> EditOneCommand
    {
      get => m_renameOneCmd;
      set
      {
        if (ReferenceEquals(m_renameOneCmd, value))
          return;

        m_renameOneCmd = value;
        OnPropertyChanged();
      }
    }

    public IOneCommand<Window, ILibraryItem> RemoveOneCommand
    {
      get => m_removeOneCmd;
      set
      {
        if (ReferenceEquals(m_removeOneCmd, value))
          return;

        m_removeOneCmd = value;
        OnPropertyChanged();
      }
    }


    /// <summary>
    /// Both hitboxes start empty, so neither button counts as hovered until a subclass assigns
    /// them.
    /// </summary>
    protected RectangleF m_renameButtonHitbox = RectangleF.Empty;
    protected RectangleF m_removeButtonHitbox = RectangleF.Empty;

    public SiteItemDrawable(TreeGridView tree) : base(tree)
    { }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      // A zero or negative size means there is nothing to hit-test yet, so hover state is left
      // unchanged.
      if (Size.Width <= 0 || Size.Height <= 0)
        return;

      // With no data context the row has nothing to act on, so every hover flag is cleared.
      if (DataContext is null)
      {
        m_renameButtonHover = false;
        m_removeButtonHover = false;
        m_itemHover = false;
        return;
      }

      // This accommodates for cases where the selection would move over the button but no mouse-hover event was applied.
      var pos = Mouse.Position;
      // Mouse.Position is in screen coordinates; PointFromScreen maps it into this control's space
      // so it can be compared with the hitboxes.
      var point = (Point)PointFromScreen(pos);

      m_renameButtonHover = m_renameButtonHitbox.Contains(point);
      m_removeButtonHover = m_removeButtonHitbox.Contains(point);

      m_itemHover = this.Bounds.Contains(point);
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
      // Surface up MouseMove to inherited overrides
      base.OnMouseMove(e);
      m_itemHover = true; // Fixes bug where clicking, holding and moving over the rename/remove buttons would dehover the item.

      var point = e.Location;
      m_renameButtonHover = m_renameButtonHitbox.Contains(point);
      m_removeButtonHover = m_removeButtonHitbox.Contains(point);

      // Rename wins if both hitboxes contain the point; with neither hovered the tip is cleared to
      // null.
      ToolTip = m_renameButtonHover ? m_renameOneCmd?.Description
        : m_removeButtonHover ? m_removeOneCmd?.Description
        : null;
      Invalidate();
    }
    protected override void OnMouseLeave(MouseEventArgs e)
    {
      // Surface up MouseLeave to inherited overrides
      base.OnMouseLeave(e);

      m_renameButtonHover = false;
      m_removeButtonHover = false;
      m_itemHover = false;

      this.ToolTip = null;
      Invalidate();
    }
    protected override void OnMouseDown(MouseEventArgs e)
    {
      // Surface up MouseDown to inherited overrides
      base.OnMouseDown(e);

      // A press on either button is marked handled and skips the expand toggle, so clicking rename
      // or remove does not also fold the row.
      if (m_renameButtonHover || m_removeButtonHover)
        e.Handled = true;
      else
      {
        // Left mouse. This might get responsibility to be a "toggle expand" command
        if (e.Buttons is MouseButtons.Primary && this.Item is ISiteItem sitem)
        {
          // The toggle and reload are queued on the UI thread to run after this event;
          // MonkeyPatchReload returns at once when the item is not an ITreeGridItem.
          Application.Instance.AsyncInvoke(() =>
          {
            sitem.TryToggleExpand();
            MonkeyPatchReload(sitem as ITreeGridItem);
          });
        }
      }
    }
    /// <summary>
    /// This is async void, so command failures are caught and logged here because no caller can
    /// observe them.
    /// </summary>
    protected override async void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      try
      {
        if (this.Item is ILibraryItem item)
        {
          var args = new CommandArgs<Window, ILibraryItem>
          (
            m_tree.FindParent<Window>(),
            item
          );

          // Remove is checked before rename; CanExecute must be exactly true, so a null command is
          // skipped.
          if (m_removeButtonHover && m_removeOneCmd?.CanExecute is true)
            await m_removeOneCmd.Execute(args, CancellationToken.None);

          else if (m_renameButtonHover && m_renameOneCmd?.CanExecute is true)
            await m_renameOneCmd.Execute(args, CancellationToken.None);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error executing site item command | {ex}");
      }
    }
    /// <summary>
    /// An item with a message gets the errored-folder icon. A library path gets the git-repo icon
    /// when IsGitRepository is true, otherwise the plain folder. Code gets its theme icon. The
    /// method returns false when the theme has no match.
    /// </summary>
    protected bool TryGetIcon(ISiteItem item, out Icon icon)
    {
      icon = null;

      // Has error
      if (item.HasMessage)
      {
        // If the theme lacks the errored icon, no other branch is tried and the method returns
        // false.
        if (Theme.TryGetIcon(Icons.FolderErrored, out var ibmp))
        {
          icon = ibmp;
          return true;
        }
      }

      // Library path
      else if (item.TryGet(out ILibraryPath _))
      {
        // Size cannot be given since its predefined in the theme.
        if (item is { IsGitRepository: true } && Theme.TryGetIcon(Icons.FolderGitRepo, out var igitBmp))
        {
          icon = igitBmp;
          return true;
        }

        // Standard fallback
        return Theme.TryGetIcon(Icons.Folder, out icon);
      }

      // Code
      else if (item.TryGet(out ICode code))
      {
        if (Theme.TryGetIcon(code, out var iBmp))
        {
          icon = iBmp;
          return true;
        }
      }

      return false;
    }
  }

  /// <summary>
  /// Represents a selectable tree item cell.
  /// </summary>
  /// <typeparam name="TDrawable"></typeparam>
  /// <typeparam name="TItem"></typeparam>
  public abstract class SiteItemCell<TDrawable, TItem> : LibraryItemCell<TDrawable, TItem>
    where TDrawable : SiteItemDrawable<TItem>
    where TItem : class, ISiteItem
  {
    protected IOneCommand<Window, ILibraryItem> m_renameOneCmd;
    protected IOneCommand<Window, ILibraryItem> m_removeOneCmd;


    public IOneCommand<Window, ILibraryItem> RenameOneCommand
    {
      get => m_renameOneCmd;
      set
      {
        if (ReferenceEquals(m_renameOneCmd, value))
          return;

        m_renameOneCmd = value;
        OnPropertyChanged();
      }
    }

    public IOneCommand<Window, ILibraryItem> RemoveOneCommand
    {
      get => m_removeOneCmd;
      set
      {
        if (ReferenceEquals(m_removeOneCmd, value))
          return;

        m_removeOneCmd = value;
        OnPropertyChanged();
      }
    }


    public SiteItemCell(TreeGridView tree) : base(tree)
    {
    }

    /// <summary>
    /// Binding each drawable's commands to this cell's properties means one assignment on the cell
    /// reaches every row created from it.
    /// </summary>
    protected override void BindDrawable(TDrawable drawable, CellEventArgs args)
    {
      base.BindDrawable(drawable, args);

      // Rename Command
      drawable.Bind(
        d => d.EditOneCommand,
        this,
        c => c.RenameOneCommand
      );

      // Remove Command
      drawable.Bind(
        d => d.RemoveOneCommand,
        this,
        c => c.RemoveOneCommand
      );
    }
  }
}
