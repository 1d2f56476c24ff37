/*
 * Defines an axis-aligned 3D box, held as six immutable bounds, for use in a spatial tree. Every
 * constructor goes through the six-double constructor, which handles non-finite input and orders
 * each axis pair. Union, Intersection and Grow also build their results through that constructor.
 * Corner, Edge and Face use fixed index tables that the Corners, Edges and Faces enumerations and
 * the distance queries depend on. The quadrance queries return squared distances, either a
 * nearest/furthest pair or a single value, so callers can prune tree branches without square
 * roots.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Geometry.SpatialTree
{

  public struct OrthogonalBox
  {
    public OrthogonalBox(double x0, double y0, double z0, double x1, double y1, double z1)
    {
      // Any non-finite argument skips sorting: when the helper reports a positive first count, all
      // six bounds become NaN (the unset state that IsUnset tests). Otherwise the box becomes the
      // infinite box.
      if (Maths.NansAndInfinities (out int ni, out int cn, x0, y0, z0, x1, y1, z1))
      {
        if (ni > 0)
          X0 = Y0 = Z0 = X1 = Y1 = Z1 = double.NaN;
        else
        {
          X0 = Y0 = Z0 = double.NegativeInfinity;
          X1 = Y1 = Z1 = double.PositiveInfinity;
        }
        return;
      }
      // Each axis pair is ordered before storage, so (5, 0, 0, 1, 1, 1) gives X0 = 1 and X1 = 5.
      // The containment and overlap tests below rely on X0, Y0 and Z0 being the lower bounds.
      Maths.Sort (ref x0, ref x1);
      Maths.Sort (ref y0, ref y1);
      Maths.Sort (ref z0, ref z1);
      X0 = x0; Y0 = y0; Z0 = z0; X1 = x1; Y1 = y1; Z1 = z1;
    }

    public OrthogonalBox(Locus min, Locus max) : this (min.X, min.Y, min.Z, max.X, max.Y, max.Z) { }

    public OrthogonalBox(BoundingBox box) : this (box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z) { }

    /// <summary>
    /// The result depends only on the regions argument, not on this box. Lower bounds take the
    /// minimum and upper bounds the maximum across all regions.
    /// </summary>
    public OrthogonalBox Union(params OrthogonalBox[] regions)
    {
      if (regions == null || regions.Length == 0)
        return Unset;

      double x0 = regions[0].X0;
      double x1 = regions[0].X1;
      double y0 = regions[0].Y0;
      double y1 = regions[0].Y1;
      double z0 = regions[0].Z0;
      double z1 = regions[0].Z1;

      for (int i = 1; i < regions.Length; ++i)
      {
        x0 = Math.Min (x0, regions[i].X0);
        x1 = Math.Max (x1, regions[i].X1);
        y0 = Math.Min (y0, regions[i].Y0);
        y1 = Math.Max (y1, regions[i].Y1);
        z0 = Math.Min (z0, regions[i].Z0);
        z1 = Math.Max (z1, regions[i].Z1);
      }

      return new OrthogonalBox (x0, y0, z0, x1, y1, z1);
    }

    /// <summary>
    /// The result depends only on the regions argument. The loop narrows to the overlap and stops
    /// early once any axis empties: x ranges [0,2] and [1,3] give [1,2], while [0,1] and [2,3] give
    /// x0 = 2 &gt; x1 = 1 and return Unset. Boxes that only touch keep a zero-thickness result.
    /// </summary>
    public OrthogonalBox Intersection(params OrthogonalBox[] regions)
    {
      if (regions == null || regions.Length == 0)
        return Unset;

      double x0 = regions[0].X0;
      double x1 = regions[0].X1;
      double y0 = regions[0].Y0;
      double y1 = regions[0].Y1;
      double z0 = regions[0].Z0;
      double z1 = regions[0].Z1;

      for (int i = 1; i < regions.Length; ++i)
      {
        x0 = Math.Max (x0, regions[i].X0);
        x1 = Math.Min (x1, regions[i].X1);
        y0 = Math.Max (y0, regions[i].Y0);
        y1 = Math.Min (y1, regions[i].Y1);
        z0 = Math.Max (z0, regions[i].Z0);
        z1 = Math.Min (z1, regions[i].Z1);
        if (x0 > x1) return Unset;
        if (y0 > y1) return Unset;
        if (z0 > z1) return Unset;
      }

      return new OrthogonalBox (x0, y0, z0, x1, y1, z1);
    }

    public static OrthogonalBox Unset => new OrthogonalBox (Locus.Unset, Locus.Unset);

    public double X0 { get; }
    public double X1 { get; }
    public double Y0 { get; }
    public double Y1 { get; }
    public double Z0 { get; }
    public double Z1 { get; }

    /// <summary>
    /// Adding two halves, rather than halving a sum, keeps the centre finite even when X0 + X1
    /// would overflow.
    /// </summary>
    public Locus Centre => new Locus (0.5 * X0 + 0.5 * X1, 0.5 * Y0 + 0.5 * Y1, 0.5 * Z0 + 0.5 * Z1);

    public double XSize => X1 - X0;
    public double YSize => Y1 - Y0;
    public double ZSize => Z1 - Z0;

    public double SmallestDimension => Maths.Min (XSize, YSize, ZSize);
    public double LargestDimension => Maths.Max (XSize, YSize, ZSize);

    public double Area => 2 * XSize * YSize + 2 * XSize * ZSize + 2 * YSize * ZSize;
    public double Volume => XSize * YSize * ZSize;

    public bool IsUnset => double.IsNaN (X0);
    public bool IsInfinite => double.IsInfinity (X0);
    /// <summary>
    /// Singular means near-zero extent on every axis, so the box is point-like. Degenerate means at
    /// least one axis is near zero, so the box is flat or linear.
    /// </summary>
    public bool IsSingular => LargestDimension <= 1e-64;
    public bool IsDegenerate => SmallestDimension <= 1e-64;

    public IEnumerable<Locus> Corners
    {
      get
      {
        for (int i = 0; i < 8; ++i)
          yield return Corner (i);
      }
    }

    public IEnumerable<LinearSegment> Edges
    {
      get
      {
        for (int i = 0; i < 12; ++i)
          yield return Edge (i);
      }
    }

    public IEnumerable<InfinitePlane> Faces
    {
      get
      {
        for (int i = 0; i < 6; ++i)
          yield return Face (i);
      }
    }

    /// <summary>
    /// Corners 0–3 run around the Z0 face and 4–7 around the Z1 face in the same order, so corner 0
    /// is the minimum corner and corner 6 is the maximum corner.
    /// </summary>
    public Locus Corner(int index)
    {
      switch (index)
      {
        case 0: return new Locus (X0, Y0, Z0);
        case 1: return new Locus (X1, Y0, Z0);
        case 2: return new Locus (X1, Y1, Z0);
        case 3: return new Locus (X0, Y1, Z0);

        case 4: return new Locus (X0, Y0, Z1);
        case 5: return new Locus (X1, Y0, Z1);
        case 6: return new Locus (X1, Y1, Z1);
        case 7: return new Locus (X0, Y1, Z1);

        default: throw new IndexOutOfRangeException ("Invalid corner index: " + index);
      }
    }

    /// <summary>
    /// Normals point outward. Faces on the minimum sides pass through corner 0, and faces on the
    /// maximum sides pass through corner 6.
    /// </summary>
    public InfinitePlane Face(int index)
    {
      switch (index)
      {
        case 0: return new InfinitePlane (Corner (0), - Locus.UnitZ);
        case 1: return new InfinitePlane (Corner (0), - Locus.UnitY);
        case 2: return new InfinitePlane (Corner (6), Locus.UnitX);
        case 3: return new InfinitePlane (Corner (6), Locus.UnitY);
        case 4: return new InfinitePlane (Corner (0), - Locus.UnitX);
        case 5: return new InfinitePlane (Corner (6), Locus.UnitZ);

        default: throw new IndexOutOfRangeException ("Invalid face index: " + index);
      }
    }

    /// <summary>
    /// Edges 0–3 loop around the bottom face, 4–7 are the vertical edges, and 8–11 loop around the
    /// top face.
    /// </summary>
    public LinearSegment Edge(int index)
    {
      switch (index)
      {
        case 0: return new LinearSegment (X0, Y0, Z0, X1, Y0, Z0);
        case 1: return new LinearSegment (X1, Y0, Z0, X1, Y1, Z0);
        case 2: return new LinearSegment (X1, Y1, Z0, X0, Y1, Z0);
        case 3: return new LinearSegment (X0, Y1, Z0, X0, Y0, Z0);

        case 4: return new LinearSegment (X0, Y0, Z0, X0, Y0, Z1);
        case 5: return new LinearSegment (X1, Y0, Z0, X1, Y0, Z1);
        case 6: return new LinearSegment (X1, Y1, Z0, X1, Y1, Z1);
        case 7: return new LinearSegment (X0, Y1, Z0, X0, Y1, Z1);

        case 8: return new LinearSegment (X0, Y0, Z1, X1, Y0, Z1);
        case 9: return new LinearSegment (X1, Y0, Z1, X1, Y1, Z1);
        case 10: return new LinearSegment (X1, Y1, Z1, X0, Y1, Z1);
        case 11: return new LinearSegment (X0, Y1, Z1, X0, Y0, Z1);

        default: throw new IndexOutOfRangeException ("Invalid edge index: " + index);
      }
    }

    public override string ToString()
    {
      if (IsUnset) return "(unset)";
      if (IsInfinite) return "(infinite)";
      return Corner (0) + " : " + Corner (6);
    }

    public bool IsInside(Locus point)
    {
      if (point.X < X0 || point.X > X1) return false;
      if (point.Y < Y0 || point.Y > Y1) return false;
      if (point.Z < Z0 || point.Z > Z1) return false;
      return true;
    }

    /// <summary>
    /// A point is coincident only if each coordinate exactly equals one of that axis's bounds,
    /// which makes it a corner. For example, (X1, Y0, Z1) passes, but an edge midpoint fails.
    /// </summary>
    public bool IsCoincident(Locus point)
    {
      if (! point.X.Equals (X0) && ! point.X.Equals (X1)) return false;
      if (! point.Y.Equals (Y0) && ! point.Y.Equals (Y1)) return false;
      if (! point.Z.Equals (Z0) && ! point.Z.Equals (Z1)) return false;
      return true;
    }

    public Locus ClosestPoint(Locus point)
    {
      // Clamping each coordinate into its range gives the nearest box point, and a point inside is
      // returned unchanged.
      double x = (point.X <= X0) ? X0 : ((point.X >= X1) ? X1 : point.X);
      double y = (point.Y <= Y0) ? Y0 : ((point.Y >= Y1) ? Y1 : point.Y);
      double z = (point.Z <= Z0) ? Z0 : ((point.Z >= Z1) ? Z1 : point.Z);
      return new Locus (x, y, z);
    }

    public Locus FurthestPoint(Locus point)
    {
      Locus centre = Centre;
      // On each axis the point takes the bound across the centre from it. A coordinate exactly at
      // the centre takes the upper bound.
      double x = (point.X <= centre.X) ? X1 : X0;
      double y = (point.Y <= centre.Y) ? Y1 : Y0;
      double z = (point.Z <= centre.Z) ? Z1 : Z0;
      return new Locus (x, y, z);
    }

    /// <summary>
    /// Only axes where the point lies outside contribute, so a point inside gives 0. With box
    /// [0,1]³ and point (3, 0.5, -1): dx = 2, dy = 0, dz = 1, giving 5.
    /// </summary>
    public double QuadranceToNearestPoint(Locus point)
    {
      double x0 = point.X, y0 = point.Y, z0 = point.Z;
      double dx = 0, dy = 0, dz = 0;
      if (x0 < X0) dx = X0 - x0;
      else if (x0 > X1) dx = x0 - X1;
      if (y0 < Y0) dy = Y0 - y0;
      else if (y0 > Y1) dy = y0 - Y1;
      if (z0 < Z0) dz = Z0 - z0;
      else if (z0 > Z1) dz = z0 - Z1;
      return dx * dx + dy * dy + dz * dz;
    }

    public double QuadranceToFurthestPoint(Locus point)
    {
      double x0 = point.X, y0 = point.Y, z0 = point.Z;
      double dx, dy, dz;
      // This uses the same opposite-side rule as FurthestPoint. With X in [0,2] and x = 0.5, the
      // point is below the midpoint 1, so dx = 1.5.
      if (x0 < 0.5 * X0 + 0.5 * X1) dx = X1 - x0; else dx = x0 - X0;
      if (y0 < 0.5 * Y0 + 0.5 * Y1) dy = Y1 - y0; else dy = y0 - Y0;
      if (z0 < 0.5 * Z0 + 0.5 * Z1) dz = Z1 - z0; else dz = z0 - Z0;
      return dx * dx + dy * dy + dz * dz;
    }

    public double DistanceToNearestPoint(Locus point) => Maths.QuadranceToDistance (QuadranceToNearestPoint (point));
    public double DistanceToFurthestPoint(Locus point) => Maths.QuadranceToDistance (QuadranceToFurthestPoint (point));

    public void QuadranceToPoint(Locus point, out double min, out double max)
    {
      min = QuadranceToNearestPoint (point);
      max = QuadranceToFurthestPoint (point);
    }

    /// <summary>
    /// Signed corner distances decide whether the plane cuts the box. A zero distance sets both
    /// flags, so a corner on the plane also makes min 0. Otherwise min is the nearest absolute
    /// corner distance squared, and max is the largest squared.
    /// </summary>
    public void QuadranceToSlice(InfinitePlane slice, out double min, out double max)
    {
      min = double.MaxValue;
      max = double.MinValue;

      bool pos = false;
      bool neg = false;
      foreach (var corner in Corners)
      {
        double dist = slice.DistanceToPoint (corner);
        if (dist >= 0) pos = true;
        if (dist <= 0)
        {
          neg = true;
          dist = - dist;
        }

        min = Math.Min (min, dist);
        max = Math.Max (max, dist);
      }
      
      if (pos && neg) 
        min = 0;
      else
        min = min * min;

      max = max * max;
    }

    public void QuadranceToLine(LinearSegment line, out double min, out double max)
    {
      // The largest corner quadrance is computed before the hit test, so max is set on both return
      // paths.
      max = 0;
      for (int i = 0; i < 8; ++i)
        max = Math.Max (max, line.QuadranceTo (Corner (i)));

      var box = new BoundingBox (X0, Y0, Z0, X1, Y1, Z1);

      // The segment runs from Point to Point + Span. A zero-tolerance hit against the box means
      // the segment touches it, so the minimum is 0.
      if (Rhino.Geometry.Intersect.Intersection.LineBox (new Line (line.Point.X, line.Point.Y, line.Point.Z, line.Point.X + line.Span.X, line.Point.Y + line.Span.Y, line.Point.Z + line.Span.Z), box, 0, out Interval _))
      {
        min = 0;
        return;
      }

      // If no edge reports a crossing, min stays at double.MaxValue.
      min = double.MaxValue;

      foreach (var edge in Edges)
      {
        if (edge.CrossingPoint (line, out double edgeParameter, out double lineParameter))
        {
          // Clipping keeps the edge point on the edge itself and the line point on the segment
          // itself.
          edgeParameter = edgeParameter.Clip (0, 1);
          lineParameter = lineParameter.Clip (0, 1);
          var a = edge.Evaluate (edgeParameter);
          var b = line.Evaluate (lineParameter);
          double dist = a.QuadranceTo (b);
          if (dist < min)
          {
            min = dist;
            // A near-zero quadrance cannot be improved, so the remaining edges are skipped.
            if (min < 1e-64)
              return;
          }
        }
      }
    }

    /// <summary>
    /// The nearest and furthest box distances are reduced by the radius and clamped at zero, then
    /// squared. For box [0,1]³ and a radius-1 sphere centred at (3, 0.5, 0.5), the nearest distance
    /// is 2 − 1 = 1, giving 1. The furthest point is (0, 1, 1) at about 3.082, which gives about
    /// 2.082 and squares to about 4.34.
    /// </summary>
    public void QuadranceToSphere(SphericalBall sphere, out double min, out double max)
    {
      var min2 = ClosestPoint (sphere.Centre);
      var max2 = FurthestPoint (sphere.Centre);
      min = sphere.Centre.DistanceTo (min2);
      max = sphere.Centre.DistanceTo (max2);
      min = Math.Max (0, min - sphere.Radius);
      max = Math.Max (0, max - sphere.Radius);
      min = Maths.DistanceToQuadrance (min);
      max = Maths.DistanceToQuadrance (max);
    }

    /// <summary>
    /// This returns a new box. Because the result passes through the main constructor, it gets the
    /// same axis ordering and non-finite handling.
    /// </summary>
    public OrthogonalBox Grow(Locus point)
    {
      double x0 = Math.Min (X0, point.X);
      double x1 = Math.Max (X1, point.X);
      double y0 = Math.Min (Y0, point.Y);
      double y1 = Math.Max (Y1, point.Y);
      double z0 = Math.Min (Z0, point.Z);
      double z1 = Math.Max (Z1, point.Z);

      return new OrthogonalBox (x0, y0, z0, x1, y1, z1);
    }

    /// <summary>
    /// Bounds are compared as closed intervals, so boxes sharing only a face, edge or corner count
    /// as intersecting.
    /// </summary>
    public bool IntersectsWith(OrthogonalBox other)
    {
      if (X0 > other.X1) return false;
      if (X1 < other.X0) return false;
      if (Y0 > other.Y1) return false;
      if (Y1 < other.Y0) return false;
      if (Z0 > other.Z1) return false;
      if (Z1 < other.Z0) return false;
      return true;
    }
  }

}
