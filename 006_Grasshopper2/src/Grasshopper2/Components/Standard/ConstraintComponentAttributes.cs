/*
 * Draws a constraint component as a box holding a scaled preview of its sketch, with a corner grip
 * that resizes it and a double-click that opens a floating sketch editor. The chosen size is kept
 * in the owner's custom values, and LayoutCentralBox rebuilds the box from it, centred on the
 * pivot. The mouse hooks run in order: a press on the grip captures the mouse and snapshots undo
 * state, each drag rewrites the stored size and the pivot, and the release adds a single undo
 * record. The open editor window is kept in _editor, and closing it adds one undo record covering
 * all edits.
 */
using System;
using System.Linq;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Constraints;
using rg = Eto.Drawing;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Components.Standard {

internal sealed partial class ConstraintComponentAttributes : ComponentAttributes {

    /// <summary>
    /// Hooks are attached once here, and the responder then sends every mouse event for this
    /// component through them.
    /// </summary>
    public ConstraintComponentAttributes(ConstraintComponent owner): base(owner) {
        Owner = owner;
        Responder.MouseDownHook += MouseDownHook;
        Responder.MouseDragHook += MouseDragHook;
        Responder.MouseUpHook += MouseUpHook;
        Responder.MouseDoubleClickHook += MouseDoubleClickHook;
    }

    /// <summary>
    /// Hides the base Owner with the concrete component type, so Sketch, FigureScript, SetSketch
    /// and CustomValues can be reached without casts.
    /// </summary>
    public new ConstraintComponent Owner { get; }

    /// <summary>
    /// DefaultSize applies when no size has been stored, and MinimumSize clamps both layout and
    /// dragging.
    /// </summary>
    static readonly rg::SizeF DefaultSize = new rg::SizeF(240, 180);
    static readonly rg::SizeF MinimumSize = new rg::SizeF(120, 90);
    const string SizeKey = "CS.Size";
    /// <summary>
    /// SketchPadding insets the sketch frame from the central box, SketchMargin insets the drawing
    /// area again inside that frame, and ResizeHandle is the side of the square that holds the
    /// triangular grip.
    /// </summary>
    const float SketchPadding = 6;
    const float SketchMargin = 10;
    const float ResizeHandle = 14;

    /// <summary>
    /// The getter falls back to DefaultSize when nothing is stored; the setter ignores empty sizes,
    /// so a zero size can never overwrite a stored one.
    /// </summary>
    rg::SizeF StoredSize {
        get => Owner.CustomValues.Get(SizeKey, DefaultSize);
        set {
            if (value.IsEmpty) {
                return;
            }
            Owner.CustomValues.Set(SizeKey, value);
        }
    }

    /// <summary>
    /// Width comes from the stored size clamped to the minimum, and height is also at least 20 px
    /// per row of the larger parameter count. For example, a stored size of 100x60 with 6 inputs
    /// and 2 outputs becomes 120x90, then a height of 120, giving a 120x120 box.
    /// </summary>
    protected override void LayoutCentralBox(rg::Font font) {
        const int rowPitch = 20;
        var size = rg::SizeF.Max(MinimumSize, StoredSize);
        int minimumHeight = rowPitch * Math.Max(Owner.Parameters.InputCount, Owner.Parameters.OutputCount);
        float height = Math.Max(size.Height, minimumHeight);
        var origin = Pivot.ToPoint();
        // Flooring places the box edges on whole pixels around the pivot.
        float left = (float)Math.Floor(origin.X - size.Width * 0.5f);
        float top = (float)Math.Floor(origin.Y - height * 0.5f);
        CentralBox = new rg::RectangleF(left, top, size.Width, height);
        ContentBox = rg::RectangleF.FromCenter(CentralBox.Center, new rg::SizeF(24, 24));
    }

    /// <summary>
    /// The sketch frame sits 6 px inside the central box on every side, and the drawing, hit tests
    /// and double-click all use it.
    /// </summary>
    rg::RectangleF SketchBounds => CentralBox.AdjustSides(-SketchPadding);

    protected override void DrawContent(
        Context context,
        Skin skin,
        Capsule capsule,
        Shade shade) {
        rg::RectangleF framing = SketchBounds;
        context.Graphics.FillRectangle(shade.Apex, framing);
        // The clip keeps sketch lines inside the frame, and it is reset before the shadow, the
        // border and the grip are drawn.
        context.Graphics.SetClip(framing);
        DrawSketch(context, framing, shade);
        context.Graphics.ResetClip();
        context.Graphics.DrawInsideShadow(framing, ShadowEdge.Interior, ShadowSize.Medium);
        context.Graphics.DrawRectangle(shade.EdgePen, framing);
        DrawResizeHandle(context, shade, framing);
    }

    /// <summary>
    /// Fits the sketch's bounding box into the frame less its margin with one uniform scale,
    /// centred, with Y flipped because screen Y grows downward.
    /// </summary>
    void DrawSketch(Context context, rg::RectangleF frame, Shade shade) {
        Sketch sketch = Owner.Sketch;
        (double minimumX, double minimumY, double maximumX, double maximumY) =
            SketchShapes.Bounds(sketch);
        var drawing = frame.AdjustSides(-SketchMargin);
        double span = Math.Max(maximumX - minimumX, maximumY - minimumY);
        // Taking the smaller axis ratio makes both extents fit, and each extent is floored at 1e-9
        // so a flat sketch never divides by zero. For example, a 200x140 area and a 50-by-10
        // sketch give min(4, 14) = 4. When both extents are negligible (a single point, say), the
        // scale becomes a tenth of the smaller side, 14 here.
        double scale = span > 1e-9
            ? Math.Min(
                drawing.Width / Math.Max(maximumX - minimumX, 1e-9),
                drawing.Height / Math.Max(maximumY - minimumY, 1e-9))
            : Math.Min(drawing.Width, drawing.Height) / 10.0;
        double midX = 0.5 * (minimumX + maximumX);
        double midY = 0.5 * (minimumY + maximumY);
        var centre = drawing.Center;
        // Maps a sketch coordinate to screen by offsetting it from the bounding-box middle,
        // scaling, and adding it to the area centre, subtracting in Y.
        rg::PointF Pos((double X, double Y) p) => new rg::PointF(
            (float)(centre.X + (p.X - midX) * scale),
            (float)(centre.Y - (p.Y - midY) * scale));
        // One grid cell equals one sketch unit in pixels, anchored at the sketch origin; a zero,
        // negative, NaN or infinite scale skips the grid.
        if ((float)scale is float gridSpacing && gridSpacing > 0 && !float.IsInfinity(gridSpacing)) {
            var grid = OrthoGrid.DefaultTight;
            grid.Setup(frame, Pos((0, 0)), new rg::SizeF(gridSpacing, gridSpacing));
            grid.Draw(context, GridElements.All);
        }
        var g = context.Graphics;
        using var pen = new rg::Pen(shade.Edge, 1.5f);
        using var construction = new rg::Pen(shade.Edge.WithA(0.9f), 1f);
        // Construction entities get this thinner dashed pen, and all other entities get the 1.5 px
        // solid pen.
        construction.SetDash(2f, 2);
        // Points are excluded here and drawn below; a shape that yields fewer than two vertices is
        // not drawn.
        foreach (Entity entity in sketch.Entities.Where(e => e is not Point)) {
            rg::PointF[] vertices = SketchShapes.Shape(sketch, entity).Select(Pos).ToArray();
            if (vertices.Length > 1) {
                g.DrawLines(
                    SketchConventions.IsConstruction(sketch, entity) ? construction : pen,
                    vertices);
            }
        }
        foreach (Point p in sketch.Entities.OfType<Point>()) {
            // Only points whose X is fixed, other than the origin, get a diamond, and unfixed
            // points are left invisible.
            if (p.Id != sketch.Origin.Id && sketch.IsFixed(p.X)) {
                g.FillDiamond(shade.Edge, Pos((sketch[p.X], sketch[p.Y])), 3);
            }
        }
        // The origin marker is a 6 px pink square with a 3 px inner square in the background
        // colour, drawn last so it stays on top.
        var origin = Pos((0, 0));
        g.FillRectangle(OpenColor.Pink6, rg::RectangleF.FromCenter(origin, new rg::SizeF(6, 6)));
        g.FillRectangle(shade.Apex, rg::RectangleF.FromCenter(origin, new rg::SizeF(3, 3)));
    }

    /// <summary>
    /// A 14x14 square in the frame's bottom-right corner, shared by drawing and hit testing.
    /// </summary>
    rg::RectangleF ResizeHandleBox(rg::RectangleF frame) {
        return new rg::RectangleF(
            frame.Right - ResizeHandle,
            frame.Bottom - ResizeHandle,
            ResizeHandle,
            ResizeHandle);
    }

    /// <summary>
    /// Only the lower-right triangle of that square counts: the point must lie on or beyond the
    /// diagonal from its top-right to its bottom-left corner. For example, an offset of (3, 3)
    /// gives 6 &lt; 14 and misses, while (10, 8) gives 18 and hits.
    /// </summary>
    bool IsInsideResizeHandle(rg::RectangleF frame, rg::PointF p) {
        rg::RectangleF hand = ResizeHandleBox(frame);
        if (!hand.Contains(p)) {
            return false;
        }
        float dx = p.X - hand.Left;
        float dy = p.Y - hand.Top;
        return dx + dy >= ResizeHandle;
    }

    /// <summary>
    /// Fills the same triangle that the hit test accepts, then draws three grip strokes parallel to
    /// its diagonal at offsets of 4, 7 and SketchMargin (10) from the corner.
    /// </summary>
    void DrawResizeHandle(Context context, Shade shade, rg::RectangleF frame) {
        rg::RectangleF hand = ResizeHandleBox(frame);
        context.Graphics.FillPolygon(shade.Edge, hand.TopRight, hand.BottomRight, hand.BottomLeft);
        using var grip = new rg::Pen(shade.Apex.WithA(0.7f), 1f) {
            LineCap = rg::PenLineCap.Round
        };
        context.Graphics.DrawLine(
            grip,
            hand.TopRight.Move(-1, 4),
            hand.BottomLeft.Move(4, -1));
        context.Graphics.DrawLine(
            grip,
            hand.TopRight.Move(-1, 7),
            hand.BottomLeft.Move(7, -1));
        context.Graphics.DrawLine(
            grip,
            hand.TopRight.Move(-1, SketchMargin),
            hand.BottomLeft.Move(SketchMargin, -1));
    }

    /// <summary>
    /// Resize state lives from the press to the release. _resized records whether any drag
    /// happened, _down is the press point, and the start size and corner are snapshots of the box
    /// at the press.
    /// </summary>
    bool _resizing;
    bool _resized;
    rg::PointF _down;
    rg::SizeF _startSize;
    rg::PointF _startCorner;
    /// <summary>
    /// Undo actions are built at the press so they hold the pre-drag custom values and pivot.
    /// </summary>
    CustomValueAction _undoCustom;
    PivotAction _undoPivot;

    Response MouseDownHook(ResponseMouseArgs e) {
        // Only a primary-button press inside the grip triangle starts a resize; Capture routes the
        // following drag and release here.
        if (e.Buttons != global::Eto.Forms.MouseButtons.Primary || !IsInsideResizeHandle(SketchBounds, e.ContentLocation)) {
            return Response.Ignored;
        }
        _resizing = true;
        _resized = false;
        _down = e.ContentLocation;
        _startSize = CentralBox.Size;
        // The top-left is rounded, and the drag keeps this corner fixed while the pivot moves.
        _startCorner = CentralBox.TopLeft.Round();
        _undoCustom = new CustomValueAction(Owner, "*", Effects.ExpireLayout);
        _undoPivot = new PivotAction(Owner);
        return Response.Capture;
    }

    Response MouseDragHook(ResponseMouseArgs e) {
        if (!_resizing) {
            return Response.Ignored;
        }
        // The size follows the pointer from the press point, never below the minimum. The box is
        // centred on the pivot, so the pivot moves by half the growth and the top-left corner stays.
        var p = e.ContentLocation;
        // For example, a start size of 240x180 with the pointer moved by (+30, -100) gives 270x80,
        // which is clamped to 270x90.
        var size = rg::SizeF.Max(MinimumSize, new rg::SizeF(_startSize.Width + p.X - _down.X, _startSize.Height + p.Y - _down.Y));
        StoredSize = size;
        Pivot = new rg::PointF(_startCorner.X + 0.5f * size.Width, _startCorner.Y + 0.5f * size.Height);
        _resized = true;
        // Forces LayoutCentralBox to run again with the new stored size.
        InvalidateLayout();
        return Response.Handled;
    }

    /// <summary>
    /// A press and release without any drag adds no undo record. Otherwise the custom-value and
    /// pivot actions become one "Resize" record, and both are cleared either way.
    /// </summary>
    Response MouseUpHook(ResponseMouseArgs e) {
        if (!_resizing) {
            return Response.Ignored;
        }
        _resizing = false;
        if (_resized && _undoCustom != null) {
            Owner.AddUndoRecord(new Record(
                new VerbNoun("Resize", "Constraint Sketch"),
                _undoCustom,
                _undoPivot));
        }
        _undoCustom = null;
        _undoPivot = null;
        return Response.Release;
    }

    /// <summary>
    /// The open editor window, or null; at most one exists for these attributes.
    /// </summary>
    global::Eto.Forms.Form _editor;

    Response MouseDoubleClickHook(ResponseMouseArgs args) {
        // The grip is excluded, so a double-click on it does not open the editor.
        if (!SketchBounds.Contains(args.ContentLocation)
            || IsInsideResizeHandle(SketchBounds, args.ContentLocation)) {
            return Response.Ignored;
        }
        if (_editor is not null) {
            _editor.BringToFront();
            return Response.Handled;
        }
        // The sketch snapshot is taken before any edit so undo can restore it, and inputChanges
        // gathers the actions SetSketch produces while editing.
        var before = new SketchAction(Owner);
        var inputChanges = new ActionList();
        bool edited = false;
        var editor = new SketchEditor(Owner.Sketch) {
            FigureScript = Owner.FigureScript,
        };
        // Each edit is pushed to the component right away, and the flag decides whether closing
        // adds an undo record.
        editor.SketchChanged += (sender, e) => {
            edited = true;
            Owner.SetSketch(editor.Sketch, inputChanges);
        };
        editor.FigureScriptChanged += (sender, e) => {
            edited = true;
            Owner.FigureScript = editor.FigureScript;
        };
        _editor = new global::Eto.Forms.Form {
            Title = Owner.Nomen.Name,
            ShowInTaskbar = false,
            Minimizable = false,
            Maximizable = true,
            Resizable = true,
            MinimumSize = editor.MinimumContentSize,
            Content = editor,
            Owner = UI.Editor.ThisOrRhino,
        };
        // On close, the before-snapshot comes first in the record and the input changes follow it,
        // and clearing _editor lets the next double-click open a new window.
        _editor.Closed += (sender, e) => {
            editor.CloseFigure();
            if (edited) {
                Owner.AddUndoRecord(new Record(
                    new VerbNoun("Edit", "Sketch"),
                    new Grasshopper2.Undo.Action[] { before }.Concat(inputChanges.Actions).ToArray()));
            }
            _editor = null;
        };
        _editor.Show();
        // The window's frame size (outer minus client) is added to the editor's minimum content
        // size, so the client area cannot shrink below what the editor needs.
        _editor.MinimumSize = editor.MinimumContentSize + (_editor.Size - _editor.ClientSize);
        return Response.Handled;
    }
}
}
