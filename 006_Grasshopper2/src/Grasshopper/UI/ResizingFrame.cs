using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using static System.Math;

namespace Grasshopper.UI
{
  /// <summary>
  /// Resizes a rectangle by dragging its edges. Every drag step is measured against Original, not
  /// against the last Resized value, so rounding never builds up. Each changed edge is clamped so
  /// that width and height stay between MinimumSize and MaximumSize.
  /// </summary>
  public class ResizingFrame
  {
    PointF _point0;
    public ResizingFrame(RectangleF original, SizeF min, SizeF max)
    {
      Original = original;
      Resized = original;
      MinimumSize = min;
      MaximumSize = max;

      ResizeTopEdge = false;
      ResizeLeftEdge = false;
      ResizeRightEdge = false;
      ResizeBottomEdge = false;

      _point0 = PointF.Empty;
    }

    public RectangleF Original { get; }
    public RectangleF Resized { get; private set; }
    public SizeF MinimumSize { get; }
    public SizeF MaximumSize { get; }

    public bool ResizeTopEdge { get; private set; }
    public bool ResizeLeftEdge { get; private set; }
    public bool ResizeRightEdge { get; private set; }
    public bool ResizeBottomEdge { get; private set; }


    /// <summary>
    /// The single integer becomes a Padding of that same width on all four sides.
    /// </summary>
    public bool Begin(PointF mouse, int edges)
    {
      return Begin(mouse, new Padding(edges));
    }
    public bool Begin(PointF mouse, Padding edges)
    {
      // The edge flags are cleared first, so a refused grab leaves no edge from an earlier drag
      // still active.
      ResizeTopEdge = false;
      ResizeLeftEdge = false;
      ResizeRightEdge = false;
      ResizeBottomEdge = false;

      // If mouse is outside the bounds, no need to keep searching
      if (!Original.Contains(mouse, 0f))
      {
        return false;
      }

      // If mouse is inside the inner bounds, no need to keep searching
      var innerBounds = Original.AdjustSides(
        -edges.Left,
        -edges.Top,
        -edges.Right,
        -edges.Bottom);

      if (innerBounds.Contains(mouse, 0f))
      {
        return false;
      }

      // Now we know that the mouse is in the border, we can start the
      // resizing process, saving vital information about the grab location.

      _point0 = mouse;

      // The rectangle is shrunk a second time, so the grab band is two edge widths deep. For
      // example, with edges of 4 on a 100 wide frame starting at 0, a press at x 6 still counts as
      // the left edge.
      innerBounds = innerBounds.AdjustSides(
        -edges.Left,
        -edges.Top,
        -edges.Right,
        -edges.Bottom);

      // Left takes priority over right, and top over bottom, so at most one horizontal and one
      // vertical edge move. On a frame narrower than four edge widths, this means only the left
      // and top edges can ever be grabbed.
      if (mouse.X <= innerBounds.Left)
      {
        ResizeLeftEdge = true;
      }

      else if (mouse.X >= innerBounds.Right)
      {
        ResizeRightEdge = true;
      }

      if (mouse.Y <= innerBounds.Top)
      {
        ResizeTopEdge = true;
      }

      else if (mouse.Y >= innerBounds.Bottom)
      {
        ResizeBottomEdge = true;
      }

      return true;
    }
    /// <summary>
    /// Returns false when the clamped sides match Original exactly and Resized already equals
    /// Original. A drag back to the start therefore restores Resized to Original.
    /// </summary>
    public bool Continue(PointF mouse)
    {
      // Compute the delta mouse position from the start of the grab.

      var dx = mouse.X - _point0.X;
      var dy = mouse.Y - _point0.Y;

      // Resize sides as needed, precisely.

      var t = Original.Top;
      var l = Original.Left;
      var r = Original.Right;
      var b = Original.Bottom;

      if (ResizeLeftEdge)
      {
        l += dx;
        // The left edge may not pass Right minus the minimum width, nor move further out than
        // Right minus the maximum width. For example, with Right at 100 and widths from 20 to 80,
        // the left edge is held between 20 and 80.
        l = Min(l, Original.Right - MinimumSize.Width);
        l = Max(l, Original.Right - MaximumSize.Width);
      }

      if (ResizeRightEdge)
      {
        r += dx;
        r = Max(r, Original.Left + MinimumSize.Width);
        r = Min(r, Original.Left + MaximumSize.Width);
      }

      if (ResizeTopEdge)
      {
        t += dy;
        t = Min(t, Original.Bottom - MinimumSize.Height);
        t = Max(t, Original.Bottom - MaximumSize.Height);
      }

      if (ResizeBottomEdge)
      {
        b += dy;
        b = Max(b, Original.Top + MinimumSize.Height);
        b = Min(b, Original.Top + MaximumSize.Height);
      }

      // Exact float equality is used here. A drag that clamps back onto an original side counts as
      // no change.
      if (t.Equals(Original.Top))
      {
        if (l.Equals(Original.Left))
        {
          if (r.Equals(Original.Right))
          {
            if (b.Equals(Original.Bottom))
            {
              // Frame array is original shape. Return false indicating that no
              // change was made to the rectangle during this iteration.

              if (Resized.Equals(Original))
              {
                return false;
              }

              Resized = Original;
              return true;
            }
          }
        }
      }

        // If we made it to this point, we need to update the frame array.

      Resized = RectangleF.FromSides(l, t, r, b);

      return true;
    }
    public void End()
    {
      ResizeTopEdge = false;
      ResizeLeftEdge = false;
      ResizeRightEdge = false;
      ResizeBottomEdge = false;
    }

    /// <summary>
    /// Uses the same doubled inner band as Begin, so the cursor shown agrees with the edge a press
    /// would grab. There is no outer bounds test, so points outside the frame still get a resize
    /// cursor.
    /// </summary>
    public Cursor CursorAt(PointF mouse, Padding edges)
    {
      // If mouse is inside the inner bounds, no need to keep searching
      var innerBounds = Original.AdjustSides(
        -edges.Left,
        -edges.Top,
        -edges.Right,
        -edges.Bottom);

      if (innerBounds.Contains(mouse, 0f))
      {
        return null;
      }

      innerBounds = innerBounds.AdjustSides(
        -edges.Left,
        -edges.Top,
        -edges.Right,
        -edges.Bottom);

      // The corner checks run inside the left and right branches, so corners get diagonal cursors.
      // The X tests come first, which matches the priority in Begin.
      if (mouse.X <= innerBounds.Left)
      {
        if (mouse.Y <= innerBounds.Top)
        {
          return Cursors.SizeTopLeft;
        }

        if (mouse.Y >= innerBounds.Bottom)
        {
          return Cursors.SizeBottomLeft;
        }

        return Cursors.SizeLeft;
      }

      else if (mouse.X >= innerBounds.Right)
      {
        if (mouse.Y <= innerBounds.Top)
        {
          return Cursors.SizeTopRight;
        }

        if (mouse.Y >= innerBounds.Bottom)
        {
          return Cursors.SizeBottomRight;
        }

        return Cursors.SizeRight;
      }

      else
      {
        if (mouse.Y <= innerBounds.Top)
        {
          return Cursors.SizeTop;
        }

        if (mouse.Y >= innerBounds.Bottom)
        {
          return Cursors.SizeBottom;
        }
      }

      return null;
    }
  }
}
