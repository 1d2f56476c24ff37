/*
 * Computes a factorial ratio of two integers as a BigInteger-capable number. Process reads the
 * argument and the divisor, corrects them to be non-negative with the divisor no greater than the
 * argument, handles the trivial results, and leaves the rest to the library's Factorial routine.
 */
using System.Numerics;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

namespace MathsComponents.Operators
{
  [IoId("00000000-93C5-4C8C-9192-45BE22CF79C7")]
  [Author("ObleDor")]
  public sealed class Factorial : Component
  {
    public Factorial()
     : base(new Nomen("Factorial", "Compute the factorial of an integer.", "Maths", "Operator"))
    {
    }

    public Factorial(IReader reader)
     : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // Defaults to 6 with a divisor of 1; the UI limits apply only to the slider, so Process
      // still corrects the values itself.
      inputs.AddInteger("Argument", "N", "Argument for the factorial.", new UiInteger(6, 1, 100));
      inputs.AddInteger("Divisor", "D", "Factorial to divide by. Set to 1 to ignore.", new UiInteger(1, 1, 100));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      // The exotic filter lets the output carry BigInteger values, since factorials pass the int
      // range quickly (13! already exceeds int.MaxValue).
      outputs.AddNumeric("Factorial", "Fc", "Integer factorial N!/D!").ExoticFilter = NumericFilter.BigInteger;
    }

    protected override void Process(IDataAccess access)
    {
      if (!access.GetItem(0, out int arg))
        return;

      if (!access.GetItem(1, out int div))
        return;

      access.RectifyNonNegative(ref arg, "argument");
      access.RectifyNonNegative(ref div, "divisor");
      // Runs after both values are corrected, so it compares the already non-negative values.
      access.RectifyLessThanOrEqualTo(ref div, arg, "divisor", "argument");

      // Equal argument and divisor give 1 because the two factorials cancel.
      if (arg == div)
        access.SetItem(0, 1);

      if (arg is 0 or 1)
      {
        access.SetItem(0, 1); // 0! = 1! = 1
        return;
      }

      // Both bounds and the solution token go to the library, so long runs for large arguments can
      // be cancelled.
      var fact = Grasshopper2.Maths.Factorial(arg, div, access.Solution.Token);
      access.SetItem(0, fact);
    }
  }
}
