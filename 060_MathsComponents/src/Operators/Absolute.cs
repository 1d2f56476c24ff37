/*
 * Takes the absolute value of a whole data tree in one Arithmetic.ApplyBulk call using the Abs
 * operator, passing the solution's cancellation token. It then outputs the resulting tree or
 * reports an error.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MathsComponents.Operators;

[IoId("00000000-b96e-4067-b718-fb04f1103e84")]
[Author("ObleDor")]
public sealed class Absolute : Component
{
  public Absolute()
    : base(
      new Nomen("Absolute"
        , "Create the absolute value of an input."
        , "Maths"
        , "Operator"
        , 50
        , Rank.Normal
      )
    ) { }

  public Absolute(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs) 
  {
    // Tree access hands the entire tree to a single Process call, and the default value is -1.
    inputs.AddGeneric("Value", "Vl", "Value to operate on.", Access.Tree).Set(-1);
  }

  protected override void AddOutputs(OutputAdder outputs) 
  {
    outputs.AddGeneric("Result", "Ab", "Absolute of value.", Access.Tree);
  }

  protected override void Process(IDataAccess access) 
  {
    if (!access.GetITree(0, out var input)) return;

    ITree output = Arithmetic.ApplyBulk(Arithmetic.Unary.Abs, input, access.Solution.Token);
    // ApplyBulk can return an Exception instead of a tree. Its message becomes the component error
    // and the output stays unset.
    if (output is Exception e)
    {
      access.AddError("Absolute failure.", e.Message);
      return;
    }
    access.SetTree(0, output);
  }
}
