/*
 * Rounds a generic value up with Arithmetic's Ceiling operator. It also outputs how far the value
 * moved, computed as ceiling minus value with the Sub operator. Unsupported types produce an error
 * instead.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Imaging;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types;

namespace MathsComponents.Operators;

[IoId("00000000-3fd7-4514-8ca3-9154cd2a36dd")]
[Author("ObleDor")]
public sealed class Ceiling : Component
{
  public Ceiling()
    : base(
      new Nomen("Ceiling Value"
        , "Round a value to the nearest larger or equal integral value."
        , "Maths"
        , "Operator"
        , 50
        , Rank.Normal
      )
    ) { }

  public Ceiling(IReader reader)
      : base(reader) { }

  protected override void AddInputs(InputAdder inputs) 
  {
    inputs.AddGeneric("Value", "Vl", "Value to ceiling.", Access.Item).Set(Math.PI);
  }

  protected override void AddOutputs(OutputAdder outputs) 
  {
    outputs.AddGeneric("Ceiling", "Cl", "Rounded value.", Access.Item);
    outputs.AddGeneric("Remainder", "Rd", "Difference between the rounded and the original value.", Access.Item);
  }

  protected override void Process(IDataAccess access) 
  {
    access.GetItem(0, out object x);
    dynamic z = Arithmetic.Apply(Arithmetic.Unary.Ceiling, x);
    // A null result means the type has no ceiling. It is turned into an Exception naming the type
    // so that both failure paths share the error branch below.
    if (z is null) z = new Exception("The ceiling operator is not defined for data of type '" + Naming.Format(x.GetType()) + "'.");

    Exception ex = z as Exception;
    if (ex is not null)
      access.AddError("Ceiling error.", ex.Message);
    else
    {
      access.SetItem(0, z);
      // Remainder = {ceiling} - {value}
      var o = Arithmetic.Apply(Arithmetic.Operation.Sub, z, x);
      access.SetItem(1, o);
    }
  }
}
