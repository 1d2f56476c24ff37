/*
 * Divides every item of one data tree by the matching item of another. The pairing of items and
 * branches and the per-type division rules are left to Arithmetic.ApplyBulk. The solution's
 * cancellation token is passed along so a long bulk run can be stopped.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

using GrasshopperIO;

namespace MathsComponents.Operators
{
  [IoId("00000000-5c63-43e7-8740-9f9a14ed2a45")]
  [Author("ObleDor")]
  public sealed class Division : Component
  {
    public Division()
     : base(new Nomen("Division", "Divide one value by another.", "Maths", "Operator", 1, Rank.Normal, "op1"))
    {
    }

    public Division(IReader reader)
     : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // Both inputs take whole trees and must be present, so the component only runs once each
      // input has data.
      inputs.AddGeneric("Value A", "A", "Value to divide.", Access.Tree, Requirement.MustExist);
      inputs.AddGeneric("Value B", "B", "Value to divide by.", Access.Tree, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Quotient", "Qt", "Division result.", Access.Tree);
    }

    protected override IIcon IconInternal => AbstractIcon.FromResource("Division", typeof(Maths));

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out var lhs);
      access.GetITree(1, out var rhs);

      // The result is the quotient tree, despite the variable name, and it goes straight to the
      // single output.
      var diff = Arithmetic.ApplyBulk(Arithmetic.Operation.Div, lhs, rhs, access.Solution.Token);
      access.SetTree(0, diff);
    }
  }
}
