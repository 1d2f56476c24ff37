/*
 * A component that rounds a value to an integer multiple of a baseline through the shared
 * arithmetic dispatch. Both inputs are generic, so any pair of types may arrive. Unsupported pairs
 * and failures are reported as errors and leave the output unset.
 */
using System;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types;
using Grasshopper2.UI;

namespace MathsComponents.Operators
{
  [IoId("00000000-c6d5-4fdb-9129-57b65fdb98af")]
  [Author("ObleDor")]
  public sealed class RoundMultiple : Component
  {
    public RoundMultiple()
      : base(new Nomen("Round To Multiple", "Round a value to a multiple of a baseline value. Only integer multiples of the baseline are considered.",
          "Maths", "Operator", 50, Rank.Obscure))
    {
    }

    public RoundMultiple(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Value", "Vl", "Value to round.").Set(System.Math.PI);
      inputs.AddGeneric("Baseline", "Bl", "Baseline value.").Set(0.25);
    }

    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddGeneric("Rounded", "Rd", "Value rounded to integer multiple of the baseline.");

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object x);
      access.GetItem(1, out object b);
      // Whether a rule exists depends on the pair of types together. A null result means none
      // does, so the error message names both types.
      object? r = Arithmetic.Apply(Arithmetic.Binary.Multiple, x, b);
      if (r == null)
      {
        string x_name = Naming.Format(x.GetType());
        string b_name = Naming.Format(b.GetType());
        r = new System.Exception($"Rounding to multiple is not defined for data of types '{x_name}' and '{b_name}'.");
      }
      switch (r)
      {
        case System.Exception e:
          access.AddError("Rounding error.", e.Message);
          return;
        default:
          // A result that is not an exception is written through a dynamic cast, so the SetItem
          // overload matches its runtime type.
          access.SetItem(0, (dynamic)r);
          break;
      }
    }
  }
}
