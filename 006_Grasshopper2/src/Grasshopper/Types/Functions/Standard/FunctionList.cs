/*
 * Defines graphable one-variable functions: clamps to negative or positive values, a parabola, a
 * fitted polynomial, probability and cumulative density curves of a continuous distribution, a
 * reciprocal power curve, rounding, and a sawtooth wave. Each function works out its value in Y.
 * Most also supply a notation string, a derivative and sometimes an integral. Each graphing UI
 * class builds editable grips or referent arguments from an existing function. Its
 * CreateFromArguments then turns the edited arguments back into a new function, usually through a
 * FromPoints factory, so grip positions and function parameters must map onto each other in both
 * directions. IReader constructors and Store overrides restore and write state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eto.Forms;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-0D63-4326-BF81-733482E666B7")]
  public sealed class NegativeFunction : FunctionF<Function>
  {
    /// <summary>
    /// Shared descriptor for every instance. The trailing number and Obscure rank are passed
    /// through unchanged to UI.Nomen.
    /// </summary>
    private static readonly UI.Nomen _nomen = new UI.Nomen("Negative", "Limit a function to only negative values.", "Operators", "Limits", 1, UI.Rank.Obscure);

    /// <summary>
    /// The default wraps a cosine, so a freshly created clamp has both positive and negative input
    /// to cut.
    /// </summary>
    public NegativeFunction() : this(new CosineFunction())
    {
    }

    public NegativeFunction(Function f) : base(_nomen, f)
    {
    }

    public NegativeFunction(IReader reader) : base(reader)
    {
    }

    public override UI.Graphing.FunctionUi Ui => new NegativeFunctionUi(this);

    /// <summary>
    /// The notation mirrors Y exactly: the smaller of zero and the inner function.
    /// </summary>
    public override string Notation => "min(0, " + F.Notation + ")";

    protected override Function EmitDerivative()
    {
      // The derivative holds a reference to this clamp, so it reads F and F's derivative when it
      // is evaluated.
      return new NegativeDerivative((this));
    }

    public override double Y(double x)
    {
      // Any positive output of F becomes 0, so for a cosine input the graph keeps only the
      // troughs.
      return Math.Min(0, F.Y(x));
    }
  }

  [IoId("00000000-AA6B-4527-B764-251E448DD548")]
  internal sealed class NegativeDerivative : FunctionF<NegativeFunction>
  {
    public NegativeDerivative(NegativeFunction f) : base(new UI.Nomen("Negʹ", "Derivative of the Negative function."),f)
    {
    }

    public NegativeDerivative(IReader reader) : base(reader)
    {
    }

    public override double Y(double x)
    {
      // Where the clamp passes F through (F ≤ 0) the slope is F's slope; where F was cut to zero
      // the slope is 0. At F(x) = 0 exactly the inner slope is used.
      return F.Y(x) <= 0 ? F.Derivative.Y(x) : 0;
    }
  }

  [IoId("00000000-3408-48cd-8d74-88dd039e462c")]
  internal sealed class NegativeFunctionUi : UI.Graphing.FunctionUi<NegativeFunction>
  {
    public NegativeFunctionUi(NegativeFunction function) : base(function,
      UI.Icon.AbstractIcon.FromName("NegativeFunction"))
    {
      // Argument slot 0 is a referent that points at the wrapped function. CreateFromArguments
      // reads it back as slot 0, so the two indices must match.
      Arguments.AddReferent(0, int.MinValue, new UI.Nomen("F", "Negative argument"), UI.UiNumber.Standard(-10, 10),
        function.F);
    }

    public NegativeFunctionUi(IReader reader) : base(reader)
    {
    }

    protected override NegativeFunction CreateFromArguments()
    {
      // Rebuilds the clamp around whatever function the referent argument now resolves to.
      return new NegativeFunction(Arguments[0].ToFunction());
    }
  }
  
  [IoId("00000000-99BC-427D-B9F9-955A321C29B5")]
  public class ParabolaFunction : FunctionABC, IPolynomial
  {
    /// <summary>
    /// A is the vertical factor, B the x of the vertex and C its y, so Y = A·(x − B)² + C.
    /// </summary>
    private static readonly UI.Nomen _nomen = new UI.Nomen("Parabola", "A parabolic function based on symmetry.",
      "Functions", "Polynomial");

    public ParabolaFunction() : this(1, 0, 0)
    {
    }

    public ParabolaFunction(double factor, double shift, double constant) : base(_nomen, factor, shift, constant)
    {
    }

    public ParabolaFunction(IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Constructs a new parabolic function that passes through the origin and another coordinate.
    /// </summary>
    public static ParabolaFunction FromPoints(Point2d origin, Point2d intersect)
    {
      // The vertex is taken as origin, so B and C come directly from it and only A is solved.
      double a = 0;
      double b = origin.X;
      double c = origin.Y;
      // When both points share a height, a horizontal line through the origin point is returned (A
      // = 0) rather than dividing by the squared x difference.
      if (Math.Abs(origin.Y - intersect.Y) < 1e-64)
      {
        return new ParabolaFunction(a, b, c);
      }

      // When both points share an x but differ in y, no parabola of this form passes through both,
      // so every parameter is NaN.
      if (Math.Abs(origin.X - intersect.X) < 1e-64)
      {
        b = double.NaN;
        c = double.NaN;
        a = double.NaN;
      }
      else
      {
        b = origin.X;
        c = origin.Y;
        // Solves intersect.Y = a·(intersect.X − b)² + c. Example: origin (1, 2) and intersect (3,
        // 10) give a = (10 − 2) / (3 − 1)² = 2, and 2·(3 − 1)² + 2 = 10 checks out.
        a = (intersect.Y - c) / Math.Pow(intersect.X - b, 2);
      }

      return new ParabolaFunction(a, b, c);
    }

    public Point2d Focus
    {
      get
      {
        // A near-zero A describes a flat curve with no finite focus, so the focus is placed at
        // infinity. Its sign follows A, and an exact 0 counts as upward.
        if (MathNet.Numerics.Precision.AlmostEqual(A, 0))
        {
          return A >= 0 ? new Point2d(B, double.PositiveInfinity) : new Point2d(B, double.NegativeInfinity);
        }

        // The focus sits 1/(4A) above the vertex. For A = 1, B = 0, C = 0 that is (0, 0.25).
        return new Point2d(B, C + 1 / (4 * A));
      }
    }

    public Point2d Vertex => new Point2d(B, C);

    public override string Notation
    {
      get
      {
        string shift = "x";
        // The shift is written only when B is meaningfully nonzero. Num is given −B, so a vertex
        // at B = 2 renders the term for x − 2 inside parentheses.
        if (Math.Abs(B) > 1e-12)
        {
          shift = "(x" + Function.Num(-B, false, true) + ")";
        }

        string factor = Function.Num(A, true, false);
        // The multiplication dot is added only when Num produced a factor string; otherwise the
        // squared term stands alone.
        if (factor.Length > 0)
        {
          factor += "·";
        }

        return factor + shift + "²" + Function.Num(C, true, true);
      }
    }

    public override UI.Graphing.FunctionUi Ui => new ParabolaFunctionUi(this);

    public override double Y(double x)
    {
      double x0 = x - B;
      // Worked example: A = 2, B = 1, C = 3 at x = 4 gives 2·3² + 3 = 21.
      return A * x0 * x0 + C;
    }

    protected override Function EmitDerivative()
    {
      // Expanding A(x − B)² + C and differentiating gives 2A·x − 2A·B, which is passed as a linear
      // function.
      return new LinearFunction(2 * A, -2 * A * B);
    }

    protected override Function EmitIntegral()
    {
      // The expanded form A·x² − 2AB·x + (AB² + C) integrates to A/3·x³ − AB·x² + (AB² + C)·x.
      // Here d, c and b hold those coefficients from low to high order.
      double d = A * B * B + C;
      double c = -A * B;
      double b = A / 3;
      // Coefficients are listed by ascending power with a zero constant of integration, matching
      // the PolynomialFunction factor layout.
      return new PolynomialFunction(0, d, c, b);
    }

    double[] IPolynomial.Coefficients
    {
      get
      {
        // Returns the expanded coefficients in ascending order {AB² + C, −2AB, A}. For A = 1, B =
        // 2, C = 0 this is {4, −4, 1}, that is x² − 4x + 4.
        double b = -2 * A * B;
        double a = A * B * B + C;
        return new[] {a, b, A};
      }
    }
  }

  [IoId("00000000-1431-4560-b1c7-749c2a9be2db")]
  internal class ParabolaFunctionUi : UI.Graphing.FunctionUi<ParabolaFunction>
  {
    public ParabolaFunctionUi(ParabolaFunction function) : base(function,
      UI.Icon.AbstractIcon.FromName("ParabolaFunction"))
    {
      UI.Nomen baseN = new UI.Nomen("Base", "Base vertex controlling the location of the parabola.");
      UI.Nomen unitN = new UI.Nomen("Unit", "Unit vertex controlling the horizontal and vertical scaling.");

      // Grip 0 sits on the vertex (B, C). CreateFromArguments treats it as the origin point of
      // FromPoints.
      Arguments.AddVector(0, baseN, new Point2d(function.B, function.C));
      // Grip 1 starts one unit right of the vertex at height A + C. Dragging it changes A to (u.Y
      // − C)/(u.X − B)², and it is tied to grip 0 as its parent.
      Arguments.AddVector(1, 0, unitN, new Point2d(function.B+1, function.Y(function.B+1)),
        UI.Graphing.GripShape.SolidDisc, UI.Graphing.GripFlourish.BoxFromParent);
    }

    public ParabolaFunctionUi(IReader reader) : base(reader)
    {
    }

    protected override ParabolaFunction CreateFromArguments()
    {
      var b = Arguments.FindVector(0);
      var u = Arguments.FindVector(1);
      // Grips are located by their indices 0 and 1, the same indices used when they were added.
      return ParabolaFunction.FromPoints(b.Location, u.Location);
    }
  }

  [IoId("00000000-DD90-4191-960D-82D8DA934760")]
  public class PolynomialFunction : FunctionWithCaching, IPolynomial
  {
    private static readonly UI.Nomen _nomen = new UI.Nomen("Polynomial",
      "A polynomial of variable degree fitted through a set of points.", "Functions", "Polynomial");

    /// <summary>
    /// Factor i multiplies x to the power i, lowest power first. The default {0, −2, 1} is x² − 2x.
    /// </summary>
    private readonly double[] _factors;

    public PolynomialFunction() : this(new double[] {0, -2, 1})
    {
    }

    public PolynomialFunction(params double[] factors) : base(_nomen)
    {
      _factors = factors.Duplicate();
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      // Writes the factor array under the same key the reader constructor reads back.
      writer.Number64Array("Factors", Factors);
    }

    public PolynomialFunction(IReader reader) : base(reader)
    {
      _factors = reader.Number64Array("Factors");
    }

    public static PolynomialFunction FromPoints(params Point2d[] samples)
    {
      // MathNet fits a polynomial of order n − 1 to n samples by least squares. With distinct x
      // values this passes through every sample. The returned coefficients are ascending, matching
      // _factors.
      var pointsF = MathNet.Numerics.Fit.Polynomial(
        samples.Convert(s => s.X),
        samples.Convert(s => s.Y),
        samples.Length - 1);
      return new PolynomialFunction(pointsF);
    }

    public Point2d[] ToPoints()
    {
      var poly = new MathNet.Numerics.Polynomial(_factors);
      // One sample per factor, at x = 0, 1, 2, ... For the default {0, −2, 1}
      // this gives the points (0,0), (1,−1) and (2,0).
      var pts = new Point2d[_factors.Length];
      // Round-trips with FromPoints: n factors give n samples, which refit to the same degree n −
      // 1.
      for (int i = 0; i < pts.Length; i++)
      {
        pts[i] = new Point2d(i, poly.Evaluate(i));
      }

      return pts;
    }

    public override double Y(double x)
    {
      double y = 0;
      for (int i = 0; i < _factors.Length; i++)
      {
        // Zero factors are skipped. For i = 0, Math.Pow(x, 0) is 1, so the constant term is added
        // as is.
        if (!_factors[i].Equals(0))
        {
          // Example for {0, −2, 1} at x = 3: −2·3 + 1·9 = 3.
          y += _factors[i] * Math.Pow(x, (double) i);
        }
      }

      return y;
    }

    public double[] Factors => _factors.Duplicate();

    public override string Notation
    {
      get
      {
        List<string> terms = new List<string>(_factors.Length);
        List<bool> signs = new List<bool>(_factors.Length);
        for (int i = 0; i < _factors.Length; i++)
        {
          // Factors with magnitude at most 1e-10 are left out of the text. Each kept term records
          // its sign separately, and the term itself uses the absolute value.
          if (Math.Abs(_factors[i]) > 1e-10)
          {
            double val = _factors[i];
            double abs = Math.Abs(val);
            signs.Add((val >= 0));
            if (i == 0)
            {
              terms.Add(Num(abs, false, false));
            }
            else if (i == 1)
            {
              terms.Add(Num(abs, false, false) + "·x");
            }
            else
            {
              terms.Add(Num(abs, false, false) + "·x" + Prose.ToSuperscript(i.ToString()));
            }
          }
        }

        // An all-zero, near-zero or empty factor array still yields a readable "0.0".
        if (terms.Count == 0)
        {
          terms.Add("0.0");
          signs.Add(true);
        }

        // Terms were collected from low to high power. Reversing both parallel lists puts the
        // highest power first while keeping each sign beside its term.
        terms.Reverse();
        signs.Reverse();

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < terms.Count; i++)
        {
          if (i == 0)
          {
            if (signs[i])
            {
              sb.Append(terms[i]);
            }
            else
            {
              // Only the leading term takes a bare minus. Later terms use spaced " + " or " - "
              // separators, so the default {0, −2, 1} renders the squared term, then " - " and the
              // linear term.
              sb.Append("-" + terms[i]);
            }
          }
          else
          {
            if (signs[i])
            {
              sb.Append(" + " + terms[i]);
            }
            else
            {
              sb.Append(" - " + terms[i]);
            }
          }
        }

        return sb.ToString();
      }
    }

    public override UI.Graphing.FunctionUi Ui => new PolynomialFunctionUi(this);

    protected override Function EmitDerivative()
    {
      // Differentiation is done by MathNet on a copy of the ascending factors. The result's
      // coefficients feed straight back into a new polynomial.
      return new PolynomialFunction(new MathNet.Numerics.Polynomial(Factors).Differentiate().Coefficients);
    }

    protected override Function EmitIntegral()
    {
      return new PolynomialFunction(new MathNet.Numerics.Polynomial(Factors).Integrate().Coefficients);
    }

    double[] IPolynomial.Coefficients => _factors.Duplicate();
  }

  [IoId("00000000-4b8b-4fff-91c5-5c5137ee2468")]
  internal sealed class PolynomialFunctionUi : UI.Graphing.FunctionUi<PolynomialFunction>
  {
    public PolynomialFunctionUi(PolynomialFunction function) : base(function,
      UI.Icon.AbstractIcon.FromName("PolynomialFunction"))
    {
      UI.Nomen pN = new UI.Nomen("Sample", "A sample coordinate for the polynomial.");
      // Creates one grip per factor, so the number of grips sets the degree that
      // CreateFromArguments refits.
      var pts = function.ToPoints();
      for (int i = 0; i < pts.Length; i++)
      {
        Arguments.AddVector(i, pN, pts[i]);
      }
    }

    public PolynomialFunctionUi(IReader reader) : base(reader)
    {
    }

    protected override PolynomialFunction CreateFromArguments()
    {
      // All current grips are refitted. Adding a grip raises the degree by one and removing one
      // lowers it.
      return PolynomialFunction.FromPoints(Arguments.AllVectors.ToArray().Convert(v => v.Location));
    }

    protected override bool VariableArguments => true;

    protected override bool CanRemoveVector(UI.Graphing.VectorArgument vector)
    {
      // Keeps at least one grip, so the fit always has a sample and degree zero is the lowest.
      return Arguments.VectorCount > 1;
    }

    public override void PopulateMenu(ContextMenu menu, Point2d coordinate, UI.Graphing.Argument parameter)
    {
      Command c = Cmd.Create("Notation", "Write polynomial notation to the Rhino command history.",
        NotationClickHandler);
      // Inserted at index 0, so the command appears first in the context menu.
      menu.Items.Add(c, 0);
    }

    private void NotationClickHandler(object sender, EventArgs eventArgs)
    {
      // Reads notation from the function currently held by this UI, Func.
      RhinoApp.WriteLine("Polynomial: " + Func.Notation);
    }
  }

  [IoId("00000000-EAFB-401E-853D-926A046468E9")]
  public sealed class PositiveFunction : FunctionF<Function>
  {
    private static readonly UI.Nomen _nomen = new UI.Nomen("Positive", "Limit a function to only positive values.",
      "Operators", "Limits");

    public PositiveFunction() : this(new CosineFunction())
    {
    }

    public PositiveFunction(Function f) : base(_nomen, f)
    {
    }

    public PositiveFunction(IReader reader) : base(reader)
    {
    }

    public override UI.Graphing.FunctionUi Ui => new PositiveFunctionUi(this);

    public override string Notation => "max(0, " + F.Notation + ")";

    public override double Y(double x)
    {
      // Negative output of F is replaced by 0. This is the mirror image of NegativeFunction.
      return Math.Max(0, F.Y(x));
    }
  }

  [IoId("00000000-85A6-4DFB-AF05-435F7AAAEB5E")]
  internal sealed class PositiveDerivative : FunctionF<PositiveFunction>
  {
    public PositiveDerivative(PositiveFunction f) : base(new UI.Nomen("Posʹ", "Derivative of the Positive function."),f)
    {
    }

    public PositiveDerivative(IReader reader) : base(reader)
    {
    }

    public override double Y(double x)
    {
      // Slope passes through where F ≥ 0 and is 0 where F was clamped. At F(x) = 0 the inner slope
      // is used.
      return F.Y(x) >= 0 ? F.Derivative.Y(x) : 0;
    }
  }

  [IoId("00000000-a560-46f9-93e9-533d3152234a")]
  internal sealed class PositiveFunctionUi : UI.Graphing.FunctionUi<PositiveFunction>
  {
    public PositiveFunctionUi(PositiveFunction function) : base(function,
      UI.Icon.AbstractIcon.FromName("PositiveFunction"))
    {
      // Slot 0 must match the index read back in CreateFromArguments.
      Arguments.AddReferent(0, int.MinValue, new UI.Nomen("F", "Positive argument"), UI.UiNumber.Standard(-10, 10),
        function.F);
    }

    public PositiveFunctionUi(IReader reader) : base(reader)
    {
    }

    protected override PositiveFunction CreateFromArguments()
    {
      return new PositiveFunction(Arguments[0].ToFunction());
    }
  }
  [IoId("00000000-3180-4D2B-845E-3DAA4625678E")]
  public class ProbabilityDensityFunction : FunctionWithCaching
  {
    /// <summary>
    /// Poles are computed once and cached. The x0 and x1 range arguments do not affect the result.
    /// </summary>
    private Pole[] _poles;

    private static readonly UI.Nomen _name = new UI.Nomen("PDF",
      "Probability density function of a statistical distribution.", "Functions", "Polynomial", 2);

    public ProbabilityDensityFunction(Types.Random.ContinuousDistribution distribution) : base(_name)
    {
      // A distribution whose Type is zero is rejected with ArgumentNullException.
      if (distribution.Type == 0)
        throw new ArgumentNullException(nameof(distribution));
      Distribution = distribution;
    }

    public override void Store(IWriter writer)
    {
      // Only the distribution is written, and the reader constructor rebuilds the function from it
      // through the validating constructor.
      writer.Storable("distribution", Distribution);
    }

    public ProbabilityDensityFunction(IReader reader) : this(reader.Storable<Types.Random.ContinuousDistribution>("distribution"))
    {

    }

    public Types.Random.ContinuousDistribution Distribution { get; }

    public override Pole[] Poles(double x0, double x1)
    {
      if (_poles != null)
      {
        return _poles;
      }

      // Beta puts poles at both support bounds. Chi, chi-square, gamma, Weibull and Pareto put one
      // at the minimum bound.
      switch (Distribution.Type)
      {
        case Types.Random.DistributionType.Beta:
          return AssignPoles(Distribution.Minimum, Distribution.Maximum);
        case Types.Random.DistributionType.Chi:
        case Types.Random.DistributionType.ChiSquare:
        case Types.Random.DistributionType.Gamma:
          return AssignPoles(Distribution.Minimum);
        case Types.Random.DistributionType.Weibull:
          return AssignPoles(Distribution.Minimum);
        case Types.Random.DistributionType.Pareto:
          return AssignPoles(Distribution.Minimum);
      }

      // Other distribution types cache an empty array, so later calls also return early.
      return _poles = new Pole[0];
    }

    private Pole[] AssignPoles(params double[] poles)
    {
      _poles = poles.Convert(p => new Pole(p));
      return _poles;
    }

    public override Interval[] Holes(double x0, double x1)
    {
      // A bound counts as set only when it lies inside the double range. An open side produces no
      // hole.
      bool minSet = Distribution.Minimum > double.MinValue;
      bool maxSet = Distribution.Maximum < double.MaxValue;
      // The four lambdas cover, in order, both bounds set, only the minimum set, only the maximum
      // set, and neither set.
      return Maths.DoubleIf(minSet, maxSet,
        () => new[] {new Interval(double.MinValue, Distribution.Minimum), new Interval(Distribution.Maximum, double.MaxValue)},
        () => new[] {new Interval(double.MinValue, Distribution.Minimum)},
        () => new[] {new Interval(Distribution.Maximum, double.MaxValue)},
        () => new Interval[0]);
    }

    public override double Y(double x)
    {
      // Outside the support the value is NaN, which agrees with the intervals reported by Holes.
      if (x < Distribution.Minimum || x > Distribution.Maximum)
        return double.NaN;
      return Distribution.ProbabilityAt(x);
    }

    public override double Integrate(double x0, double x1)
    {
      // The area is taken exactly as the difference of cumulative values, CDF(x1) − CDF(x0),
      // rather than by sampling Y.
      double c0 = Distribution.CumulativeAt(x0);
      return Distribution.CumulativeAt(x1) - c0;
    }
  }

  [IoId("00000000-2AC2-4843-A1A5-5664053A23D1")]
  public class CumulativeDensityFunction : FunctionWithCaching
  {
    private static readonly UI.Nomen _name = new UI.Nomen("CDF",
      "Cumulative density function of a statistical distribution.", "Functions", "Polynomial", 2);
    public CumulativeDensityFunction(Types.Random.ContinuousDistribution distribution) : base(_name)
    {
      // The same zero-Type check as the density function.
      if (distribution.Type == 0)
        throw new ArgumentNullException(nameof(distribution));
      Distribution = distribution;
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("distribution", Distribution);
    }

    public CumulativeDensityFunction(IReader reader) : this(reader.Storable<Types.Random.ContinuousDistribution>("distribution"))
    {
    }

    public Types.Random.ContinuousDistribution Distribution { get; }

    public override Interval[] Holes(double x0, double x1)
    {
      bool minSet = Distribution.Minimum > double.MinValue;
      bool maxSet = Distribution.Maximum < double.MaxValue;
      return Maths.DoubleIf(minSet, maxSet,
        () => new[] {new Interval(double.MinValue, Distribution.Minimum), new Interval(Distribution.Maximum, double.MaxValue)},
        () => new[] {new Interval(double.MinValue, Distribution.Minimum)},
        () => new[] {new Interval(Distribution.Maximum, double.MaxValue)},
        () => new Interval[0]);
    }

    public override double Y(double x)
    {
      // The curve is NaN outside the support, even though a cumulative value is defined there.
      if (x < Distribution.Minimum || x > Distribution.Maximum)
        return double.NaN;
      return Distribution.CumulativeAt(x);
    }
  }

  [IoId("00000000-9E93-447C-A4AA-E575275ACDA7")]
  public class ReciprocalFunction : FunctionWithCaching
  {
    /// <summary>
    /// The Nomen is built by casting a path-and-description string. The reader constructor reuses
    /// it as well.
    /// </summary>
    internal static readonly UI.Nomen _name =
      (UI.Nomen)"Functions.Polynomial.Reciprocal//Reciprocal function with fractional exponents.";

    /// <summary>
    /// _b is the x of the pole, _c the height of the horizontal asymptote and _p the power. A NaN
    /// _b marks the function as undefined.
    /// </summary>
    private readonly double _b, _c, _p;

    public static ReciprocalFunction FromInput(Point2d focus, double power)
    {
      // The focus point supplies the pole x and the asymptote height.
      return new ReciprocalFunction(focus.X, focus.Y, power);
    }

    public ReciprocalFunction(double b, double c, double p) : base(_name)
    {
      // NaN c, NaN p or a negative power makes the whole function undefined. That state is
      // recorded only by setting b to NaN.
      if (double.IsNaN(c) || double.IsNaN(p) || p < 0)
      {
        b = double.NaN;
      }

      _b = b;
      _c = c;
      _p = p;
    }

    public override void Store(IWriter writer)
    {
      writer.Number64("b", _b);
      writer.Number64("c", _c);
      writer.Number64("p", _p);
    }

    /// <summary>
    /// Stored values are restored directly, without the NaN and negative-power checks of the other
    /// constructor.
    /// </summary>
    public ReciprocalFunction(IReader reader) : base(_name)
    {
      _b = reader.Number64("b");
      _c = reader.Number64("c");
      _p = reader.Number64("p");
    }

    public override Line[] Asymptotes()
    {
      if (double.IsNaN(_b))
      {
        return null;
      }
      // The asymptote is the horizontal line y = c, given by two points one unit apart.
      Point3d p0 = new Point3d(0, _c, 0);
      Point3d p1 = new Point3d(1, _c, 0);
      return new[] {new Line(p0, p1)};
    }

    public override Pole[] Poles(double x0, double x1)
    {
      if (double.IsNaN(_b))
      {
        return null;
      }

      return new[] {new Pole(_b)};
    }

    public override double Y(double x)
    {
      if (double.IsNaN(_b))
      {
        return double.NaN;
      }

      // At or extremely near the pole the value is NaN rather than infinite.
      if (Math.Abs(x - _b) < 1e-128)
      {
        return double.NaN;
      }
      x -= _b;
      // Using |x − b| lets fractional powers work on both sides of the pole. The sign is put back
      // afterwards.
      double xP = Math.Pow(Math.Abs(x), _p);
      if (Math.Abs(xP) < 1e-128)
      {
        return double.NaN;
      }
      // Example with b = 1, c = 2, p = 1: x = 3 gives 1/2 + 2 = 2.5 and x = 0 gives −1 + 2 = 1. A
      // power of 0 gives c ± 1.
      return Math.Sign(x) / xP + _c;
    }
  }

  [IoId("00000000-4D85-49D4-B216-40819B318F59")]
  public sealed class RoundingFunction : FunctionFG<Function, Function>
  {
    private static readonly UI.Nomen _nomen = new UI.Nomen("Rounding", "Round a function to a number of decimal places.",
      "Operators", "Arithmetic", 3, UI.Rank.Obscure);

    /// <summary>
    /// By default a cosine is rounded to one decimal place, supplied by a constant function.
    /// </summary>
    public RoundingFunction() : this(new CosineFunction(), new ScalarFunction(1d))
    {
    }

    public RoundingFunction(Function f, Function decimals) : base(_nomen, f, decimals)
    {
    }

    public RoundingFunction(IReader reader) : base(reader)
    {
    }

    public override UI.Graphing.FunctionUi Ui => new RoundingFunctionUi(this);

    public override string Notation =>   "round(" + F.Notation + ", " + G.Notation + ")";

    public override double Y(double x)
    {
      // The decimal count is itself a function of x. It is rounded and clipped to 0..15, since
      // Math.Round accepts at most 15 digits. For example, G = 2.7 gives 3 decimals.
      int dec = (int) Math.Round(G.Y(x)).Clip(0, 15);
      // Math.Round without a mode rounds midpoints to even, so 0.25 at one decimal becomes 0.2.
      return Math.Round(F.Y(x), dec);
    }

    protected override Function EmitDerivative()
    {
      // The rounded curve is piecewise flat, so its derivative is taken as zero everywhere.
      return (Function) 0;
    }
  }
  [IoId("00000000-ddb8-46a4-8d80-835d5c2fd89a")]
  internal sealed class RoundingFunctionUi : UI.Graphing.FunctionUi<RoundingFunction>
  {
    public RoundingFunctionUi(RoundingFunction function) : base(function,
      UI.Icon.AbstractIcon.FromName("RoundingFunction"))
    {
      UI.Nomen fN = new UI.Nomen("F", "Base function");
      Arguments.AddReferent(0, int.MinValue, fN, UI.UiNumber.Standard(-10, 10), function.F);
      UI.Nomen gN = new UI.Nomen("Decimals", "Number of rounding decimals");
      // Slot 1 holds the decimal count. CreateFromArguments reads slots 0 and 1 in that order.
      Arguments.AddReferent(1, 0, gN, new UI.UiNumber(0, 1, 0, 15), function.G);
    }

    public RoundingFunctionUi(IReader reader) : base(reader)
    {
    }

    protected override RoundingFunction CreateFromArguments()
    {
      return new RoundingFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction());
    }
  }
  
  [IoId("00000000-D282-4D4C-858D-B1925D19D944")]
  public class SawToothFunction : FunctionABCD
  {
    internal static readonly UI.Nomen _nomen = new UI.Nomen("Sawtooth Wave",
      "A periodic linear interpolation between two y values followed by a sudden drop.", "Functions", "Periodic", 2);

    public SawToothFunction() : this(0, 0, 1, 1)
    {
    }

    /// <summary>
    /// The base receives x0, x1, y0, y1, so A and B are the x values of the period and C and D the
    /// y values at its start and end.
    /// </summary>
    public SawToothFunction(double x0, double y0, double x1, double y1) : base(_nomen, x0, x1, y0, y1)
    {
    }

    public SawToothFunction(IReader reader) : base(reader)
    {
    }

    public static SawToothFunction FromPoints(Point2d a, Point2d b)
    {
      return new SawToothFunction(a.X, a.Y, b.X, b.Y);
    }

    public override UI.Graphing.FunctionUi Ui => new SawToothFunctionUi(this);

    public override double Y(double x)
    {
      // Only the fractional position within a period spanning A..B is used.
      Maths.IntegralAndFractional(A, B, x, out long _, out double frac);
      // The fraction maps linearly from C up to D and then drops back. With the default (0, 0, 1,
      // 1), x = 2.25 gives 0.25.
      return frac * (D - C) + C;
    }

    protected override Function EmitDerivative()
    {
      // Each ramp rises D − C over B − A, so the slope is constant; the drops are ignored.
      return new ConstantFunction((D - C) / (B - A));
    }
  }
  [IoId("00000000-82f0-409d-adad-fd5283289c63")]
  internal class SawToothFunctionUi : UI.Graphing.FunctionUi<SawToothFunction>
  {
    public SawToothFunctionUi(SawToothFunction function) : base(function,
      UI.Icon.AbstractIcon.FromName("SawtoothWaveFunction"))
    {
      UI.Nomen baseN = new UI.Nomen("Base", "Base vertex controlling the origin of the wave.");
      UI.Nomen unitN = new UI.Nomen("Unit", "Unit vertex controlling the amplitude and frequency of the wave.");

      // The base grip is the start of a period, (A, C). The unit grip (B, D) is the end of the
      // ramp, and FromPoints reads them back in that order.
      Arguments.AddVector(0, baseN, new Point2d(function.A, function.C));
      Arguments.AddVector(1, 0, unitN, new Point2d(function.B, function.D),
        UI.Graphing.GripShape.SolidDisc, UI.Graphing.GripFlourish.BoxFromParent);
    }

    public SawToothFunctionUi(IReader reader) : base(reader)
    {
    }

    protected override SawToothFunction CreateFromArguments()
    {
      var b = Arguments.FindVector(0);
      var u = Arguments.FindVector(1);
      return SawToothFunction.FromPoints(b.Location, u.Location);
    }
  }
}
