/*
 * Builds triangles from lines, polylines, circles, arcs and general curves. Only a closed
 * three-corner polyline converts exactly and is graded Direct. Most other inputs get an
 * approximating triangle graded Merit.Strange. The Curve overload tries a polyline first, then an
 * arc, and only then samples points along the curve's length.
 */
using System;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper.Types.ConversionMethods
{
  public class TriangleConversions : ConversionRepository
  {
    private static readonly string LineMessage = FormatMessage("Line", "Triangle", "An equilateral triangle is created with one edge coincident with the line.");
    private static readonly string PolylineSuccessMessage = FormatMessage("Polyline", "Triangle", "A triangle coincident with the polyline is created.");
    private static readonly string PolylineFailureMessage = FormatMessage("Polyline", "Triangle", "Only closed polylines with three corners can be converted into triangles.");
    private static readonly string CircleMessage = FormatMessage("Circle", "Triangle", "An equilateral triangle is created within the circle.");
    private static readonly string ArcMessage = FormatMessage("Arc", "Triangle", "A triangle spanning the entire arc is created.");
    private static readonly string OpenCurveMessage = FormatMessage("Curve", "Triangle", "A triangle spanning the open curve is created.");
    private static readonly string ClosedCurveMessage = FormatMessage("Curve", "Triangle", "A triangle spanning the closed curve is created.");

    // -=> Shapesque to Triangle

    public static Merit Convert(Line from, out Triangle to, out string message)
    {
      var length = from.Length;

      // h is the equilateral height, L·√3/2, so a line of length 2 gives about 1.732; the apex
      // sits that far above the midpoint along world Z.
      var h = Math.Sqrt(Math.Pow(length, 2) - Math.Pow(0.5 * length, 2));
      to = new Triangle(from.From, from.To, 0.5 * from.From + 0.5 * from.To + Vector3d.ZAxis * h);
      message = LineMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Polyline from, out Triangle to, out string message)
    {
      // A closed polyline repeats its start point, so four points means three corners.
      if (from.IsClosed && from.Count == 4)
      {
        to = new Triangle(from[0], from[1], from[2]);
        message = PolylineSuccessMessage;
        return Merit.Direct;
      }

      to = default;
      message = PolylineFailureMessage;
      return Merit.Zilch;
    }

    public static Merit Convert(Circle from, out Triangle to, out string message)
    {
      // The parameters are 0, 2π/3 and 4π/3, which place three points 120 degrees apart on the
      // circle.
      to = new Triangle(from.PointAt(0), from.PointAt(2.0943951021837557), from.PointAt(4.188790204367511));
      message = CircleMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Arc from, out Triangle to, out string message)
    {
      // A full-circle arc has coincident start and end points, so it is sent to the circle
      // overload instead.
      if (from.IsCircle)
        return Convert(new Circle(from.Plane, from.Radius), out to, out message);

      to = new Triangle(from.StartPoint, from.MidPoint, from.EndPoint);
      message = ArcMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Curve from, out Triangle to, out string message)
    {
      // Any curve that is a polyline stops here, so a closed square returns Merit.Zilch and never
      // reaches the sampling below.
      if (from.TryGetPolyline(out var polyline))
        return Convert(polyline, out to, out message);

      if (from.TryGetArc(out var arc))
        return Convert(arc, out to, out message);

      if (from.IsClosed)
      {
        // Uses the start point and the points at one and two thirds of the curve's length.
        to = new Triangle(from.PointAtStart, from.PointAtNormalizedLength(0.33333333333), from.PointAtNormalizedLength(0.666666666666));
        message = ClosedCurveMessage;
        return Merit.Strange;
      }
      
      to = new Triangle(from.PointAtStart, from.PointAtNormalizedLength(0.5), from.PointAtEnd);
      message = OpenCurveMessage;
      return Merit.Strange;
    }
  }
}
