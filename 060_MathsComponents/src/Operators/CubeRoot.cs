/*
 * Takes the cube root of a generic value through Arithmetic's Cbrt operator. When that yields NaN
 * for a negative double or int, it substitutes the principal complex cube root from
 * System.Numerics.
 */
using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace MathsComponents.Operators;

[IoId("00000000-a234-4a8b-8bf5-c1537e97bd67")]
[Author("ObleDor")]
public sealed class CubeRoot : Component
{
  public CubeRoot()
      : base(
        new Nomen("Cube Root"
          , "Compute the cube root of an input."
          , "Maths"
          , "Operator"
          , 30
          , Rank.Normal
          , "RootB"
        )
      ) { }

  public CubeRoot(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs) 
  {
    inputs.AddGeneric("Value", "Vl", "Value to operate on.", Access.Item).Set(2);
  }

  protected override void AddOutputs(OutputAdder outputs) 
  {
    outputs.AddGeneric("Result", "Cb", "Cube root of value.", Access.Item);
  }

  protected override void Process(IDataAccess access) 
  {
    if (!access.GetItem(0, out object x)) return;

    dynamic cbrt = Arithmetic.Apply(Arithmetic.Unary.Cbrt, x);

    // An Exception result is reported as an error and nothing is output.
    if (cbrt is Exception e)
    {
      access.AddError("Square root failure.", e.Message);
      return;
    }

    if (cbrt is double cbrtDouble)
    {
      if (double.IsNaN(cbrtDouble))
      {
        // Complex.Pow gives the principal root, not the real one: -8 becomes about 1 + 1.732i,
        // which has magnitude 2 at an angle of 60 degrees.
        if (x is double xDouble && xDouble < 0)
          cbrt = Complex.Pow(new Complex(xDouble, 0), 1.0 / 3.0);
        else if (x is int xInt && xInt < 0)
          cbrt = Complex.Pow(new Complex(xInt, 0), 1.0 / 3.0);
      }
    }

    access.SetItem(0, cbrt);
  }
}
