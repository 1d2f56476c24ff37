using System;
using System.Linq;
using System.Threading;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// Bernstein polynomials with an index of i and degree of d have the following form:
/// B(i,d,x)= C(d,i) x^i * (1 - x)^( d - i) where C(d,i) = d! / (i! (d - i)!) and
/// 0 ≤ x ≤ 1 for these domain constraints.
/// </summary>
[IoId("00000000-ef20-42ee-93e8-25430faefdf0")]
public class BernsteinBasisFunction : FunctionWithCaching
{
  private static readonly Nomen _nomen = new("Bernstein Basis", "A Bernstein basis polynomial used in NURBS evaluation.", "Functions", "Polynomial", 2, UI.Rank.Hidden);

  public BernsteinBasisFunction() : this(3, 0) { }

  public BernsteinBasisFunction( int degree, int index ) : base(_nomen)
  {
    // Degree is clipped to 0..100 and Index to 0..Degree, so out-of-range requests quietly become
    // the nearest valid basis.
    Degree = degree.Clip(0, 100);
    Index = index.Clip(0, Degree);

    // The binomial coefficient is computed once here; Y and the derivative and integral all reuse
    // it.
    Coefficient = (double)Maths.BinomialCoefficient(Degree, Index, CancellationToken.None);
  }

  public BernsteinBasisFunction(IReader reader) : base(reader)
  {
    if (reader.HasItem("Degree")) Degree = reader.Integer32("Degree");
    if (reader.HasItem("Index")) Index = reader.Integer32("Index");
    Coefficient = (double)Maths.BinomialCoefficient(Degree, Index, CancellationToken.None);
  }

  public override void Store(IWriter writer)
  {
    writer.Integer32("Degree", Degree);
    writer.Integer32("Index", Index);
    base.Store(writer);
  }

  public override void DomainEstimate( out double x0, out double x1, out double y0, out double y1 )
  {
    x0 = 0;
    x1 = 1;
    y0 = 0;
    y1 = 1;
  }

  public Int32 Degree { get; }
  public Int32 Index { get; }
  public override String Notation => "nah";
  public override FunctionUi Ui => null;
  public Double Coefficient { get; }

  public override Double Y(Double x)
  {
    // Clip domain at the end points.
    if (x < 0) return 0;
    if (x > 1) return 0;

    // Example: degree 3, index 1 gives C=3, so Y(0.5) = 3 * 0.5 * 0.25 = 0.375.
    return (Coefficient * Math.Pow(x, Index)) * Math.Pow(1 - x, Degree - Index);
  }

  protected override Function EmitDerivative() => new BernsteinDerivative(this);
  protected override Function EmitIntegral() => new BernsteinIntegral(this);
}

/// <summary>
/// Generate a function object for the derivative of a Bernstein basis function.
/// </summary>
[IoId("00000000-6e63-466e-816e-2f79e86e3e15")]
sealed class BernsteinDerivative : FunctionWithCaching
{
  private readonly BernsteinBasisFunction Basis;
  private readonly BernsteinBasisFunction A;
  private readonly BernsteinBasisFunction B;

  public BernsteinDerivative( BernsteinBasisFunction basis ) : base(new Nomen("Bernstein derivative", "Derivative of a Bernstein basis function."))
  {
    Basis = basis ?? throw new ArgumentNullException(nameof(basis));
    // Uses the identity B'(i,d) = d * (B(i-1,d-1) - B(i,d-1)); Basis.Degree multiplies the
    // difference of the two lower-degree bases.
    A = new BernsteinBasisFunction(basis.Degree - 1, basis.Index - 1);
    // Index - 1 may be -1 and Degree - 1 may be -1; the clipping in the constructor turns these
    // into index 0 or degree 0.
    B = new BernsteinBasisFunction(basis.Degree - 1, basis.Index);
  }

  public BernsteinDerivative(IReader reader) : base(reader)
  {
    Basis = reader.Storable<BernsteinBasisFunction>("Basis");
    A = reader.Storable<BernsteinBasisFunction>("A");
    B = reader.Storable<BernsteinBasisFunction>("B");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Storable("Basis", Basis);
    writer.Storable("A", A);
    writer.Storable("B", B);
  }

  public override Double Y(Double x)
  {
    var Av = Basis.Index == 0 ? 0.0 : A.Y(x);
    var Bv = Basis.Index == Basis.Degree ? 0.0 : B.Y(x);
    return Basis.Degree * (Av - Bv);
  }
}

/// <summary>
/// Integration of the basis is simple, just add up all the following basis
/// functions evaluated at x, then scale, for optimization I believe this
/// can be simplified in expression using the summation:
/// http://fooplot.com/#W3sidHlwZSI6MCwiZXEiOiJ4LygoMyp4LSh4LzIpKygxLzMpKSooTWF0aC5wb3coMS14LDMtMSkrMyp4KigxLXgpKk1hdGgucG93KDEteCwzLTIpKSIsImNvbG9yIjoiIzAwMDAwMCJ9LHsidHlwZSI6MTAwMCwid2luZG93IjpbIi0yMi41MjYzMTU3ODk0NzM3IiwiMTkuNDczNjg0MjEwNTI2MzMiLCItMTAuMTI2NTkzNDI0NzI1NzciLCIxNy41NjM1NTU1MTUzNzg3NSJdfV0-
/// </summary>
[IoId("00000000-7730-45da-ad47-02419b6439a4")]
sealed class BernsteinIntegral : FunctionWithCaching
{
  private readonly BernsteinBasisFunction Basis;

  public BernsteinIntegral( BernsteinBasisFunction basis ) : base(new Nomen("Bernstein integral", "Integral of a Bernstein basis function."))
  {
    Basis = basis ?? throw new ArgumentNullException(nameof(basis));
  }

  public BernsteinIntegral(IReader reader) : base(reader)
  {
    Basis = reader.Storable<BernsteinBasisFunction>("Basis");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Storable("Basis", Basis);
  }

  public override Double Y(Double x)
  {
    Double s = 0;

    // Sums the degree d+1 bases with index above i, from i+1 through d+1.
    for (Int32 i = Basis.Index + 1; i <= Basis.Degree + 1; i++)
    {
      var t = new BernsteinBasisFunction(Basis.Degree + 1, i);
      s += t.Y(x);
    }

    // Divides by Basis.Degree + 1.
    return s / (Basis.Degree + 1);
  }
}
