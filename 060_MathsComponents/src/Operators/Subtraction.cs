/*
 * A component that subtracts whole data trees, B from A, in one bulk call rather than item by
 * item. Both inputs must exist and are read as entire trees, and the resulting tree goes to the
 * only output.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace MathsComponents.Operators
{
  [IoId("00000000-4df7-44d6-b140-3ab347045980")]
  [Author("ObleDor")]
  public sealed class Subtraction : Component
  {
    public Subtraction()
      : base(new Nomen("Subtraction", "Subtract one value from another.", "Maths",
      "Operator", 1, Rank.Normal, "op0"))
    {
    }

    public Subtraction(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Value A", "A", "Value to subtract from.", Access.Tree, Requirement.MustExist);
      inputs.AddGeneric("Value B", "B", "Value to subtract.", Access.Tree, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddGeneric("Difference", "Df", "Subtraction result.", Access.Tree);

    /// <summary>
    /// The icon resource is looked up in the assembly that holds Grasshopper2.Maths, not in this
    /// one.
    /// </summary>
    protected override IIcon? IconInternal => AbstractIcon.FromResource("Subtraction", typeof(Grasshopper2.Maths));

    protected override void Process(IDataAccess access)
    {
      _ = access.GetITree(0, out var A);
      _ = access.GetITree(1, out var B);
      // The solution's token is handed to the bulk operation together with both trees.
      var C = Arithmetic.ApplyBulk(Arithmetic.Operation.Sub, A, B, access.Solution.Token);
      access.SetTree(0, C);
    }
  }
}
