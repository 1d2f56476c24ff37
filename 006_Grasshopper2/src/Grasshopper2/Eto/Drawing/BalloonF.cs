using Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Linq;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// Represents a balloon shape.
  /// </summary>
  public struct BalloonF
  {
    /// <summary>
    /// The default size of the balloon tip.
    /// </summary>
    public const int DefaultTipSize = 5;
    /// <summary>
    /// The default radius of the balloon corners.
    /// </summary>
    public const int DefaultCorners = 5;
    /// <summary>
    /// The default thickness of the balloon edge.
    /// </summary>
    public const int DefaultThickness = 3;

    private BalloonF(float corners, float thickness, float tipSize, RectangleF bounds, RectangleF apex)
    {
      Apex = apex;
      Bounds = bounds;
      Corners = corners;
      TipSize = tipSize;
      Thickness = thickness;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="BalloonF" /> structure.
    /// </summary>
    /// <param name="tip">The tip position of the balloon.</param>
    /// <param name="size">The size of the balloon.</param>
    public BalloonF(PointF tip, SizeF size) : this(tip, size, DefaultThickness, DefaultTipSize, DefaultCorners) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="BalloonF" /> structure.
    /// </summary>
    /// <param name="tip">The tip position of the balloon.</param>
    /// <param name="size">The size of the balloon.</param>
    /// <param name="thickness">The thickness of the balloon edge.</param>
    /// <param name="corners">The radius of the corners.</param>
    /// <param name="tipSize">Size of the tip.</param>
    public BalloonF(PointF tip, SizeF size, float thickness, float corners, float tipSize)
    {
      var w = Math.Abs(size.Width);
      var h = Math.Abs(size.Height);
      if (w.Equals(0) || h.Equals(0))
        throw new ArgumentException("Size may not be empty.");

      // Thickness is capped at 50. The tip half-width may not exceed half the width, and the
      // corner radius is kept small enough that the corners fit beside the tip and within half the
      // height.
      Thickness = thickness.Clip(0, 50);
      TipSize = tipSize.Clip(0.1f, +0.5f * w);
      // For example, with w = 40, h = 20 and TipSize = 5, corners may be at most min(10, 15),
      // which is 10.
      Corners = corners.Clip(0, Math.Min(+0.5f * h, 0.5f * (w - 2f * TipSize)));


      var x = tip.X - 0.5f * w;
      // The body sits above the tip, with its height, the tip length and the thickness stacked
      // upward from the tip point.
      var y = tip.Y - h - TipSize - Thickness;

      Apex = new RectangleF(x, y, w, h);
      // Bounds reaches Thickness lower than Apex, and that extra strip forms the visible edge
      // below the top face.
      Bounds = new RectangleF(x, y, w, h + Thickness);
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="BalloonF" /> structure.
    /// </summary>
    /// <param name="tip">The tip position of the balloon.</param>
    /// <param name="font">The font used to measure the balloon size.</param>
    /// <param name="text">The balloon contents.</param>
    public BalloonF(PointF tip, Font font, string text) : this(tip, font.MeasureString(text) + new SizeF(8f, 0)) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="BalloonF" /> structure.
    /// </summary>
    /// <param name="tip">The tip position of the balloon.</param>
    /// <param name="font">The font used to measure the balloon size.</param>
    /// <param name="text">The balloon contents.</param>
    /// <param name="thickness">The thickness of the balloon edge.</param>
    /// <param name="corners">The radius of the corners.</param>
    /// <param name="tipSize">Size of the tip.</param>
    public BalloonF(PointF tip, Font font, string text, float thickness, float corners, float tipSize) : this(tip, font.MeasureString(text) + new SizeF(8f, 0), thickness, corners, tipSize) { }

    /// <summary>
    /// The size of the balloon tip.
    /// </summary>
    public float TipSize { get; }
    /// <summary>
    /// The radius of the corners.
    /// </summary>
    public float Corners { get; }
    /// <summary>
    /// The thickness of the balloon.
    /// </summary>
    public float Thickness { get; }

    /// <summary>
    /// Gets the bounds of the balloon.
    /// </summary>
    public RectangleF Bounds { get; }
    /// <summary>
    /// Gets the bounds of the balloon apex.
    /// </summary>
    public RectangleF Apex { get; }

    /// <summary>
    /// Constructs a graphics path for this entire balloon.
    /// </summary>
    public GraphicsPath FormPath
    {
      get
      {
        var result = new GraphicsPath();
        if (Corners.Equals(0f))
        {
          result.AddLines(new[] { VertexAt(BalloonVertex.TipLeft), Bounds.BottomLeft, Bounds.TopLeft, Bounds.TopRight, Bounds.BottomRight, VertexAt(BalloonVertex.TipRight) });
        }
        else
        {
          // The corner arcs are added in this order so that the outline runs around the box and
          // ends at the lower right, where the tip lines continue it.
          result.AddArcLowerLeft(Bounds, Corners, true);
          result.AddArcUpperLeft(Bounds, Corners, true);
          result.AddArcUpperRight(Bounds, Corners, true);
          result.AddArcLowerRight(Bounds, Corners, true);
        }
        // The tip triangle joins the lower right back to the lower left through the tip point
        // below Bounds.
        result.AddLines(new[] { VertexAt(BalloonVertex.TipRight), VertexAt(BalloonVertex.TipMiddle), VertexAt(BalloonVertex.TipLeft) });


        result.CloseFigure();
        return result;
      }
    }

    /// <summary>
    /// Constructs a graphics path for the top portion of this balloon.
    /// </summary>
    public GraphicsPath ApexPath
    {
      get
      {
        var result = new GraphicsPath();
        if (Corners.Equals(0f))
        {
          // This is the same outline as the whole form, lifted by Thickness, so the top face
          // leaves the edge strip showing beneath it.
          result.AddLines(new[] { VertexAt(BalloonVertex.TipLeft).Move(0, -Thickness), Bounds.BottomLeft.Move(0, -Thickness), Bounds.TopLeft, Bounds.TopRight, Bounds.BottomRight.Move(0, -Thickness), VertexAt(BalloonVertex.TipRight).Move(0, -Thickness) });
        }
        else
        {
          result.AddArcLowerLeft(Apex, Corners, true);
          result.AddArcUpperLeft(Apex, Corners, true);
          result.AddArcUpperRight(Apex, Corners, true);
          result.AddArcLowerRight(Apex, Corners, true);
        }
        result.AddLines(new[] { VertexAt(BalloonVertex.TipRight).Move(0, -Thickness), VertexAt(BalloonVertex.TipMiddle).Move(0, -Thickness), VertexAt(BalloonVertex.TipLeft).Move(0, -Thickness) });


        result.CloseFigure();
        return result;
      }
    }

    /// <summary>
    /// Constructs a graphics path for the edge portion of this balloon.
    /// </summary>
    public GraphicsPath EdgePath
    {
      get
      {
        var result = new GraphicsPath();
        if (Corners.Equals(0f))
        {
          result.AddLines(new[] {
            Apex.BottomLeft,
            VertexAt(BalloonVertex.TipLeft).Move(0,-Thickness),
            VertexAt(BalloonVertex.TipMiddle).Move(0,-Thickness),
            VertexAt(BalloonVertex.TipRight).Move(0,-Thickness),
            Apex.BottomRight});
        }
        else
        {
          // Only the lower corners and the tip are traced, giving an open path along the bottom of
          // the top face for drawing the edge line.
          result.AddArcLowerLeft(Apex, Corners, false);

          result.AddLines(new[] {
            VertexAt(BalloonVertex.TipLeft).Move(0,-Thickness),
            VertexAt(BalloonVertex.TipMiddle).Move(0,-Thickness),
            VertexAt(BalloonVertex.TipRight).Move(0,-Thickness)});

          result.AddArcLowerRight(Apex, Corners, false);
        }

        return result;
      }
    }

    /// <summary>
    /// Constructs a graphics path that encompasses the shadow for the tip portion of this balloon.
    /// </summary>
    public GraphicsPath TipShadowPath
    {
      get
      {
        var result = new GraphicsPath();
        // With no thickness there is no strip to shade, so an empty path is returned.
        if (Thickness > 0)
        {
          // This quadrilateral fills the right half of the tip between its lifted and unlifted
          // positions.
          result.AddLines(new[] { VertexAt(BalloonVertex.TipMiddle), VertexAt(BalloonVertex.TipMiddle).Move(0, -Thickness), VertexAt(BalloonVertex.TipRight).Move(0, -Thickness), VertexAt(BalloonVertex.TipRight) });
          result.CloseFigure();
        }
        return result;
      }
    }

    /// <summary>
    /// Moves the balloon by the specified amount.
    /// </summary>
    /// <param name="dx">Amount along X to move.</param>
    /// <param name="dy">Amount along Y to move.</param>
    /// <returns>Returns the moved balloon.</returns>
    public BalloonF Move(float dx, float dy)
    {

      var bounds = Bounds.Move(dx, dy);
      var apex = Apex.Move(dx, dy);
      // The private constructor copies the already clipped values, so moving never re-clips them
      // or shifts the shape.
      return new BalloonF(Corners, Thickness, TipSize, bounds, apex);
    }
    /// <summary>
    /// Moves the balloon to the specified anchor position.
    /// </summary>
    /// <param name="anchor">Anchor position.</param>
    /// <returns>Returns the moved balloon.</returns>
    public BalloonF MoveTo(PointF anchor)
    {
      // MoveTo places the balloon by its tip point, which is TipSize below Bounds.
      var tip = VertexAt(BalloonVertex.TipMiddle);
      return Move(anchor.X - tip.X, anchor.Y - tip.Y);
    }


    /// <summary>
    /// Evaluates the point at vertex specified.
    /// </summary>
    /// <param name="vertex">Vertex to return.</param>
    /// <returns>Returns the vertex point.</returns>
    public PointF VertexAt(BalloonVertex vertex)
    {
      switch (vertex)
      {
        case BalloonVertex.UpperLeft00: return new PointF(Bounds.Left, Bounds.Top);
        case BalloonVertex.UpperLeftdx: return new PointF(Bounds.Left + Corners, Bounds.Top);
        case BalloonVertex.UpperLeftdy: return new PointF(Bounds.Left, Bounds.Top + Corners);
        case BalloonVertex.UpperRight00: return new PointF(Bounds.Right, Bounds.Top);
        case BalloonVertex.UpperRightdx: return new PointF(Bounds.Right - Corners, Bounds.Top);
        case BalloonVertex.UpperRightdy: return new PointF(Bounds.Right, Bounds.Top + Corners);
        case BalloonVertex.LowerRight00: return new PointF(Bounds.Right, Bounds.Bottom);
        case BalloonVertex.LowerRightdx: return new PointF(Bounds.Right - Corners, Bounds.Bottom);
        case BalloonVertex.LowerRightdy: return new PointF(Bounds.Right, Bounds.Bottom - Corners);
        case BalloonVertex.LowerLeft00: return new PointF(Bounds.Left, Bounds.Bottom);
        case BalloonVertex.LowerLeftdx: return new PointF(Bounds.Left + Corners, Bounds.Bottom);
        case BalloonVertex.LowerLeftdy: return new PointF(Bounds.Left, Bounds.Bottom - Corners);
        case BalloonVertex.TipMiddle: return new PointF(Bounds.MiddleX, Bounds.Bottom + TipSize);
        case BalloonVertex.TipLeft: return new PointF(Bounds.MiddleX - TipSize, Bounds.Bottom);
        case BalloonVertex.TipRight: return new PointF(Bounds.MiddleX + TipSize, Bounds.Bottom);
      }
      // Values outside BalloonVertex are rejected rather than mapped to a default point.
      throw new ArgumentOutOfRangeException(nameof(vertex), vertex, null);
    }
  }
}
