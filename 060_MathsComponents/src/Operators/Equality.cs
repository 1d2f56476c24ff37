/*
 * Compares two single values of any type and outputs one boolean per pair. The comparison itself
 * is done by Garden.PearEquality on the wrapped values, so any per-type rules come from that call.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.UI;

using GrasshopperIO;

namespace MathsComponents.Operators
{
  [IoId("00000000-3524-4F8F-B188-30849A88316A")]
  [Author("ObleDor")]
  public sealed class Equality : Component
  {
    public Equality()
     : base(new Nomen("Equality", "Test two values for exact equality.", "Maths", "Operator", 60, Rank.Normal, "eq0"))
    {
    }

    public Equality(IReader reader)
     : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Value A", "A", "First value for equality comparison.", Access.Item, Requirement.MustExist);
      inputs.AddGeneric("Value B", "B", "Second value for equality comparison.", Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Equality State", "Eq", "True if the values are equal. QQ", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      // The values are read as pears, which keep their metadata, instead of as raw items. Both
      // inputs must exist, so neither read should find a missing input.
      access.GetIPear(0, out var a);
      access.GetIPear(1, out var b);

      // The third argument is passed as false to the library comparison; what it changes is
      // decided inside PearEquality.
      access.SetItem(0, Garden.PearEquality(a, b, false));
    }
  }
}
