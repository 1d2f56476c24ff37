/*
 * Lays out a rectangular speech balloon whose triangular tip points at a given anchor, and builds
 * the GraphicsPath outlines used to draw it. The constructors clip the tip size, corner radius and
 * thickness against the box size. They then place two rectangles: Bounds, the full box including a
 * strip of Thickness at its bottom, and Apex, the same box without that strip. Every path and
 * vertex is derived from these rectangles and the three sizes when it is read, so moving a balloon
 * only needs both rectangles shifted together. All properties are get-only; Move and MoveTo return
 * new values.
 */
#pragma warning disable

using System;

using Grasshopper2;
using Grasshopper2.Extensions;

namespace Eto.Drawing
{
  /// <summary>
  /// Represents a speech/thought balloon.
  /// </summary>
  public struct BalloonF
  {
    /// <summary>
    /// Default size of the balloon tip.
    /// </summary>
    public const int DefaultTipSize = 5;

    /// <summary>
    /// Default radius of the balloon corners.
    /// </summary>
    public const int DefaultCorners = 5;

    /// <summary>
    /// Default thickness of the balloon box.
    /// </summary>
    public const int DefaultThickness = 3;

    /// <summary>
    /// Copies already-clipped values as they are, so Move keeps the exact sizes and the Thickness
    /// offset between Bounds and Apex.
    /// </summary>
    private BalloonF(float corners, float thickness, float tipSize, RectangleF bounds, RectangleF apex)
    {
      this.Apex = apex;
      this.Bounds = bounds;
      this.Corners = corners;
      this.TipSize = tipSize;
      this.Thickness = thickness;
    }

    public BalloonF(PointF tip, SizeF size)
      : this(tip, size, BalloonF.DefaultThickness, BalloonF.DefaultCorners, BalloonF.DefaultTipSize)
    {
    }

    public BalloonF(PointF tip, SizeF size, float thickness, float corners, float tipSize)
    {
      var width = Math.Abs(size.Width);
      var height = Math.Abs(size.Height);

      // Both dimensions are taken as absolute values, so negative sizes are accepted, but a zero
      // width or height throws.
      if (width.Equals(0) || height.Equals(0))
      {
        throw new ArgumentException("Size may not be empty.");
      }

      this.Thickness = thickness.Clip(0, 50);
      // The tip's half-width is given the range 0.1 to half the box width.
      this.TipSize = tipSize.Clip(0.1f, 0.5f * width);
      // The corner radius is limited so that a lower corner arc and the tip base, which spans
      // TipSize either side of the middle, fit along the bottom edge. For example, width 40 and
      // tip 5 allow corners up to 15, and height 20 caps that at 10.
      this.Corners = corners.Clip(0, Math.Min(0.5f * height, 0.5f * (width - (2 * this.TipSize))));

      // The box is placed so that TipMiddle comes back to tip. With tip (100,100), size 40×20 and
      // defaults 3/5/5, x=80 and y=72, so Apex is (80,72,40,20), Bounds is (80,72,40,23) with
      // bottom 95, and TipMiddle is (100,100).
      var x = tip.X - (0.5f * width);
      var y = tip.Y - height - this.TipSize - this.Thickness;
      this.Apex = new RectangleF(x, y, width, height);
      this.Bounds = new RectangleF(x, y, width, height + this.Thickness);
    }

    /// <summary>
    /// Eight units of horizontal padding are added to the measured text size; a measured height of
    /// zero still throws.
    /// </summary>
    public BalloonF(PointF tip, Font font, string text)
      : this(tip, font.MeasureString(text) + new SizeF(8, 0))
    {
    }

    public BalloonF(PointF tip, Font font, string text, float thickness, float corners, float tipSize)
      : this(tip, font.MeasureString(text) + new SizeF(8, 0), thickness, corners, tipSize)
    {
    }

    public float TipSize
    {
      get;
    }

    public float Corners
    {
      get;
    }

    public float Thickness
    {
      get;
    }

    public RectangleF Bounds
    {
      get;
    }

    public RectangleF Apex
    {
      get;
    }

    /// <summary>
    /// Defines a path that fills the entire balloon.
    /// </summary>
    public GraphicsPath FormPath
    {
      get
      {
        GraphicsPath path = new GraphicsPath();
        // Without rounding, the outline runs as straight lines from the tip's left base around the
        // four corners of Bounds; in both branches it then returns through the tip point and is
        // closed.
        if (this.Corners.Equals(0))
        {
          path.AddLines(
            this.VertexAt(BalloonVertex.TipLeft),
            this.Bounds.BottomLeft,
            this.Bounds.TopLeft,
            this.Bounds.TopRight,
            this.Bounds.BottomRight,
            this.VertexAt(BalloonVertex.TipRight));
        }
        else
        {
          path.AddArcLowerLeft(this.Bounds, this.Corners, true);
          path.AddArcUpperLeft(this.Bounds, this.Corners, true);
          path.AddArcUpperRight(this.Bounds, this.Corners, true);
          path.AddArcLowerRight(this.Bounds, this.Corners, true);
        }

        path.AddLines(
          this.VertexAt(BalloonVertex.TipRight),
          this.VertexAt(BalloonVertex.TipMiddle),
          this.VertexAt(BalloonVertex.TipLeft));

        path.CloseFigure();
        return path;
      }
    }

    /// <summary>
    /// Defines a path that fills the balloon, where instead of the top of the balloon, there is a cavity instead.
    /// </summary>
    public GraphicsPath ApexPath
    {
      get
      {
        GraphicsPath path = new GraphicsPath();
        // This is the FormPath outline raised by Thickness: the tip and lower edge are shifted up,
        // which puts the lower edge on Apex. Drawn over FormPath, it leaves a band of Thickness
        // visible along the bottom and tip.
        if (this.Corners.Equals(0))
        {
          path.AddLines(
            this.VertexAt(BalloonVertex.TipLeft).Move(0, -this.Thickness),
            this.Bounds.BottomLeft.Move(0, -this.Thickness),
            this.Bounds.TopLeft,
            this.Bounds.TopRight,
            this.Bounds.BottomRight.Move(0, -this.Thickness),
            this.VertexAt(BalloonVertex.TipRight).Move(0, -this.Thickness));
        }
        else
        {
          path.AddArcLowerLeft(this.Apex, this.Corners, true);
          path.AddArcUpperLeft(this.Apex, this.Corners, true);
          path.AddArcUpperRight(this.Apex, this.Corners, true);
          path.AddArcLowerRight(this.Apex, this.Corners, true);
        }

        path.AddLines(
          this.VertexAt(BalloonVertex.TipRight).Move(0, -this.Thickness),
          this.VertexAt(BalloonVertex.TipMiddle).Move(0, -this.Thickness),
          this.VertexAt(BalloonVertex.TipLeft).Move(0, -this.Thickness));

        path.CloseFigure();
        return path;
      }
    }

    /// <summary>
    /// Defines a path around the outer edge of the balloon. The mouth is open to accommodate the ApexPath.
    /// </summary>
    public GraphicsPath EdgePath
    {
      get
      {
        // The path is left open: it follows only the lower edge and tip of Apex, from the
        // lower-left corner to the lower-right.
        GraphicsPath path = new GraphicsPath();
        if (this.Corners.Equals(0))
        {
          path.AddLines(
            this.Apex.BottomLeft,
            this.VertexAt(BalloonVertex.TipLeft).Move(0, -this.Thickness),
            this.VertexAt(BalloonVertex.TipMiddle).Move(0, -this.Thickness),
            this.VertexAt(BalloonVertex.TipRight).Move(0, -this.Thickness),
            this.Apex.BottomRight);
        }
        else
        {
          path.AddArcLowerLeft(this.Apex, this.Corners, false);
          path.AddLines(
            this.VertexAt(BalloonVertex.TipLeft).Move(0, -this.Thickness),
            this.VertexAt(BalloonVertex.TipMiddle).Move(0, -this.Thickness),
            this.VertexAt(BalloonVertex.TipRight).Move(0, -this.Thickness));
          path.AddArcLowerRight(this.Apex, this.Corners, false);
        }

        return path;
      }
    }

    /// <summary>
    /// A shadow to accentuate the mouth.
    /// </summary>
    public GraphicsPath TipShadowPath
    {
      get
      {
        var path = new GraphicsPath();
        // A zero thickness gives an empty path.
        if (this.Thickness > 0)
        {
          // The quadrilateral lies between the tip's right-hand edge on FormPath and the same edge
          // raised by Thickness.
          path.AddLines(
            this.VertexAt(BalloonVertex.TipMiddle),
            this.VertexAt(BalloonVertex.TipMiddle).Move(0, -this.Thickness),
            this.VertexAt(BalloonVertex.TipRight).Move(0, -this.Thickness),
            this.VertexAt(BalloonVertex.TipRight));

          path.CloseFigure();
        }

        return path;
      }
    }

    /// <summary>
    /// Move an existing balloon by the given offset.
    /// </summary>
    public BalloonF Move(float dx, float dy)
    {
      var bounds = this.Bounds.Move(dx, dy);
      var apex = this.Apex.Move(dx, dy);
      return new BalloonF(this.Corners, this.Thickness, this.TipSize, bounds, apex);
    }

    /// <summary>
    /// Move an existing balloon so that its tip lies at the anchor.
    /// </summary>
    public BalloonF MoveTo(PointF anchor)
    {
      // The shift is measured from the current tip point so that TipMiddle lands exactly on
      // anchor.
      var middle = this.VertexAt(BalloonVertex.TipMiddle);
      return this.Move(anchor.X - middle.X, anchor.Y - middle.Y);
    }

    /// <summary>
    /// Get the absolute PointF value of a predefined vertex.
    /// </summary>
    public PointF VertexAt(BalloonVertex vertex)
    {
      switch (vertex)
      {
        // The "00" vertices are the corners of Bounds; the "dx" and "dy" vertices lie Corners away
        // from them along the horizontal or vertical edge.
        case BalloonVertex.UpperLeft00: return new PointF(this.Bounds.Left + 0, this.Bounds.Top + 0);
        case BalloonVertex.UpperLeftdx: return new PointF(this.Bounds.Left + this.Corners, this.Bounds.Top + 0);
        case BalloonVertex.UpperLeftdy: return new PointF(this.Bounds.Left + 0, this.Bounds.Top + this.Corners);

        case BalloonVertex.UpperRight00: return new PointF(this.Bounds.Right - 0, this.Bounds.Top + 0);
        case BalloonVertex.UpperRightdx: return new PointF(this.Bounds.Right - this.Corners, this.Bounds.Top + 0);
        case BalloonVertex.UpperRightdy: return new PointF(this.Bounds.Right - 0, this.Bounds.Top + this.Corners);

        case BalloonVertex.LowerRight00: return new PointF(this.Bounds.Right - 0, this.Bounds.Bottom - 0);
        case BalloonVertex.LowerRightdx: return new PointF(this.Bounds.Right - this.Corners, this.Bounds.Bottom - 0);
        case BalloonVertex.LowerRightdy: return new PointF(this.Bounds.Right - 0, this.Bounds.Bottom - this.Corners);

        case BalloonVertex.LowerLeft00: return new PointF(this.Bounds.Left + 0, this.Bounds.Bottom - 0);
        case BalloonVertex.LowerLeftdx: return new PointF(this.Bounds.Left + this.Corners, this.Bounds.Bottom - 0);
        case BalloonVertex.LowerLeftdy: return new PointF(this.Bounds.Left + 0, this.Bounds.Bottom - this.Corners);

        // Tip vertices hang from the bottom of Bounds: the base points sit TipSize either side of
        // the middle, and the point sits TipSize below it.
        case BalloonVertex.TipMiddle: return new PointF(this.Bounds.MiddleX, this.Bounds.Bottom + this.TipSize);

        case BalloonVertex.TipLeft: return new PointF(this.Bounds.MiddleX - this.TipSize, this.Bounds.Bottom);
        case BalloonVertex.TipRight: return new PointF(this.Bounds.MiddleX + this.TipSize, this.Bounds.Bottom);

        // Any enum value not handled above throws.
        default: throw new ArgumentOutOfRangeException("vertex", vertex, null);
      }
    }
  }
}
