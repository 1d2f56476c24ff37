/*
 * Reduces many kinds of value to a single double. Each overload returns a Merit grade and writes
 * an explanatory message. Booleans and integers map straight across, colours give a channel of
 * their HSP form, and geometry gives a length, perimeter, area or distance from the world origin.
 * Text is parsed first as a plain number and then as an expression; an expression that yields more
 * text is evaluated again, and any other kind of result goes to ConversionServer.Convert<double>.
 * Many overloads only forward: 2D values are lifted to 3D with zero Z, and curve subclasses go to
 * their base Curve or to their underlying Line or Arc.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Text;
using Rhino.Geometry;
using Complex = System.Numerics.Complex;
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.ConversionMethods {
  public class DoubleConversions : ConversionRepository {
    /// <summary>
    /// Each message is built once by FormatMessage from the source type, the target type and an
    /// explanation, and then shared by every call of the matching overload.
    /// </summary>
    static readonly string BooleanMessage = FormatMessage("Boolean", "Number", "'False' values become zero, 'true' values become one.");
    static readonly string AngleMessage = FormatMessage("Angle", "Number", "The number is taken to be the degrees of the angle.");
    static readonly string ComplexMessage = FormatMessage("Complex", "Number", "The number is taken to be the complex real component.");
    static readonly string ColourMessage = FormatMessage("Colour", "Number", "The number is taken to be the colour luminance.");
    static readonly string CurveMessage = FormatMessage("Curve", "Number", "The number is taken to be the curve length.");
    static readonly string ShapeMessage = FormatMessage("Shape", "Number", "The number is taken to be the shape area.");
    static readonly string IntervalMessage = FormatMessage("Interval", "Number", "The number is taken to be the interval signed length.");
    static readonly string VectorMessage = FormatMessage("Vector", "Number", "The number is taken to be the vector length.");
    static readonly string PointMessage = FormatMessage("Point", "Number", "The number is taken to be the distance from the point to the origin.");
    static readonly string PlaneMessage = FormatMessage("Plane", "Number", "The number is taken to be the distance from the plane-origin to the world origin.");
    /// <summary>
    /// This is a plain string, not built by FormatMessage, and only the BigInteger overload uses
    /// it.
    /// </summary>
    static readonly string TooBigMessage = "Number is too big for a 64-bit floating point value.";

    public static Merit Convert(bool from, out double to, out string message) {
      to = from == true ? 1.0 : 0.0;
      message = BooleanMessage;
      return Merit.Fair;
    }

    public static Merit Convert(int from, out double to, out string message) {
      to = from;
      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(BigInteger from, out double to, out string message) {
      // An explicit BigInteger-to-double cast yields positive or negative infinity when the value
      // is out of range, so 10^400 becomes infinity and is rejected with Zilch.
      to = (double)from;

      if (double.IsInfinity(to)) {
        message = TooBigMessage;
        return Merit.Zilch;
      }

      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(Color from, out double to, out string message) {
      // System.Drawing colours pass through Eto into Colour, so all three colour overloads share
      // the same rule and the same Weird merit.
      return Convert(from.ToEto(), out to, out message);
    }

    public static Merit Convert(Eto.Drawing.Color from, out double to, out string message) {
      return Convert(Colour.Colour.FromEto(from), out to, out message);
    }

    public static Merit Convert(Colour.Colour from, out double to, out string message) {
      // The colour is re-expressed in HSP space and channel index 2 is read; the message calls
      // that value the luminance.
      from = from.WithSpace(Space.Hsp);
      to = from[2];
      message = ColourMessage;
      return Merit.Weird;
    }

    public static Merit Convert(Interval from, out double to, out string message) {
      // The length is signed, so a reversed interval such as [5, 2] gives -3.
      to = from.Length;
      message = IntervalMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Angle from, out double to, out string message) {
      to = from.Degrees;
      message = AngleMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Complex from, out double to, out string message) {
      // The imaginary part is dropped, so 3+4i gives 3.
      to = from.Real;
      message = ComplexMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(string from, out double to, out string message) {
      to = 0;

      // This is the fast path for text that is already a number; it returns Direct without
      // building an expression.
      if (Numeric.Utils.Maths.Parse(from, out to)) {
        message = null;
        return Merit.Direct;
      }

      object result;
      // Each pass compiles the current text and evaluates it. A string result replaces the text
      // and loops again, a number ends the loop, and any other result breaks out to the general
      // converter.
      while (true) {
        // When compilation fails, TryCreate has already filled in the message, and that message is
        // returned with Zilch.
        var expression = Expressions.Expression.TryCreate(from, out message);
        if (expression == null) {
          return Merit.Zilch;
        }

        result = expression.Evaluate();
        if (result == null) {
          message = "Expression does not yield any value.";
          return Merit.Zilch;
        }

        // Numbers that come out of an expression rank Fair, lower than the Direct merit given to
        // plain numeric text.
        if (result is double resultValue) {
          to = resultValue;
          return Merit.Fair;
        }
        if (result is int resultInt) {
          to = resultInt;
          return Merit.Fair;
        }
        if (result is string resultString) {
          // If the text evaluates to exactly itself, another pass would repeat forever, so that
          // case is rejected.
          if (string.Equals(from, resultString)) {
            message = "Expression describes itself.";
            return Merit.Zilch;
          }
          from = resultString;
          continue;
        }
        break;
      }

      // The merit and message for a result that is neither a number nor a string come entirely
      // from the central conversion server.
      return ConversionServer.Convert<double>(result, out to, out message);
    }

    public static Merit Convert(Vector2d from, out double to, out string message) {
      // The 2D vector is lifted with Z = 0, which keeps its length, and the 3D overload supplies
      // the merit and message.
      return Convert(new Vector3d(from.X, from.Y, 0),out to, out message);
    }

    public static Merit Convert(Vector3d from, out double to, out string message) {
      to = from.Length;
      message = VectorMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Point2d from, out double to, out string message) {
      return Convert(new Point3d(from.X, from.Y, 0), out to, out message);    }

    public static Merit Convert(Point3d from, out double to, out string message) {
      // The number is the Euclidean distance from the origin, so (3, 4, 0) gives 5.
      to = from.DistanceTo(Point3d.Origin);
      message = PointMessage;
      return Merit.Weird;
    }

    public static Merit Convert(Plane from, out double to, out string message) {
      // Only the plane origin counts; its orientation has no effect on the result.
      to = from.Origin.DistanceTo(Point3d.Origin);
      message = PlaneMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Line from, out double to, out string message) {
      to = from.Length;
      message = CurveMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Circle from, out double to, out string message) {
      // A circle of radius 2 gives 2π·2 ≈ 12.566.
      to = from.Circumference;
      message = CurveMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Ellipse from, out double to, out string message) {
      // The ellipse is turned into a NURBS curve and that curve is measured.
      to = from.ToNurbsCurve().GetLength();
      message = CurveMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Arc from, out double to, out string message) {
      to = from.Length;
      message = CurveMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Polyline from, out double to, out string message) {
      to = from.Length;
      message = CurveMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Rectangle3d from, out double to, out string message) {
      // For a rectangle, Circumference is the perimeter, so a 2 by 3 rectangle gives 10.
      to = from.Circumference;
      message = CurveMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Curve from, out double to, out string message) {
      // A general curve ranks Fair, while the specific primitives above rank Strange.
      to = from.GetLength();
      message = CurveMessage;
      return Merit.Fair;
    }

    public static Merit Convert(NurbsCurve from, out double to, out string message) {
      // The cast sends overload resolution to the Curve method instead of back into this one.
      return Convert((Curve)from, out to, out message);
    }

    public static Merit Convert(BezierCurve from, out double to, out string message) {
      // The Bezier is turned into a NurbsCurve, which then forwards to the Curve overload, so its
      // merit is Fair.
      return Convert(from.ToNurbsCurve(), out to, out message);
    }

    public static Merit Convert(LineCurve from, out double to, out string message) {
      // The wrapped Line is unwrapped, so the result gets the Line overload's Strange merit
      // instead of Curve's Fair.
      return Convert(from.Line, out to, out message);
    }

    public static Merit Convert(ArcCurve from, out double to, out string message) {
      return Convert(from.Arc, out to, out message);
    }

    public static Merit Convert(PolylineCurve from, out double to, out string message) {
      return Convert((Curve)from, out to, out message);
    }

    public static Merit Convert(PolyCurve from, out double to, out string message) {
      return Convert((Curve)from, out to, out message);
    }

    public static Merit Convert(Sphere from, out double to, out string message) {
      to = from.Area();
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Box from, out double to, out string message) {
      to = from.Area;
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(BoundingBox from, out double to, out string message) {
      to = from.Area;
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Cone from, out double to, out string message) {
      to = from.Area(true);
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Tube from, out double to, out string message) {
      to = from.Area;
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Cylinder from, out double to, out string message) {
      to = from.Area(true);
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Torus from, out double to, out string message) {
      to = from.Area();
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Surface from, out double to, out string message) {
      // Surfaces, Breps and meshes get their area from a computed AreaMassProperties instead of a
      // direct property.
      var massProperties = AreaMassProperties.Compute(from);
      to = massProperties.Area;
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Brep from, out double to, out string message) {
      var massProperties = AreaMassProperties.Compute(from);
      to = massProperties.Area;
      message = ShapeMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Mesh from, out double to, out string message) {
      var massProperties = AreaMassProperties.Compute(from);
      to = massProperties.Area;
      message = ShapeMessage;
      return Merit.Strange;
    }
  }
}
