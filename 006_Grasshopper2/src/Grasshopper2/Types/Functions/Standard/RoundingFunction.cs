/*
 * Rounds one function's value to a number of decimals given by a second function, with both
 * evaluated at the same x. The editor shows them as two referent arguments: the base function and
 * the decimal count.
 */
using System;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-4D85-49D4-B216-40819B318F59")]
  public sealed class RoundingFunction : FunctionFG<Function, Function>
  {
    public RoundingFunction() : this(new CosineFunction(), new ScalarFunction(1.0)) { }
    public RoundingFunction(Function f, Function decimals) : base(_nomen, f, decimals)
    {
    }

    public RoundingFunction(IReader reader) : base(reader)
    {
    
    }

    public override FunctionUi Ui => new RoundingFunctionUi(this);

    public override string Notation => "round(" + F.Notation + ", " + G.Notation + ")";
    public override double Y(double x)
    {
      // The decimal count G(x) is rounded half away from zero and kept within 0 to 15, the range
      // Math.Round accepts for digits. Example: G = 2.5 gives 3 decimals, so F = 1.23456 becomes
      // 1.235.
      int gx = (int)Math.Round(G.Y(x), MidpointRounding.AwayFromZero).Clip(0.0, 15.0);
      return Math.Round(F.Y(x), gx, MidpointRounding.AwayFromZero);
    }

    #region Abstract

    protected override Function EmitDerivative()
    {
      // Rounded output is piecewise constant, so its slope is taken as zero everywhere.
      return (Function)0.0;
    }
    #endregion

    private static readonly Nomen _nomen = new Nomen("Rounding", "Round a function to a number of decimal places.", "Operators", "Arithmetic", 3, Rank.Obscure);
  }

  [IoId("00000000-ddb8-46a4-8d80-835d5c2fd89a")]
  internal sealed class RoundingFunctionUi : FunctionUi<RoundingFunction>
  {
    public RoundingFunctionUi(RoundingFunction function) : base(function, AbstractIcon.FromName("RoundingFunction"))
    {
      Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base function"),
        UiNumber.Standard(-10.0M, 10.0M, 0.0M, 2), function.F);

      Arguments.AddReferent(1, 0, new Nomen("Decimals", "Number of rounding decimals"), new UiNumber(0, decimal.One, decimal.Zero, 15M),
        function.G);
    }

    public RoundingFunctionUi(IReader reader) : base(reader)
    {
    }

    protected override RoundingFunction CreateFromArguments()
    {
      // Slot 0 rebuilds F and slot 1 rebuilds G, in the order the constructor registered them.
      return new RoundingFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction());
    }
  }
}
