/*
 * Provides a bar item that selects one value of type T from a list of options, each with its own
 * Nomen. Adding an option selects the first one, raises the minimum width to fit the name, and
 * invalidates the bar. A primary release inside the item, or key activation, opens a context menu
 * of check items. Picking a different entry in that menu changes the selection and raises
 * ValueChanged, while SetValue changes it silently. Drawing fills the outline, draws the selected
 * name left-aligned, and draws a chevron in a square at the right end.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Tooltip;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.Toolbar
{
  public sealed class DropDown<T> : BarItem
  {
    private const int TextPadding = 4;
    /// <summary>
    /// Options are kept in insertion order and duplicate values are allowed; a lookup by value
    /// finds the first match.
    /// </summary>
    private readonly List<(T, Nomen)> _options = new();
    /// <summary>
    /// Index of the selected option; it is -1 only until the first option is added.
    /// </summary>
    private int _selected = -1;

    public DropDown(Nomen nomen, Action<T>? callback = null)
    : base(null, nomen)
    {
      // The maximum is raised to int.MaxValue rather than the base default.
      SetSizeLimits(StandardMinimum, int.MaxValue);

      if (callback is not null)
      {
        // The callback runs as a ValueChanged handler, so it fires on menu picks but not on
        // SetValue.
        ValueChanged += (_, value) => callback(value);
      }
    }

    public void AddOption(T value, Nomen nomen)
    {
      if (nomen is null)
      {
        throw new ArgumentNullException(nameof(nomen));
      }
      _options.Add((value, nomen));
      // Only the first option added becomes selected; later additions keep the current selection.
      if (_selected < 0)
      {
        _selected = 0;
      }
      FitName(nomen.Name);
      Bar?.Invalidate();
    }

    private void FitName(string name)
    {
      // Without an initialised Eto platform, or with a blank name, the width limits are left
      // unchanged.
      if (global::Eto.Platform.Instance is null || string.IsNullOrWhiteSpace(name))
      {
        return;
      }

      var textWidth = (int)System.Math.Ceiling(OsFonts.Label().MeasureString(name).Width);
      // For example, a 60 px name needs 4 + 60 + 4 + 24 = 92. The limit only grows, so the widest
      // name added so far decides it.
      var minimum = TextPadding + textWidth + TextPadding + StandardMinimum;
      if (minimum > MinimumWidth)
      {
        SetSizeLimits(minimum, MaximumWidth);
      }
    }

    public event EventHandler<T>? ValueChanged;

    public T? Value
    {
      get
      {
        if (_selected >= 0)
        {
          return _options[_selected].Item1;
        }
        // Before any option is added, this returns default(T).
        return default;
      }
    }

    public bool SetValue(T value)
    {
      // An unknown value returns false and keeps the selection; a known one never raises
      // ValueChanged.
      var index = IndexOf(value);
      if (index < 0)
      {
        return false;
      }

      if (index != _selected)
      {
        _selected = index;
        Bar?.Invalidate();
      }
      return true;
    }

    private int IndexOf(T value)
    {
      var comparer = EqualityComparer<T>.Default;
      for (var i = 0; i < _options.Count; i++)
      {
        if (comparer.Equals(_options[i].Item1, value)) return i;
      }
      return -1;
    }

    private Nomen? SelectedNomen => _selected >= 0 ? _options[_selected].Item2 : null;

    public void ShowMenu()
    {
      if (_options.Count == 0 || !IsEnabled()) return;

      var menu = new ContextMenu();

      for (var i = 0; i < _options.Count; i++)
      {
        var option = _options[i].Item2;

        if (i > 0)
        {
          var other = _options[i - 1].Item2;
          // A separator goes between neighbours whose chapter or section differs under ordinal
          // comparison, so only options added next to each other end up grouped.
          if (!string.Equals(other.Chapter, option.Chapter, StringComparison.Ordinal)
           || !string.Equals(other.Section, option.Section, StringComparison.Ordinal))
          {
            menu.Items.AddSeparator();
          }
        }

        var index = i; // Capture value not variable.
        var item = Cmd.CreateCheck(option.Name, option.Info, i == _selected, (_, __) => Pick(index));
        menu.AddItem(item);
      }

      // Hover and focus are cleared before the menu opens.
      SetHoverFocus(false, false);

      var host = Bar?.Host;
      if (host is null)
      {
        menu.Show();
      }
      else
      {
        // The menu is anchored at the item's lower-left corner in host coordinates; with no host
        // it opens wherever Show places it.
        menu.Show(host, new PointF(Bounds.Left, Bounds.Bottom));
      }
    }

    private void Pick(int index)
    {
      // Re-picking the current option does nothing and raises no event.
      if (index == _selected) return;
      _selected = index;
      Bar?.Invalidate();

      ValueChanged?.Invoke(this, _options[index].Item1);
    }

    public override Response MouseDown(MouseEventArgs e)
    {
      // A disabled item consumes the press as Handled without focusing or capturing.
      if (!IsEnabled()) return Response.Handled;
      SetHoverFocus(true, true);

      return Response.Capture;
    }

    public override Response MouseMove(MouseEventArgs e)
    {
      if (!IsEnabled()) return Response.Ignored;
      // Hover follows whether the pointer is inside the bounds, while focus keeps whatever the
      // press set.
      SetHoverFocus(Bounds.Contains(e.Location), Focus);

      return Response.Handled;
    }

    public override Response MouseUp(MouseEventArgs e)
    {
      if (IsEnabled() && e.Buttons == MouseButtons.Primary)
      {
        var inBounds = Bounds.Contains(e.Location);
        SetHoverFocus(inBounds, false);
        // Releasing outside the bounds cancels, so dragging off the item never opens the menu.
        if (inBounds)
        {
          ShowMenu();
        }
        return Response.Release;
      }
      // Releases of other buttons, or on a disabled item, end the press without opening the menu.
      SetHoverFocus(IsEnabled() && Bounds.Contains(e.Location), false);
      return Response.Release;
    }

    public override Response MouseLeave(MouseEventArgs e)
    {
      SetHoverFocus(false, Focus);
      return Response.Handled;
    }

    internal override bool KeyActivate()
    {
      // Returns false when the item is disabled or has no options, since no menu can open.
      if (!IsEnabled() || _options.Count == 0) return false;
      ShowMenu();
      return true;
    }

    public override bool ShowTooltipAt(PointF location)
    {
      var option = SelectedNomen;
      // The tooltip title joins the drop-down's name and the selected option's name, e.g. "Mode:
      // Fast". The body is the option's info, followed after a blank line by the drop-down's info
      // when that is not blank.
      if (option is null)
      {
        Frame.Show(Icon, Nomen.Name, Nomen.Info, false, false);
      }
      else if (string.IsNullOrWhiteSpace(Nomen.Info))
      {
        Frame.Show(Icon, Nomen.Name + ": " + option.Name, option.Info, false, false);
      }
      else
      {
        Frame.Show(Icon, Nomen.Name + ": " + option.Name, option.Info + "\n\n" + Nomen.Info, false, false);
      }
      return true;
    }

    public override bool AdjacentOnLeftSide => true;

    public override bool AdjacentOnRightSide => true;

    private Rectangle ChevronBounds
    {
      get
      {
        // The chevron is a square whose side is the smaller of height and width; 120x24 bounds
        // give a 24x24 square at the right end.
        var cornerSquare = Math.Min(Bounds.Height, Bounds.Width);
        return new Rectangle(Bounds.Right - cornerSquare, Bounds.Top, cornerSquare, Bounds.Height);
      }
    }

    protected override void DrawNormal(Context context)
    {
      // OffColour replaces the background in the normal, hover and focus states, but not in the
      // disabled state.
      var back = OffColour ?? context.BackColour;
      DrawInternal(context, back, SystemColors.ControlText.MoveTo(back, 0.3F), false);
    }

    protected override void DrawHover(Context context)
    {
      var back = OffColour ?? context.BackColour;
      DrawInternal(context, back, SystemColors.ControlText.MoveTo(back, 0.3F), true);
    }

    protected override void DrawFocus(Context context)
    {
      var back = OffColour ?? context.BackColour;
      // The focus state blends the background halfway toward the hover fill.
      DrawInternal(context, back.MoveTo(context.Graphics.HoverFill(), 0.5F), SystemColors.ControlText.MoveTo(back, 0.3F), true);
    }

    protected override void DrawDisabled(Context context)
    {
      var back = context.BackColour;
      DrawInternal(context, back, SystemColors.ControlText.MoveTo(back, 0.8F), false);
    }

    private void DrawInternal(Context context, Color back, Color fore, bool highlightChevron)
    {
      var graphics = context.Graphics;

      // Background
      using (var outline = CreateOutline())
      {
        graphics.FillPath(back, outline);
        graphics.DrawPath(fore, outline);
      }

      var chevron = ChevronBounds;

      var text = SelectedNomen?.Name ?? string.Empty;
      if (!string.IsNullOrWhiteSpace(text))
      {
        // The text runs from 4 px inside the left edge to 4 px before the chevron; with
        // Bounds.Left 0 and the chevron at 96, that is 4 to 92.
        var textBounds = Rectangle.FromSides(Bounds.Left + TextPadding, Bounds.Top, chevron.Left - 4, Bounds.Bottom);
        if (textBounds.Width > 2)
        {
          graphics.DrawTextInFrame(OsFonts.Label(), fore, text, textBounds, TextAlignment.Left);
        }
      }

      // Chevron indicator can be highlighted at the right, or hovered over.
      var chevronBackup = SystemColors.ControlText.MoveTo(back, 0.2F);
      if (highlightChevron)
      {
        // The highlight is the chevron square inset by 3 px on each side, and its edge colour is
        // reused for the chevron lines.
        var chevronRectangle = RectangleF.FromSides(chevron.Left + 3, chevron.Top + 3, chevron.Right - 3, chevron.Bottom - 3);
        graphics.FillRectangle(graphics.HoverFill(), chevronRectangle);
        graphics.DrawRectangle(graphics.FocusEdge(), chevronRectangle);
        chevronBackup = graphics.FocusEdge();
      }

      var chevronFore = chevronBackup;
      // The chevron is a V through three points 3.5 px left and right of centre and 1.5 px above
      // it, with its tip 2 px below centre.
      var midX = chevron.Left + chevron.Width * 0.5F;
      var midY = chevron.Top + chevron.Height * 0.5F;
      using (var pen = new Pen(chevronFore, 1.5F))
      {
        graphics.DrawLines(pen, new[]
          {
            new PointF(midX - 3.5F, midY - 1.5F),
            new PointF(midX,        midY + 2.0F),
            new PointF(midX + 3.5F, midY - 1.5F),
          });
      }
    }
  }
}
