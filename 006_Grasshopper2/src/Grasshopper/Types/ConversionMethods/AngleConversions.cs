/*
 * Converts booleans, numbers, complex values, colours, text, vectors, points and curve-like
 * geometry into angles through overloads of one signature that returns a merit grade and an
 * explanatory message. Each message is built once, through the inherited FormatMessage, and shared
 * by every call. Many overloads only reduce their input and pass it to another overload: integers
 * become doubles, 3D values and NPoints become 2D points or vectors, and polylines and curves
 * become lines or arcs. Inputs with no meaningful angle return Merit.Zilch and a default angle.
 */
using System;
using System.Numerics;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Coordinates;
using Grasshopper.Types.Numeric;
using Rhino.Geometry;

namespace Grasshopper.Types.ConversionMethods
{
  public class AngleConversions : ConversionRepository
  {
    private static readonly string BooleanMessage =
      FormatMessage("Boolean", "Angle", "'False' values are taken to mean 0 degrees, 'true' values are taken to mean 90 degrees.");

    private static readonly string NumberMessage =
      FormatMessage("Number", "Angle", "The number value is converted into the degrees of an angle.");

    private static readonly string ComplexMessage =
      FormatMessage("Complex", "Angle", "The argument of the complex number is used to construct the angle.");

    private static readonly string ColourMessage =
      FormatMessage("Colour", "Angle", "The hue of the colour in the H*SP model is converted into an angle in degrees.");

    private static readonly string VectorMessage =
      FormatMessage("Vector", "Angle", "The angle of the 2D projection of the vector onto the XY plane is extracted.");

    private static readonly string PointMessage =
      FormatMessage("Point", "Angle", "The angle between the world origin and (x,y) coordinates of the point is extracted.");

    private static readonly string PlaneMessage =
      FormatMessage("Plane", "Angle", "The minimum rotational angle between the plane normal and the world Z axis is extracted.");

    private static readonly string LineMessage =
      FormatMessage("Line", "Angle", "The direction of the line in the world XY plane is extracted.");

    private static readonly string ArcMessage =
      FormatMessage("Arc", "Angle", "The sweep angle of the arc is extracted.");

    public static Merit Convert(bool from, out Angle to, out string message)
    {
      to = from ? Angle.FromDegrees(90) : Angle.FromDegrees(0);
      message = BooleanMessage;
      return Merit.Strange;
    }

    public static Merit Convert(int from, out Angle to, out string message)
    {
      // C# remainder keeps the sign of the dividend, so 370 becomes 10 degrees and -370 becomes
      // -10 degrees rather than 350.
      return Convert((double)(from % 360), out to, out message);
    }

    public static Merit Convert(BigInteger from, out Angle to, out string message)
    {
      // The remainder is taken on the BigInteger before the cast, so values beyond the range of
      // double still become a finite angle below 360 in magnitude.
      return Convert((double)(from % 360), out to, out message);
    }

    public static Merit Convert(double from, out Angle to, out string message)
    {
      to      = Angle.FromDegrees(from);
      message = NumberMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Complex from, out Angle to, out string message)
    {
      to      = Angle.FromRadians(from.Phase);
      message = ComplexMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Eto.Drawing.Color from, out Angle to, out string message)
    {
      return Convert(Colour.Colour.FromEto(from), out to, out message);
    }

    public static Merit Convert(Colour.Colour from, out Angle to, out string message)
    {
      // Component 0 of the colour in the H*SP space is used as the degree count.
      from = from.WithSpace(Space.Hsp);
      to = Angle.FromDegrees(from[0]);
      message = ColourMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(String from, out Angle to, out string message)
    {
      // TryParse fills the angle in both outcomes, so the failure branch does not need to assign
      // it.
      if (Angle.TryParse(from, out to))
      {
        message = null;
        return Merit.Direct;
      }

      message = "Text could not be understood to mean an angle.";
      return Merit.Zilch;
    }

    public static Merit Convert(Vector2d from, out Angle to, out string message)
    {
      // Atan2 gives radians in the range -pi to pi, so (0, 1) becomes 90 degrees and (-1, 0)
      // becomes 180 degrees.
      var rads = Math.Atan2(from.Y, from.X);
      to = Angle.FromRadians(rads);
      message = VectorMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Vector3d from, out Angle to, out string message)
    {
      // The vector is projected onto the XY plane before conversion, so its Z component has no
      // effect on the result.
      return Convert(from.To2d(), out to, out message);
    }

    public static Merit Convert(Point2d from, out Angle to, out string message)
    {
      var rads = Math.Atan2(from.Y, from.X);
      to = Angle.FromRadians(rads);
      message = PointMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Point3d from, out Angle to, out string message)
    {
      return Convert(from.To2d(), out to, out message);
    }

    public static Merit Convert(NPoint from, out Angle to, out string message)
    {
      // Missing coordinates are taken as zero, so a one-dimensional point of -2 becomes (-2, 0)
      // and then 180 degrees, and an empty point becomes 0 degrees.
      switch (from.Dimension)
      {
        case 0:
          return Convert(new Point2d(0,0), out to, out message);
        case 1:
          return Convert(new Point2d(from[0], 0), out to, out message);
        default:
          return Convert(new Point2d(from[0], from[1]), out to, out message);
      }
    }
    
    public static Merit Convert(Plane from, out Angle to, out string message)
    {
      // VectorAngle returns the unsigned angle between the two axes, from 0 to pi, so a plane
      // whose normal is the world X axis gives 90 degrees.
      to = Angle.FromRadians(Vector3d.VectorAngle(from.ZAxis, Vector3d.ZAxis));
      message = PlaneMessage;
      return Merit.Weird;
    }

    public static Merit Convert(Line from, out Angle to, out string message)
    {
      // A line running from (0,0) to (1,1) gives 45 degrees; the radians from Atan2 are scaled to
      // degrees before they are stored.
      to = Angle.FromDegrees((180/Math.PI) * Math.Atan2(from.Direction.Y, from.Direction.X));
      message = LineMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Circle from, out Angle to, out string message)
    {
      // A full circle always reports a 360 degree sweep, whatever its size or orientation.
      to = Angle.FromDegrees(360);
      message = ArcMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Ellipse from, out Angle to, out string message)
    {
      to = Angle.FromDegrees(360);
      message = ArcMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Arc from, out Angle to, out string message)
    {
      to = Angle.FromDegrees(from.AngleDegrees);
      message = ArcMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Polyline from, out Angle to, out string message)
    {
      // A polyline with exactly two points is a single segment and is treated as a line; every
      // other count, including zero or one point, fails.
      if (from.Count == 2)
      {
        return Convert(new Line(from[0], from[1]), out to, out message);
      }
      to = new Angle();
      message = "Polylines with more than one segment do not have angles associated with them.";
      return Merit.Zilch;
    }

    public static Merit Convert(Curve from, out Angle to, out string message)
    {
      // Linearity is tested before arc recognition, so a straight curve is always handled by the
      // line conversion, which reports its direction in the XY plane.
      if (from.IsLinear())
        return Convert(new Line(from.PointAtStart, from.PointAtEnd), out to, out message);

      Arc arc;
      if (from.TryGetArc(out arc))
        return Convert(arc, out to, out message);

      to = new Angle();
      message = "Only curves which look like lines and arcs have angles associated with them.";
      return Merit.Zilch;
    }
  }
}
