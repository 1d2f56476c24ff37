/*
 * Grasshopper component that reads one number-like input and writes the unnormalised sinc to
 * output 0 and the normalised sinc to output 1. Process casts the input to a numeric kind, then
 * picks the matching Maths.Sinc overload; angles are passed on in radians. Kinds with no case
 * produce an error and no outputs. The icon and tooltip both draw a "sinc" function label.
 */
using System;
using System.Linq;

using Grasshopper;
using Grasshopper.Components;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Prose;
using Grasshopper.Types;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

using GrasshopperIO;

using System.Numerics;

using Eto.Drawing;

namespace MathsComponents.Trigonometry
{
  /// <summary>
  /// Calculate the sincardinality or sinus-cardinalis function.
  /// </summary>
  /// <seealso href="https://en.wikipedia.org/wiki/Trigonometric_functions"/>
  [IoId("00000000-9D46-45AB-ADD4-FE0CE2CDA367")]
  public sealed class SincFunction : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Initialize a new instance of the <see cref="SincFunction"/> component.
    /// </summary>
    public SincFunction()
      : base(new Nomen
      (
        "Sinc",

        "Compute the sinus-cardinalis of an angle.",

        "Maths",
        "Trig",

        1,
        Grasshopper.UI.Rank.Quatern,
        null
      ))
    {

    }

    /// <summary>
    /// Instantiate a new instance of the SincFunction component.
    /// </summary>
    /// <param name="reader"></param>
    public SincFunction(IReader reader)
      : base(reader)
    {

    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      // The angle filter lets this input carry angles as well as plain numbers, which is why
      // Process has an Angle case.
      inputs.AddNumeric("Argument", "x", "Angle argument for the sinc function.",
        Access.Item).ExoticFilter = NumericFilter.Angle;
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      // Both outputs share the name "Result" and differ only by nickname; their order fixes the
      // indices 0 and 1 used by SetItem in Process.
      var result1 = outputs.AddNumeric("Result", "y",
        "Result of the unnormalised sinc(x) function.", Access.Item);
      var result2 = outputs.AddNumeric("Result", "yʹ",
        "Result of the normalised sinc(x) function.", Access.Item);

      result1.ExoticFilter = NumericFilter.Double;
      result2.ExoticFilter = NumericFilter.Double;
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      // With no input item, the method returns and both outputs stay unset.
      if (!access.GetItem(0, out object item))
        return;

      // Each case below reads only the out value that matches the kind returned here.
      var numberLike = NumberLikeData.Cast(item, out int int32, out double single,
        out Angle singleAngle, out Complex singleComplex, out BigInteger bigInteger);
      switch (numberLike)
      {
        case NumberLikeType.Int32:

          access.SetItem(0, Maths.Sinc(int32));
          // Passing true selects the normalised variant, which goes to the second output.
          access.SetItem(1, Maths.Sinc(int32, true));
          break;

        case NumberLikeType.Double:

          access.SetItem(0, Maths.Sinc(single));
          access.SetItem(1, Maths.Sinc(single, true));
          break;

        case NumberLikeType.Angle:

          // Angles go to Sinc in radians, so an input given in other units is converted first.
          access.SetItem(0, Maths.Sinc(singleAngle.Radians));
          access.SetItem(1, Maths.Sinc(singleAngle.Radians, true));
          break;

        case NumberLikeType.Complex:

          access.SetItem(0, Maths.Sinc(singleComplex));
          access.SetItem(1, Maths.Sinc(singleComplex, true));
          break;

        default:

          // Any kind without a case, such as a big integer, ends here; the message names the
          // item's runtime type, and neither output is set.
          access.AddError("Invalid data", $"The sinc function doesn't " +
            $"handle data of type '{Naming.Format(item.GetType())}'.");
          break;
      }
    }

    /// <inheritdoc/>
    protected override IIcon IconInternal
      => StandardIcons.FunctionName(StandardIcons.MathsField.Trigonometry, 0.0, "sinc");

    Action<Context, Rectangle> ICustomTooltipPainter.TooltipPainter
      => FxBundle.CreateStandardFunction("sinc").Draw;
  }
}
