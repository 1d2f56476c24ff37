/*
 * Computes gamma of one number per data item, plus its natural logarithm from Maths.GammaLn.
 * Integer inputs and whole-valued decimals give exact factorials as BigInteger, and non-positive
 * whole numbers give NaN. Large non-integers get a factorial scaled by a gamma ratio, and the
 * remaining decimals use Maths.Gamma as a double.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Graphing;
using System.Drawing;
using System.Numerics;
using System.Threading;

namespace MathsComponents.Analysis
{
  [IoId("00000000-DB37-4766-8F5C-FC1D838A92C0")]
  [Author("ObleDor")]
  public sealed class Gamma : Component, ICustomTooltipPainter
  {
    public Gamma()
      : base(new Nomen(
        "Gamma(x)",
        "Compute the real component of the gamma function.",
        "Maths",
        "Special",
        10))
    { }
    public Gamma(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumeric("Argument", "x", "Gamma argument.");
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumeric("Gamma", "Rg", "Gamma result.").ExoticFilter = NumericFilter.Complex;
      outputs.AddNumber("Ln(Gamma)", "Lg", "Natural logarithm of the gamma result.");
    }

    protected override void Process(IDataAccess access)
    {
      if (!access.GetItem(0, out object data))
        return;

      int i1 = 0;
      double d1 = 0.0;
      Angle angle = default;
      Complex complex = default;
      BigInteger big = default;

      // Integer and decimal inputs are handled; any other number-like kind falls to the default
      // branch and throws.
      switch (NumberLikeData.CastOrConvert(data, out i1, out d1, out angle, out complex, out big))
      {
        case NumberLikeType.Integer:
          access.SetItem(0, Process(i1, access.Solution.Token));
          access.SetItem(1, Maths.GammaLn(i1));
          break;

        case NumberLikeType.Decimal:
          access.SetItem(0, Process(d1, access.Solution.Token));
          access.SetItem(1, Maths.GammaLn(d1));
          break;

        default: throw new ArgumentOutOfRangeException();
      }
    }

    private static object Process(int argument, CancellationToken token)
    {
      // Zero and negative integers give NaN. For n ≥ 1 the result is (n−1)!, so 5 gives 4! = 24.
      if (argument <= 0)
        return double.NaN;

      return Maths.Factorial(argument - 1, token);
    }
    private static object Process(double argument, CancellationToken token)
    {
      // At or above this threshold, whole numbers return the exact factorial and other
      // arguments scale the factorial of the integer part below them.
      if (argument >= 169.74674727499752)
      {
        // Arguments at or above int.MaxValue return positive infinity before any cast to int is
        // tried.
        if (argument >= int.MaxValue)     // Absolutely Huge
          return double.PositiveInfinity;

        return argument.IsInteger32() ? Process((int) argument, token) : ScaledFactorial(argument, token);
      }
      
      // Whole-valued decimals reuse the integer path, so 5.0 also gives the exact 24 and -3.0
      // gives NaN.
      if (argument.IsInteger32())
      {
        var i = (int) argument;
        return i <= 0 ? double.NaN : Process(i, token);
      }

      // Above this threshold, the result scales the factorial below the argument by the
      // gamma ratio Gamma(x) / Gamma(floor(x)).
      if (argument > 19.116860762619822)
        return ScaledFactorial(argument, token);

      // Remaining arguments, including negative non-integers, go to Maths.Gamma as a double.
      return Maths.Gamma(argument);
    }

    private static BigInteger ScaledFactorial(double argument, CancellationToken token)
    {
      // Gamma(floor x) equals (floor x − 1)!, so the result is that factorial times
      // Gamma(x)/Gamma(floor x), with the ratio taken from a difference of GammaLn values.
      int integer = (int) Math.Floor(argument);
      double ratio = Math.Exp(Maths.GammaLn(argument) - Maths.GammaLn(integer));
      BigInteger factLow = Maths.Factorial(integer - 1, token);
      // The ratio is applied in fixed point with 52 fractional bits and the product is shifted
      // back, which drops the fractional part. For x = 20.5 this is 19! times
      // Gamma(20.5)/Gamma(20).
      return (factLow * new BigInteger(ratio * (double) (1L << 52))) >> 52;
    }

    Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter => 
      FxBundle.CreateStandardFunction("gamma").Draw;
  }
}
