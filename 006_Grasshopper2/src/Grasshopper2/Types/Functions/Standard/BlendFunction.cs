/*
 * Interpolates a curve through a set of 2D sample points and holds the first and last sample's y
 * constant outside their x range. The constructor copies the points, sorts their x and y values
 * together by x, records the end points as P0 and P1, and builds a MathNet interpolation object
 * for the chosen kind only when there are at least two samples. Y and DerivativeAt test against P0
 * and P1 before delegating to that object, so with a single sample it is never reached.
 * BlendDerivative wraps a BlendFunction and forwards to DerivativeAt.
 */
using System;
using System.Linq;
using Eto.Forms;
using Grasshopper2.Eto;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using MathNet.Numerics.Interpolation;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-263F-4FFF-81A4-D4864CCCE250")]
public class BlendFunction : FunctionWithCaching
{
  private static readonly Nomen _nomen = new("Blend", "Blend between two constant $y$ values.", "Functions", "Piecewise", 0, UI.Rank.Important);
  private readonly IInterpolation _interpolation;

  public enum Kind
  {
    Linear,
    Cubic,
    Sinusoidal,
    SmoothStep,
    SmootherStep,
    SmoothestStep,
  }

  public BlendFunction() : this(Kind.Cubic, new Point2d(0, 0), new Point2d(1, 1))
  { }

  public BlendFunction(Kind interpolation, params Point2d[] points) : base(_nomen)
  {
    // Validate constructor arguments.
    if (points is null) throw new ArgumentNullException(nameof(points));
    Int32 sample_count = points.Count();
    // An empty array is rejected; a single point is accepted and gives a constant function,
    // because for any x one of the end tests in Y matches.
    if (sample_count == 0) throw new ArgumentNullException(nameof(points));

    // Make sure all the sample points are sorted.
    Interpolation = interpolation;
    // Samples keeps the caller's order; only the local x and y arrays below are sorted, and
    // DomainEstimate reads the first and last entries of Samples as given.
    Samples = points.ToArray();

    Double[] x = new Double[sample_count];
    Double[] y = new Double[sample_count];

    for (Int32 i = 0; i < Samples.Length; i++)
    {
      x[i] = Samples[i].X;
      y[i] = Samples[i].Y;
    }

    // Sorting with two arrays reorders y alongside x so each pair stays together; points (2,5) and
    // (0,1) become x {0,2} and y {1,5}.
    Array.Sort(x, y);

    // Remember some comparison endpoints for efficiency.
    P0 = new(x[0], y[0]);
    P1 = new(x.Last(), y.Last());

    // Create the concrete interpolation object.
    if( x.Length > 1 )
      switch (interpolation)
      {
        case Kind.Linear: _interpolation = LinearSpline.InterpolateSorted(x, y); break;
        // The clamped cubic has zero first derivative at both ends, so it meets the flat
        // extensions outside the sample range with matching slope.
        case Kind.Cubic: _interpolation = CubicSpline.InterpolateBoundariesSorted(x, y, SplineBoundaryCondition.FirstDerivative, 0, SplineBoundaryCondition.FirstDerivative, 0); break;
        case Kind.Sinusoidal: _interpolation = new SineInterpolation(x, y); break;
        case Kind.SmoothStep: _interpolation = new SmoothStepInterpolation(x, y, 0); break;
        case Kind.SmootherStep: _interpolation = new SmoothStepInterpolation(x, y, 1); break;
        case Kind.SmoothestStep: _interpolation = new SmoothStepInterpolation(x, y, 2); break;
        default: throw new ArgumentOutOfRangeException(nameof(interpolation), interpolation, null);
      }
  }

  public override void Store(IWriter writer)
  {
    writer.Integer32("Interpolation", (Int32)Interpolation);
    writer.Point2dArray("Samples", Samples);
  }

  /// <summary>
  /// Reading passes the stored kind and points through the main constructor, so sorting, end points
  /// and the interpolation object are rebuilt instead of stored.
  /// </summary>
  public BlendFunction(IReader reader) : this(
    (Kind)reader.Integer32("Interpolation"),
    reader.Point2dArray("Samples")
  )
  { }

  public Point2d P0 { get; }
  public Point2d P1 { get; }
  public Kind Interpolation { get; }

  internal Point2d[] Samples { get; }

  public override void DomainEstimate(out Double x0, out Double x1, out Double y0, out Double y1)
  {
    x0 = Samples[0].X;
    x1 = Samples.Last().X;

    // Scan function in order to estimate lowest and highest found values.
    AutoCoDomain(x0, x1, out y0, out y1, Samples.Length * 10);
  }

  public override FunctionUi Ui => new BlendFunctionUi(this);

  public Double DerivativeAt(Double x)
  {
    // Outside the sample range the function is flat, so the derivative there is zero.
    if (x <= P0.X) return 0;

    if (x >= P1.X) return 0;

    // This can throw an exception since derivatives are only defined
    // on shape preserving splines. I believe cubic is the only shape
    // preserving spline. RH-34338
    return _interpolation.Differentiate(x);
  }

  public override Double Y(Double x)
  {
    if (x <= P0.X) return P0.Y;

    if (x >= P1.X) return P1.Y;

    return _interpolation.Interpolate(x);
  }

  protected override Function EmitDerivative() => new BlendDerivative(this);
}

/// <summary>
/// Generate a function object for the derivative of another function.
/// </summary>
[IoId("00000000-876F-42E5-B1E4-BB35951E0F40")]
internal sealed class BlendDerivative : FunctionF<BlendFunction>
{
  public BlendDerivative(BlendFunction f) : base(new Nomen("", ""), f) { }
  public BlendDerivative(IReader reader) : base(reader) { }

  public override Double Y(Double x) => F.DerivativeAt(x);
}
