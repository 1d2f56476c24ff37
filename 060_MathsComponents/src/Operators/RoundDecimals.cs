/*
 * A component that rounds one value to a chosen number of decimals, from 0 to 12 with a default of
 * 3. It hands both inputs to the shared arithmetic dispatch, and both unsupported types and failed
 * rounding end as an error message rather than an output.
 */
using System;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;

namespace MathsComponents.Operators
{
  [IoId("00000000-DB1D-48DC-AAC5-A66760111A88")]
  [Author("ObleDor")]
  public sealed class RoundDecimals : Component
  {
    public RoundDecimals()
      : base(new Nomen("Round Decimals", "Round values to a certain number of decimals.",
          "Maths", "Operator", 50, Rank.Obscure))
    {
    }

    public RoundDecimals(IReader reader) : base(reader)
    {
      // Files saved while Decimals was a generic input are upgraded on load. An integer parameter
      // takes over that input's instance id, properties and incoming wires, and it stays at index
      // 1 because Decimals is the last input.
      if (Parameters.Input(1) is GenericParameter parameterA)
      {
        var parameterB = new IntegerParameter { InstanceId = parameterA.InstanceId };
        AbstractParameter.SiphonProperties(parameterA, parameterB, StateAspects.All);
        parameterB.Inputs.Mimic(parameterA.Inputs);
        Parameters.RemoveInput(parameterA);
        Parameters.AddInput(parameterB);
      }
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Value", "Vl", "Value to round.").Set(System.Math.PI);
      _ = inputs.AddInteger("Decimals", "Dc", "Number of decimals to round to.",
        new UiInteger(3, 0, 12));
    }

    protected override void AddOutputs(OutputAdder outputs)
      => _ = outputs.AddGeneric("Rounded", "Rd", "Rounded value.");

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object x);
      access.GetItem(1, out int n);
      object? r = Arithmetic.Apply(Arithmetic.Binary.Round, x, n);
      // A null result means no rounding rule exists for this type. Turning it into an exception
      // lets one switch report this case and real failures alike.
      if (r == null)
      {
        string name = Naming.Format(x.GetType());
        r = new System.Exception($"Rounding is not defined for data of type '{name}'.");
      }
      switch (r)
      {
        case System.Exception e:
          access.AddError("Rounding error.", e.Message);
          return;
        default:
          // The dynamic cast picks the SetItem overload from the result's runtime type.
          access.SetItem(0, (dynamic)r);
          break;
      }
    }
  }
}
