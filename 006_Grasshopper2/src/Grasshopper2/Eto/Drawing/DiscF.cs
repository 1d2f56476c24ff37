using Eto.Drawing;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// A 2D cylinder made up from a circle and a translated copy.
  /// </summary>
  public struct DiscF
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="apex">Disc's apex circle.</param>
    /// <param name="thickness">Thickness.</param>
    /// <exception cref="ArgumentException">Apex radius must be positive.</exception>
    public DiscF(CircleF apex, float thickness)
    {
      // A negative thickness clips to zero below, for Bounds too.
      if (apex.Radius <= 0) throw new ArgumentException("Apex radius must be strictly positive.");
      Apex = apex;
      Thickness = Math.Max(thickness, 0f);
      // Bounds grow downward only, since the bottom circle is the apex shifted by +Thickness in Y.
      Bounds = apex.Bounds.AdjustSides(0f, 0f, 0f, Math.Max(thickness, 0f));
    }
    /// <summary>
    /// Gets the apex circle.
    /// </summary>
    public CircleF Apex { get; }
    /// <summary>
    /// Gets the thickness.
    /// </summary>
    public float Thickness { get; }
    /// <summary>
    /// Gets the overall bounds
    /// </summary>
    public RectangleF Bounds { get; }

    /// <summary>
    /// Determines whether the specified point is inside this disc or not.
    /// </summary>
    public bool Contains(PointF point)
    {
      // The bounds test rejects far points cheaply before the two circle tests.
      if (!Bounds.Contains(point, 0f)) return false;
      if (Apex.Contains(point)) return true;
      // Shifting the point up by Thickness and testing the apex is the same as testing the bottom
      // circle.
      return Apex.Contains(point.Move(0f, -Thickness));
    }

    /// <summary>
    /// Move both apexes by given offsets.
    /// </summary>
    public DiscF Move(float dx, float dy)
    {
      // The disc is rebuilt through the constructor, so the radius check and thickness clipping
      // run again.
      CircleF apex = new CircleF(Apex.Centre.Move(dx, dy), Apex.Radius);
      return new DiscF(apex, Thickness);
    }
    /// <summary>
    /// Move apexes to new location.
    /// </summary>
    public DiscF MoveTo(PointF centre)
    {
      PointF locus = Apex.Centre;
      return Move(centre.X - locus.X, centre.Y - locus.Y);
    }

    /// <summary>
    /// Get location of a vertex.
    /// </summary>
    public PointF VertexAt(DiscVertex vertex)
    {
      switch (vertex)
      {
        case DiscVertex.ApexCentre:
          return Apex.Centre;
        case DiscVertex.BottomCentre:
          return Apex.Centre.Move(0f, Thickness);
        case DiscVertex.ApexRight:
          return Apex.PointAt(0f);
        case DiscVertex.BottomRight:
          return Apex.PointAt(0f).Move(0f, Thickness);
        case DiscVertex.ApexLeft:
          return Apex.PointAt(180f);
        case DiscVertex.BottomLeft:
          return Apex.PointAt(180f).Move(0f, Thickness);
        default:
          throw new ArgumentOutOfRangeException(nameof(vertex), vertex, null);
      }
    }

    /// <summary>
    /// Gets an Eto GraphicsPath representing the full body of this cylinder.
    /// </summary>
    public GraphicsPath FormPath
    {
      get
      {
        GraphicsPath path = new GraphicsPath();
        // Exact float comparison: only a thickness of exactly zero takes the plain circle path.
        if (Thickness.Equals(0f))
        {
          // zero thickness cylinder is just the circle, really.
          path.AddCircle(Apex);
        }
        else
        {
          PointF topLeft = VertexAt(DiscVertex.ApexLeft);
          PointF topRight = VertexAt(DiscVertex.ApexRight);
          PointF bottomLeft = VertexAt(DiscVertex.BottomLeft);
          PointF bottomRight = VertexAt(DiscVertex.BottomRight);

          RectangleF bounds = Apex.Bounds;
          // The upper half of the apex ellipse runs from 180 to 360 degrees, ending at the right
          // vertex so the next line joins it.
          path.AddArc(bounds, 180f, 180f);
          path.AddLine(topRight, bottomRight);
          bounds = bounds.Move(0f, Thickness);
          // The lower half of the bottom circle runs from 0 to 180 degrees, ending at the bottom
          // left vertex that the closing line starts from.
          path.AddArc(bounds, 0f, 180f);
          path.AddLine(bottomLeft, topLeft);
          path.CloseFigure();
        }

        return path;
      }
    }

    /// <summary>
    /// Just the apex path.
    /// </summary>
    public GraphicsPath ApexPath
    {
      get
      {
        GraphicsPath path = new GraphicsPath();
        path.AddCircle(Apex);
        return path;
      }
    }
    /// <summary>
    /// Side faces path.
    /// </summary>
    public GraphicsPath SidePath
    {
      get
      {
        GraphicsPath path = new GraphicsPath();
        if (Thickness > 0)
        {
          PointF topLeft = VertexAt(DiscVertex.ApexLeft);
          PointF topRight = VertexAt(DiscVertex.ApexRight);
          PointF bottomLeft = VertexAt(DiscVertex.BottomLeft);
          PointF bottomRight = VertexAt(DiscVertex.BottomRight);

          RectangleF bounds = Apex.Bounds;
          // A negative sweep traces the lower half of the apex, from left back to right, so this
          // face covers the visible side band between both lower halves.
          path.AddArc(bounds, 180f, -180f);
          path.AddLine(topRight, bottomRight);
          bounds = bounds.Move(0f, Thickness);
          path.AddArc(bounds, 0f, 180f);
          path.AddLine(bottomLeft, topLeft);
          path.CloseFigure();
        }
        return path;
      }
    }
    /// <summary>
    /// Visible bottom path.
    /// </summary>
    public GraphicsPath EdgePath
    {
      get
      {
        GraphicsPath path = new GraphicsPath();
        if (Thickness > 0)
        {
          RectangleF bounds = Apex.Bounds;
          // This is the lower half of the apex circle, not of the bottom circle.
          path.AddArc(bounds, 0f, 180f);
        }
        return path;
      }
    }
  }
}
