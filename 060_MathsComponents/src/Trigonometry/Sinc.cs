/*
 * Computes the sinc function of one number-like input and writes two results: the unnormalised
 * value to the first output and the normalised value to the second. Process casts the input and
 * picks the matching Sinc call for integers, decimals, angles in radians or complex numbers. It
 * reports an error for any other type. The tooltip graph is looked up by the component's name.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using GrasshopperIO;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types;
using Eto.Drawing;
using System.Numerics;
using Grasshopper2.UI.Graphing;

namespace MathsComponents.Trigonometry
{
  [IoId("00000000-9D46-45AB-ADD4-FE0CE2CDA367"), Author("ObleDor")]
  public sealed class Sinc : Component, ICustomTooltipPainter
  {
    public Sinc() : base(new Nomen("Sinc", "Compute the sinus-cardinalis of an angle.", "Maths", "Trig", 20, Rank.Obscure)) { }
    public Sinc(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    => inputs.AddNumeric("Argument", "x", "Angle argument for the sinc function.", Access.Item, Requirement.MustExist).
      ExoticFilter = NumericFilter.Angle | NumericFilter.Complex;

    protected override void AddOutputs(OutputAdder outputs)
    {
      // Both outputs are named Result, so only the nicknames y and yʹ and the descriptions tell
      // them apart. Indices 0 and 1 in Process must follow this order.
      var unnormalised = outputs.AddNumeric("Result", "y", "Result of the unnormalised $sinc(x)$ function.", Access.Item);
      var normalised = outputs.AddNumeric("Result", "yʹ", "Result of the normalised $sinc(x)$ function.", Access.Item);
      unnormalised.ExoticFilter = NumericFilter.None; normalised.ExoticFilter = NumericFilter.None;
    }
      

    protected override void Process(IDataAccess access)
    {
      if (!access.GetItem<object>(0, out var x)) return;
      switch (NumberLikeData.Cast(x, out var n, out var d, out var a, out var z, out _))
      {
        // The boolean argument picks the form, matching the output descriptions: false feeds y and
        // true feeds yʹ. Integers use the integer value n rather than d.
        case NumberLikeType.Integer:
          access.SetItem(0, Maths.Sinc(n, false));
          access.SetItem(1, Maths.Sinc(n, true));
          break;
        case NumberLikeType.Decimal:
          access.SetItem(0, d.Sinc(false));
          access.SetItem(1, d.Sinc(true));
          break;
        case NumberLikeType.Angle:
          access.SetItem(0, a.Radians.Sinc(false));
          access.SetItem(1, a.Radians.Sinc(true));
          break;
        case NumberLikeType.Complex:
          access.SetItem(0, z.Sinc(false)); 
          access.SetItem(1, z.Sinc(true)); 
          break;
        default: access.AddError("Invalid data", "The sinc function doesn't handle data of type '" + x.GetType().Format() + "'."); break;
      }
    }

    /// <summary>
    /// The tooltip draws the standard sinc function.
    /// </summary>
    Action<Context, Rectangle> ICustomTooltipPainter.TooltipPainter
      => FxBundle.CreateStandardFunction(Nomen.Name).Draw;

  }

}
