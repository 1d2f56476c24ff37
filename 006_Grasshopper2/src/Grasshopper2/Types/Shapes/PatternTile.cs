/*
 * Holds curves cut to a rectangular tile spanning 0 to Width along X and 0 to Height along Y, and
 * later places them inside a boundary curve. Add never changes a tile: it cuts the incoming curve
 * at the four tile edges and returns a new tile with the pieces appended, all sharing one boundary
 * behaviour and limit. ToCurves then transforms each stored piece, tests it against the boundary
 * and the holes, and either keeps it whole, trims it or drops it according to its behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Types.Shapes
{
  public sealed class PatternTile
  {
    /// <summary>
    /// Parallel to _atts, so entry i of each describes the same piece. Both stay null for a tile
    /// made by the public constructor, which is why Count checks for null.
    /// </summary>
    private readonly Curve[] _curves;
    private readonly Attributes[] _atts;

    public PatternTile(double width, double height)
    {
      Width = width;
      Height = height;
    }

    private PatternTile(double width, double height, Curve[] curves, Attributes[] properties)
    {
      Width = width;
      Height = height;
      _curves = curves;
      _atts = properties;
    }

    public double Width { get; }
    public double Height { get; }

    public int Count
    {
      get { return (_atts == null) ? 0 : _atts.Length; }
    }

    /// <summary>
    /// Rejects a box that lies wholly past one tile edge. A box that only touches an edge, for
    /// example Max.X == 0, still passes because the tests are strict.
    /// </summary>
    private bool TestBox(BoundingBox box)
    {
      if (box.Max.X < 0)
        return false;
      if (box.Max.Y < 0)
        return false;
      if (box.Min.X > Width)
        return false;
      if (box.Min.Y > Height)
        return false;
      return true;
    }

    private bool TestPoint(Point3d point)
    {
      if (point.X <= 0)
        return false;
      if (point.X >= Width)
        return false;
      if (point.Y <= 0)
        return false;
      if (point.Y >= Height)
        return false;
      return true;
    }

    /// <summary>
    /// Edge planes of the tile, with each normal set by the cross product of the given axes. X0 and
    /// X1 have normals along X at x = 0 and x = Width; Y0 and Y1 have normals along Y at y = 0 and
    /// y = Height.
    /// </summary>
    private Plane X0
    {
      get { return new Plane(new Point3d(0, 0, 0), Vector3d.YAxis, Vector3d.ZAxis); }
    }

    private Plane X1
    {
      get { return new Plane(new Point3d(Width, 0, 0), Vector3d.ZAxis, Vector3d.YAxis); }
    }

    private Plane Y0
    {
      get { return new Plane(new Point3d(0, 0, 0), Vector3d.ZAxis, Vector3d.XAxis); }
    }

    private Plane Y1
    {
      get { return new Plane(new Point3d(0, Height, 0), Vector3d.XAxis, Vector3d.ZAxis); }
    }

    public PatternTile Add(Line line, double limit, TileBoundaryBehaviour boundary)
    {
      return Add(new LineCurve(line), limit, boundary);
    }

    public PatternTile Add(Curve curve, double limit, TileBoundaryBehaviour boundary)
    {
      // Example: with Width 10, a curve whose box starts at x = 12 fails TestBox, and the tile
      // comes back unchanged.
      var box = curve.GetBoundingBox(true);
      if (!TestBox(box))
        return this;

      var curves = new List<Curve> { curve };
      List<Curve> result = new List<Curve>();
      // Each pass splits every piece from the previous pass against one edge plane, so the pieces
      // are cut at every tile edge they cross.
      foreach (var c in curves)
      {
        c.Split(X0, 1e-8, out var split, out _);
        result.AddRange(split);
      }

      curves = result;
      result = new List<Curve>();
      foreach (var c in curves)
      {
        c.Split(X1, 1e-8, out var split, out _);
        result.AddRange(split);
      }

      curves = result;
      result = new List<Curve>();
      foreach (var c in curves)
      {
        c.Split(Y0, 1e-8, out var split, out _);
        result.AddRange(split);
      }

      curves = result;
      result = new List<Curve>();
      foreach (var c in curves)
      {
        c.Split(Y1, 1e-8, out var split, out _);
        result.AddRange(split);
      }

      curves = result;
      result = new List<Curve>();

      if (curves.Count == 0)
        return this;

      // Appends the new pieces to the stored curves, and gives every new piece the same
      // attributes.
      return new PatternTile(Width, Height,
        ArrayEx.Append(_curves, curves.ToArray()),
        ArrayEx.Append(_atts, ArrayEx.Create(new Attributes(boundary, limit), curves.Count)));
    }

    public IEnumerable<Curve> ToCurves(Curve boundary, Curve[] holes, Transform transform)
    {
      for (int i = 0; i < Count; i++)
      {
        var att = _atts[i];
        var curve = _curves[i].DuplicateCurve();
        curve.Transform(transform);

        // The curve is the second argument, so ParameterB below holds parameters on the curve, not
        // on the boundary.
        var intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(boundary, curve, 1e-6, 0.0001);
        bool found = intersections != null && intersections.Count > 0;

        // With no crossings the curve lies wholly on one side of the boundary, so its start point
        // decides for the whole curve.
        if (!found)
        {
          var pi = curve.PointAtStart;
          var containment = boundary.Contains(pi, Plane.WorldXY, 1e-6);
          if (containment == PointContainment.Inside && !InsideHole(curve, holes))
            yield return curve;
          continue;
        }

        switch (att.Overlap)
        {
          case TileBoundaryBehaviour.Exceed:
            yield return curve;
            break;

          case TileBoundaryBehaviour.Trim:
            // Trim cuts the curve at each crossing and keeps the pieces whose mid-domain point is
            // inside. If the split returns null, the whole curve is tested as one piece.
            var pieces = curve.Split(intersections.Select(e => e.ParameterB)) ?? new[] { curve };
            foreach (var piece in pieces)
              if (boundary.Contains(piece.PointAt(piece.Domain.Mid), Plane.WorldXY, 1e-6) == PointContainment.Inside)
                yield return piece;
            break;
        }
      }
    }

    /// <summary>
    /// A hole that the curve crosses is skipped. Only a hole that holds the start point of a curve
    /// it does not cross makes that curve count as inside.
    /// </summary>
    private static bool InsideHole(Curve curve, Curve[] holes)
    {
      if (holes == null)
        return false;
      foreach (var hole in holes)
      {
        var events = Intersection.CurveCurve(hole, curve, 1e-6, 0.0001);
        if (events != null && events.Count > 0)
          continue;
        if (hole.Contains(curve.PointAtStart, Plane.WorldXY, 1e-6) == PointContainment.Inside)
          return true;
      }
      return false;
    }

    private struct Attributes
    {
      public readonly TileBoundaryBehaviour Overlap;
      public readonly double Limit;

      public Attributes(TileBoundaryBehaviour overlap, double limit)
      {
        Overlap = overlap;
        // A negative limit is clamped to zero, and there is no upper bound.
        Limit = limit.Clip(0, double.PositiveInfinity);
      }
    }
  }
}
