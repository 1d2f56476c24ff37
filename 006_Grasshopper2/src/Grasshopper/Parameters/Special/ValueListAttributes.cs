/*
 * Draws a value list's control on the canvas and turns mouse clicks into selection changes. In
 * ShowOne mode it shows the first selected item's name between left and right arrows that step the
 * selection. In ShowAll and PickAll it stacks one equal-height row per item, with a check box on
 * the left of each row. Each draw stores the row rectangles in _multiBoxes, and the mouse handler
 * hit-tests against them, so clicks follow the last drawn layout.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Special
{
  internal sealed class ValueListAttributes : UserInputAttributes<ValueListObject>
  {
    /// <summary>
    /// Row rectangles from the last draw, used for hit testing. This is null until the first draw,
    /// and in ShowOne mode it holds one box covering the whole area.
    /// </summary>
    private RectangleF[] _multiBoxes;

    #region Constructor
    public ValueListAttributes (ValueListObject owner) : base(owner, 1)
    {
      // Subscribing first and then calling once directly sets the height before any state change
      // is raised.
      owner.StateChanged += UpdateDisplay;
      this.UpdateDisplay(owner, new EventArgs());
    }

    /// <summary>
    /// The height is 1 unit for ShowOne. Otherwise it is one unit per item with a floor of 1, so 5
    /// items in PickAll give 5 units and an empty list still gets 1.
    /// </summary>
    private void UpdateDisplay(Object sender, EventArgs e)
    {
      var vunits = 1;

      if (Owner.Mode == ValueListMode.ShowAll || Owner.Mode == ValueListMode.PickAll)
        vunits = Math.Max(Owner.ItemCount, 1);

      this.VerticalUnits = vunits;
    }
    #endregion

    #region Public Overrides
    public override Boolean AllowVerticalResize => false;
    public override Int32 MaximumHeightUnits => 1000;

    /// <summary>
    /// Only primary clicks count. In ShowOne the arrow boxes step the selection. In the multi modes
    /// a click in the left 30 units of a row toggles that item and a click further right is
    /// ignored.
    /// </summary>
    protected override Response HostMouseDown (MouseEventArgs e)
    {
      if (e.Buttons != MouseButtons.Primary)
        return Response.Ignored;

      switch (Owner.Mode)
      {
        case ValueListMode.ShowOne:
          if (PrevBox.Contains(e.Location))
          {
            Owner.SelectPrev();
            break;
          }

          if (NextBox.Contains(e.Location))
          {
            Owner.SelectNext();
            break;
          }

          return Response.Ignored;

        case ValueListMode.ShowAll:
        case ValueListMode.PickAll:
          if (_multiBoxes == null)
            break;
          // The loop is bounded by ItemCount as well, because the boxes may come from a draw with
          // more items.
          for (var i = 0; i < _multiBoxes.Length && i < Owner.ItemCount; i++)
            if (_multiBoxes[i].Contains(e.Location))
            {
              if (e.Location.X < _multiBoxes[i].Left + 30.0f)
              {
                // In ShowAll, DeselectItem returns early, so clicking the selected row leaves it
                // selected.
                if (Owner.ItemSelected(i))
                  Owner.DeselectItem(i);
                else
                  Owner.SelectItem(i);
              }
              else 
                return Response.Ignored;
            }
          break;
      }

      return Response.Handled;
    }

    protected override void ShowUi ()
    {
      var menu = new ContextMenu();

      for (var i = 0; i < Owner.ItemCount; i++)
      {
        // index copies i because a for-loop variable is shared by all closures. Each closure
        // toggles from the selection state captured when the menu was built.
        var index = i;
        var item = Owner.Item(i);
        var selected = Owner.ItemSelected(i);

        menu
          .AddItem(Command
            .CreateCheck(
              item.Name,
              null,
              selected,
              (_, __) =>
              {
                if (selected)
                  Owner.DeselectItem(index);
                else
                  Owner.SelectItem(index);
              }));
      }

      menu.Show();
    }

    public override Boolean ShowTooltipAt (PointF point)
    {
      return base.ShowTooltipAt(point);
    }
    #endregion

    #region Custom Content
    private RectangleF PrevBox { get; set; }
    private RectangleF NextBox { get; set; }
    private RectangleF NameBox { get; set; }

    private IIcon PrevIcon ()
    {
      return StandardIcons.Arrow(
        Grasshopper.UI.Icon.Vector.Kel.Make(
          Owner.ItemCount > 0
            ? SpecialColour.WarheadEnabled
            : SpecialColour.WarheadDisabled),
        StandardIcons.ArrowDirection.W
      );
    }

    private IIcon NextIcon ()
    {
      return StandardIcons.Arrow(
        Grasshopper.UI.Icon.Vector.Kel.Make(
          Owner.ItemCount > 0
            ? SpecialColour.WarheadEnabled
            : SpecialColour.WarheadDisabled),
        StandardIcons.ArrowDirection.E
      );
    }

    /// <summary>
    /// The arrow boxes are squares as tall as the host box, one at each end. For a 200×20 box,
    /// PrevBox spans X to X+20 and NextBox spans Right-20 to Right. The name box adjusts each side
    /// by -(20+4).
    /// </summary>
    protected override void HostingBoundsChanged (RectangleF box)
    {
      PrevBox = new RectangleF(box.X, box.Y, box.Height, box.Height);
      NextBox = new RectangleF(box.Right - box.Height, box.Y, box.Height, box.Height);
      NameBox = box.AdjustSides(-box.Height - 4.0f, 0.0f);
    }

    protected override void DrawHostedControl (Context context, Skin skin, RectangleF bounds)
    {
      var shade = skin.Shades[Owner];
      var font = skin.Shape.FontWord.ToEtoFont();

      // An empty list draws only a placeholder and leaves _multiBoxes as it was.
      if (Owner.ItemCount == 0)
      {
        context.Graphics.DrawTextInFrame(font, shade.Text, "No items…", bounds, TextAlignment.Center);
        return;
      }

      switch (Owner.Mode)
      {
        case ValueListMode.ShowOne:
          DrawSingleEntry(context, bounds, shade, font);
          break;

        case ValueListMode.ShowAll:
        case ValueListMode.PickAll:
          DrawMultiEntry(context, bounds, shade, font);
          break;
      }
    }

    private void DrawSingleEntry (Context context, RectangleF bounds, Shade shade, Font font)
    {
      PrevIcon().Draw(new IconContext(context, PrevBox, shade.Apex));
      NextIcon().Draw(new IconContext(context, NextBox, shade.Apex));

      // Stays null when nothing is selected, which DrawEntryName renders as "none".
      String selected = null;
      for (var i = 0; i < Owner.ItemCount; i++)
      {
        if (Owner.ItemSelected(i))
        {
          selected = Owner.Item(i).Name;
          break;
        }
      }

      DrawEntryName(context, shade, font, NameBox, selected);

      _multiBoxes = new[] { bounds };
    }

    private void DrawMultiEntry (Context context, RectangleF bounds, Shade shade, Font font)
    {
      // The rows share the height evenly, so 60 units over 3 items gives 20 per row. ItemCount is
      // non-zero here because the caller returns early on an empty list.
      var eh = bounds.Height / Owner.ItemCount;
      var eb = bounds;
      eb.Height = eh;

      var boxes = new RectangleF[Owner.ItemCount];
      for (var i = 0; i < Owner.ItemCount; i++)
      {
        boxes[i] = eb;

        // The leftmost 20 units hold the check mark and the rest holds the name.
        eb.SplitHorizontal(eb.X + 20.0f, out var stateBox, out var nameBox);

        if (Owner.ItemSelected(i))
          DrawEntryCheck(context, shade, stateBox);

        var name = Owner.Item(i).Name;
        DrawEntryName(context, shade, font, nameBox, name);

        eb.Y = eb.Bottom;
      }

      _multiBoxes = boxes;
    }

    /// <summary>
    /// A null name is drawn as a faded, italic, centred "none". An empty or whitespace name is
    /// drawn as a faded, italic "unnamed".
    /// </summary>
    private void DrawEntryName (Context context, Shade shade, Font font, RectangleF box, String name)
    {
      if (name == null)
      {
        context.Graphics.DrawTextInFrame(font.Italicize(), shade.Text.WithA(0.5f), "none", box, TextAlignment.Center);
        return;
      }

      if (String.IsNullOrWhiteSpace(name))
      {
        context.Graphics.DrawTextInFrame(font.Italicize(), shade.Text.WithA(0.5f), "unnamed", box, TextAlignment.Left);
        return;
      }

      context.Graphics.DrawTextInFrame(font, shade.Text, name, box, TextAlignment.Left);
    }

    /// <summary>
    /// Fills a rounded square inset by 3 within the state box, then draws a two-stroke tick in a
    /// contrasting colour with round caps and joins.
    /// </summary>
    private void DrawEntryCheck (Context context, Shade shade, RectangleF box)
    {
      box = box.ToInnerSquare().AdjustSides(-3.0f);
      using (var path = box.ToRoundedRectangle(2.0f))
        context.Graphics.FillPath(shade.Text, path);

      using (var pen = new Pen(shade.Text.Contrast(0.8f), 2.0f))
      {
        pen.LineCap = PenLineCap.Round;
        pen.LineJoin = PenLineJoin.Round;

        // The tick's corner sits at 40% across and 70% down the square, rounded to whole units.
        // The short stroke comes from 3 units up-left, and the long one rises 5 units up-right.
        var cen = box.PointAt(0.4f, 0.7f).Round();
        context.Graphics.DrawLines(
          pen,
          cen.Move(-3, -3),
          cen,
          cen.Move(5, -5)
          );
      }
    }
    #endregion
  }
}
