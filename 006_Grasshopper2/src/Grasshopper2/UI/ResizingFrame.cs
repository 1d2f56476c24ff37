/*
 * Tracks one drag-resize of a rectangle, keeping Original fixed and recomputing Resized from it on
 * each mouse move. A Begin overload hit-tests the mouse against a border band of the rectangle to
 * decide which edges move, or the internal overload sets them directly. Continue then moves those
 * edges by the offset from the drag start, clips them to the minimum and maximum sizes, and
 * optionally snaps them to other canvas objects. The chosen snap is published to
 * Editor.Instance.Canvas for display. CursorAt uses the same band geometry as Begin to choose a
 * matching resize cursor.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;

namespace Grasshopper2.UI;

/// <summary>
/// Result of a resize drag.
/// </summary>
public class ResizingFrame
{
    /// <summary>
    /// When null, Continue skips snapping entirely, and the Snap helpers' non-null assertions rely
    /// on that check.
    /// </summary>
    private readonly SnappingConstraints? _snapConstraints;
    /// <summary>
    /// Optional snapping settings for this drag; each Snap helper falls back to
    /// SnappingSettings.Current when this is null.
    /// </summary>
    private readonly SnappingSettings? _snapSettings;

    /// <summary>
    /// Mouse position where the drag started; Continue measures every offset from here rather than
    /// from the previous move.
    /// </summary>
    private PointF _point0;

    public ResizingFrame(RectangleF original, SizeF min, SizeF max, SnappingConstraints? snappingConstraints = null, SnappingSettings? snappingSettings = null)
    {
        Original = original;
        // Resized starts equal to Original so it is meaningful before any Continue call.
        Resized = original;

        MinimumSize = min;
        MaximumSize = max;

        ResizeTopEdge = false;
        ResizeLeftEdge = false;
        ResizeRightEdge = false;
        ResizeBottomEdge = false;

        _point0 = PointF.Empty;

        _snapConstraints = snappingConstraints;
        _snapSettings = snappingSettings;
    }

    public RectangleF Original { get; }
    public RectangleF Resized { get; private set; }

    /// <summary>
    /// Each edge limit keeps the opposite side at its original position. For an Original spanning x
    /// 0 to 100 with widths 20 to 200, the left edge may move within -100..80 and the right edge
    /// within 20..200.
    /// </summary>
    private float MinimumLeft => Original.Right - MaximumSize.Width;
    private float MaximumLeft => Original.Right - MinimumSize.Width;

    private float MinimumRight => Original.Left + MinimumSize.Width;
    private float MaximumRight => Original.Left + MaximumSize.Width;

    /// <summary>
    /// Same rule vertically: the top edge moves against a fixed original bottom, and the bottom
    /// edge against a fixed original top.
    /// </summary>
    private float MinimumTop => Original.Bottom - MaximumSize.Height;
    private float MaximumTop => Original.Bottom - MinimumSize.Height;

    private float MinimumBottom => Original.Top + MinimumSize.Height;
    private float MaximumBottom => Original.Top + MaximumSize.Height;

    public SizeF MinimumSize { get; }
    public SizeF MaximumSize { get; }

    public bool ResizeTopEdge { get; private set; }
    public bool ResizeLeftEdge { get; private set; }
    public bool ResizeRightEdge { get; private set; }
    public bool ResizeBottomEdge { get; private set; }

    /// <summary>
    /// Uses the same padding thickness on all four sides.
    /// </summary>
    public bool Begin(PointF mouse, int edges)
        => Begin(mouse, new Padding(edges));
        
    public bool Begin(PointF mouse, Padding edges)
    {
        // Flags are cleared first, so a rejected hit leaves no edge active from an earlier drag.
        ResizeTopEdge = false;
        ResizeLeftEdge = false;
        ResizeRightEdge = false;
        ResizeBottomEdge = false;

        if (!Original.Contains(mouse, 0f))
            return false;
        
        // A hit must lie inside Original but outside outer, in the padding band along the border;
        // points inside outer return false and _point0 is left unchanged.
        RectangleF outer = Original.AdjustSides(-edges.Left, -edges.Top, -edges.Right, -edges.Bottom);
        if (outer.Contains(mouse, 0f))
            return false;

        _point0 = mouse;
        // inner is adjusted again by the same padding. Testing against inner rather than outer
        // widens the zone in which both a horizontal and a vertical flag get set, so a point in
        // the band near a corner grabs two edges.
        RectangleF inner = outer.AdjustSides(-edges.Left, -edges.Top, -edges.Right, -edges.Bottom);

        // The else-if means left and right, and likewise top and bottom, are never both set by
        // this overload.
        if (mouse.X <= inner.Left)
            ResizeLeftEdge = true;
        else if (mouse.X >= inner.Right)
            ResizeRightEdge = true;

        if (mouse.Y <= inner.Top)
            ResizeTopEdge = true;
        else if (mouse.Y >= inner.Bottom)
            ResizeBottomEdge = true;

        return true;
    }

    /// <summary>
    /// Sets the edge flags directly with no hit test. Unlike the Padding overload, opposite edges
    /// may both be flagged here.
    /// </summary>
    internal void Begin(PointF mouse, bool left, bool top, bool right, bool bottom)
    {
        ResizeLeftEdge = left;
        ResizeTopEdge = top;
        ResizeRightEdge = right;
        ResizeBottomEdge = bottom;

        _point0 = mouse;
    }

    public void Continue(PointF mouse)
    {
        // The offset is applied to Original, not to Resized, so each call recomputes the frame
        // from scratch instead of accumulating rounding.
        float ΔX = mouse.X - _point0.X;
        float ΔY = mouse.Y - _point0.Y;

        float top = Original.Top;
        float left = Original.Left;
        float right = Original.Right;
        float bottom = Original.Bottom;

        // Only flagged edges move, each clipped so the width or height stays within
        // MinimumSize..MaximumSize.
        if (ResizeLeftEdge)
            left = (left + ΔX).Clip(MinimumLeft, MaximumLeft);
        if (ResizeRightEdge)
            right = (right + ΔX).Clip(MinimumRight, MaximumRight);
        if (ResizeTopEdge)
            top = (top + ΔY).Clip(MinimumTop, MaximumTop);
        if (ResizeBottomEdge)
            bottom = (bottom + ΔY).Clip(MinimumBottom, MaximumBottom);

        // Snapping runs after clipping and only when the global canvas setting is on and
        // constraints were supplied.
        if (Settings.CanvasSnapToObjects && _snapConstraints != null)
        {
            if (ResizeLeftEdge)
            {
                // The left probe starts at the new left edge with unbounded width, while the right
                // probe is zero-width at the new right edge; the top and bottom probes below
                // follow the same pattern vertically.
                SnappingAction? snap = SnapLeft(new RectangleF(left, top, float.PositiveInfinity, bottom - top));
                if (snap != null)
                {
                    float newLeft = left + snap.ΔX;
                    // A snap that would push the edge past its size limits is discarded, and null
                    // is then published, clearing any earlier indicator.
                    if (newLeft < MinimumLeft || newLeft > MaximumLeft)
                        snap = null;
                    else
                        left = newLeft;
                }

                // SnapXAction is written even when null. When both horizontal flags are set, the
                // right-edge result written below replaces this one.
                Editor.Instance.Canvas.SnapXAction = snap;
            }
            if (ResizeRightEdge)
            {
                SnappingAction? snap = SnapRight(new RectangleF(right, top, 0, bottom - top));
                if (snap != null)
                {
                    float newRight = right + snap.ΔX;
                    if (newRight < MinimumRight || newRight > MaximumRight)
                        snap = null;
                    else
                        right = newRight;
                }

                Editor.Instance.Canvas.SnapXAction = snap;
            }
            if (ResizeTopEdge)
            {
                SnappingAction? snap = SnapTop(new RectangleF(left, top, right - left, float.PositiveInfinity));
                if (snap != null)
                {
                    float newTop = top + snap.ΔY;
                    if (newTop < MinimumTop || newTop > MaximumTop)
                        snap = null;
                    else
                        top = newTop;
                }

                Editor.Instance.Canvas.SnapYAction = snap;
            }
            if (ResizeBottomEdge)
            {
                SnappingAction? snap = SnapBottom(new RectangleF(left, bottom, right - left, 0));
                if (snap != null)
                {
                    float newBottom = bottom + snap.ΔY;
                    if (newBottom < MinimumBottom || newBottom > MaximumBottom)
                        snap = null;
                    else
                        bottom = newBottom;
                }

                Editor.Instance.Canvas.SnapYAction = snap;
            }
        }

        // The result is rebuilt from sides, so the fixed edges keep their original coordinates
        // exactly.
        Resized = RectangleF.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Each Snap helper gathers up to two candidates, edge alignment and gap spacing, each null
    /// when its option is off. It returns whichever one SnappingAction.SmallerMagnitude picks, and
    /// all candidates are searched within the canvas's visible frame.
    /// </summary>
    private SnappingAction? SnapLeft(RectangleF rec)
    {
        SnappingSettings settings = _snapSettings ?? SnappingSettings.Current;

        SnappingAction? snapEdges = null;
        if (settings.AlignLeftEdges)
            snapEdges = _snapConstraints!.SnapLeftEdges(Editor.Instance.Canvas.VisibleFrame, rec, settings.EdgeRadius);

        SnappingAction? snapGaps = null;
        if (settings.SpaceHorizontalGaps)
            snapGaps = _snapConstraints!.SnapHorizontalGaps(Editor.Instance.Canvas.VisibleFrame, rec, settings.EdgeRadius, settings.HorizontalGapSize, onTop: true);

        return SnappingAction.SmallerMagnitude(snapEdges, snapGaps);
    }

    private SnappingAction? SnapRight(RectangleF rec)
    {
        SnappingSettings settings = _snapSettings ?? SnappingSettings.Current;

        SnappingAction? snapEdges = null;
        if (settings.AlignRightEdges)
            snapEdges = _snapConstraints!.SnapRightEdges(Editor.Instance.Canvas.VisibleFrame, rec, settings.EdgeRadius);

        SnappingAction? snapGaps = null;
        if (settings.SpaceHorizontalGaps)
            snapGaps = _snapConstraints!.SnapHorizontalGaps(Editor.Instance.Canvas.VisibleFrame, rec, settings.EdgeRadius, settings.HorizontalGapSize, onTop: true);

        return SnappingAction.SmallerMagnitude(snapEdges, snapGaps);
    }

    /// <summary>
    /// Vertical counterpart of SnapLeft, using top-edge alignment and vertical gap spacing.
    /// </summary>
    private SnappingAction? SnapTop(RectangleF rec)
    {
        SnappingSettings settings = _snapSettings ?? SnappingSettings.Current;

        SnappingAction? snapEdges = null;
        if (settings.AlignTopEdges)
            snapEdges = _snapConstraints!.SnapTopEdges(Editor.Instance.Canvas.VisibleFrame, rec, settings.EdgeRadius);

        SnappingAction? snapGaps = null;
        if (settings.SpaceVerticalGaps)
            snapGaps = _snapConstraints!.SnapVerticalGaps(Editor.Instance.Canvas.VisibleFrame, rec, settings.EdgeRadius, settings.VerticalGapSize, onRight: true);

        return SnappingAction.SmallerMagnitude(snapEdges, snapGaps);
    }

    private SnappingAction? SnapBottom(RectangleF rec)
    {
        SnappingSettings settings = _snapSettings ?? SnappingSettings.Current;

        SnappingAction? snapEdges = null;
        if (settings.AlignBottomEdges)
            snapEdges = _snapConstraints!.SnapBottomEdges(Editor.Instance.Canvas.VisibleFrame, rec, settings.EdgeRadius);

        SnappingAction? snapGaps = null;
        if (settings.SpaceVerticalGaps)
            snapGaps = _snapConstraints!.SnapVerticalGaps(Editor.Instance.Canvas.VisibleFrame, rec, settings.EdgeRadius, settings.VerticalGapSize, onRight: true);

        return SnappingAction.SmallerMagnitude(snapEdges, snapGaps);
    }

    /// <summary>
    /// Returns the cursor to be displayed at this point to indicate a resizing operation, or null if no need
    /// for a dedicated resizing cursor.
    /// </summary>
    public Cursor? CursorAt(PointF mouse, Padding edges)
    {
        // Uses the same band test as Begin but has no Original.Contains check, so a point outside
        // Original also falls through to the side comparisons and gets a resize cursor.
        RectangleF outer = Original.AdjustSides(-edges.Left, -edges.Top, -edges.Right, -edges.Bottom);
        if (outer.Contains(mouse, 0f))
            return null;

        RectangleF inner = outer.AdjustSides(-edges.Left, -edges.Top, -edges.Right, -edges.Bottom);

        // Corners are checked before plain sides, so the widened corner zone against inner yields
        // diagonal cursors.
        if (mouse.X <= inner.Left)
        {
            if (mouse.Y <= inner.Top)
                return Cursors.SizeTopLeft;
            if (mouse.Y >= inner.Bottom)
                return Cursors.SizeBottomLeft;

            return Cursors.SizeLeft;
        }

        if (mouse.X >= inner.Right)
        {
            if (mouse.Y <= inner.Top)
                return Cursors.SizeTopRight;
            if (mouse.Y >= inner.Bottom)
                return Cursors.SizeBottomRight;

            return Cursors.SizeRight;
        }

        if (mouse.Y <= inner.Top)
            return Cursors.SizeTop;
        if (mouse.Y >= inner.Bottom)
            return Cursors.SizeBottom;

        return null;
    }
}
