using Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using Eto.Forms;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// A rounded rectangle with a raised lower band of height Thickness, drawn as an upper face
  /// (Apex) above a side face (Side).
  /// </summary>
  public struct SlabF
  {
    #region Constructors

    /// <summary>
    /// Stores its values without clipping; only callers that already hold values checked by the
    /// public constructor use it.
    /// </summary>
    private SlabF(CornerRadii corners, float thickness, RectangleF bounds)
    {
      Bounds = bounds;
      Corners = corners;
      Thickness = thickness;
    }


    public SlabF(RectangleF bounds)
      : this(bounds, 0.0f, (CornerRadii)0.0f) { }


    /// <summary>
    /// The bounds are made increasing first, and the radii are clipped to half of the smaller side,
    /// so a 20 by 10 box allows radii of at most 5.
    /// </summary>
    public SlabF(RectangleF bounds, float thickness, CornerRadii corners)
    {
      Bounds = bounds.MakeIncreasing();
      Corners = corners.Clip(0, 0.5f * Math.Min(Bounds.Width, Bounds.Height));

      // These use the clipped Corners to cap Thickness at the straight height left on the
      // shorter side.
      float da = Bounds.Height - Corners.UpperLeft - Corners.LowerLeft;
      float db = Bounds.Height - Corners.UpperRight - Corners.LowerRight;
      var max = Math.Min(da, db);
      Thickness = thickness.Clip(0, max);
    }

    #endregion

    #region Public properties

    /// <summary>
    /// The outer bounds of the rectangle. Maintained on the x range [left,right] and y range [top,bottom], independent of the current thickness.
    /// </summary>
    public RectangleF Bounds { get; }


    /// <summary>
    /// The foremost surface of the rectangle. This is always defined regardless of thickness.
    /// </summary>
    public RectangleF Apex
    {
      get
      {
        if (Thickness <= 0)
        {
          return Bounds;
        }

        // A thickness of 10 moves the apex up 10 units off the bounds bottom.
        return new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height - Thickness);
      }
    }


    /// <summary>
    /// The rectangle on the side of the rectangle. This is undefined when the thickness is zero.
    /// </summary>
    public RectangleF Side
    {
      get
      {
        if (Thickness <= 0)
        {
          return new RectangleF(Bounds.Left, Bounds.Bottom, Bounds.Width, 0);
        }

        // A thickness of 10 moves the side up from the bounds bottom, 10 units.
        return new RectangleF(Bounds.X, Bounds.Bottom - Thickness, Bounds.Width, Thickness);
      }
    }

    public CornerRadii Corners { get; }

    public float Thickness { get; }

    #endregion

    #region Derived methods

    public SlabF WithCorners(CornerRadii corners)
    {
      return new SlabF(Bounds, Thickness, corners);
    }


    /// <summary>
    /// The outline of the whole slab, side included.
    /// </summary>
    public GraphicsPath FormPath => Bounds.ToRoundedRectangle(Corners);




    /// <summary>
    /// The line where the apex meets the side, bent around the lower corners; null when there is no
    /// thickness.
    /// </summary>
    public GraphicsPath EdgePath
    {
      get
      {
        if (Thickness == 0)
        {
          return null;
        }

        var result = new GraphicsPath();

        if (Corners.LowerLeft.Equals(0) && Corners.LowerRight.Equals(0))
        {
          // A single line is sufficient.
          result.AddLine(Bounds.Left, Bounds.Bottom - Thickness, Bounds.Right, Bounds.Bottom - Thickness);
        }
        else
        {
          // In addition to the line the edge includes up to two arcs.

          var arcRight = ArcAt(SlabArc.EdgeRight);
          var arcLeft = ArcAt(SlabArc.EdgeLeft);
          // The end of each edge arc at 90 degrees is where the straight edge line joins it.
          var upperRight = arcRight.PointAt(90);
          var upperLeft = arcLeft.PointAt(90);

          if (Corners.LowerRight > 0)
          {
            result.AddArc(arcRight);
          }

          result.AddLine(upperRight, upperLeft);

          if (Corners.LowerLeft > 0)
          {
            result.AddArc(arcLeft);
          }
        }

        return result;
      }
    }

    public GraphicsPath ApexPath => Apex.ToRoundedRectangle(Corners);


    /// <summary>
    /// The side shape, raised by the larger lower radius so its lower corners can take both radii;
    /// null when there is no thickness.
    /// </summary>
    public GraphicsPath SidePath
    {
      get
      {
        if (Thickness.Equals(0))
        {
          return null;
        }

        var path = Side.AdjustSides(0, Math.Max(Corners.LowerLeft, Corners.LowerRight), 0, 0).ToRoundedRectangle(
          new CornerRadii(0, Corners.LowerLeft, 0, Corners.LowerRight)
        );
        return path;
      }
    }


    /// <summary>
    /// The side face traced as a closed band with both rounded ends, going along the bottom, up the
    /// right side, back along the upper edge and down the left.
    /// </summary>
    public GraphicsPath SidePathExact
    {
      get
      {
        if (Thickness.Equals(0))
        {
          return null;
        }

        var path = new GraphicsPath();
        if (Corners.LowerLeft.Equals(0) && Corners.LowerRight.Equals(0))
        {
          // A rectangle is sufficient
          path.AddRectangle(Side);
        }
        else
        {
          float left = Bounds.Left;
          float right = Bounds.Right;
          float xLeft = left + Corners.LowerLeft;
          float xRight = right - Corners.LowerRight;

          float top = Bounds.Bottom;
          float tLeft = top - Corners.LowerLeft;
          float tRight = top - Corners.LowerRight;

          // A radius of zero gives no arc, so only the lines are added.
          if (!left.Equals(xLeft))
          {
            path.AddArc(new ArcF(xLeft, tLeft, Corners.LowerLeft, 180, -90));
          }
          path.AddLine(xLeft, top, xRight, top);
          if (!xRight.Equals(right))
          {
            path.AddArc(new ArcF(xRight, tRight, Corners.LowerRight, 90, -90));
          }

          path.AddLine(right, tRight, right, tRight - Thickness);

          if (!xRight.Equals(right))
          {
            path.AddArc(new ArcF(xRight, tRight - Thickness, Corners.LowerRight, 0, 90));
          }
          path.AddLine(xRight, top - Thickness, xLeft, top - Thickness);

          if (!left.Equals(xLeft))
          {
            path.AddArc(new ArcF(xLeft, tLeft - Thickness, Corners.LowerLeft, 90, 90));
          }
          path.AddLine(left, tLeft - Thickness, left, tLeft);
        }
        
        return path;
      }
    }

    /// <summary>
    /// Create a message bar based on this slab, and drawn on top.
    /// </summary>
    /// <param name="height">The height of the bar.</param>
    /// <param name="path">The path outlining the bar including whatever rounding has been specified on the upper two corners</param>
    /// <param name="bounds">The rectangular cleanup needed to get all the corner artefacts out of the view.</param>
    /// <returns>False if the height is zero or less.</returns>
    public bool MessageBar(float height, out GraphicsPath path, out RectangleF bounds)
    {
      if (height <= 0)
      {
        path = null;
        bounds = RectangleF.Empty;
        return false;
      }

      // The height of the slab is set above any corners
      var top = Bounds.Height - Math.Max(Corners.LowerLeft, Corners.LowerRight);
      height = Math.Min(height, top);

      // 6 points required for rounded messaging bars. 
      var points = new PointF[6];
      points[0] = VertexAt(SlabVertex.UpperLeftdx); // First point at the beginning of the upper left corner arc.
      points[1] = VertexAt(SlabVertex.UpperRightdx); // Second point at the end of the upper right corner arc (start of arc)
      points[2] = VertexAt(SlabVertex.UpperRightdy); // Third point at the end of the upper right corner arc (end of arc)
      points[3] = VertexAt(SlabVertex.UpperRight00).Move(0, height);
      points[4] = VertexAt(SlabVertex.UpperLeft00).Move(0, height);
      points[5] = VertexAt(SlabVertex.UpperLeftdy);

      // Exception 1: The height of the message bar is less than any corner radii. The radius have to be reduced and collapsed into something like a triangle.
      if (height < Corners.UpperRight)
      {
        var halfWidth = FilletHalfWidth(Corners.UpperRight, height);
        points[2] = new PointF(points[1].X + halfWidth, points[1].Y + height);
        points[3] = points[2];
      }
      if (height < Corners.UpperLeft)
      {
        var halfWidth = FilletHalfWidth(Corners.UpperLeft, height);
        points[4] = new PointF(points[0].X - halfWidth, points[0].Y + height);
        points[5] = points[4];
      }

      // We now have 6 points OR 5 points (if the message bar height reduces the corners to points) The invariant is that the start and end, and middle point as well as the
      // top and bottom line in the bar are defined.

      path = new GraphicsPath();
      // Equal points mean the upper radii meet in the middle, and a zero length line is skipped.
      if (!points[0].Equals(points[1]))
      {
        path.AddLine(points[0], points[1]);
      }

      if (Corners.UpperRight > 0)
      {
        if (points[2].Equals(points[3]))
        {
          path.AddArc(ArcF.CreateTangent(points[1], points[2], new SizeF(1, 0)));
        }
        else
        {
          path.AddArcUpperRight(Bounds, Corners.UpperRight, true);
        }
      }

      if (points[2].Y < points[3].Y)
      {
        path.AddLine(points[2], points[3]);
      }

      path.AddLine(points[3], points[4]);

      if (points[5].Y < points[4].Y)
      {
        path.AddLine(points[4], points[5]);
      }

      if (Corners.UpperLeft > 0)
      {
        if (points[4].Equals(points[5]))
        {
          path.AddArc(ArcF.CreateTangent(points[0], points[5], new SizeF(-1, 0)).Reverse());
        }
        else
        {
          path.AddArcUpperLeft(Bounds, Corners.UpperLeft, true);
        }
      }

      // The cleanup area reaches from the left end of the bar bottom to the right end, so it
      // covers the widened corners too.
      bounds = RectangleF.FromSides(points[4].X, points[0].Y, points[2].X, points[3].Y);

      return true;
    }

    /// <summary>
    /// The horizontal distance from a fillet's vertical tangent to where its arc meets a line
    /// height below the top. For a radius of 10 and a height of 5 this gives 10 * sqrt(1 - 0.25),
    /// about 8.66.
    /// </summary>
    private static float FilletHalfWidth(float radius, float height)
    {
      if (height >= radius)
      {
        // A height at or above the radius returns 1 here, not the radius.
        return 1;
      }

      double invertedFactor = 1 - height / radius;
      double factor = Math.Sqrt(1 - invertedFactor * invertedFactor);
      return radius * (float)factor;
    }

    


    public SlabF Move(float dx, float dy)
    {
      var bounds = Bounds.Move(dx, dy);

      return new SlabF(Corners, Thickness, bounds);
    }

    public SlabF MoveTo(PointF anchor)
    {
      return Move(anchor.X - Bounds.X, anchor.Y - Bounds.Y);
    }

    /// <summary>
    /// Pushes the top down by factor times Thickness and takes the same amount off the thickness,
    /// so the bottom stays in place; a factor of 1 flattens the slab fully.
    /// </summary>
    public SlabF Depress(float factor)
    {
      if (factor.Equals(0))
      {
        return this;
      }

      if (Thickness.Equals(0))
      {
        return this;
      }

      float dy = Thickness * factor;
      float newThickness = Math.Max(0, Thickness - dy);

      var newBounds = new RectangleF(Bounds.X, Bounds.Y + dy, Bounds.Width, Bounds.Height - dy);

      return new SlabF(Corners, newThickness, newBounds);
    }

    /// <summary>
    /// The parameter runs from 0 at the top to 1 at the top of the side face; values outside 0 to 1
    /// are not clamped.
    /// </summary>
    public PointF PointOnLeftEdge(float parameter)
    {
      float x = Bounds.X;
      float y = Bounds.Y;

      y += parameter * (Bounds.Height - Thickness);

      return new PointF(x, y);
    }

    public PointF PointOnRightEdge(float parameter)
    {
      float x = Bounds.Right;
      float y = Bounds.Y;

      y += parameter * (Bounds.Height - Thickness);

      return new PointF(x, y);
    }


    public PointF VertexAt(SlabVertex vertex)
    {
      switch (vertex)
      {
        case SlabVertex.UpperLeft00:
          return Bounds.TopLeft;
        case SlabVertex.UpperLeftdx:
          return new PointF(Bounds.Left+Corners.UpperLeft, Bounds.Top);
        case SlabVertex.UpperLeftdy:
          return new PointF(Bounds.Left, Bounds.Top+Corners.UpperLeft);
        case SlabVertex.LowerLeft00:
          return Bounds.BottomLeft;
        case SlabVertex.LowerLeftdx:
          return new PointF(Bounds.Left + Corners.LowerLeft, Bounds.Bottom);
        case SlabVertex.LowerLeftdy:
          return new PointF(Bounds.Left, Bounds.Bottom - Corners.LowerLeft);
        case SlabVertex.UpperRight00:
          return Bounds.TopRight;
        case SlabVertex.UpperRightdx:
          return new PointF(Bounds.Right - Corners.UpperRight, Bounds.Top);
        case SlabVertex.UpperRightdy:
          return new PointF(Bounds.Right, Bounds.Top + Corners.UpperRight);
        case SlabVertex.LowerRight00:
          return Bounds.BottomRight;
        case SlabVertex.LowerRightdx:
          return new PointF(Bounds.Right - Corners.LowerRight, Bounds.Bottom);
        case SlabVertex.LowerRightdy:
          return new PointF(Bounds.Right, Bounds.Bottom - Corners.LowerRight);
        case SlabVertex.MiddleLeft:
          // Halfway between the end of the upper corner arc and the start of the lower corner arc
          // on the apex edge.
          return new PointF(Bounds.Left, 0.5f * (Bounds.Top + Corners.UpperLeft) + 0.5f * (Bounds.Bottom - Thickness - Corners.LowerLeft));
        case SlabVertex.MiddleRight:
          return new PointF(Bounds.Right, 0.5f * (Bounds.Top + Corners.UpperRight) + 0.5f * (Bounds.Bottom - Thickness - Corners.LowerRight));
        default:
          throw new ArgumentOutOfRangeException(nameof(vertex), vertex, null);
      }
    }

    public ArcF ArcAt(SlabArc arc)
    {
      switch (arc)
      {
        case SlabArc.UpperLeft:
          {
            float a = Corners.UpperLeft;
            return new ArcF(Bounds.Left + a, Bounds.Top + a, a, 180, 90);
          }
        case SlabArc.LowerLeft:
          {
            float a = Corners.LowerLeft;
            return new ArcF(Bounds.Left + a, Bounds.Bottom - a, a, 90, 90);
          }
        case SlabArc.UpperRight:
          {
            float a = Corners.UpperRight;
            return new ArcF(Bounds.Right - a, Bounds.Top + a, a, 270, 90);
          }
        case SlabArc.LowerRight:
          {
            float a = Corners.LowerRight;
            return new ArcF(Bounds.Right - a, Bounds.Bottom - a, a, 0, 90);
          }
        case SlabArc.EdgeLeft:
          {
            float a = Corners.LowerLeft;
            // The edge arcs are the lower corner arcs moved up by Thickness, so they follow the
            // top of the side face.
            return new ArcF(Bounds.Left + a, Bounds.Bottom - Thickness - a, a, 90, 90);
          }
        case SlabArc.EdgeRight:
          {
            float a = Corners.LowerRight;
            return new ArcF(Bounds.Right - a, Bounds.Bottom - Thickness - a, a, 0, 90);
          }
        default:
          throw new ArgumentOutOfRangeException(nameof(arc), arc, null);
      }
    }


    /// <summary>
    /// Hit testing uses the full outline, side face included; only a point inside a corner square
    /// must also lie within that corner's radius.
    /// </summary>
    public bool Contains(PointF point)
    {
      if (!Bounds.Contains(point, 0f))
      {
        return false;
      }

      if (Corners.AllZero)
      {
        return true;
      }

      // Check whether a point lies within one of the corner arc areas.

      // Easier than doing this the other way round. There are four test to make, but apart from the corner boundaries,
      // the arc centres are also the corner vertex.

      float radius = Corners.UpperLeft;
      float cornerX = Bounds.Left + radius;
      float cornerY = Bounds.Top + radius;

      // Only the first corner square that holds the point is tested; a zero radius gives an empty
      // square, so that test never matches.
      if (point.X < cornerX && point.Y < cornerY)
      {
        return point.Distance(new PointF(cornerX, cornerY)) <= radius;
      }

      radius = Corners.LowerLeft;
      cornerX = Bounds.Left + radius;
      cornerY = Bounds.Bottom - radius;

      if (point.X < cornerX && point.Y > cornerY)
      {
        return point.Distance(new PointF(cornerX, cornerY)) <= radius;
      }

      radius = Corners.UpperRight;
      cornerX = Bounds.Right - radius;
      cornerY = Bounds.Top + radius;

      if (point.X > cornerX && point.Y < cornerY)
      {
        return point.Distance(new PointF(cornerX, cornerY)) <= radius;
      }

      radius = Corners.LowerRight;
      cornerX = Bounds.Right - radius;
      cornerY = Bounds.Bottom - radius;

      if (point.X > cornerX && point.Y > cornerY)
      {
        return point.Distance(new PointF(cornerX, cornerY)) <= radius;
      }

      return true;
    }

    #endregion
  }
}
