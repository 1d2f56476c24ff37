/*
 * Owner-drawn single-column grid of key bindings; each row shows a command's title and description
 * with inline assign and reset buttons. The grid stores its AssignOneCommand, ResetOneCommand and
 * KeysAspect values in one shared ItemCell, which binds them onto each drawable it creates, so a
 * value set on the grid reaches every row. Each ItemDrawable records button hitboxes while
 * painting. It uses them on mouse move for hover state and tooltips, and on mouse up to run assign
 * with a screen position or reset with the row's binding. Theme changes are forwarded to the cell
 * too.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System.Threading;

namespace RhinoCodeEditor.Components
{
  public class KeysGridView<TModel> : BaseGridView
    where TModel : IKeyBindingsAspect
  {
    #region Constructors

    public KeysGridView
      (
      ) : base()
    {
      ShowHeader = false;
      GridLines = GridLines.None;
      // Double height fits the title line above the description line.
      RowHeight = Ruler.ItemHeight * 2;

      AllowEmptySelection = true;
      AllowMultipleSelection = false;
      AllowColumnReordering = false;

      // The three properties below keep their state in this cell, so it must exist before any of
      // them is used.
      m_dataCell = new ItemCell(this);
      Columns.Add(m_dataCell.CreateColumn());
    }

    #endregion

    #region Members

    /// <summary>
    /// Built with only a getter, so unlike KeysAspectBinding it cannot set the command or register
    /// for its change events.
    /// </summary>
    public BindableBinding<KeysGridView<TModel>, IOneCommand
      <ParentAt, KeyBinding>> AssignOneCommandBinding
    {
      get
      {
        return new BindableBinding<KeysGridView<TModel>, IOneCommand
          <ParentAt, KeyBinding>>(this, c => c.AssignOneCommand);
      }
    }

    /// <summary>
    /// Raises the grid's own change event only when the cell's stored value actually changes.
    /// </summary>
    public IOneCommand<ParentAt, KeyBinding> AssignOneCommand
    {
      get => m_dataCell.AssignOneCommand;
      set
      {
        if (m_dataCell.AssignOneCommand == value)
          return;

        m_dataCell.AssignOneCommand = value;
        OnPropertyChanged();
      }
    }
    public BindableBinding<KeysGridView<TModel>, IOneCommand
      <KeyBinding>> ResetOneCommandBinding
    {
      get
      {
        return new BindableBinding<KeysGridView<TModel>, IOneCommand
          <KeyBinding>>(this, c => c.ResetOneCommand);
      }
    }

    public IOneCommand<KeyBinding> ResetOneCommand
    {
      get => m_dataCell.ResetOneCommand;
      set
      {
        if (m_dataCell.ResetOneCommand == value)
          return;

        m_dataCell.ResetOneCommand = value;
        OnPropertyChanged();
      }
    }

    public BindableBinding<KeysGridView<TModel>, KeysVM> KeysAspectBinding
    {
      get
      {
        return new BindableBinding<KeysGridView<TModel>, KeysVM>(
          this,
          c => c.KeysAspect,
          (c, v) => c.KeysAspect = v,
          (c, h) => Binding.AddPropertyEvent(c, nameof(KeysAspect), h),
          (c, h) => Binding.RemovePropertyEvent(c, h));
      }
    }

    public KeysVM KeysAspect
    {
      get => m_dataCell.KeysAspect;
      set
      {
        if (m_dataCell.KeysAspect == value)
          return;

        m_dataCell.KeysAspect = value;
        OnPropertyChanged();
      }
    }

    protected readonly ItemCell m_dataCell;

    #endregion

    #region Base Override

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // Keeps the shared cell's theme in step with the grid's after the base handling.
      m_dataCell.Theme = Theme;
    }

    #endregion
    #region Classes

    /// <summary>
    /// Holds the grid-wide commands and keys model, and passes the grid to each drawable so a
    /// drawable can find its owning window.
    /// </summary>
    protected class ItemCell : ItemCell<ItemDrawable, KeyBinding>
    {
      #region Constructor

      public ItemCell(GridView grid)
      {
        m_grid = grid;
      }

      #endregion

      #region Members

      public KeysVM KeysAspect
      {
        get => m_keysVM;
        set
        {
          if (m_keysVM == value)
            return;

          m_keysVM = value;
          OnPropertyChanged();
        }
      }
      public IOneCommand<ParentAt, KeyBinding> AssignOneCommand
      {
        get => m_assignOneCmd;
        set
        {
          if (m_assignOneCmd == value)
            return;

          m_assignOneCmd = value;
          OnPropertyChanged();
        }
      }
      public IOneCommand<KeyBinding> ResetOneCommand
      {
        get => m_resetOneCmd;
        set
        {
          if (m_resetOneCmd == value)
            return;

          m_resetOneCmd = value;
          OnPropertyChanged();
        }
      }

      protected readonly GridView m_grid;
      protected KeysVM m_keysVM = null;
      protected IOneCommand<ParentAt, KeyBinding> m_assignOneCmd = null;
      protected IOneCommand<KeyBinding> m_resetOneCmd = null;

      #endregion

      #region Base Override

      protected override ItemDrawable CreateDrawable()
      {
        return new ItemDrawable(m_grid);
      }

      /// <summary>
      /// After base binding, each drawable's three properties are bound to this cell's matching
      /// ones, so a change on the cell reaches every row.
      /// </summary>
      protected override void BindDrawable(ItemDrawable drawable, CellEventArgs args)
      {
        base.BindDrawable(drawable, args);

        drawable.Bind(
          d => d.AssignOneCommand, this, c => c.AssignOneCommand);
        drawable.Bind(
          d => d.ResetOneCommand, this, c => c.ResetOneCommand);
        drawable.Bind(
          d => d.KeysAspect, this, c => c.KeysAspect);
      }
      #endregion
    }
    /// <summary>
    /// Per-row painter and mouse handler; button hitboxes and hover flags are shared between
    /// OnPaint and the mouse overrides.
    /// </summary>
    protected class ItemDrawable : ItemDrawable<KeyBinding>
    {
      #region Constructors

      public ItemDrawable
        (
        GridView grid
        ) : base()
      {
        m_grid = grid;
      }

      #endregion

      #region Members

      public BindableBinding<ItemDrawable, KeysVM> KeysAspectBinding
      {
        get
        {
          return new BindableBinding<ItemDrawable, KeysVM>(
            this,
            c => c.KeysAspect,
            (c, v) => c.KeysAspect = v,
            (c, h) => Binding.AddPropertyEvent(c, nameof(KeysAspect), h),
            (c, h) => Binding.RemovePropertyEvent(c, h));
        }
      }

      public KeysVM KeysAspect
      {
        get => m_keysVM;
        set
        {
          if (m_keysVM == value)
            return;

          m_keysVM = value;
          OnPropertyChanged();
          // Repaint because the assign label is looked up through this model.
          Invalidate();
        }
      }

      public IOneCommand<ParentAt, KeyBinding> AssignOneCommand
      {
        get => m_assignOneCmd;
        set
        {
          if (m_assignOneCmd == value)
            return;

          m_assignOneCmd = value;
          OnPropertyChanged();
          // Repaint because the assign label falls back to this command's title.
          Invalidate();
        }
      }

      public IOneCommand<KeyBinding> ResetOneCommand
      {
        get => m_resetOneCmd;
        set
        {
          if (m_resetOneCmd == value)
            return;

          m_resetOneCmd = value;
          OnPropertyChanged();
        }
      }

      /// <summary>
      /// Left, top, right, bottom: 8 pixels horizontal and 4 vertical around each button label.
      /// </summary>
      protected Padding m_buttonPadding = new Padding(4, 2, 4, 2);
      protected int m_rghtPadding = Ruler.Padding * 4;

      /// <summary>
      /// Hitboxes are in drawable coordinates and are set only during paint; while empty they
      /// contain no point, so no hover is detected.
      /// </summary>
      protected Rectangle m_assignHitbox = Rectangle.Empty;
      protected Rectangle m_resetHitbox = Rectangle.Empty;
      /// <summary>
      /// Point.Empty marks the pointer as outside the row; OnMouseLeave resets it.
      /// </summary>
      protected Point m_mouse = Point.Empty;

      protected readonly GridView m_grid;
      protected KeysVM m_keysVM = null;
      protected IOneCommand<ParentAt, KeyBinding> m_assignOneCmd = null;
      protected IOneCommand<KeyBinding> m_resetOneCmd = null;
      protected bool m_assignHover = false;
      protected bool m_resetHover = false;

      #endregion

      #region Base Override

      protected override void OnPaint(PaintEventArgs e)
      {
        if (Theme == null || Item == null)
          return;

        var graphics = e.Graphics;
        var b = GetBounds();

        var titleFont = Theme.FontPrimary;
        var descFont = Theme.FontSmall;

        var titleSz = (Size)graphics.MeasureString(titleFont, Item.Command.LongTitle);
        var descSz = (Size)graphics.MeasureString(descFont, Item.Command.Description);

        int xt = Ruler.Padding;
        // Centres title, spacing and description vertically; e.g. height 40, title 16, description
        // 12 and spacing 4 give yt = 4.
        int yt = Convert.ToInt32((b.Height - titleSz.Height - descSz.Height - Ruler.Spacing) / 2.0f);

        using (var titleBrush = new SolidBrush(IsSelected ? Theme.TextAccentActiveColor : Theme.TextActiveColor))
        using (var descBrush = new SolidBrush(IsSelected ? Theme.TextAccentColor : Theme.TextColor))
        {
          graphics.DrawText(titleFont, titleBrush, xt, yt,
            Item.Command.LongTitle);

          int xd = xt, yd = yt + titleSz.Height + Ruler.Spacing;

          graphics.DrawText(descFont, descBrush, xd, yd,
            Item.Command.Description);

          bool mouse_inside = m_mouse != Point.Empty;
          // A real short-key shortcut keeps the assign button visible, so the current keys show
          // without hovering.
          bool draw_assign = Item.Keys is ShortKeys && !Item.Keys.IsNone;
          // Read-only keys draw their buttons as plain text, and OnMouseUp ignores clicks on them.
          bool enabled = !Item.Keys.IsReadOnly;

          // x starts at the right margin, and each button moves it left by its own width.
          int x = b.Width - m_rghtPadding - m_buttonPadding.Right;
          int y = yt - m_buttonPadding.Top;

          if (mouse_inside || draw_assign)
          {
            // The label is the name of the current keys, or the assign command's title when no
            // name is found.
            var keys = (Item.Keys as ShortKeys)?.Keys ?? Keys.None;
            var keysName = m_keysVM?.GetName(keys) ?? string.Empty;
            var label = !string.IsNullOrWhiteSpace(keysName) ?
              keysName : m_assignOneCmd?.Title ?? string.Empty;

            var szlabel = (Size)graphics.MeasureString(titleFont, label);

            // With left padding 4, x = W - rightPad - 4 - (w + 4) and width w + 8, so the button's
            // right edge lands at W - rightPad.
            x -= szlabel.Width + m_buttonPadding.Left;

            int wb = szlabel.Width + m_buttonPadding.Horizontal;
            int hb = szlabel.Height + m_buttonPadding.Vertical;

            m_assignHitbox = new Rectangle(x, y, wb, hb);
            DrawButton(graphics, titleFont, x, y, label, enabled, m_assignHitbox);
          }

          if (mouse_inside)
          {
            // Reset appears only on hover, and only if the command accepts this binding.
            var draw_reset = m_resetOneCmd?.CanExecuteWith(Item) ?? false;

            if (draw_reset)
            {
              var label = m_resetOneCmd?.Title ?? string.Empty;

              var szlabel = (Size)graphics.MeasureString(titleFont, label);

              // After this shift, the reset button's right edge sits Ruler.Spacing left of the
              // assign button's left edge.
              x -= Ruler.Spacing + m_buttonPadding.Horizontal + szlabel.Width;

              int wb = szlabel.Width + m_buttonPadding.Horizontal;
              int hb = szlabel.Height + m_buttonPadding.Vertical;

              m_resetHitbox = new Rectangle(x, y, wb, hb);
              DrawButton(graphics, titleFont, x, y, label, enabled, m_resetHitbox);
            }
          }
        }
      }
      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);
        // Hover is tested against hitboxes from the last paint, then Invalidate repaints with the
        // new state.
        m_mouse = (Point)e.Location;

        m_assignHover = m_assignHitbox.Contains(m_mouse);
        m_resetHover = m_resetHitbox.Contains(m_mouse);

        // Assign's description wins over reset's; the tooltip is cleared when neither button is
        // hovered.
        ToolTip =
          m_assignHover ? m_assignOneCmd?.Description :
          m_resetHover ? m_resetOneCmd?.Description : null;

        Invalidate();
      }
      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);

        m_mouse = Point.Empty;
        m_assignHover = false;
        m_resetHover = false;
        Invalidate();
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
        base.OnMouseDown(e);

        // Marking the event handled stops default mouse-down handling for presses on a button.
        if (m_assignHover || m_resetHover)
          e.Handled = true;
      }
      protected override void OnMouseUp(MouseEventArgs e)
      {
        base.OnMouseUp(e);

        var d = Item;

        // Empty and read-only rows ignore clicks, matching their plain-text drawing.
        if (d == null || d.Keys.IsReadOnly)
          return;

        if (m_assignHover && m_assignOneCmd != null)
        {
          // The click is converted to screen coordinates and paired with the owning window in a
          // ParentAt for the assign command.
          var screen_loc = (Point)PointToScreen(e.Location);
          var pAt = new ParentAt(m_grid.FindParent<Window>(), screen_loc);
          var args = new CommandArgs<ParentAt, KeyBinding>(pAt, d);

          // Runs the assign command directly with no cancellation token.
          m_assignOneCmd.Execute(args, CancellationToken.None);
        }
        else if
          (m_resetHover && m_resetOneCmd != null)
        {
          var args = new CommandArgs<KeyBinding>(d);
          m_resetOneCmd.Execute(args, CancellationToken.None);
        }
      }
      #endregion

      #region Helpers

      /// <summary>
      /// Enabled buttons are drawn as a rounded outline, or a filled shape when the pointer is over
      /// the hitbox; disabled buttons are drawn as text only. Colours switch to the accent set when
      /// the row is selected.
      /// </summary>
      protected void DrawButton
        (
        Graphics g,
        Font font,
        int x,
        int y,
        string label,
        bool enabled,
        Rectangle hitbox
        )
      {
        int xt = x + m_buttonPadding.Left;
        int yt = y + m_buttonPadding.Top;

        var bcolor = IsSelected ? Theme.TextAccentActiveColor
          : enabled ? Theme.TextActiveColor : Theme.TextColor;

        using (var brush = new SolidBrush(bcolor))
        {
          if (enabled)
          {
            using (var path = hitbox.CreateRoundedRectanglePath(3))
            {
              if (hitbox.Contains(m_mouse))
              {
                var fColor = IsSelected ?
                  Theme.TextAccentActiveColorFill : Theme.TextActiveColorFill;

                using (var fill = new SolidBrush(fColor))
                {
                  // Hover inverts the colours: the text colour fills the shape and the label is
                  // drawn in the fill colour.
                  g.FillPath(brush, path);
                  g.DrawText(font, fill, xt, yt, label);
                }
              }
              else
              {
                using (var pen = new Pen(brush, 1f))
                {
                  g.DrawPath(pen, path);
                  g.DrawText(font, brush, xt, yt, label);
                }
              }
            }
          }
          else
          {
            g.DrawText(font, brush, xt, yt, label);
          }
        }
      }
      #endregion
    }
    #endregion
  }
}
