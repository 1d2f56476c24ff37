/*
 * Draws a value-list parameter's hosted control and handles its input in one of two layouts,
 * chosen by the owner's mode. ShowOne shows the first selected item's name between back and
 * forward arrows that step the selection. ShowAll and PickAll stack one row per item and mark
 * selected rows with a check. The owner's StateChanged event resizes the control and clears the
 * hover index. HostingBoundsChanged lays out the arrow and name boxes, and each draw stores row
 * rectangles in _multiBoxes, so hit testing always uses the boxes from the most recent draw.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using System;

namespace Grasshopper2.Parameters.Special
{
  internal sealed class ValueListAttributes : UserInputAttributes<ValueListObject>
  {
    public ValueListAttributes(ValueListObject owner)
      : base(owner, 1)
    {
      // Subscribing keeps height and hover in step with later mode or item changes, and the
      // immediate call sets the starting height before the first draw.
      owner.StateChanged += UpdateDisplay;
      UpdateDisplay(owner, new EventArgs());
    }

    private void UpdateDisplay(object sender, EventArgs e)
    {
      var vert = 1;
      // Only the list layouts grow with the item count: 5 items in ShowAll give 5 units, while an
      // empty list keeps 1 unit so the "No items…" text still has room.
      if (Owner.Mode is ValueListMode.ShowAll or ValueListMode.PickAll)
        vert = Math.Max(Owner.ItemCount, 1);

      VerticalUnits = vert;
      // Writes the field rather than OverIndex, so it clears a row index that may no longer exist
      // without asking for a redraw.
      _over = -1;
    }

    public override bool AllowVerticalResize => false;

    public override int MaximumHeightUnits => 1000;

    /// <summary>
    /// Claims primary presses that land on an arrow or a row, so the click that follows can be
    /// handled by HostMouseSingleClick; all other presses are returned as Ignored.
    /// </summary>
    protected override Response HostMouseDown(ResponseMouseArgs e)
    {
      if (e.Buttons != MouseButtons.Primary)
        return Response.Ignored;
      if (!HitInteractiveRegion(e.ContentLocation))
        return Response.Ignored;
      return Response.Handled;
    }

    protected override Response HostMouseSingleClick(ResponseMouseArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        switch (Owner.Mode)
        {
          case ValueListMode.ShowOne:
            // In single mode only the two arrow boxes react, and a click on the name between them
            // is ignored.
            if (PrevBox.Contains(e.ContentLocation))
            {
              Owner.SelectPrev();
            }
            else if (NextBox.Contains(e.ContentLocation))
            {
              Owner.SelectNext();
            }
            else
            {
              return Response.Ignored;
            }

            break;

          default:
            // List modes toggle the clicked row; whether other items stay selected is up to the
            // owner's SelectItem.
            var clicked = RowIndexAt(e.ContentLocation);
            if (clicked < 0)
              return Response.Ignored;
            if (Owner.ItemSelected(clicked))
            {
              Owner.DeselectItem(clicked);
            }
            else
            {
              Owner.SelectItem(clicked);
            }

            break;
        }

        return Response.Handled;
      }

      return Response.Ignored;
    }

    private bool HitInteractiveRegion(PointF p)
    {
      return Owner.Mode switch
      {
        ValueListMode.ShowOne => PrevBox.Contains(p) || NextBox.Contains(p),
        _ => RowIndexAt(p) >= 0
      };
    }

    /// <summary>
    /// Returns the index of the row box containing the point, or -1, including before the first
    /// draw when _multiBoxes is null. The loop is bounded by both the stored boxes and the current
    /// item count, because the boxes come from the last draw and can outnumber the items after
    /// items are removed.
    /// </summary>
    private int RowIndexAt(PointF p)
    {
      if (_multiBoxes is null)
        return -1;
      for (var i = 0; i < _multiBoxes.Length && i < Owner.ItemCount; i++)
      {
        if (_multiBoxes[i].Contains(p))
          return i;
      }

      return -1;
    }

    /// <summary>
    /// Adds one check entry per item to a context menu. Each handler keeps the selection state read
    /// when the menu was built, so choosing an entry flips the state it displayed.
    /// </summary>
    protected override void ShowUi()
    {
      var menu = new ContextMenu();
      for (var i = 0; i < Owner.ItemCount; i++)
      {
        // This copy is needed because a for loop's variable is shared across iterations, so
        // capturing i would give every handler the final count.
        var index = i;
        var item = Owner.ItemInternal(i);
        var selected = Owner.ItemSelected(i);
        menu.AddItem(Cmd.CreateCheck(item.Name, null, selected, (_, _) =>
        {
          if (selected)
          {
            Owner.DeselectItem(index);
          }
          else
          {
            Owner.SelectItem(index);
          }
        }
        ));
      }

      menu.Show();
    }

    public override bool ShowTooltipAt(PointF point)
    {
      return base.ShowTooltipAt(point);
    }

    private RectangleF PrevBox { get; set; }
    private RectangleF NextBox { get; set; }
    private RectangleF NameBox { get; set; }

    /// <summary>
    /// Holds the hover target. In ShowOne, 0 is the back arrow and 1 the forward arrow; in the list
    /// modes it is a row index; -1 means nothing. The setter redraws only on a change.
    /// </summary>
    private int OverIndex
    {
      get { return _over; }
      set
      {
        if (value != _over)
        {
          _over = value;
          InvalidateDisplay();
        }
      }
    }

    private int _over = -1;
    private RectangleF[] _multiBoxes;

    protected override void HostMouseOver(ResponseMouseArgs e)
    {
      switch (Owner.Mode)
      {
        case ValueListMode.ShowOne:
          if (PrevBox.Contains(e.ContentLocation))
          {
            OverIndex = 0;
            return;
          }

          if (NextBox.Contains(e.ContentLocation))
          {
            OverIndex = 1;
            return;
          }

          OverIndex = -1;
          return;

        case ValueListMode.ShowAll or ValueListMode.PickAll:
          OverIndex = RowIndexAt(e.ContentLocation);
          break;
      }
    }

    protected override void HostMouseLeave()
    {
      OverIndex = -1;
    }

    private void DrawBackArrow(Context context, Color back)
    {
      // The arrow gets full contrast when hovered and half otherwise. With zero or one item it
      // fades further, because stepping has nothing to move to.
      var c = back.Contrast(OverIndex == 0 ? 1 : 0.5f);
      if (Owner.ItemCount <= 1)
        c = c.WithA(0.5f);

      // Places the tip 4 left of centre with the arm ends 4 right of it, which centres the
      // left-pointing chevron in its box.
      var p = PrevBox.Center.Move(-4, 0);
      using var pen = new Pen(c, 5);
      pen.LineCap = PenLineCap.Round;
      pen.LineJoin = PenLineJoin.Miter;
      context.Graphics.DrawLines(pen, p.Move(4, -8), p, p.Move(4, 8));
    }

    private void DrawForeArrow(Context context, Color back)
    {
      var c = back.Contrast(OverIndex == 1 ? 1 : 0.5f);
      if (Owner.ItemCount <= 1)
        c = c.WithA(0.5f);

      var p = NextBox.Center.Move(4, 0);
      using var pen = new Pen(c, 5);
      pen.LineCap = PenLineCap.Round;
      pen.LineJoin = PenLineJoin.Miter;
      context.Graphics.DrawLines(pen, p.Move(-4, -8), p, p.Move(-4, 8));
    }

    protected override void HostingBoundsChanged(RectangleF box)
    {
      // Both arrow boxes are squares as tall as the bounds, one at each end; for example, a 200×20
      // box gives 20×20 arrows at x 0 and x 180.
      PrevBox = new RectangleF(box.X, box.Y, box.Height, box.Height);
      NextBox = new RectangleF(box.Right - box.Height, box.Y, box.Height, box.Height);
      NameBox = box.AdjustSides(-box.Height, 0);
    }

    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      var shade = skin.Shades[Owner];
      var valueFont = skin.Shape.FontWord;

      // Handled before the mode switch so that DrawMultiEntry never divides by a zero item count.
      if (Owner.ItemCount == 0)
      {
        context.Graphics.DrawTextInFrame(valueFont, shade.Text, "No items…", bounds, TextAlignment.Center);
        return;
      }

      switch (Owner.Mode)
      {
        case ValueListMode.ShowOne:
          var loudFont = skin.Shape.FontLoud;
          DrawSingleEntry(context, bounds, shade, loudFont);
          break;

        case ValueListMode.ShowAll or ValueListMode.PickAll:
          DrawMultiEntry(context, bounds, shade, valueFont);
          break;
      }
    }

    private void DrawSingleEntry(Context context, RectangleF bounds, Shade shade, Font font)
    {
      DrawBackArrow(context, shade.Apex);
      DrawForeArrow(context, shade.Apex);
      // Only the first selected item is shown. A null value, meaning nothing is selected, is drawn
      // as "none" by DrawEntryName.
      string selected = null;
      for (var i = 0; i < Owner.ItemCount; i++)
      {
        if (Owner.ItemSelected(i))
        {
          selected = Owner.ItemInternal(i).Name;
          break;
        }
      }

      DrawEntryName(context, shade, font, NameBox, selected, TextAlignment.Center);
      _multiBoxes = [bounds];
    }

    private void DrawMultiEntry(Context context, RectangleF bounds, Shade shade, Font font)
    {
      // Rows split the height equally: a height of 60 with 3 items gives 20-unit rows starting at
      // offsets 0, 20 and 40.
      var unit = bounds.Height / Owner.ItemCount;
      var hover = bounds;
      hover.Height = unit;

      var boxes = new RectangleF[Owner.ItemCount];

      for (var i = 0; i < Owner.ItemCount; i++)
      {
        boxes[i] = hover;
        if (i == OverIndex)
        {
          context.Graphics.FillRectangle(shade.Text.WithA(0.08f), hover);
        }

        // The first 20 units of each row hold the check mark, and the rest holds the name.
        hover.SplitHorizontal(hover.X + 20, out var checkBox, out var nameBox);

        if (Owner.ItemSelected(i))
          DrawEntryCheck(context, shade, checkBox);

        var name = Owner.ItemInternal(i).Name;

        DrawEntryName(context, shade, font, nameBox, name);

        hover.Y = hover.Bottom;
      }

      _multiBoxes = boxes;
    }

    /// <summary>
    /// A null name means no selection and is always drawn centred as "none", while a blank name
    /// shows "unnamed" in the requested alignment.
    /// </summary>
    private void DrawEntryName(Context context, Shade shade, Font font, RectangleF box, string name, TextAlignment alignment = TextAlignment.Left)
    {
      if (name is null)
      {
        context.Graphics.DrawTextInFrame(font.Italicize(), shade.Text.WithA(0.5f), "none", box, TextAlignment.Center);
        return;
      }

      if (string.IsNullOrWhiteSpace(name))
      {
        context.Graphics.DrawTextInFrame(font.Italicize(), shade.Text.WithA(0.5f), "unnamed", box, alignment);
        return;
      }

      context.Graphics.DrawTextInFrame(font, shade.Text, name, box, alignment);
    }

    private void DrawEntryCheck(Context context, Shade shade, RectangleF box)
    {
      // Squares the check area and insets it by 3 on each side before filling it.
      box = box.ToInnerSquare();
      box = box.AdjustSides(-3);

      using (var shape = box.ToRoundedRectangle(2))
      {
        context.Graphics.FillPath(shade.Text, shape);
      }

      var c = shade.Text.Contrast(0.8f);
      using (var pen = new Pen(c, 2))
      {
        pen.LineCap = PenLineCap.Square;
        pen.LineJoin = PenLineJoin.Round;
        // Anchors the tick's corner at 40% across and 70% down, rounded to whole pixels, so the
        // thin strokes stay crisp.
        var center = box.PointAt(0.4f, 0.7f).Round();
        context.Graphics.DrawLines(pen, center.Move(-3, -3), center, center.Move(5, -5));
      }
    }
  }
}
