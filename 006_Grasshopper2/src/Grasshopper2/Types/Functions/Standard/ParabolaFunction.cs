/*
 * Represents the vertex-form parabola y = A(x − B)² + C, with the vertex at (B, C). FromPoints
 * derives A, B and C from the vertex and one more point; the editor drags exactly those two points
 * and rebuilds through FromPoints. The focus, notation, domain estimate, derivative, integral and
 * IPolynomial coefficients are all derived from A, B and C. A NaN triple marks a parabola that
 * FromPoints could not build. DomainEstimate detects it and uses the base estimate.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using MathNet.Numerics;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-99BC-427D-B9F9-955A321C29B5")]
public class ParabolaFunction : FunctionABC, IPolynomial
{
  private static readonly Nomen _nomen = new("Parabola", "A parabolic function based on symmetry.", "Functions", "Polynomial", 1);

  public ParabolaFunction() : this(1.0, 0.0, 0.0) { }
  public ParabolaFunction(double factor, double shift, double constant) : base(_nomen, factor, shift, constant) { }
  public ParabolaFunction(IReader reader) : base(reader) { }

  /// <summary>
  /// The vertex gives B and C directly, and A = (intersect.Y − C) / (intersect.X − B)². For
  /// example, origin (1, 2) and intersect (3, 10) give A = 8 / 4 = 2.
  /// </summary>
  public static ParabolaFunction FromPoints(Point2d origin, Point2d intersect)
  {
    var a = 0.0;
    var b = origin.X;
    var c = origin.Y;
    // This check runs first, so two points at the same height, including identical points, give a
    // flat line y = origin.Y rather than NaN.
    if (Math.Abs(origin.Y - intersect.Y) < 1.0e-64)
      return new ParabolaFunction(a, b, c);
    // Points stacked vertically but at different heights cannot lie on one such parabola, so all
    // three values become NaN.
    if (Math.Abs(origin.X - intersect.X) < 1.0e-64)
    {
      b = double.NaN;
      c = double.NaN;
      a = double.NaN;
    }
    else
    {
      b = origin.X;
      c = origin.Y;
      a = (intersect.Y - c) / Math.Pow(intersect.X - b, 2.0);
    }
    return new ParabolaFunction(a, b, c);
  }
  public Point2d Focus
  {
    get
    {
      // The focus lies 1/(4A) above the vertex. For example, A = 0.25 gives (B, C + 1). When A is
      // almost zero, that distance is treated as infinite, with the sign following A.
      if (Precision.AlmostEqual(A, 0.0))
      {
        if (A >= 0.0)
          return new Point2d(B, double.PositiveInfinity);
        else
          return new Point2d(B, double.NegativeInfinity);
      }
      else
      {
        return new Point2d(B, C + 1.0 / (4.0 * A));
      }
    }
  }
  public Point2d Vertex => new Point2d(B, C);
  public override string Notation
  {
    get
    {
      var x = "x";
      // A shift of 1e-12 or less in magnitude is left out of the text.
      if (Math.Abs(B) > 1e-12)
        x = "(x" + Num(-B, false, true) + ")";
      var a = string.Empty;
      // A value of −1 prints only a minus sign, and 1 or 0 print no prefix at all.
      if (A.Equals(-1.0))
        a = "-";
      else if (!A.Equals(0.0) && !A.Equals(1.0))
        a = Num(A, true, false) + "·";
      return a + x + "²" + Num(C, true, true);
    }
  }

  public override FunctionUi Ui => new ParabolaFunctionUi(this);
  public override double Y(double x)
  {
    var xʹ = x - B;
    return A * xʹ * xʹ + C;
  }
  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    // If deduced function is meaningless, return
    if (double.IsNaN(A) || double.IsNaN(B) || double.IsNaN(C) || A.Equals(0.0))
    {
      base.DomainEstimate(out x0, out x1, out y0, out y1);
      return;
    }

    // Determine margin
    var width = 0.0;
    // When C/A ≤ 0, the roots are at B ± √(−C/A). For example, A = 1 and C = −4 give width 2 and
    // margin 1, so x runs over [B − 3, B + 3]. With no real roots, width is 0 and the span is [B −
    // 1, B + 1].
    if (C / A <= 0.0)
      width = Math.Sqrt(-C / A);
    var margin = Math.Max(1.0, 0.5 * width);

    // Apply bounds
    x0 = B - width - margin;
    x1 = B + width + margin;
    AutoCoDomain(x0, x1, out y0, out y1, 100);
  }
  /// <summary>
  /// Expanded, 2A(x − B) is 2A·x − 2AB.
  /// </summary>
  protected override Function EmitDerivative() => new LinearFunction(2.0 * A, -2.0 * A * B);
  protected override Function EmitIntegral()
  {
    // Original derivative: 2Ax − 2AB
    // Original function: Ax² − 2ABx + A𝐵² + C
    var a = A * B * B + C;
    var b = -A * B;
    var c = A / 3.0;

    // The coefficients rise in power from an integration constant of 0. For example, A = 1, B = 1
    // and C = 0 give (0, 1, −1, 1/3), which is x − x² + x³/3.
    return new PolynomialFunction(0, a, b, c);
  }
  /// <summary>
  /// The coefficients are listed in ascending powers. For example, A = 2, B = 1 and C = 3 give [5,
  /// −4, 2], which is 2x² − 4x + 5.
  /// </summary>
  double[] IPolynomial.Coefficients => new double[3]
  {
    A * B * B + C,
    -2.0 * A * B,
    A
  };
}

/// <summary>
/// A <see cref="FunctionUi"/> interface for a <see cref="ParabolaFunction"/>.
/// </summary>
[IoId("00000000-1431-4560-b1c7-749c2a9be2db")]
internal class ParabolaFunctionUi : FunctionUi<ParabolaFunction>
{
  public ParabolaFunctionUi(ParabolaFunction function) :
    base(function, UI.Icon.AbstractIcon.FromName(nameof(ParabolaFunction)))
  {
    var baseNomen = new Nomen("Base", "Base vertex controlling the location of the parabola.");
    var unitNomen = new Nomen("Unit", "Unit vertex controlling the horizontal and vertical scaling.");

    // The unit grip sits one unit to the right of the vertex on the curve, so its height minus C
    // equals A, which FromPoints recovers.
    Arguments.AddVector(0, baseNomen, new Point2d(function.B, function.C));
    Arguments.AddVector(1, 0, unitNomen, new Point2d(function.B + 1.0, function.Y(function.B + 1.0)),
      GripShape.SolidDisc, GripFlourish.BoxFromParent);
  }
  public ParabolaFunctionUi(IReader reader) : base(reader) { }

  protected override ParabolaFunction? CreateFromArguments()
  {
    var vector1 = Arguments.FindVector(0);
    var vector2 = Arguments.FindVector(1);
    // Vector 0 is the vertex and vector 1 the second point. Dragging the second point directly
    // above the vertex yields the NaN parabola.
    return ParabolaFunction.FromPoints(vector1.Location, vector2.Location);
  }
}
