/*
 * Attributes for a pin parameter that is either free-standing or stacked above or below a
 * pin-cushion object. The nested responder turns a primary-button drag on the grip square into
 * attach or detach calls on Parameters.Pins, records each as an undo step and restarts the
 * solution when the call succeeds. The static LayoutPins gives every pin of a cushion its stack
 * bounds, shape and target, and DrawPinsAbove and DrawPinsBelow paint them. While a drag is
 * active, the instance Draw hooks a one-shot canvas handler that outlines the insertion slots on
 * visible cushions.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.SpecialObjects;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Undo;
using Shape = Grasshopper2.UI.Skinning.Shape;

namespace Grasshopper2.Doc.Attributes;

/// <summary>
/// Displays a pin attributes.
/// </summary>
public sealed class PinAttributes : Attributes<Parameters.IParameter>, IParameterAttributes, IResponsive
{
    #region Data
    readonly PinResponder _responder;
    /// <summary>
    /// Non-null from a primary press on the grip until the matching release; Draw also uses it to
    /// decide whether to outline insertion slots.
    /// </summary>
    PinAttributes.DragData? _drag;
    readonly IIcon _pinFree = AbstractIcon.FromName("FreePin");
    readonly IIcon _pinStuck = AbstractIcon.FromName("StuckPin");

    /// <summary>
    /// Holds the grip centre and mouse position at press time; drag offsets are measured from both.
    /// </summary>
    sealed class DragData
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

    sealed class PinResponder : Responses
    {
        readonly PinAttributes Atts;

        public PinResponder(PinAttributes atts)
          : base(CoordinateSystem.Content)
        {
            Atts = atts;
        }

        public override Response MouseDown(ResponseMouseArgs e)
        {
            if (e.Buttons == MouseButtons.Primary && Atts.GripBounds.Contains(e.ContentLocation))
            {
                // Capturing routes the following drag and release events to this responder.
                Atts._drag = new DragData(Atts.GripBounds.Center, e.ContentLocation);
                return Response.Capture;
            }
            return Response.Ignored;
        }

        public override Response MouseDrag(ResponseMouseArgs e)
        {
            if (Atts._drag is null)
                return Response.Ignored;

            if (!Atts._drag.Dragging)
            {
                // Movements under 3 units are absorbed, so a plain click on the grip does not pin
                // or unpin anything.
                if (Atts._drag.Mouse.Distance(e.ContentLocation) < 3f)
                    return Response.Handled;

                Atts._drag.Dragging = true;
                // When the drag starts, the pivot is reset to the grip centre so that the pin
                // follows the mouse from where it was grabbed.
                Atts.Pivot = Atts.GripBounds.Center;
            }

            var dx = e.ContentLocation.X - Atts._drag.Mouse.X;
            var dy = e.ContentLocation.Y - Atts._drag.Mouse.Y;
            // Example: press at (100, 50) with the grip centre at (90, 40), mouse now at (130,
            // 70): dx 30, dy 20, new pivot (120, 60).
            var pv = new PointF(Atts._drag.Pivot.X + dx, Atts._drag.Pivot.Y + dy);

            // Only the out value is used: Item1 is the target object, or null when nothing is
            // under the mouse, and Item2 is the slot.
            _ = Parameters.Pins.FindPinInsertion(Atts.Owner.Document!, e.ContentLocation, Atts.Pin, out var insert);

            var good = false;
            // No target under the mouse detaches the pin; otherwise it is attached at the reported
            // slot. Either way the collected actions are recorded as one undo step, if there are any.
            if (insert.Item1 is null)
            {
                // Attach or detach runs on every drag event rather than at release, so the pin
                // moves on or off targets as the mouse moves.
                var actions = new ActionList();
                good = Parameters.Pins.Unpin(Atts.Pin, actions);

                if (Atts.Pin.Document is not null)
                    Atts.Pin.Document.Undo.Do(new VerbNoun("Detach", Atts.Pin.PinAttributes.Owner.Nomen.Name + " Pin"), actions);
            }
            else
            {
                var actions = new ActionList();
                good = Parameters.Pins.Pin(Atts.Pin, insert.Item1, insert.Item2, actions);

                if (Atts.Pin.Document is not null)
                    Atts.Pin.Document.Undo.Do(new VerbNoun("Attach", Atts.Pin.PinAttributes.Owner.Nomen.Name + " Pin"), actions);
            }

            // A pin with no target after this step follows the mouse through pv; a pinned one is
            // positioned by laying out its target's whole stack again.
            if (Atts.Pin.PinningTarget == Guid.Empty)
            {
                Atts.Pivot = pv;
            }
            else
            {
                var newTarget = Atts.Owner.Document?.Objects.Find(Atts.Pin.PinningTarget);
                if (newTarget is not null)
                    LayoutPins(newTarget);
            }

            Atts.InvalidateLayout();

            if (good)
                Atts.Pin.Document?.Solution.Start(SolutionMode.Regular);

            return Response.Handled;
        }

        public override Response MouseUp(ResponseMouseArgs e)
        {
            if (e.Buttons == MouseButtons.Primary && Atts._drag is not null)
            {
                // Clearing the drag state also stops Draw from hooking the insertion-slot painter.
                Atts._drag = null;
                return Response.Release;
            }
            return Response.Ignored;
        }

        public override Response MouseDoubleClick(ResponseMouseArgs e)
        {
            // Double-clicking the name area, which excludes the grip column, edits persistent
            // values; the two flags say whether no modifier key or some modifier key was held.
            if (Atts.NameBounds.Contains(e.ContentLocation) && Atts.Owner is Parameters.AbstractParameter ap)
            {
                var mods = Keyboard.Modifiers;
                ap.EditPersistentValues(mods == Keys.None, mods != Keys.None);
                return Response.Handled;
            }
            return Response.Ignored;
        }
    }
    #endregion

    #region Basics
    /// <summary>
    /// Initializes a new instance of the <see cref="PinAttributes"/> class.
    /// </summary>
    public PinAttributes(Parameters.IPin pin)
      : base(pin as Parameters.IParameter)
    {
        Pin = pin;
        _responder = new PinResponder(this);
    }

    /// <summary>
    /// Gets the parent pin that owns these attributes.
    /// </summary>
    public Parameters.IPin Pin { get; }

    internal RectangleF StackBounds
    {
        set
        {
            // MiddleRight moved 10 units left is the centre of the 20 by 20 grip in a 20-high
            // stack box, which Layout later keeps in place.
            Pivot = value.MiddleRight.Move(-10, 0);
            Bounds = value;
        }
    }

    /// <summary>
    /// Chooses the drawing style: Interior for free pins and for stacked pins between the ends, Top
    /// and Bottom for the outermost pins of a stack.
    /// </summary>
    internal PinStackShape StackShape { get; set; }
    #endregion

    #region Properties
    /// <inheritdoc/>
    public bool HasInlet => true;

    /// <inheritdoc/>
    public bool HasOutlet => true;

    /// <inheritdoc/>
    public PointF Inlet => new(Bounds.Left, Bounds.Top + 10f);

    /// <inheritdoc/>
    public PointF Outlet => new(Bounds.Right, Bounds.Top + 10f);
    #endregion

    #region Methods
    /// <inheritdoc/>
    public override void InvalidateLayout()
    {
    }

    /// <inheritdoc/>
    public override void Layout(Shape shape)
    {
        // Only Interior-shaped pins rebuild their bounds from Pivot; Top and Bottom pins keep the
        // bounds LayoutPins gave them.
        if (StackShape == PinStackShape.Interior)
        {
            var len = 60;
            var hig = 20;
            var wdt = len + hig + 0f;
            var txt = Owner.DisplayName;
            if (!string.IsNullOrWhiteSpace(txt))
            {
                // The box is 80 wide (60 for text plus the 20 grip) unless the name plus 5 needs
                // more. Example: a 90-wide name adds 35, for a width of 115.
                var len1 = shape.FontWord.MeasureString(txt).Width + 5 - len;
                if (len1 > 0)
                    wdt += len1;
            }

            // The right edge lands at Pivot.X + 10, so the grip stays centred on the pivot.
            // Example: pivot (200, 100) and width 115 give x 95, y 90.
            var x = Pivot.X - hig / 2 - (wdt - hig);
            var y = Pivot.Y - hig / 2;
            Bounds = new RectangleF(x, y, wdt, hig + shape.Thickness);
        }
    }

    RectangleF NameBounds
    {
        get
        {
            var result = Bounds;
            // The text area is the full box minus the 20-unit grip column on the right.
            result.Width -= 20;
            return result;
        }
    }

    RectangleF GripBounds
    {
        get
        {
            var n = 20;
            // A 20 by 20 square in the top-right corner, which is the only region that starts a
            // drag.
            return new RectangleF(Bounds.Right - n, Bounds.Top, n, n);
        }
    }

    Responses IResponsive.Responder => _responder;

    /// <inheritdoc/>
    public override bool ShowTooltipAt(PointF point)
    {
        if (GripBounds.Contains(point))
        {
            if (Pin.PinningTarget == Guid.Empty)
                Frame.Show(_pinFree, "Pin Drag Region", "Drag the pin from here to attach it to a compatible component.");
            else
                Frame.Show(_pinFree, "Pin Drag Region", "Drag the pin from here to detach it from its component.");
            return true;
        }

        return base.ShowTooltipAt(point);
    }

    /// <inheritdoc/>
    public override void Draw(Context context, Skin skin)
    {
        // Top and Bottom pins are not drawn here; they are only painted when DrawPinsAbove or
        // DrawPinsBelow calls DrawForReal.
        if (StackShape == PinStackShape.Interior)
            DrawForReal(context, skin);

        if (_drag is not null)
            DrawInsertionBoxes(context);
    }

    internal void DrawForReal(Context context, Skin skin)
    {
        var light = skin.Shape;
        var shape = StackShape;

        // Interior pins lose their edge and all rounding, Top pins lose the edge and two corner
        // radii, and Bottom pins keep the edge but lose the other two radii.
        switch (shape)
        {
            case PinStackShape.Interior:
                light = light.WithThickness(0f);
                light = light.WithCorners(0);
                break;

            case PinStackShape.Top:
                light = light.WithThickness(0f);
                light = light.WithCorners(light.Corners.WithRadii(null, 0, null, 0));
                break;

            case PinStackShape.Bottom:
                light = light.WithCorners(light.Corners.WithRadii(0, null, 0, null));
                break;
        }

        DrawCapsule(context, light, skin);
    }

    void DrawCapsule(Context context, Shape shape, Skin skin)
    {
        var shd = skin.Shades[Owner];
        // Selected or non-enabled pins keep the skin's shade; others pinned to a group take two
        // tints of the group's colour.
        if (!Owner.Selected && Owner.Activity == ObjectActivity.Enabled)
        {
            if (Owner.Document?.Objects.Find(Pin.PinningTarget) is GroupObject grp)
            {
                shd = new Shade(OpenColor.Create(grp.GroupColour, 4));
                shd = shd.WithEdge(OpenColor.Create(grp.GroupColour, 9));
            }
        }
        var capsule = Capsule.CreateFromOuter(shape, Bounds);
        capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
        capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);
        // Background goes first, then the text, divider and icon, and finally the foreground over
        // all of them.
        capsule.Draw(context.Graphics, Parts.TypicalBackground, shd, skin);

        var g = GripBounds;
        if (!string.IsNullOrWhiteSpace(Owner.DisplayName))
        {
            var slab = capsule.Slab.Apex;
            // The text frame leaves out the grip column, so the name never runs under the pin
            // icon.
            slab.Width -= g.Width;
            context.Graphics.DrawTextInFrame(skin.Shape.FontWord, shd.Text.WithA(0.6f), Owner.DisplayName, slab, TextAlignment.Center);
        }

        using (var p = new Pen(shd.Edge.WithA(0.5f), 1f))
        {
            p.SetDash(1, 1);
            context.Graphics.DrawLine(p, g.TopLeft, g.BottomLeft);
        }

        var ictx = new IconContext(context, RectangleF.FromCenter(g.Center, new Size(16, 16)), shd.Apex);
        // The free icon marks Interior-shaped pins and the stuck icon marks the ends of a stack.
        if (StackShape == PinStackShape.Interior)
            _pinFree.Draw(ictx);
        else
            _pinStuck.Draw(ictx);

        capsule.Draw(context.Graphics, Parts.TypicalForeground, shd, skin);
    }

    void DrawInsertionBoxes(Context context)
    {
        // Subscribing from Draw while dragging, with the handler removing itself after one paint,
        // makes the slot outlines last exactly one frame per draw.
        if (context.Control is Canvas can)
            can.AfterPaintObjects += AfterPaintObjectsHandler;
    }

    void AfterPaintObjectsHandler(object? sender, CanvasPaintEventArgs args)
    {
        // The visible frame grows by 50 units on each side, so cushions just off screen still
        // count.
        var framePlus = args.Canvas.VisibleFrame.AdjustSides(50);
        var doc = Owner.Document;
        if (doc is not null)
        {
            using var pen = new Pen(args.Skin.Shades[ShadeKind.Normal].Edge, 1f);
            pen.SetDash(2, 2);

            foreach (var obj in doc.Objects.Forwards)
            {
                if (obj is not Parameters.IPinCushion)
                    continue;
                if (!obj.Attributes.Bounds.Intersects(framePlus))
                    continue;

                var boxes = Parameters.Pins.GetInsertionSlots(obj, Pin);
                foreach (var box in boxes)
                {
                    // Each possible slot is outlined with a dashed rectangle drawn 2 units inside
                    // its bounds.
                    args.Graphics.Content.DrawRectangle(pen, box.Item1.AdjustSides(-2));
                }
            }
        }

        args.Canvas.AfterPaintObjects -= AfterPaintObjectsHandler;
    }
    #endregion

    #region Static utility
    /// <summary>
    /// Lays out all the pins for a given object.
    /// </summary>
    public static void LayoutPins(IDocumentObject obj)
    {
        // This does nothing for objects that are not pin cushions or have no pins.
        if (obj is not Parameters.IPinCushion cush || cush.Pins is null || cush.Pins.Count == 0)
            return;

        var bounds = obj.Attributes.Bounds;

        var pinListAbove = cush.Pins;
        var pinBoxAbove = bounds;
        // Above-stack boxes take the object's width and a height of 20 and go upward. Example: for
        // an object spanning Y 100 to 160, the boxes start at Y 80, then 60, and so on.
        pinBoxAbove.Height = 20;
        pinBoxAbove.Y -= 20;
        Parameters.IPin? topPin = null;
        foreach (var pin in pinListAbove.Above)
        {
            topPin = pin;
            // Setting PinningTarget here is what the drag code later reads to find which object to
            // lay out again.
            pin.PinningTarget = obj.InstanceId;
            pin.PinAttributes.StackBounds = pinBoxAbove;
            pin.PinAttributes.StackShape = PinStackShape.Interior;
            pinBoxAbove = pinBoxAbove.Move(0, -20);
        }
        if (topPin is not null)
            topPin.PinAttributes.StackShape = PinStackShape.Top;

        var pinListBelow = cush.Pins;
        var pinBoxBelow = bounds;
        pinBoxBelow.Height = 20;
        // Below-stack boxes start at the object's bottom edge and go downward in steps of 20; the
        // last one becomes the Bottom end.
        pinBoxBelow.Y = bounds.Bottom;
        Parameters.IPin? bottomPin = null;
        foreach (var pin in pinListBelow.Below)
        {
            bottomPin = pin;
            pin.PinningTarget = obj.InstanceId;
            pin.PinAttributes.StackBounds = pinBoxBelow;
            pin.PinAttributes.StackShape = PinStackShape.Interior;
            pinBoxBelow = pinBoxBelow.Move(0, 20);
        }
        if (bottomPin is not null)
            bottomPin.PinAttributes.StackShape = PinStackShape.Bottom;
    }

    /// <summary>
    /// Draws all the pins for a given object.
    /// </summary>
    public static int DrawPinsAbove(Context context, Skin skin, IDocumentObject obj)
    {
        // Returns how many pins were drawn, 0 for objects that are not cushions.
        if (obj is not Parameters.IPinCushion cush || cush.Pins is null)
            return 0;

        var count = 0;
        foreach (var pin in cush.Pins.Above)
        {
            count++;
            pin.PinAttributes.DrawForReal(context, skin);
        }

        return count;
    }

    /// <summary>
    /// Draws all the pins for a given object.
    /// </summary>
    public static int DrawPinsBelow(Context context, Skin skin, IDocumentObject obj)
    {
        if (obj is not Parameters.IPinCushion cush || cush.Pins is null)
            return 0;

        var count = 0;
        foreach (var pin in cush.Pins.Below)
        {
            count++;
            pin.PinAttributes.DrawForReal(context, skin);
        }

        return count;
    }
    #endregion
}
