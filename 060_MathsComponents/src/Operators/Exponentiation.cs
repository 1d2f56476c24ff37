/*
 * Raises every base in one data tree to the matching exponent in another. Like the other bulk
 * arithmetic components, it hands both trees to Arithmetic.ApplyBulk, which does the pairing and
 * the per-type work. Here the operation is Binary.Pow.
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
  [IoId("00000000-2946-4798-96f3-83d092f99fd0")]
  [Author("ObleDor")]
  public sealed class Exponentiation : Component
  {
    public Exponentiation()
     : base(new Nomen("Exponentiation", "Raise a value to a power.", "Maths", "Operator"))
    {
    }

    public Exponentiation(IReader reader)
     : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // The order matters: the first input is the base and the second the exponent, and ApplyBulk
      // gets them in that order.
      inputs.AddGeneric("Base", "B", "Base value to raise.", Access.Tree, Requirement.MustExist);
      inputs.AddGeneric("Exponent", "E", "Exponent to apply.", Access.Tree, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Power", "Ex", "Exponentiation result.", Access.Tree);
    }

    protected override IIcon IconInternal => AbstractIcon.FromResource("Exponentiation", typeof(Maths));

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out var bases);
      access.GetITree(1, out var exponents);

      // The solution token lets the bulk operation stop when the solution is cancelled.
      var results = Arithmetic.ApplyBulk(Arithmetic.Binary.Pow, bases, exponents, access.Solution.Token);
      access.SetTree(0, results);
    }
  }
}
