/*
 * Builds Field values from simple inputs. Booleans and numbers become constant scalar fields, and
 * complex numbers and vectors become constant vector fields. A point becomes a point-charge field
 * with one charge of strength 1, and a straight curve becomes a constant vector equal to its
 * start-to-end span. Text is handed first to DoubleConversions and then to VectorConversions, and
 * a field is built from the first attempt that does not return Zilch. Curves that are not straight
 * return Zilch with a null field.
 */
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Text;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Complex = System.Numerics.Complex;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Fields;
using Grasshopper.Types.Fields.Standard;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.ConversionMethods {
  public class FieldConversions : ConversionRepository {
    static readonly string BooleanMessage = FormatMessage("Boolean", "Field", "A scalar field with a constant value of either zero or one is created.");
    static readonly string NumberMessage = FormatMessage("Number", "Field", "A scalar field with a constant value is created.");
    static readonly string ComplexMessage = FormatMessage("Complex", "Field", "A vector field with a constant value (r, i, 0) is created.");
    static readonly string VectorMessage = FormatMessage("Vector", "Field", "A vector field with a constant value is created.");
    static readonly string PointMessage = FormatMessage("Point", "Field", "A default point charge vector field is created.");
    static readonly string LinearCurveMessage = FormatMessage("Curve", "Field", "A vector field with a constant value equal to the curve span is created.");
    static readonly string NonLinearCurveMessage = FormatMessage("Curve", "Field", "Non-linear curves cannot be converted into fields.");

    public static Merit FromString(string from, out Field to, out string message) {
      // The number is tried first, so text that parses both ways, such as "3", becomes a scalar
      // field; the merit and message of whichever attempt succeeds are passed through unchanged.
      var meritDouble = DoubleConversions.Convert(from, out var resultDouble, out message);
      if (meritDouble != Merit.Zilch) {
        to = new ConstantScalarField(resultDouble);
        return meritDouble;
      }
      
      var meritVector = VectorConversions.Convert(from, out var resultVector, out message);
      if (meritVector != Merit.Zilch) {
        to = new ConstantVectorField(resultVector);
        return meritVector;
      }
      
      // This fixed message replaces whatever message the failed vector attempt left behind.
      to = null;
      message = "There is no conversion from this text into fields.";
      return Merit.Zilch;
    }

    public static Merit FromBoolean(bool from, out Field to, out string message) {
      // True becomes a field of 1 and false a field of 0.
      to = new ConstantScalarField(from == true ? 1 : 0);
      message = BooleanMessage;
      return Merit.Fair;
    }

    public static Merit FromNumber(byte from, out Field to, out string message) {
      to = new ConstantScalarField(from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(int from, out Field to, out string message) {
      to = new ConstantScalarField(from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(long from, out Field to, out string message) {
      to = new ConstantScalarField(from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(BigInteger from, out Field to, out string message) {
      // BigInteger and decimal are cast explicitly to double, so very large or very precise values
      // can lose digits.
      to = new ConstantScalarField((double)from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(float from, out Field to, out string message) {
      to = new ConstantScalarField(from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(decimal from, out Field to, out string message) {
      to = new ConstantScalarField((double)from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(double from, out Field to, out string message) {
      to = new ConstantScalarField(from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(PowerMultiple from, out Field to, out string message) {
      to = new ConstantScalarField(from.ToDouble());
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(Fraction from, out Field to, out string message) {
      to = new ConstantScalarField(from.ToDouble());
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromComplex(Complex from, out Field to, out string message) {
      // The real part becomes X and the imaginary part becomes Y, so 2+3i gives the constant
      // vector (2, 3, 0).
      to = new ConstantVectorField(new Vector3d(from.Real, from.Imaginary, 0));
      message = ComplexMessage;
      return Merit.Fair;
    }

    public static Merit FromVector(Vector2d from, out Field to, out string message) {
      to = new ConstantVectorField(new Vector3d(from.X ,from.Y, 0));
      message = VectorMessage;
      return Merit.Fair;
    }

    public static Merit FromVector(Vector3d from, out Field to, out string message) {
      to = new ConstantVectorField(from);
      message = VectorMessage;
      return Merit.Fair;
    }

    public static Merit FromPoint(Point3d from, out Field to, out string message) {
      // A single charge of strength 1 is placed at the point.
      to = new PointChargeField(new Point3d[] {from}, new double[] {1}, null);
      message = PointMessage;
      return Merit.Fair;
    }

    public static Merit FromCurve(Line from, out Field to, out string message) {
      // Direction is the end point minus the start point, so the vector's length equals the line's
      // length.
      to = new ConstantVectorField(from.Direction);
      message = LinearCurveMessage;
      return Merit.Plausible;
    }

    public static Merit FromCurve(Polyline from, out Field to, out string message) {
      // A two-point polyline is a single segment, so it is used directly without fitting a line.
      if (from.Count == 2) {
        to = new ConstantVectorField(from[1] - from[0]);
        message = LinearCurveMessage;
        return Merit.Plausible;
      }

      // Otherwise a line is fitted through the vertices, and every vertex must lie within 1e-12 of
      // that line's finite segment. The result is the first vertex subtracted from the last, so
      // (0,0,0)→(5,0,0)→(2,0,0) gives (2, 0, 0). This path returns Direct, while the two-point
      // case returns Plausible.
      if (Line.TryFitLineToPoints(from, out var line)) {
        foreach (var point in from) {
          if (line.DistanceTo(point, true) > 1e-12) {
            to = null;
            message = NonLinearCurveMessage;
            return Merit.Zilch;
          }
        }
        message = LinearCurveMessage;
        to = new ConstantVectorField(from.Last - from[0]);
        return Merit.Direct;
      } else {
        message = NonLinearCurveMessage;
        to = null;
        return Merit.Zilch;
      }
    }

    public static Merit FromCurve(Curve from, out Field to, out string message) {
      // For a linear curve, only the start and end points set the field vector.
      if (from.IsLinear()) {
        to = new ConstantVectorField(from.PointAtEnd - from.PointAtStart);
        message = LinearCurveMessage;
        return Merit.Plausible;
      }
      message = NonLinearCurveMessage ;
      to = null;
      return Merit.Zilch;
    }
  }
}
