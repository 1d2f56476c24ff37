/*
 * Converts numbers, colours, angles, vectors, strings, multi-dimensional points and Rhino geometry
 * into a Point3d, and a Point3d into an NPoint or Point2d. Every Convert overload returns a Merit
 * grade and hands the point and an optional explanation back through out parameters. Lossless
 * conversions give a null message. Thin overloads delegate to richer ones: int and BigInteger go
 * through double, Interval through its length, Vector2d through Vector3d, Colour through the Eto
 * colour, and open Arcs through the Curve overload. Failed conversions set Point3d.Unset and
 * return Merit.Zilch.
 */
using Eto.Drawing;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Coordinates;
using Grasshopper.Types.Numeric;
using System;
using System.Numerics;
using Rhino.Geometry;

using V3d = Rhino.Geometry.Vector3d;
using V2d = Rhino.Geometry.Vector2d;
using vector = Grasshopper.Extensions.VectorExtensionMethods;
using Grasshopper.Types.Shapes;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Grasshopper.Types.ConversionMethods
{
  public class PointConversions : ConversionRepository
  {
    #region Messaging

    /// <summary>
    /// Each message is built once at static initialisation, so every call of an overload hands back
    /// the same string.
    /// </summary>
    static readonly string BooleanMessage =
      FormatMessage("Boolean", "Point", "'False' values become origin, 'true' values become the (0,0,1) coordinate.");
    static readonly string NumberMessage =
      FormatMessage("Number", "Point", "The number value is transferred to the point (z) coordinate.");
    static readonly string AngleMessage =
      FormatMessage("Angle", "Point", "The point is taken to lie on the unit circle at the given angle.");
    static readonly string ComplexMessage =
      FormatMessage("Complex", "Point", "The complex (real, imaginary) components are transferred to the point (x,y) coordinates.");
    static readonly string IntervalMessage =
      FormatMessage("Interval", "Point", "The signed interval length is transferred to the point (z) coordinate.");
    static readonly string ColourMessage =
      FormatMessage("Colour", "Point", "The colour (r,g,b) channels are mapped to the point (x,y,z) coordinates.");
    static readonly string VectorMessage =
      FormatMessage("Vector", "Point", "The vector (x,y,z) components are transferred to the point (x,y,z) coordinates.");
    static readonly string NPointMessage =
      FormatMessage("N-Point", "Point", "Converting a high dimensional point to a 3D point results in lost coordinates.");
    static readonly string PlaneMessage =
      FormatMessage("Plane", "Point", "The point is taken to be the plane origin.");
    static readonly string ClosedCurveMessage =
      FormatMessage("Curve", "Point", "The point is taken to be the (flattened) curve area centroid.");
    static readonly string OpenCurveMessage =
      FormatMessage("Curve", "Point", "The point is taken to be the implied (flattened) curve area centroid.");
    static readonly string ShapeMessage =
      FormatMessage("Shape", "Point", "The point is taken to be the shape area centroid.");
    #endregion

    public static Merit Convert(bool from, out Point3d to, out string message)
    {
      to = from ? new Point3d(0, 0, 1) : Point3d.Origin;
      message = BooleanMessage;
      return Merit.Strange;
    }

    /// <summary>
    /// Widening to double keeps all infinity and NaN checks in a single overload.
    /// </summary>
    public static Merit Convert(int from, out Point3d to, out string message) =>
      Convert((double)from, out to, out message);
    /// <summary>
    /// A BigInteger beyond the range of double casts to positive or negative infinity. It therefore
    /// ends as Zilch with the infinity warning, not as a huge coordinate.
    /// </summary>
    public static Merit Convert(BigInteger from, out Point3d to, out string message) =>
      Convert((double)from, out to, out message);
    public static Merit Convert(double from, out Point3d to, out string message)
    {
      // Infinity and NaN are rejected before the point is built and yield Unset. This lets a
      // caller tell a failure from a valid (0,0,z); for example, 4.5 gives (0,0,4.5).
      if (double.IsInfinity(from))
      {
        to = Point3d.Unset;
        message = InfinityWarning();
        return Merit.Zilch;
      }
      if (double.IsNaN(from))
      {
        to = Point3d.Unset;
        message = NaNWarning();
        return Merit.Zilch;
      }
      message = NumberMessage;
      to = new Point3d(0, 0, from);
      return Merit.Plausible;
    }

    /// <summary>
    /// Eto channels are floats in 0..1, and c*2-1 stretches each one to -1..1. A red of 1 gives x
    /// 1, 0.5 gives x 0, and 0 gives x -1. Alpha is ignored.
    /// </summary>
    public static Merit Convert(Eto.Drawing.Color from, out Point3d to, out string message)
    {
      message = ColourMessage;
      var x = from.R * 2 - 1;
      var y = from.G * 2 - 1;
      var z = from.B * 2 - 1;
      to = new Point3d(x, y, z);
      return Merit.Strange;
    }
    public static Merit Convert(Colour.Colour from, out Point3d to, out string message) =>
      Convert(from.ToEto(), out to, out message);

    /// <summary>
    /// The interval length is routed through the double overload, so an infinite or NaN length
    /// still fails with that overload's warning. The message is replaced only on success. Length is
    /// end minus start, so Interval(5,2) gives (0,0,-3).
    /// </summary>
    public static Merit Convert(Interval from, out Point3d to, out string message)
    {
      if (Convert(from.Length, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = IntervalMessage;
      return Merit.Strange;
    }
    /// <summary>
    /// The radians go straight into cos and sin, so 90° lands at about (0,1,0), with a tiny
    /// floating error in x. Angles beyond one turn wrap onto the same circle.
    /// </summary>
    public static Merit Convert(Angle from, out Point3d to, out string message)
    {
      var angle = from.Radians;
      var x = Math.Cos(angle);
      var y = Math.Sin(angle);
      to = new Point3d(x, y, 0);
      message = AngleMessage;

      return Merit.Plausible;
    }
    public static Merit Convert(System.Numerics.Complex from, out Point3d to, out string message)
    {
      to = new Point3d(from.Real, from.Imaginary, 0);
      message = ComplexMessage;
      return Merit.Fair;
    }
    /// <summary>
    /// The message stays null even when parsing fails. The caller must rely on the Zilch grade, not
    /// on the point, to detect failure.
    /// </summary>
    public static Merit Convert(string from, out Point3d to, out string message)
    {
      message = null;

      return Point3d.TryParse(from, out to) ? Merit.Fair : Merit.Zilch;
    }
    public static Merit Convert(V2d from, out Point3d to, out string message) =>
      Convert(new V3d(from.X, from.Y, 0), out to, out message);
    public static Merit Convert(V3d from, out Point3d to, out string message)
    {
      to = new Point3d(from.X, from.Y, from.Z);
      message = VectorMessage;
      return Merit.Direct;
    }

    public static Merit Convert(Point2d from, out Point3d to, out string message)
    {
      to = new Point3d(from.X, from.Y, 0);
      message = null;
      return Merit.Direct;
    }
    /// <summary>
    /// Dimensions 0 to 3 convert without loss and pad missing coordinates with 0, so a 2D point
    /// (4,7) becomes (4,7,0). Above 3, only the first three coordinates are kept and the grade
    /// drops to Fair.
    /// </summary>
    public static Merit Convert(NPoint from, out Point3d to, out string message)
    {
      switch (from.Dimension)
      {
        case 0:
          to = Point3d.Origin;
          message = null;
          return Merit.Direct;

        case 1:
          to = new Point3d(from[0], 0, 0);
          message = null;
          return Merit.Direct;

        case 2:
          to = new Point3d(from[0], from[1], 0);
          message = null;
          return Merit.Direct;

        case 3:
          to = new Point3d(from[0], from[1], from[2]);
          message = null;
          return Merit.Direct;
      }
      to = new Point3d(from[0], from[1], from[2]);
      message = NPointMessage;
      return Merit.Fair;
    }
    public static Merit Convert(Point3d from, out NPoint to, out string message)
    {
      to = new NPoint(new double[] { from.X, from.Y, from.Z });
      message = null;
      return Merit.Direct;
    }
    public static Merit Convert(Point3d from, out Point2d to, out string message)
    {
      to = new Point2d(from.X, from.Y);
      message = "Converting a 3-point into a 2-point results in lost Z coordinates.";
      return Merit.Fair;
    }

    #region Shape Conversions

    public static Merit Convert(Rhino.Geometry.Plane from, out Point3d to, out string message)
    {
      to = from.Origin;
      message = PlaneMessage;
      return Merit.Fair;
    }
    public static Merit Convert(Line from, out Point3d to, out string message)
    {
      // The midpoint of the line is also where a linear Curve ends up, because the Curve overload
      // delegates here.
      to = from.PointAt(0.5);
      message = OpenCurveMessage;
      return Merit.Strange;
    }

    /// <summary>
    /// Circles are by definition closed curves, which means the midpoint of all line segments is the Z axis at the origin.
    /// So this conversion can only respond with the origin of the all-important plane.
    /// </summary>
    public static Merit Convert(Circle from, out Point3d to, out string message)
    {
      to = from.Center;
      message = ClosedCurveMessage;
      return Merit.Strange;
    }

    /// <summary>
    /// Ellipses are by definition closed curves, which means the midpoint of all line segments is the Z axis at the origin.
    /// So this conversion can only respond with the origin of the all-important plane.
    /// </summary>
    public static Merit Convert(Ellipse from, out Point3d to, out string message)
    {
      to = from.Plane.Origin;
      message = ClosedCurveMessage;
      return Merit.Strange;
    }
    /// <summary>
    /// A full-circle arc takes the circle path. Any other arc is closed with a chord from its end
    /// back to its start, and the Curve overload supplies the area centroid. For a semicircle of
    /// radius r, that centroid lies 4r/(3π) from the chord towards the arc.
    /// </summary>
    public static Merit Convert(Arc from, out Point3d to, out string message)
    {
      if (from.IsCircle)
      {
        to = from.Center;
        message = ClosedCurveMessage;
        return Merit.Strange;
      }

      var newCurve = new PolyCurve();
      newCurve.AppendSegment(new ArcCurve(from));
      newCurve.Append(new LineCurve(from.EndPoint, from.StartPoint));
      return Convert(newCurve, out to, out message);
    }
    public static Merit Convert(Polyline from, out Point3d to, out string message)
    {
      // The point comes from Maths.EdgeAverage over the vertices rather than from an area
      // computation; whether the polyline is closed only selects the message.
      to = Maths.EdgeAverage(from.ToArray());
      if (from.IsClosed)
        message = ClosedCurveMessage;
      else
        message = OpenCurveMessage;
      return Merit.Strange;
    }
    public static Merit Convert(Rectangle3d from, out Point3d to, out string message)
    {
      to = from.Center;
      message = ClosedCurveMessage;
      return Merit.Strange;
    }
    /// <summary>
    /// Linear curves enclose no area, so they short-cut to the line midpoint. A non-planar curve is
    /// fitted to a plane with a tolerance equal to its bounding box diagonal. A duplicate is then
    /// projected onto that plane, which leaves the caller's curve unchanged.
    /// </summary>
    public static Merit Convert(Curve from, out Point3d to, out string message)
    {
      if (from.IsLinear())
        return Convert(new Line(from.PointAtStart, from.PointAtEnd), out to, out message);

      if (!from.IsPlanar())
      {
        var box = from.GetBoundingBox(false);
        if (!from.TryGetPlane(out var pl, box.Diagonal.Length))
        {
          to = Point3d.Unset;
          message = "Non planar curve.";
          return Merit.Zilch;
        }

        from = from.DuplicateCurve();
        if (!from.Transform(Transform.PlanarProjection(pl)))
        {
          to = Point3d.Unset;
          message = "Curve cannot be made planar.";
          return Merit.Zilch;
        }
      }

      // An open curve is closed by appending a straight segment from its end to its start. The
      // area centroid of that closed outline is the implied centroid.
      if (from.IsClosed)
      {
        message = ClosedCurveMessage;
      }
      else
      {
        message = OpenCurveMessage;
        var newCurve = new PolyCurve();
        newCurve.Append(from);
        newCurve.AppendSegment(new LineCurve(from.PointAtEnd, from.PointAtStart));
        from = newCurve;
      }

      // A degenerate curve has no computable area, which gives an Unset point with Merit.Zilch.
      var mass = AreaMassProperties.Compute(from);
      if (mass == null)
      {
        to = Point3d.Unset;
        message = "Curve area centroid cannot be computed.";
        return Merit.Zilch;
      }
      to = mass.Centroid;
      return Merit.Strange;
    }
    public static Merit Convert(Sphere from, out Point3d to, out string message)
    {
      to = from.EquatorialPlane.Origin;
      message = ShapeMessage;
      return Merit.Strange;
    }
    public static Merit Convert(Box from, out Point3d to, out string message)
    {
      to = from.Center;
      message = ShapeMessage;
      return Merit.Strange;
    }
    public static Merit Convert(BoundingBox from, out Point3d to, out string message)
    {
      to = from.Center;
      message = ShapeMessage;
      return Merit.Strange;
    }
    /// <summary>
    /// The cone becomes a capped Brep and gets that Brep's area centroid.
    /// </summary>
    public static Merit Convert(Cone from, out Point3d to, out string message) =>
      Convert(from.ToBrep(true), out to, out message);
    public static Merit Convert(Cylinder from, out Point3d to, out string message)
    {
      // Height1 and Height2 bound the cylinder along the base plane normal, and their mean is the
      // mid-height. Heights 0 and 10 place the point 5 units above the base plane origin.
      to = from.BasePlane.PointAt(0, 0, 0.5 * (from.Height1 + from.Height2));
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Torus from, out Point3d to, out string message)
    {
      to = from.Plane.Origin;
      message = ShapeMessage;
      return Merit.Strange;
    }
    public static Merit Convert(Surface from, out Point3d to, out string message)
    {
      // Surfaces, Breps and meshes use the area centroid of their skin from AreaMassProperties,
      // not the centroid of the volume they enclose.
      var mass = AreaMassProperties.Compute(from);
      to = mass.Centroid;
      message = ShapeMessage;
      return Merit.Strange;
    }
    public static Merit Convert(Brep from, out Point3d to, out string message)
    {
      var mass = AreaMassProperties.Compute(from);
      to = mass.Centroid;
      message = ShapeMessage;
      return Merit.Strange;
    }
    public static Merit Convert(Mesh from, out Point3d to, out string message)
    {
      var mass = AreaMassProperties.Compute(from);
      to = mass.Centroid;
      message = ShapeMessage;
      return Merit.Strange;
    }
    #endregion
  }
}
