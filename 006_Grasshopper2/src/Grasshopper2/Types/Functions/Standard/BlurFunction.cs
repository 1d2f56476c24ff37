using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Forms;

using GrasshopperIO;

using Grasshopper2.Extensions;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// A linear interpolation with a blur pass.
///
/// As the blur input rises from 0 to 1 the function relaxes from the linear
/// interpolation through the samples towards the straight chord between the
/// first and last sample.
/// </summary>
[IoId("00000000-b1c0-4a10-9f21-0a1b2c3d4e5f")]
public sealed class BlurFunction : FunctionWithCaching
{
  static readonly UI.Nomen _nomen = new UI.Nomen(
    "Blur",
    "A linear interpolation with an analytic blurring pass.",
    "Functions",
    "Piecewise",
    0,
    UI.Rank.Obscure);

  readonly double[] _x;
  readonly double[] _y;
  readonly Function _blur;
  readonly double _a;
  readonly double _b;
  readonly double _len;
  readonly double _y0;
  readonly double _y1;
  readonly double[] _coef;

  // ---------------------------------------------------------------------------
  // The blur response.
  //
  // The blur amount is clamped to [0,1] and raised to the power Gamma. The result
  // is the diffusion time tau of the deviation from the chord. At tau = 0 the
  // function is the polyline exactly; at full blur it is the chord.
  // ---------------------------------------------------------------------------
  const int Modes = 256;
  const double TauScale = 1.0;   // tau = TauScale * effective blur
  const double Gamma = 4.32;                // effective blur = blur^Gamma
  const double FullBlur = 0.9999;           // at or above this snap exactly to the chord
  const double TauFloor = 1.3914347118851318e-05;
  const double Tol = 1e-12;

  /// <summary>Creates a new instance of the function.</summary>
  public BlurFunction()
    : this(new[]
    {
      new Point2d(0, 0),
      new Point2d(1, 0.5),
      new Point2d(2, -0.5),
      new Point2d(3, 1),
      new Point2d(4, -1),
      new Point2d(5, 2),
      new Point2d(6, -3),
      new Point2d(7, 5)
    }, 0.2)
  { }

  /// <summary>Creates a new instance of the function.</summary>
  public BlurFunction(IEnumerable<Point2d> points, Function blur)
    : base(_nomen)
  {
    _blur = blur ?? new ConstantFunction(0);
    var pts = (points?.ToArray()) ?? Array.Empty<Point2d>();
    _x = new double[pts.Length];
    _y = new double[pts.Length];
    for (int i = 0; i < pts.Length; i++) { _x[i] = pts[i].X; _y[i] = pts[i].Y; }
    // Sorting keys and values together keeps each y with its x; without it the binary searches in
    // Polyline and PolylineSlope would be invalid.
    Array.Sort(_x, _y);
    // Duplicate or equal abscissae are nudged a few steps upward so the knots become strictly
    // increasing, which keeps the segment divisions in Polyline and PolylineSlope non-zero.
    for (int i = 1; i < _x.Length; i++)
      if (_x[i] <= _x[i - 1])
        _x[i] = _x[i - 1].Next(4);

    // With no samples the domain defaults to [0, 1] and the coefficient bank stays empty; Y, Slope
    // and Curvature all return NaN before they touch it.
    if (_x.Length == 0)
    {
      _a = 0; _b = 1; _len = 1; _y0 = _y1 = 0;
      _coef = Array.Empty<double>();
      return;
    }
    _a = _x[0];
    _b = _x[_x.Length - 1];
    // Flooring the length at Tol keeps a single sample, or a zero-width domain, from dividing by
    // zero in Chord and the xi mapping.
    _len = Math.Max(_b - _a, Tol);
    _y0 = _y[0];
    _y1 = _y[_y.Length - 1];
    // The coefficients depend only on the samples, so they are computed once here rather than on
    // every evaluation.
    _coef = SineCoefficients();
  }

  /// <summary>Creates a new instance of the function.</summary>
  public BlurFunction(IReader reader)
    : this(reader.Point2dArray("Samples"),
           reader.HasItem("Blur") ? reader.Storable<Function>("Blur") : new ConstantFunction(0))
  { }

  /// <inheritdoc />
  public override void Store(IWriter writer)
  {
    base.Store(writer);
    var p = new Point2d[_x.Length];
    for (int i = 0; i < p.Length; i++) p[i] = new Point2d(_x[i], _y[i]);
    writer.Point2dArray("Samples", p);
    writer.Storable("Blur", _blur);
  }

  /// <summary>The knots.</summary>
  public Point2d[] Samples
  {
    get
    {
      var p = new Point2d[_x.Length];
      for (int i = 0; i < p.Length; i++) p[i] = new Point2d(_x[i], _y[i]);
      return p;
    }
  }

  /// <summary>The blurring source.</summary>
  public Function Blur => _blur;

  /// <summary>The domain minimum.</summary>
  public double MinimumX => _a;

  /// <summary>The domain maximum.</summary>
  public double MaximumX => _b;

  /// <inheritdoc />
  public override UI.Graphing.FunctionUi Ui => new BlurFunctionUi(this);

  // The straight chord between the endpoints. x is the domain parameter (left ->
  // right), not the arc length: the abscissae *are* the parameter here.
  double Chord(double x) => _y0 + (_y1 - _y0) * ((x - _a) / _len);

  // ---------------------------------------------------------------------------
  // The interior bank, relative to the chord and not to zero.
  //
  //   f(x) = Yline(x) + sum_m c_m exp(-m^2 Pi^2 tau) sin(m Pi (x-a)/L)
  //
  // The coefficients are 2 * the half-range sine integrals of the deviation
  // h = Y - Yline over the normalised domain.
  // ---------------------------------------------------------------------------
  double[] SineCoefficients()
  {
    // Slot 0 is unused so that c[m] lines up with mode m in the evaluation loops.
    var c = new double[Modes + 1];
    for (int m = 1; m <= Modes; m++)
    {
      double mpi = m * Math.PI;
      double s = 0;
      for (int k = 0; k < _x.Length - 1; k++)
      {
        // [x_k, x_{k+1}] mapped to xi in [0, 1].
        double a0 = (_x[k] - _a) / _len;
        double a1 = (_x[k + 1] - _a) / _len;
        // The deviation from the chord is zero at both ends, so a pure sine series can represent
        // it without an endpoint jump.
        double h0 = _y[k] - Chord(_x[k]);
        double h1 = _y[k + 1] - Chord(_x[k + 1]);

        LinearSegment(a0, a1, h0, h1, out double p, out double q);
        s += IntegrateLinearSine(p, q, a0, a1, mpi);
      }
      // The factor 2 is the half-range sine normalisation over the unit interval.
      c[m] = 2 * s;
    }
    return c;
  }

  // h(xi) = p + q * xi over [a0, a1].
  static void LinearSegment(double a0, double a1, double v0, double v1, out double p, out double q)
  {
    double da = a1 - a0;
    // A segment of zero width contributes nothing, so its slope is set to 0 instead of dividing by
    // zero.
    q = da > Tol ? (v1 - v0) / da : 0;
    p = v0 - q * a0;
  }

  // Closed form of  Integral[(p + q*xi) * sin(m xi)]  over [alpha, beta], with F the
  // antiderivative of (p + q*xi) * sin(m xi). Valid for m != 0.
  static double IntegrateLinearSine(double p, double q, double alpha, double beta, double m)
  {
    double F(double xi)
    {
      double c = Math.Cos(m * xi), s = Math.Sin(m * xi);
      return -p * c / m + q * (s / (m * m) - xi * c / m);
    }
    return F(beta) - F(alpha);
  }

  // The response drive: a NaN or throwing source is treated as 0.
  double BlurAmount(double x)
  {
    double b;
    // A throwing or NaN blur source falls back to no blur, so evaluation never fails on the
    // driver's account.
    try { b = _blur.Y(x); } catch { b = 0; }
    if (double.IsNaN(b)) b = 0;
    return Maths.Clip(b, 0, 1);
  }

  // The exact piecewise-linear curve:  binary search over the knots. This is the
  // b->0 and tau->0 limit of the response, and it is reproduced exactly.
  double Polyline(double x)
  {
    // Guard the domain before the binary search; at j = -1 the interpolation would index out of
    // range.
    if (x < _a || x > _b) return double.NaN;
    int i = Array.BinarySearch(_x, x);
    // An exact knot hit returns the stored value, so knots are reproduced exactly.
    if (i >= 0) return _y[i];
    i = ~i;
    int j = i - 1;
    // Strictly increasing knots guarantee a non-zero denominator here.
    double t = (x - _x[j]) / (_x[i] - _x[j]);
    return _y[j] + t * (_y[i] - _y[j]);
  }

  // Global, curve-independent response curve: effective blur = blur^gamma, which is
  // clamped blur with a floor of 0.
  static double Effective(double b) => Math.Pow(Maths.Clip(b, 0, 1), Gamma);

  /// If domain is not within <see cref="MinimumX" />  ≤ x ≤  <see cref="MaximumX" /> then returns <see cref="double.NaN" />.
public override double Y(double x)
  {
    if (_x.Length == 0) return double.NaN;
    if (x < _a || x > _b) return double.NaN;
    if (_x.Length == 1) return _y[0];

    // The drive is clamped to [0, 1] before the response.
    double b = Effective(BlurAmount(x));
    // This is the same value as Chord(x), repeated inline.
    double chord = _y0 + (_y1 - _y0) * (x - _a) / _len;

    // At full blur every mode has decayed and only the chord remains.
    if (b >= FullBlur)
      return chord;

    // Effective blur lies in [0, 1], so with TauScale at 1 tau lies in [0, 1] as well. For
    // example, blur 0.5 gives 0.5^4.32 ≈ 0.05.
    double tau = TauScale * b;
    // Below the floor the series would need many modes to reach the sharp polyline corners, so the
    // exact polyline is returned instead.
    if (tau <= TauFloor)
      return Polyline(x);

    double xi = (x - _a) / _len;
    double sum = 0;
    for (int m = 1; m <= Modes; m++)
    {
      // Decay falls off like exp(-m²π²τ). Since it only shrinks as m grows, the loop may stop at
      // the first negligible mode.
      double decay = Math.Exp(-(m * Math.PI) * (m * Math.PI) * tau);
      if (decay < 1e-9) break;
      sum += _coef[m] * Math.Sin(m * Math.PI * xi) * decay;
    }
    return chord + sum;
  }

  // d f / d x, with the blur taken at its local value.
  internal double Slope(double x)
  {
    if (_x.Length == 0) return double.NaN;
    if (x < _a || x > _b) return double.NaN;
    if (_x.Length == 1) return 0;

    // The chord's constant slope is the base the mode derivatives are added to.
    double yp = (_y1 - _y0) / _len;
    double b = Effective(BlurAmount(x));
    if (b >= FullBlur) return yp;   // the chord's slope

    double tau = TauScale * b;
    // The corner-faithful limit uses the slope of the active segment. Like Y, it switches at the
    // same floor.
    if (tau <= TauFloor) return PolylineSlope(x);

    double xi = (x - _a) / _len;
    double sum = 0;
    for (int m = 1; m <= Modes; m++)
    {
      double decay = Math.Exp(-(m * Math.PI) * (m * Math.PI) * tau);
      if (decay < 1e-9) break;
      // This is the chain rule from xi to x: each mode's derivative is scaled by mπ/L.
      sum += _coef[m] * (m * Math.PI / _len) * Math.Cos(m * Math.PI * xi) * decay;
    }
    return yp + sum;
  }

  // f'' = -sum_m c_m (m Pi/L)^2 sin(m Pi (x-a)/L)  exp(-m^2 Pi^2 tau),
  // with the blur taken at its local value. The chord contributes nothing.
  internal double Curvature(double x)
  {
    // Fewer than two samples gives NaN here, whereas Y returns the single value and Slope returns
    // 0.
    if (_x.Length < 2) return double.NaN;
    if (x < _a || x > _b) return double.NaN;

    double b = Effective(BlurAmount(x));
    if (b >= FullBlur) return 0;
    double tau = TauScale * b;
    // The exact polyline has zero curvature between its knots, so 0 is returned in this regime.
    if (tau <= TauFloor) return 0;

    double xi = (x - _a) / _len;
    double sum = 0;
    for (int m = 1; m <= Modes; m++)
    {
      double decay = Math.Exp(-(m * Math.PI) * (m * Math.PI) * tau);
      if (decay < 1e-9) break;
      double mw = m * Math.PI / _len;
      sum -= _coef[m] * mw * mw * Math.Sin(m * Math.PI * xi) * decay;
    }
    return sum;
  }

  // The tau->0 sample rate on the active segment.
  double PolylineSlope(double x)
  {
    int i = Array.BinarySearch(_x, x);
    if (i < 0) i = ~i;
    // These clamps map a position at or beyond either end onto the first or last segment.
    if (i <= 0) i = 1;
    if (i >= _x.Length) i = _x.Length - 1;
    return (_y[i] - _y[i - 1]) / (_x[i] - _x[i - 1]);
  }

  /// <inheritdoc />
  protected override Function EmitDerivative() => new BlurDerivative(this);

  /// The interpolation is undefined to either side of its domain: finite domain.
  public override Interval[] Holes(double x0, double x1)
  {
    // With no samples there is no domain, so no holes are reported.
    if (_x.Length == 0) return null;
    return new[]
    {
      new Interval(double.MinValue, _a),
      new Interval(_b, double.MaxValue)
    };
  }

  /// <inheritdoc />
  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    if (_x.Length == 0)
    {
      x0 = -1; x1 = 1; y0 = -1; y1 = 1;
      return;
    }
    x0 = _a; x1 = _b;
    // The y range is estimated from 100 evaluations across the knot domain.
    AutoCoDomain(_a, _b, out y0, out y1, 100);
  }
}

/// <summary>
/// The first derivative of a <see cref="BlurFunction" />.
/// </summary>
[IoId("00000000-b1c0-4a10-9f21-0a1b2c3d4e61")]
sealed class BlurDerivative : FunctionF<BlurFunction>
{
  public BlurDerivative(BlurFunction f)
    : base(new UI.Nomen("Blurʹ", "Derivative of a Blur function."), f)
  { }

  public BlurDerivative(IReader reader)
    : base(reader)
  { }

  /// <summary>
  /// The blur is sampled at x itself and not differentiated, so a varying blur source adds no extra
  /// term.
  /// </summary>
  public override double Y(double x) => F.Slope(x);

  protected override Function EmitDerivative() => new BlurSecondDerivative(F);
}

/// <summary>
/// The second derivative of a <see cref="BlurFunction" />.
/// </summary>
[IoId("00000000-b1c0-4a10-9f21-0a1b2c3d4e62")]
sealed class BlurSecondDerivative : FunctionF<BlurFunction>
{
  public BlurSecondDerivative(BlurFunction f)
    : base(new UI.Nomen("Blurʺ", "Second derivative of a Blur function."), f)
  { }

  public BlurSecondDerivative(IReader reader)
    : base(reader)
  { }

  public override double Y(double x) => F.Curvature(x);
}
