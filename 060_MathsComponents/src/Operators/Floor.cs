/*
 * Rounds one value of any supported type down and also outputs how far the original was above the
 * rounded value. Both steps go through Grasshopper2.Arithmetic.Apply: first the unary Floor, then
 * a subtraction of the floored value from the input. An unsupported type and an exception returned
 * by Apply are both turned into a single error.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

namespace MathsComponents.Operators
{
  [IoId("00000000-6e5e-424f-a181-245d5a0a2556")]
  [Author("ObleDor")]
  public sealed class Floor : Component
  {
    public Floor()
     : base(new Nomen("Floor Value", "Round a value to the nearest smaller or equal integral value.", "Maths", "Operator", 50, Rank.Normal))
    {
    }

    public Floor(IReader reader)
     : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      ((Parameter)inputs.AddGeneric("Value", "Vl", "Value to floor.", Access.Item)).Set(System.Math.PI);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Floor", "Fl", "Rounded value.", Access.Item);
      outputs.AddGeneric("Remainder", "Rd", "Difference between the original and the rounded value.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object input);

      // The result is dynamic because Apply can return a value of any type, null, or an Exception.
      dynamic floored = Grasshopper2.Arithmetic.Apply(Grasshopper2.Arithmetic.Unary.Floor, input);

      // A null result means no floor exists for this type. It is wrapped in an Exception so the
      // single error branch below handles both failures.
      if (floored == null)
      {
        var dataType = input.GetType();
        var dataTypeName = Grasshopper2.Types.Naming.Format(dataType);

        floored = new Exception($"The floor operator is not defined for data of type '{dataTypeName}'.");
      }

      if (floored is Exception ex)
      {
        access.AddError("Floor error.", ex.Message);
        return;
      }

      // Process result
      access.SetItem(0, floored);

      // Compute remainder
      dynamic remainder = Grasshopper2.Arithmetic.Apply(Grasshopper2.Arithmetic.Operation.Sub, input, floored);
      // The remainder is input minus floored, e.g. 2.75 gives 2 and 0.75, and -2.25 gives -3 and
      // 0.75, so it is never negative for plain numbers.
      access.SetItem(1, remainder);
    }
  }
}
