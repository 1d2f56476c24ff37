using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Clipper2Lib;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
  public sealed partial class Region
  {
    private const int ClipperPrecision = 6;

    #region operations
    /// <summary>
    /// One region per outer boundary, each with its own holes.
    /// </summary>
    public Region[] Explode()
    {
      var parts = new Region[_outer.Length];
      for (int i = 0; i < _outer.Length; i++)
        parts[i] = new Region(Plane, new[] { _outer[i].DuplicateCurve() }, new[] { _inner[i].Select(c => c.DuplicateCurve()).ToArray() });
      return parts;
    }

    /// <summary>
    /// The region with all holes filled; outer boundaries nested inside another boundary go too.
    /// </summary>
    public Region WithoutHoles()
    {
      var outer = new List<Curve>();
      for (int i = 0; i < _outer.Length; i++)
      {
        var sample = _outer[i].PointAtStart;
        bool nested = false;
        for (int j = 0; j < _outer.Length && !nested; j++)
          nested = j != i && _outer[j].Contains(sample, Plane, Tolerance) == PointContainment.Inside;
        if (!nested) outer.Add(_outer[i].DuplicateCurve());
      }
      return new Region(Plane, outer.ToArray(), outer.Select(_ => Array.Empty<Curve>()).ToArray());
    }

    /// <summary>
    /// The union of all regions, in the plane of the first; null if there are none.
    /// </summary>
    public static Region BooleanUnion(params Region[] regions)
    {
      var valid = regions?.Where(r => r is not null).ToArray() ?? Array.Empty<Region>();
      if (valid.Length == 0) return null;
      var plane = valid[0].Plane;
      var subject = new PathsD();
      foreach (var region in valid)
        subject.AddRange(region.ToPaths(plane));
      return FromPaths(plane, ClipType.Union, subject, new PathsD());
    }

    /// <summary>
    /// The part of a that lies inside b; null if a is null.
    /// </summary>
    public static Region BooleanIntersection(Region a, Region b)
    {
      if (a is null) return null;
      if (b is null) return a;
      return FromPaths(a.Plane, ClipType.Intersection, a.ToPaths(a.Plane), b.ToPaths(a.Plane));
    }

    /// <summary>
    /// The part of a that lies outside b; null if a is null.
    /// </summary>
    public static Region BooleanDifference(Region a, Region b)
    {
      if (a is null) return null;
      if (b is null) return a;
      return FromPaths(a.Plane, ClipType.Difference, a.ToPaths(a.Plane), b.ToPaths(a.Plane));
    }

    /// <summary>
    /// Split the region along an infinite line in its plane. Either side is null when nothing of the
    /// region lies there.
    /// </summary>
    public void Slice(Line line, out Region left, out Region right)
    {
      var paths = ToPaths(Plane);
      var box = Clipper.GetBounds(paths);
      Plane.ClosestParameter(line.From, out double x0, out double y0);
      Plane.ClosestParameter(line.To, out double x1, out double y1);
      double dx = x1 - x0, dy = y1 - y0, length = Math.Sqrt(dx * dx + dy * dy);
      if (paths.Count == 0 || length == 0) { left = null; right = null; return; }
      dx /= length; dy /= length;
      // A half-plane as a rectangle large enough to cover the region on one side of the line.
      double reach = 1 + Math.Abs(box.left) + Math.Abs(box.right) + Math.Abs(box.top) + Math.Abs(box.bottom) + Math.Abs(x0) + Math.Abs(y0);
      PathsD Side(double sign) => new PathsD
      {
        new PathD
        {
          new PointD(x0 - dx * reach, y0 - dy * reach), new PointD(x0 + dx * reach, y0 + dy * reach),
          new PointD(x0 + dx * reach - sign * dy * reach, y0 + dy * reach + sign * dx * reach),
          new PointD(x0 - dx * reach - sign * dy * reach, y0 - dy * reach + sign * dx * reach)
        }
      };
      left = FromPaths(Plane, ClipType.Intersection, paths, Side(1));
      right = FromPaths(Plane, ClipType.Intersection, paths, Side(-1));
      if (left.OuterCount == 0) left = null;
      if (right.OuterCount == 0) right = null;
    }

    /// <summary>
    /// The part of the region a disc of the given radius can cover while rolling inside it.
    /// Not available here: it needs the freeform offset kernel (RollingBallPipeline, not built), so
    /// null (no result) is returned.
    /// </summary>
    public Region RollingBall(double radius, double tolerance, CancellationToken token) => null;

    /// <summary>
    /// As <see cref="RollingBall(double, double, CancellationToken)"/>, limited to the area reached
    /// from a start point. Not available here either; null is returned.
    /// </summary>
    public Region RollingBall(double radius, double tolerance, Point3d start, CancellationToken token) => null;
    #endregion

    #region clipper conversion
    private PathsD ToPaths(Plane plane)
    {
      var paths = new PathsD();
      for (int i = 0; i < _outer.Length; i++)
      {
        paths.Add(ToPath(_outer[i], plane, true));
        foreach (var hole in _inner[i])
          paths.Add(ToPath(hole, plane, false));
      }
      return paths;
    }

    // Outer boundaries run counter-clockwise and holes clockwise, so the non-zero fill rule fills
    // exactly the region (also where several regions overlap).
    private static PathD ToPath(Curve curve, Plane plane, bool positive)
    {
      if (!curve.TryGetPolyline(out Polyline polyline))
        polyline = curve.ToPolyline(1e-3 * curve.GetBoundingBox(false).Diagonal.Length, RhinoMath.ToRadians(2.0), 0, 0)?.ToPolyline() ?? new Polyline();
      var path = new PathD();
      foreach (var point in polyline)
      {
        plane.ClosestParameter(point, out double s, out double t);
        path.Add(new PointD(s, t));
      }
      if (path.Count > 1 && path[0].x == path[path.Count - 1].x && path[0].y == path[path.Count - 1].y)
        path.RemoveAt(path.Count - 1);
      if (Clipper.IsPositive(path) != positive) path.Reverse();
      return path;
    }

    private static Region FromPaths(Plane plane, ClipType operation, PathsD subject, PathsD clip)
    {
      var tree = new PolyTreeD();
      Clipper.BooleanOp(operation, subject, clip, tree, FillRule.NonZero, ClipperPrecision);
      var outer = new List<Curve>();
      var inner = new List<Curve[]>();
      void Collect(PolyPathD node)
      {
        for (int i = 0; i < node.Count; i++)
        {
          var shape = node[i];
          outer.Add(ToCurve(shape.Polygon, plane));
          var holes = new List<Curve>();
          for (int j = 0; j < shape.Count; j++)
          {
            holes.Add(ToCurve(shape[j].Polygon, plane));
            Collect(shape[j]);
          }
          inner.Add(holes.ToArray());
        }
      }
      Collect(tree);
      return new Region(plane, outer.ToArray(), inner.ToArray());
    }

    private static Curve ToCurve(PathD path, Plane plane)
    {
      var points = path.Select(p => plane.PointAt(p.x, p.y)).ToList();
      points.Add(points[0]);
      return new PolylineCurve(points);
    }
    #endregion
  }
}
