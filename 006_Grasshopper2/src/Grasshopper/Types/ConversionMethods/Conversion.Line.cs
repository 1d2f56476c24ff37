/*
 * Turns vectors, points, curves, primitives, surfaces, breps and meshes into a Rhino Line. Each
 * overload returns a Merit rating and sets a message through out parameters. Exact primitives are
 * reduced directly to a diameter, an axis or a midline. Freeform curves are sampled into
 * polylines, and polylines are tested against a fitted line. Surfaces, breps and meshes become
 * point sets passed to FitLine. Overloads chain into one another: 2D inputs lift to 3D, Arc goes
 * to Circle or Polyline, Curve goes to Polyline, BoundingBox goes to Box, and Brep goes to Surface
 * or points.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using Maths;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Grasshopper.Types.ConversionMethods
{
  public class LineConversions : ConversionRepository
  {
    private static readonly string VectorMessage = FormatMessage("Vector", "Line", "A line segment from the world origin along the vector is created.");
    public static Merit Convert(Vector2d from, out Line to, out string message)
    {
      return Convert(from.To3d(), out to, out message);
    }

    /// <summary>
    /// The segment runs from the world origin to the origin plus the vector, so its length equals
    /// the vector length; a zero vector gives a zero-length line.
    /// </summary>
    public static Merit Convert(Vector3d from, out Line to, out string message)
    {
      to = new Line(Point3d.Origin, from);

      message = VectorMessage;
      return Merit.Fair;
    }

    private static readonly string PointMessage = FormatMessage("Point", "Line", "A line segment from the world origin to the point is created.");
    public static Merit Convert(Point2d from, out Line to, out string message)
    {
      return Convert(from.To3d(), out to, out message);
    }

    /// <summary>
    /// The segment runs from the world origin to the point itself, so the point (0,0,0) yields a
    /// zero-length line.
    /// </summary>
    public static Merit Convert(Point3d from, out Line to, out string message)
    {
      to = new Line(Point3d.Origin, from);

      message = PointMessage;
      return Merit.Fair;
    }

    /// <summary>
    /// Empty input throws ArgumentException. A single point, or a set Rhino cannot fit, gives a
    /// zero-length line at the first point, which callers detect through Line.IsValid.
    /// </summary>
    public static Line FitLine(IEnumerable<Point3d> points)
    {
      var ptsArray = points.ToArrayUnsafe();
      if (ptsArray.Length == 0)
        throw new ArgumentException("At least a single point is required for line fitting.");
      if (ptsArray.Length == 1)
        return new Line(ptsArray[0], ptsArray[0]);

      if (!Rhino.Geometry.Line.TryFitLineToPoints(ptsArray, out var line))
        return new Line(ptsArray[0], ptsArray[0]);

      var minSearch = new MinimumSearch<double>();
      var maxSearch = new MaximumSearch<double>();
      // Each point is projected onto the infinite fitted line, and the smallest and largest
      // parameters are kept, so the result spans exactly the extreme projections. Points (0,0,0),
      // (2,0,0) and (5,0,0) give the segment between (0,0,0) and (5,0,0), in either direction,
      // whatever length the fitted line had.
      foreach (var pt in ptsArray)
      {
        var t = line.ClosestParameter(pt);
        minSearch.Consider(t, t);
        maxSearch.Consider(t, t);
      }

      return new Line(line.PointAt(minSearch), line.PointAt(maxSearch));
    }

    private static readonly string LinearCurveMessage = FormatMessage("Curve", "Line", "Linear curves are converted into line segments.");
    private static readonly string NonLinearCurveMessage = FormatMessage("Curve", "Line", "The most reasonable linear approximation of a curve is created.");
    private static readonly string NoFitMessage = FormatMessage("Shape", "Line", "No line could be fitted to that shape.");
    /// <summary>
    /// The midline joining the midpoints of the two shorter edges is used. A 10 by 4 rectangle
    /// gives a length-10 segment through its centre, and a square takes the X branch because the
    /// test is &gt;=.
    /// </summary>
    public static Merit Convert(Rectangle3d from, out Line to, out string message)
    {
      var lenX = Math.Abs(from.X.Length);
      var lenY = Math.Abs(from.Y.Length);

      if (lenX >= lenY)
        to = new Line(from.PointAt(0, 0.5), from.PointAt(1, 0.5));
      else
        to = new Line(from.PointAt(0.5, 0), from.PointAt(0.5, 1));

      message = NonLinearCurveMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Polyline from, out Line to, out string message)
    {
      // A two-vertex polyline already is a segment, so it is returned unchanged with Direct.
      if (from.Count == 2)
      {
        to = new Line(from[0], from[1]);

        message = LinearCurveMessage;
        return Merit.Direct;
      }

      if (Rhino.Geometry.Line.TryFitLineToPoints(from, out to))
      {
        // The fit counts as exact only when every vertex lies within 1e-12 of the finite fitted
        // segment; a single vertex beyond that gives Fair with the approximation message.
        foreach (var pt in from)
        {
          if (to.DistanceTo(pt, true) > 1e-12)
          {
            message = NonLinearCurveMessage;
            return Merit.Fair;
          }
        }

        message = LinearCurveMessage;
        return Merit.Direct;
      }

      message = NoFitMessage;
      to = default;
      return Merit.Zilch;
    }

    public static Merit Convert(Circle from, out Line to, out string message)
    {
      // Parameters 0 and π are opposite points, so the segment is a diameter along the circle
      // plane's X axis.
      to = new Line(from.PointAt(0), from.PointAt(Math.PI));

      message = NonLinearCurveMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Arc from, out Line to, out string message)
    {
      // A closed arc is handed to the circle overload, so it gets the same diameter a full circle
      // would.
      if (from.IsCircle)
        return Convert(new Circle(from.Plane, from.Radius), out to, out message);

      // An open arc is sampled over its angle domain at normalised parameters from 0 to 1, and the
      // polyline overload then fits a line; a non-degenerate arc's points are not collinear, so
      // the result is Fair.
      var polyline = new Polyline();
      var param = FloatingPointExtensionMethods.ArrayTo(0.0, 1.0, 100);
      foreach (var t in param)
        polyline.Add(from.PointAt(from.AngleDomain.ParameterAt(t)));

      return Convert(polyline, out to, out message);
    }

    public static Merit Convert(Ellipse from, out Line to, out string message)
    {
      // The major axis is used through the centre; equal radii take the Radius1 branch.
      if (from.Radius1 >= from.Radius2)
        to = new Line(from.Plane.PointAt(from.Radius1, 0), from.Plane.PointAt(-from.Radius1, 0));
      else
        to = new Line(from.Plane.PointAt(0, from.Radius2), from.Plane.PointAt(0, -from.Radius2));

      message = NonLinearCurveMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Curve from, out Line to, out string message)
    {
      // Attempt to find a construct
      if (from.IsLinear())
      {
        // A linear curve is reduced to its end points, yet reports Fair rather than Direct.
        to = new Line(from.PointAtStart, from.PointAtEnd);

        message = LinearCurveMessage;
        return Merit.Fair;
      }

      // Curves that are polylines take the polyline path, so one with exactly two vertices comes
      // out Direct.
      if (from.TryGetPolyline(out var polyline)) return Convert(polyline, out to, out message);

      // The sample count grows with the curve's complexity; 4 spans of degree 3 give 10 + 12 = 22.
      var bestCount = 10 + from.SpanCount * from.Degree;
      polyline = new Polyline();
      var domain = from.Domain;
      var param = FloatingPointExtensionMethods.ArrayTo(0.0, 1.0, bestCount);
      foreach (var t in param)
        polyline.Add(from.PointAt(domain.ParameterAt(t)));

      return Convert(polyline, out to, out message);
    }

    private static readonly string SphereMessage = FormatMessage("Sphere", "Line", "The sphere axis is extracted.");
    public static Merit Convert(Sphere from, out Line to, out string message)
    {
      // South to north pole gives the axis through the centre, twice the radius long.
      to = new Line(from.SouthPole, from.NorthPole);

      message = SphereMessage;
      return Merit.Plausible;
    }

    private static readonly string CylinderMessage = FormatMessage("Cylinder", "Line", "The cylinder axis is extracted.");
    public static Merit Convert(Cylinder from, out Line to, out string message)
    {
      // A finite cylinder spans its two heights along the base plane Z axis. An infinite one has
      // no ends, so a length-2 segment centred at Height1 along the axis is produced.
      if (from.IsFinite)
        to = new Line(from.BasePlane.PointAt(0, 0, from.Height1), from.BasePlane.PointAt(0, 0, from.Height2));
      else
        to = new Line(from.BasePlane.PointAt(0, 0, from.Height1 - 1), from.BasePlane.PointAt(0, 0, from.Height1 + 1));

      message = CylinderMessage;
      return Merit.Plausible;
    }

    private static readonly string TorusMessage = FormatMessage("Torus", "Line", "The torus axis is extracted.");
    public static Merit Convert(Torus from, out Line to, out string message)
    {
      // The segment lies on the torus plane Z axis through its centre, from −MinorRadius to
      // +MinorRadius, so its length is twice the minor radius.
      to = new Line(from.Plane.PointAt(0, 0, -from.MinorRadius), from.Plane.PointAt(0, 0, from.MinorRadius));

      message = TorusMessage;
      return Merit.Plausible;
    }

    private static readonly string ConeMessage = FormatMessage("Cone", "Line", "The cone central axis is extracted.");
    public static Merit Convert(Cone from, out Line to, out string message)
    {
      to = new Line(from.BasePoint, from.ApexPoint);

      message = ConeMessage;
      return Merit.Plausible;
    }

    private static readonly string BoxMessage = FormatMessage("Box", "Line", "The most reasonable linear approximation of a box is created.");
    public static Merit Convert(Box from, out Line to, out string message)
    {
      var lenX = Math.Abs(from.X.Length);
      var lenY = Math.Abs(from.Y.Length);
      var lenZ = Math.Abs(from.Z.Length);
      Point3d start, end;

      // The box is reduced to its axis through the centre along one of its directions. X wins only
      // when it is strictly the longest; otherwise Y is chosen if it is longer than Z, else Z.
      // Ties therefore fall through to the later axes.
      if (lenX > lenY && lenX > lenZ)
      {
        start = from.PointAt(0, 0.5, 0.5);
        end = from.PointAt(1, 0.5, 0.5);
      }
      else if (lenY > lenZ)
      {
        start = from.PointAt(0.5, 0, 0.5);
        end = from.PointAt(0.5, 1, 0.5);
      }
      else
      {
        start = from.PointAt(0.5, 0.5, 0);
        end = from.PointAt(0.5, 0.5, 1);
      }

      to = new Line(start, end);

      message = BoxMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(BoundingBox from, out Line to, out string message)
    {
      // Wrapping the bounding box in a Box makes it follow the box tie rules above.
      return Convert(new Box(from), out to, out message);
    }

    private static readonly string ShapeMessage = FormatMessage("Shape", "Line", "A best fit line is created through the shape.");
    public static Merit Convert(Surface from, out Line to, out string message)
    {
      // A surface of revolution carries its own axis, which is returned without sampling.
      if (from is RevSurface revSurface)
      {
        to = revSurface.Axis;

        message = ShapeMessage;
        return Merit.Plausible;
      }

      var points = new List<Point3d>();
      var domain_U = from.Domain(0);
      var domain_V = from.Domain(1);
      // The sample count per direction is span count times degree, with at least two samples so
      // both ends of each direction are included.
      var bestCount_U = Math.Max(2, from.SpanCount(0) * from.Degree(0));
      // A single-span bicubic surface gives a count of 3 in each direction. A single-span degree-1
      // direction gives 1, which is raised to 2.
      var bestCount_V = Math.Max(2, from.SpanCount(1) * from.Degree(1));
      var param_U = FloatingPointExtensionMethods.ArrayTo(0.0, 1.0, bestCount_U);
      var param_V = FloatingPointExtensionMethods.ArrayTo(0.0, 1.0, bestCount_V);
      foreach (var p in param_U)
      {
        foreach (var q in param_V)
        {
          var m = domain_U.ParameterAt(p);
          var n = domain_V.ParameterAt(q);
          points.Add(from.PointAt(m, n));
        }
      }

      return Convert(points, out to, out message);
    }

    public static Merit Convert(Brep from, out Line to, out string message)
    {
      // A single-face Brep is handled as its surface, so revolution axes survive. Otherwise only
      // vertex locations are fitted, so curved faces contribute just their corner points.
      if (from.IsSurface)
        return Convert(from.Surfaces[0], out to, out message);

      var points = new List<Point3d>();
      foreach (var v in from.Vertices)
        points.Add(v.Location);

      return Convert(points, out to, out message);
    }

    public static Merit Convert(Mesh from, out Line to, out string message)
    {
      return Convert(from.Vertices.ToPoint3dArray(), out to, out message);
    }

    /// <summary>
    /// Shared by the Surface, Brep and Mesh overloads. An empty point set makes FitLine throw, and
    /// a zero-length fit is not a valid Line, so it yields Zilch while to still holds that line.
    /// </summary>
    private static Merit Convert(IEnumerable<Point3d> points, out Line to, out string message)
    {
      to = FitLine(points);
      if (to.IsValid)
      {
        message = ShapeMessage;
        return Merit.Plausible;
      }

      message = NoFitMessage;
      return Merit.Zilch;
    }
  }
}
