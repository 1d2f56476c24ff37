/*
 * Attributes for a pin, a parameter that either floats on the canvas or is stacked above or below
 * a host that is an IPinCushion. The static LayoutPins assigns each stacked pin's bounds and shape
 * relative to its host, and DrawPinsAbove and DrawPinsBelow draw those pins through DrawForReal;
 * Draw itself paints only floating pins. Dragging the grip at the right end moves the pin. On each
 * move, Pins.FindPinInsertion looks for a slot under the cursor, and the pin is attached or
 * detached there, with an undo record and a solution restart when the pin changes parent. While a
 * drag is active, a one-shot after-paint handler outlines insertion slots on visible cushions.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Sparkles;
using Grasshopper.UI.Tooltip;
using Grasshopper.Undo;
using Rhino.UI;
using static Grasshopper.Doc.Attributes.StandardLayout;

namespace Grasshopper.Doc.Attributes;

public sealed class PinAttributes : Attributes<IParameter>, IParameterAttributes, IResponsiveAttributes
{
    public PinAttributes(IPin pin)
        : base(pin as IParameter)
    {
      Pin = pin;
    }

    public IPin Pin { get; }

    /// <summary>
    /// Sets Bounds directly and puts Pivot 10 units left of the right-middle point, which is the
    /// centre of the 20-wide grip.
    /// </summary>
    internal RectangleF StackBounds
    {
        set
        {
          Pivot = value.MiddleRight.Move(-10, 0);
          Bounds = value;
        }
    }

    /// <summary>
    /// Floating selects the free layout in Layout; the stacked values choose which corners
    /// DrawForReal rounds.
    /// </summary>
    internal PinStackShape StackShape { get; set; }

    /// <summary>
    /// Does nothing; bounds come only from Layout or StackBounds.
    /// </summary>
    public override void Invalidate()
    {
    }

    public bool HasInlet
        => true;

    public bool HasOutlet
        => true;

    public PointF Inlet
        => Bounds.MiddleLeft;

    public PointF Outlet
        => Bounds.MiddleRight;

    /// <summary>
    /// Only floating pins are sized here; stacked pins keep the bounds from StackBounds. The base
    /// size is 80 × 20, widened by the amount the name width + 5 exceeds ParameterMinWidth (60).
    /// For example, a name 90 wide gives diff 35 and width 115. x is chosen so that Pivot is the
    /// centre of the rightmost 20 × 20 square: right = Pivot.X + 10, and the grip centre = Pivot.X.
    /// </summary>
    public override void Layout(Shape shape)
    {
        if (StackShape == PinStackShape.Floating)
        {
          var height = 20;
          var width = 60 + height + 0f;
          var name = ((IDocumentObject)Owner).DisplayName;
          if (!string.IsNullOrWhiteSpace(name))
          {
            var size = shape.FontWord.ToEtoFont().MeasureString(name);
            var diff = size.Width + 5f - ParameterMinWidth;
            if (diff > 0f)
            {
              width += diff;
            }
          }

          var x = Pivot.X - height / 2 - (width - height);
          var y = Pivot.Y - height / 2;
          Bounds = new RectangleF(x, y, width, height);
        }
    }

    /// <summary>
    /// The name area is everything left of the 20-unit grip; GripBounds is that grip.
    /// </summary>
    private RectangleF NameBounds
        => Bounds with { Width = Bounds.Width - 20 };

    private RectangleF GripBounds
        => Bounds with { X = Bounds.Right - 20, Width = 20 };

    ResponsiveAttributesState IResponsiveAttributes.ResponsiveState { get; set; }
    /// <summary>
    /// Only a primary press inside the grip starts a drag. Capture routes later moves here, and the
    /// press point and grip centre are stored as the drag origin.
    /// </summary>
    Response IResponsiveAttributes.RespondToMouseDown(MouseEventArgs args)
    {
        if (args.Buttons == MouseButtons.Primary)
        {
          if (GripBounds.Contains(args.Location))
          {
            _drag = new DragData(GripBounds.Center, args.Location);
            return Response.Capture;
          }
        }

        return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToMouseMove(MouseEventArgs args)
    {
        if (_drag is null)
        {
          return Response.Ignored;
        }

        // The pin does not move until the cursor is 3 units from the press point. Once past that,
        // Pivot snaps to the grip centre.
        if (!_drag.Dragging)
        {
          if (_drag.Mouse.Distance(args.Location) < 3)
          {
            return Response.Handled;
          }

          _drag.Dragging = true;
          Pivot = GripBounds.Center;
        }

        // The new pivot is the origin pivot plus the cursor's offset from the press point.
        var dx = args.Location.X - _drag.Mouse.X;
        var dy = args.Location.Y - _drag.Mouse.Y;

        var pivot = new PointF(_drag.Pivot.X + dx, _drag.Pivot.Y + dy);
        // This runs on every move. A null parameter means no slot lies under the cursor, so the
        // pin is unpinned. The undo record and the solution restart happen only when Pin or Unpin
        // returns true.
        Grasshopper.Parameters.Pins.FindPinInsertion(Owner.Document, args.Location, Pin, out (IDocumentObject parameter, int index) item);
        bool pinTransferredToNewParent = false;
        if (item.parameter is null)
        {
          var undo1 = new ActionList();
          pinTransferredToNewParent = Grasshopper.Parameters.Pins.Unpin(Pin, undo1);
          if (pinTransferredToNewParent)
          {
            Pin.Document?.Undo.Do(new VerbNoun("Detach", $"{Pin.PinAttributes.Owner.Nomen.Name} Pin"), undo1);
          }
        }
        else
        {
          var undo2 = new ActionList();
          pinTransferredToNewParent = Grasshopper.Parameters.Pins.Pin(Pin, item.parameter, item.index, undo2);
          if (pinTransferredToNewParent)
          {
            Pin.Document?.Undo.Do(new VerbNoun("Attach", $"{Pin.PinAttributes.Owner.Nomen.Name} Pin"), undo2);
          }
        }

        Pivot = pivot;

        Invalidate();

        if (pinTransferredToNewParent)
        {
          Pin.Document?.Solution.Start();
        }

        return Response.Handled;
    }

    /// <summary>
    /// Clearing _drag ends the drag and also stops Draw from requesting insertion boxes.
    /// </summary>
    Response IResponsiveAttributes.RespondToMouseUp(MouseEventArgs args)
    {
        if (args.Buttons == MouseButtons.Primary)
        {
          if (_drag is not null)
          {
            _drag = null;
            return Response.Release;
          }
        }

        return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToMouseSingleClick(MouseEventArgs args)
    {
        return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToKeyDown(KeyEventArgs args)
    {
        return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToKeyUp(KeyEventArgs args)
    {
        return Response.Ignored;
    }

    /// <summary>
    /// With no modifier keys, only persistent values are edited; any modifier sets onlyPersistent
    /// false and setNameMaybe true.
    /// </summary>
    Response IResponsiveAttributes.RespondToMouseDoubleClick(MouseEventArgs args)
    {
        if (NameBounds.Contains(args.Location))
        {
          // rename
          if (Owner is AbstractParameter abstractParameter)
          {
            var onlyPersistent = Keyboard.Modifiers == Keys.None;
            var setNameMaybe = Keyboard.Modifiers != Keys.None;
            abstractParameter.EditPersistentValues(onlyPersistent, setNameMaybe);
            return Response.Handled;
          }
        }

        return Response.Ignored;
    }

    readonly IIcon _pinFree = AbstractIcon.FromName("FreePin");
    readonly IIcon _pinStuck = AbstractIcon.FromName("StuckPin");

    /// <summary>
    /// Holds the grip centre and cursor at press time. Dragging turns true once the 3-unit
    /// threshold is passed.
    /// </summary>
    private class DragData
    {
        public readonly PointF Pivot;
        public readonly PointF Mouse;

        public DragData(PointF pivot, PointF mouse)
        {
          Pivot = pivot;
          Mouse = mouse;
          Dragging = false;
        }

        public bool Dragging { get; set; }
    }

    private DragData _drag;

    /// <summary>
    /// The grip tooltip text depends on whether PinningTarget is Guid.Empty.
    /// </summary>
    public override bool ShowTooltipAt(PointF point)
    {
        if (GripBounds.Contains(point))
        {
          if (Pin.PinningTarget == Guid.Empty)
          {
            Frame.Show(_pinFree, "Pin Drag Region", "Drag the pin from here to attach it to a compatible component.");
          }
          else
          {
            Frame.Show(_pinFree, "Pin Drag Region", "Drag the pin from here to detach it from its component.");
          }

          return true;
        }

        return base.ShowTooltipAt(point);
    }

    /// <summary>
    /// Stacked pins are drawn by their host through DrawPinsAbove and DrawPinsBelow. Insertion
    /// boxes are requested whenever _drag exists, including before the drag threshold is passed.
    /// </summary>
    public override void Draw(Context context, Skin skin)
    {
        if (StackShape == PinStackShape.Floating)
        {
          DrawForReal(context, skin);
        }

        if (_drag is not null)
        {
          DrawInsertionBoxes(context);
        }
    }

    /// <summary>
    /// Interior pins lose outline thickness and all rounding. Top pins lose thickness and keep only
    /// the top corners rounded. Bottom pins keep thickness and round only the bottom corners.
    /// Floating pins use the skin shape unchanged.
    /// </summary>
    internal void DrawForReal(Context context, Skin skin)
    {
        var shape = skin.Shape;
        switch (StackShape)
        {
          case PinStackShape.Interior:
            shape = shape.WithThickness(0).WithCorners(0);
            break;
          case PinStackShape.Top:
            shape = shape.WithThickness(0);
            shape = shape.WithCorners(shape.Corners.WithRadii(bl: 0, br: 0));
            break;
          case PinStackShape.Bottom:
            shape = shape.WithCorners(shape.Corners.WithRadii(tl: 0, tr: 0));
            break;
        }

        DrawCapsule(context, shape, skin);
    }

    private void DrawCapsule(Context context, Shape shape, Skin skin)
    {
        var shade = skin.Shades[Owner];
        // An unselected, enabled pin whose target is a group takes shades built from the group
        // colour.
        if (!((IDocumentObject)Owner).Selected && ((IDocumentObject)Owner).Activity == ObjectActivity.Enabled)
        {
          if (Owner.Document?.Objects.Find(Pin.PinningTarget) is SpecialObjects.Group group)
          {
            shade = new Shade(OpenColor.Create(group.GroupColour, 4));
            shade = shade.WithEdge(OpenColor.Create(@group.GroupColour, 9));
          }
        }

        // Layer order is background capsule, name, dashed grip divider, pin icon, then the
        // foreground capsule on top.
        var capsule = Capsule.CreateFromOuter(shape, Bounds);

        capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
        capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);

        capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);

        var gripBounds = GripBounds;

        if (!string.IsNullOrWhiteSpace(((IDocumentObject)Owner).DisplayName))
        {
          var nameBounds = capsule.Slab.Apex;
          // The name frame is narrowed by the grip width, so the text centres left of the grip.
          nameBounds.Width -= gripBounds.Width;
          context.Graphics.DrawTextInFrame(skin.Shape.FontWord.ToEtoFont(), shade.Text.WithA(0.6f), ((IDocumentObject)Owner).DisplayName, nameBounds, TextAlignment.Center);
        }

        using (var pen = new Pen(shade.Edge.WithA(0.5f), 1))
        {
          pen.SetDash(1, 1);
          context.Graphics.DrawLine(pen, gripBounds.TopLeft, gripBounds.BottomLeft);
        }

        var iconContext = new IconContext(context, RectangleF.FromCenter(gripBounds.Center, new Size(16, 16)), shade.Apex);
        if (StackShape == PinStackShape.Floating)
        {
          _pinFree.Draw(iconContext);
        }
        else
        {
          _pinStuck.Draw(iconContext);
        }

        capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);
    }

    /// <summary>
    /// Subscribes once per Draw; the handler unsubscribes itself after one paint, so the boxes are
    /// drawn once per frame.
    /// </summary>
    private void DrawInsertionBoxes(Context context)
    {
        if (context.Control is Canvas canvas)
        {
          canvas.AfterPaintObjects += AfterPaintObjectsHandler;
        }
    }

    private void AfterPaintObjectsHandler(object sender, CanvasPaintEventArgs args)
    {
        // The visible frame is grown by 50, so cushions just outside the view still get their
        // slots drawn.
        var local = args.Canvas.VisibleFrame.AdjustSides(50);

        if (Owner.Document is { } document)
        {
          using Pen pen = new Pen(args.Skin.Shades[ShadeKind.Normal].Edge, 1);
          pen.SetDash(2, 2);

          foreach (IDocumentObject parameter in document.Objects.Objects)
          {
            if (parameter is IPinCushion)
            {
              var pinBounds = parameter.Attributes.Bounds;
              if (pinBounds.Intersects(local))
              {
                foreach ((RectangleF rectangleF, int _) in Grasshopper.Parameters.Pins.GetInsertionSlots(parameter, Pin))
                {
                  args.Graphics.Content.DrawRectangle(pen, rectangleF.AdjustSides(-2));
                }
              }
            }
          }
        }

        args.Canvas.AfterPaintObjects -= AfterPaintObjectsHandler;
    }

    /// <summary>
    /// Pins above stack upward from the host's top edge, each PinFloatingHeight (20) tall: the
    /// first at Top − 20, the next at Top − 40. Pins below start at the host's bottom, are
    /// PinAttachedHeight tall, and step down by PinFloatingHeight. Every pin is marked Interior,
    /// then the last one in each direction becomes Top or Bottom, so a lone pin above gets Top.
    /// Every pin's PinningTarget is set to the host's InstanceId.
    /// </summary>
    public static void LayoutPins(IDocumentObject obj)
    {
        Pins? pins = (obj as IPinCushion)?.Pins;
        if (pins is null || pins.Count == 0)
        {
          return;
        }

        var bounds = obj.Attributes.Bounds;
        var above = bounds;
        above.Height = PinFloatingHeight;
        above.Y -= above.Height;

        IPin? last = null;
        foreach (IPin pin in pins.Above)
        {
          last = pin;
          pin.PinningTarget = obj.InstanceId;
          pin.PinAttributes.StackBounds = above;
          pin.PinAttributes.StackShape = PinStackShape.Interior;

          above = above.Move(0, -PinFloatingHeight);
        }
        if (last != null)
        {
          last.PinAttributes.StackShape = PinStackShape.Top;
        }

        var below = bounds;
        below.Height = PinAttachedHeight;
        below.Y = bounds.Bottom;

        last = null;
        foreach (IPin pin in pins.Below)
        {
          last = pin;
          pin.PinningTarget = obj.InstanceId;
          pin.PinAttributes.StackBounds = below;
          pin.PinAttributes.StackShape = PinStackShape.Interior;

          below = below.Move(0, PinFloatingHeight);
        }
        if (last != null)
        {
          last.PinAttributes.StackShape = PinStackShape.Bottom;
        }
    }

    /// <summary>
    /// Returns how many pins were drawn, or 0 when obj is null or not a cushion.
    /// </summary>
    public static int DrawPinsAbove(Context context, Skin skin, IDocumentObject? obj)
    {
        Pins? pins = (obj as IPinCushion)?.Pins;
        if (pins is null)
        {
          return 0;
        }

        var cnt = 0;
        foreach (IPin pin in pins.Above)
        {
          cnt += 1;
          pin.PinAttributes.DrawForReal(context, skin);
        }

        return cnt;
    }

    public static int DrawPinsBelow(Context context, Skin skin, IDocumentObject? obj)
    {
        Pins? pins = (obj as IPinCushion)?.Pins;
        if (pins is null)
        {
          return 0;
        }

        var cnt = 0;
        foreach (IPin pin in pins.Below)
        {
          cnt += 1;
          pin.PinAttributes.DrawForReal(context, skin);
        }

        return cnt;
    }
}
